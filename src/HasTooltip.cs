using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// Intended for attachment to a gameobject with a collider and hover capabilities.
/// Copies a MonoBehaviour with tooltip() and handles all tooltip rendering and use.
/// </summary>
public class HasTooltip : MonoBehaviour
{
	// Determines how to hide the tooltip at initialization.
	public enum HideMethod
	{
		ACTIVE,
		ENABLE,
		ALPHA
	}
	
	// Delegate declaration
	public delegate bool TooltipStatusChanged ( bool broughtIn );

	// Tie into this delegate if you need to hook into any show/hide moments
	public TooltipStatusChanged m_TooltipDelegate = null;

	// The Tooltip to instantiate
	public UITooltip m_MyTooltip;
	
	// If you want the display offset from a specific gameobject, place it here
	public GameObject m_MyTooltipOffset = null;
	
	// This gameobject is the final product and is toggled active and in the world
	public GameObject m_TooltipInstance;

	// If true, the tooltip will follow the mouse while visible.
	public bool m_FollowMouse = false;
	
	// Use if you want the tooltip to displace a bit from the mouse pointer
	public Vector3 m_MouseOffset = Vector3.zero;
	
	// Hide either via an ACTIVE/ENABLE gameobject toggle or by iterating 
	// through the gameobject and altering transparency by ALPHA
	public HideMethod m_HideTooltipMethod = HideMethod.ACTIVE;

	// Tooltips should grab a UIListener compatible UI element for mouseover so they don't 
	// intercept other UI elements
	public bool m_GrabUiListener = true;
	
	// Most will prefer to gather the initial state and track it from there.  Some do not 
	// like this and wish the tooltip to appear invisible except on mouseover
	public bool m_StartTooltipInvisible = true;

	// The UIPanel in the instantiated tooltip
	private UIPanel m_TooltipInstancePanel = null;

	// True if the mouse is over
	private bool m_IsMouseOver = false;

	// The UIListener compatible UI element in the gameobject
	private AutoSpriteControlBase m_UIListener;


	/// <summary>
	/// Setting up UI and any prefabs
	/// </summary>
	protected void Awake()
	{
		// If a UI control is found, hover comes from its input delegate. Otherwise OnMouseEnter
		// and OnMouseExit on this object's collider provide it.
		if (m_GrabUiListener)
		{
			// If there is a UI element in this gameobject tree, use it for mouseover due to its fast response time
			m_UIListener = this.GetComponentInChildren(typeof(AutoSpriteControlBase)) as AutoSpriteControlBase;
			if (null != m_UIListener)
			{
				m_UIListener.AddInputDelegate(OnInputDelegate);
			}
		}

		// Create m_TooltipInstance and set not visible
		if (null != m_MyTooltip && null == m_TooltipInstance)
		{
			Vector3 Position = this.transform.position;
			Quaternion Rotation = this.transform.rotation;

			// Use theoffset game object instead if defined
			if (null != m_MyTooltipOffset)
			{
				Position = m_MyTooltipOffset.transform.position;
				Rotation = m_MyTooltipOffset.transform.rotation;
			}

			// Create the final gameobject
			m_TooltipInstance = Instantiate(m_MyTooltip.gameObject, 
											Position,
											Rotation) as GameObject;
			
			// Matching visibility state of HasTooltip at this moment
			m_TooltipInstance.gameObject.SetActive(m_IsMouseOver);
		}

		// Grab the Panel for transition utility
		if (null != m_TooltipInstance)
		{
			m_TooltipInstancePanel = m_TooltipInstance.GetComponent<UIPanel>();
		}
	}

	/// <summary>
	/// Set up the tooltip initial state
	/// </summary>
	public void OnEnable()
	{
		// Runs on every enable, not only the first, so a re-enabled tooltip is hidden again unless
		// it is hovered.
		StartCoroutine("CheckTooltipVisible");
	}

	/// <summary>
	/// Make it invisible and mouseexit so that the next operation is much smoother
	/// </summary>
	public void OnDisable()
	{
		// Without this, m_IsMouseOver could stay true while disabled and block the next
		// DoMouseEnter.
		DoMouseExit();
	}

	/// <summary>
	/// If the tooltip state is invisible when we start (but not if we bug out thanks to visibility change in a previous state)
	/// then make it invisible
	/// </summary>
	public void Start()
	{
		// With a panel, only its alpha is zeroed here. The Dismiss comes from CheckTooltipVisible
		// one frame after enable.
		if (!m_IsMouseOver && m_StartTooltipInvisible)
		{
			if (null == m_TooltipInstancePanel)
			{
				Hide(true);
			}
			else
			{
				HidePanelInstant();
			}
		}
	}

	/// <summary>
	/// Check for ongoing mouse activity
	/// </summary>
	public void LateUpdate()
	{
		if (m_IsMouseOver)
		{
			CheckIfMouseExited();
			// CheckIfMouseExited may clear m_IsMouseOver, and UpdatePosition then does nothing.
			UpdatePosition();
		}
	}

	/// <summary>
	/// Use UnityEngine mouseover if there is no UI element in the tree.
	/// </summary>
	public void OnMouseEnter()
	{
		DoMouseEnter();
	}

	// Rough mouse/desktop hover
	public void DoMouseEnter()
	{
		// Do not show tooltips on mobile devices.
		if (enabled && !m_IsMouseOver && !PlatformExtraInfo.IsMobile(true) &&
			(null == m_TooltipDelegate || m_TooltipDelegate(true)))
		{
			m_IsMouseOver = true;
			Show();
		}
	}

