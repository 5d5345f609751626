/*
 * Shows one act on a map as unlocked or locked by swapping renderer materials, line colors and
 * state-only objects. It listens for option-load and user-option-update messages from Awake until
 * OnDestroy. It also runs a forced calculation after each enable, through a zero-delay Invoke. An
 * act counts as enabled when its option is visible and either its number is at or below a cutoff
 * or the act before it is complete.
 */
using UnityEngine;

public class ActMapDisplay : MonoBehaviour {

	public int m_ActNumber = 0;
	public Renderer[] m_ObjectsRequiringMaterial;
	public Material m_EnabledMaterial;
	public Material m_DisabledMaterial;
	public LineRenderer[] m_LineRenderers;
	public Color m_LineRendererStartColor_Enabled;
	public Color m_LineRendererEndColor_Enabled;
	public Color m_LineRendererStartColor_Disabled;
	public Color m_LineRendererEndColor_Disabled;
	public GameObject[] m_EnabledStateOnlyObjects;
	public GameObject[] m_DisabledStateOnlyObjects;
	public GameObject[] m_ObjectsToShowWhenPurchasable;

	/// <summary>
	/// Last state passed to SetEnableState; it lets the component skip repeated updates unless a
	/// calculation is forced.
	/// </summary>
	protected bool m_Unlocked = false;

	void Awake()
	{
		Messenger.AddListener(gameObject, "DrameLor:LoadUserOptionsComplete", OnLoadUserOptions);
		Messenger.AddListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadUserOptions);
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "DrameLor:UserOptionsUpdated", OnUserOptionsUpdated);
	}
	
	void OnEnable()
	{
		// Deferred rather than run inline; InitialCalculate checks again that the component is
		// still enabled and active when it runs.
		Invoke("InitialCalculate", 0f);
	}
	
	void OnDestroy()
	{
		Messenger.RemoveListener(gameObject, "DrameLor:LoadUserOptionsComplete", OnLoadUserOptions);
		Messenger.RemoveListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadUserOptions);
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "DrameLor:UserOptionsUpdated", OnUserOptionsUpdated);
	}
	
	void OnLoadUserOptions ()
	{
		CalculateEnableState(false);
	}
	
	void OnUserOptionsUpdated (ref QuavaVoAPIModels.UserOptionUpdateList list)
	{
		QuavaVoAPIModels.Option myAct = EndGamesAPIUtilities.GetActOption(m_ActNumber);
		if (null == myAct)
			return;
		
		for (int i = 0; i < list.Updates.Count; ++i)
		{
			// Recalculates only when an update changes the unlock state of this act's own option.
			if (list.Updates[i].UnlockChanged && list.Updates[i].UserOption.OptionID == myAct.OptionID)
			{
				CalculateEnableState(false);
				break;
			}
		}
	}
	
	void InitialCalculate()
	{
		if (enabled && gameObject.activeInHierarchy)
		{
			CalculateEnableState(true);
		}
	}
	void CalculateEnableState(bool force)
	{
		// Acts at or below the cutoff need no completed predecessor. For example, on mobile act 1
		// needs act 0 complete, while elsewhere act 1 is open and act 2 needs act 1.
		int actCutoff = PlatformExtraInfo.IsMobile(true) ? 0 : 1;
		QuavaVoAPIModels.Option myAct = EndGamesAPIUtilities.GetActOption(m_ActNumber);
		// A missing act option deactivates the whole object.
		if (myAct == null)
		{
			// Deleted server-side
			gameObject.SetActive(false);
		}
		else
		{
			// Make sure the container is always active
			if (!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}
			
			bool enabled = myAct != null && myAct.Visible && (m_ActNumber <= actCutoff || EndGamesAPIUtilities.IsActComplete(m_ActNumber - 1));
			// Forcing applies the visuals at least once, even when the computed state equals the
			// initial false.
			if (enabled != m_Unlocked || force)
			{
				m_Unlocked = enabled; // Make sure that we still call SetEnableState() even if we previously tried, but failed, to show ourselves using our act being completed
				SetEnableState(enabled);
			}
			
			// Even if not enabled, we must set these tooltips to be in the right state
			if (m_ObjectsToShowWhenPurchasable.Length > 0)
			{
				// Purchasable means shown as enabled, not yet unlocked by the user, and not
				// auto-granted.
				bool togglestate = enabled && myAct != null && (myAct.UserValues == null || !myAct.UserValues.Unlocked) && !myAct.AutoSet;
				for (int i = 0; i < m_ObjectsToShowWhenPurchasable.Length; i++)
				{
					if (null != m_ObjectsToShowWhenPurchasable[i])
					{
						m_ObjectsToShowWhenPurchasable[i].SetActive(togglestate);
					}
				}
			}
		}
	}
	
	void SetEnableState(bool enabled)
	{
		if (enabled)
		{
			UpdateMaterial(m_ObjectsRequiringMaterial, m_EnabledMaterial);
			UpdateLineRenderers(m_LineRenderers, m_LineRendererStartColor_Enabled, m_LineRendererEndColor_Enabled);			
		}
		else
		{
			UpdateMaterial(m_ObjectsRequiringMaterial, m_DisabledMaterial);
			UpdateLineRenderers(m_LineRenderers, m_LineRendererStartColor_Disabled, m_LineRendererEndColor_Disabled);
		}
		
		for (int i = 0; i < m_EnabledStateOnlyObjects.Length; i++)
		{
			if (null != m_EnabledStateOnlyObjects[i])
			{
				m_EnabledStateOnlyObjects[i].SetActive(enabled);
			}
		}
		for (int i = 0; i < m_DisabledStateOnlyObjects.Length; i++)
		{
			if (null != m_DisabledStateOnlyObjects[i])
			{
				m_DisabledStateOnlyObjects[i].SetActive(!enabled);
			}
		}
	}
	
	/// <summary>
	/// Null entries are skipped; the same material instance is assigned to every renderer.
	/// </summary>
	void UpdateMaterial(Renderer[] objs, Material mat)
	{
		for (int i = 0; i < objs.Length; ++i)
		{
			if (null != objs[i])
			{
				objs[i].material = mat;
			}
		}
	}
	/// <summary>
	/// Null entries are skipped; each line gets the same start and end colors.
	/// </summary>
	void UpdateLineRenderers(LineRenderer[] lRenderers, Color start, Color end)
	{
		for (int i = 0; i < lRenderers.Length; ++i)
		{
			if (null != lRenderers[i])
			{
				lRenderers[i].SetColors(start, end);
			}
		}
	}
}