	/// <summary>
	/// Unity's mouse functions rely on an active collider, so if there is no collider then we move forward
	/// with the pending evidence that suggests a lack of mouse functionality.  This seems to be true regardless
	/// of the Physics raycast filter layers.
	/// </summary>
	public void OnMouseExit()
	{
		// With a collider, exit is instead detected by the raycast in CheckIfMouseExited on every
		// LateUpdate.
		if (null == GetComponent<Collider>())
		{
			DoMouseExit();
		}
	}

	// Rough mouse/desktop hover exit
	public void DoMouseExit()
	{
		if (m_IsMouseOver)
		{
			// Cleared even when the delegate vetoes hiding, so the tooltip can remain visible
			// while no longer tracked as hovered.
			m_IsMouseOver = false;

			if (null == m_TooltipDelegate || m_TooltipDelegate(false))
			{
				Hide(false);
			}
		}
	}

	/// <summary>
	/// Provides hover and exit functionality using an available UI collider
	/// </summary>
	/// <param name="ptr">Input data.</param>
	public void OnInputDelegate(ref POINTER_INFO ptr)
	{
		// MOVE arrives repeatedly while hovering. DoMouseEnter ignores repeats through
		// m_IsMouseOver.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
		{
			// Hover
			DoMouseEnter();
		}
		else if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
		{
			// No hover
			DoMouseExit();
		}
	}

	/// <summary>
	/// This Coroutine allows for a start/awake refresh of these vars just in case something is floating around in the air
	/// </summary>
	/// <returns>Coroutine enumerator</returns>
	private IEnumerator CheckTooltipVisible()
	{
		// Alpha is zeroed at once so nothing flashes. Hide(true) follows one frame later, after
		// other objects have run their Start.
		if (!m_IsMouseOver && m_StartTooltipInvisible)
		{
			HidePanelInstant();
		}

		// Wait one frame
		yield return null;

		if (!m_IsMouseOver && m_StartTooltipInvisible) 
		{
			Hide(true);
		}
	}

	/// <summary>
	/// Check if the cursor is still within the relevant collider
	/// </summary>
	private void CheckIfMouseExited()
	{
		// Only the first UI camera is used to build the ray.
		if (null != this.GetComponent<Collider>() &&
			UIManager.Exists() && UIManager.instance.uiCameras.Length > 0)
		{
			Vector3 mousePosition = RealDUtilities.GetStereoscopicCameraMousePosition();
			Ray ray = UIManager.instance.uiCameras[0].camera.ScreenPointToRay(mousePosition);
			RaycastHit hit;

			// Collider.Raycast tests only this collider, so other objects in front of it do not
			// count as an exit.
			if (!this.GetComponent<Collider>().Raycast(ray, out hit, Mathf.Infinity))
			{
				DoMouseExit();
			}
		}
	}

	/// <summary>
	/// Push the tooltip instance forward
	/// </summary>
	private void Show()
	{
		if (null == m_TooltipInstance)
		{
			return;
		}
		else if (null != m_TooltipInstancePanel)
		{
			// When the instance has a UIPanel, it takes precedence over m_HideTooltipMethod.
			m_TooltipInstancePanel.BringIn();
		}
		else
		{
			switch (m_HideTooltipMethod)
			{
			case HideMethod.ACTIVE:
				m_TooltipInstance.SetActive(true);
				break;

			case HideMethod.ENABLE:
				m_TooltipInstance.SetActive(true);
				Utilities.HideAllRecursively(m_TooltipInstance, false);
				break;

			case HideMethod.ALPHA:
				m_TooltipInstance.SetActive(true);
				Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(m_TooltipInstance, 1.0f);
				break;

			default:

				break;
			}
		}
	}

	/// <summary>
	/// Pull the tooltip instance into obscurity
	/// </summary>
	/// <param name="instant">instant == true then no animation</param>
	private void Hide(bool instant)
	{
		if (null == m_TooltipInstance)
		{
			return;
		}
		else if (null != m_TooltipInstancePanel)
		{
			// Alpha is zeroed before Dismiss so the dismiss transition shows nothing.
			if (instant)
			{
				HidePanelInstant();
			}
			m_TooltipInstancePanel.Dismiss();
		}
		else
		{
			switch (m_HideTooltipMethod)
			{
			case HideMethod.ACTIVE:
				m_TooltipInstance.SetActive(false);
				break;

			case HideMethod.ENABLE:
				Utilities.HideAllRecursively(m_TooltipInstance, true);
				break;

			case HideMethod.ALPHA:
				Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(m_TooltipInstance, 0.0f);
				break;

			default:

				break;
			}
		}
	}

	/// <summary>
	/// When a panel exists, push it into obscurity fast (useful for JIT calls to Show() or Hide())
	/// </summary>
	private void HidePanelInstant()
	{
		if (null != m_TooltipInstancePanel)
		{
			Utilities.SetTransitionAlphaOnParentAndChildrenButtonsSpritesAndText(m_TooltipInstancePanel.gameObject, 0.0f, false);
		}
	}

	/// <summary>
	/// Update position based on m_MouseOffset and mouse position
	/// </summary>
	private void UpdatePosition()
	{
		if (enabled && (m_IsMouseOver && m_FollowMouse) && null != m_TooltipInstance)
		{
			Vector3 mousePosition = RealDUtilities.GetStereoscopicCameraMousePosition();
			mousePosition = UIManager.instance.uiCameras[0].camera.ScreenToWorldPoint(mousePosition);
			// Keeps the instance's own z so its depth ordering is unchanged. m_MouseOffset is
			// added in world units after the conversion.
			m_TooltipInstance.transform.position = new Vector3(mousePosition.x,
			                                                  mousePosition.y,
			                                                  m_TooltipInstance.transform.position.z) + m_MouseOffset;
		}
	}
}
