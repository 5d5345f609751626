using UnityEngine;

/// <summary>
/// One node on the forge screen. Its state comes from the current loadout and its prerequisite
/// nodes, and drives which state object is shown.
/// </summary>
public class ForgeElement : MonoBehaviour
{
	public enum State
	{
		LOCKED = 0,
		UNLOCKED,
		FORGING,
		FORGED
	}

	//Required element state entry
	public GameObject m_ElementType;
	public GameObject[] m_RequiredElements;
	public bool m_RequireAllElements;
	public bool m_IsForgebale; //switches visuals between off/on and locked/unlocked/forging/forged
	public int m_OptionID;

	public string m_ElementName = string.Empty;

	//Visual representation of forge element
	public GameObject m_OffState;
	public GameObject m_OnState;
	public GameObject m_LockedState;
	public GameObject m_UnlockedState;
	public GameObject m_ForgeingState;
	public GameObject m_ForgedState;

	private State m_ElementState = State.LOCKED;
	public State ElementState	{ get { return m_ElementState; } set { m_ElementState = value; } }

	private GameObject m_VisualInstance;
	private bool m_InitialUpdate = true;

	private System.Nullable<System.DateTime> m_TimeUntilNextState;	//Only have this set if the Forging timer is going.  Let the element tick over to Forged, just update UI in intermediate times.

	private void OnEnable()
	{
		// Listeners are scoped to this GameObject, so broadcasts must target it or a parent that
		// relays to it.
		Messenger<ForgeLoadout>.AddListener(gameObject, "SetCurrentForgeLoadout", OnSetCurrentForgeLoadout);
		Messenger<string, ForgeElement>.AddListener(gameObject, "GetForgeElementByName", OnGetForgeElementByName);
	}

	private void OnDisable()
	{
		Messenger<ForgeLoadout>.RemoveListener(gameObject, "SetCurrentForgeLoadout", OnSetCurrentForgeLoadout);
		Messenger<string, ForgeElement>.RemoveListener(gameObject, "GetForgeElementByName", OnGetForgeElementByName);
	}

	private void Start()
	{
		m_InitialUpdate = true;	//Force instant update
		UpdateVisualState();
	}

	/// <summary>
	/// Non-forgeable nodes have only two looks: locked shows the off object, and every other state
	/// shows the on object.
	/// </summary>
	private GameObject GetElementObjectByState(State state)
	{
		GameObject obj = null;

		if(m_IsForgebale)
		{
			switch(state)
			{
			case State.LOCKED:
				obj = m_LockedState;
				break;
			case State.UNLOCKED:
				obj = m_UnlockedState;
				break;
			case State.FORGING:
				obj = m_ForgeingState;
				break;
			case State.FORGED:
				obj = m_ForgedState;
				break;
			}
		}
		else
		{
			switch(state)
			{
			case State.LOCKED:
				obj = m_OffState;
				break;
			case State.UNLOCKED:
			case State.FORGING:
			case State.FORGED:
				obj = m_OnState;
				break;
			}
		}
		return obj;
	}

	/// <summary>
	/// A state object that has a parent is shown in place and its siblings are hidden. A parentless
	/// one is treated as a prefab and cloned under this transform. Any earlier clone is destroyed
	/// on each call.
	/// </summary>
	public void UpdateVisualState()
	{
		var GO = GetElementObjectByState(m_ElementState);

		//Destroy previous visual instance, if any
		if(null != m_VisualInstance)
		{
			m_VisualInstance.transform.parent		= null;	//just in case it's the warehouse object being reused
			GameObject.Destroy(m_VisualInstance);
		}

		if(null == GO)
			return;
		
		//Use element object itself instead of cloning
		if(null != GO.transform.parent)
		{
			if(null != m_LockedState && m_LockedState != GO)
				m_LockedState.SetActive(false);

			if(null != m_UnlockedState && m_UnlockedState != GO)
				m_UnlockedState.SetActive(false);

			if(null != m_ForgeingState && m_ForgeingState != GO)
				m_ForgeingState.SetActive(false);

			if(null != m_ForgedState && m_ForgedState != GO)
				m_ForgedState.SetActive(false);

			if(null != m_OffState && m_OffState != GO)
				m_OffState.SetActive(false);

			if(null != m_OnState && m_OnState != GO)
				m_OnState.SetActive(false);

			GO.SetActive(true);

			var FEUI = GO.GetComponent<ForgeElementUI>();
			if(null != FEUI)
			{
				FEUI.m_ElementName = m_ElementName;
				if(m_TimeUntilNextState.HasValue)
					FEUI.UpdateExpirationDate(m_TimeUntilNextState.Value);
			}
		}

		//Instantiate and update animation
		else
		{
			m_VisualInstance = GameObject.Instantiate(GO, transform.position, transform.localRotation) as GameObject;
			m_VisualInstance.transform.parent = transform;

			var FEUI = m_VisualInstance.GetComponent<ForgeElementUI>();
			if(null != FEUI)
			{
				FEUI.m_ElementName = m_ElementName;
				if(m_TimeUntilNextState.HasValue)
					FEUI.UpdateExpirationDate(m_TimeUntilNextState.Value);
			}
		}
	}

	private void OnSetCurrentForgeLoadout(ref ForgeLoadout fLoadout)
	{
		//Determine if a prereq of this element has been forged
		bool canBeUnlocked = false;
		if(m_RequiredElements.Length == 0) 
			canBeUnlocked = true;

		else if(m_RequireAllElements)
		{			
			// we need ALL our sub-elements to be ready for us to light up
			canBeUnlocked = true;	// optimism!

			foreach(GameObject goElement in m_RequiredElements)
			{
				// Null or non-ForgeElement entries are ignored. If all are ignored, require-all
				// stays unlockable and any-one stays locked.
				if(null == goElement)
					continue;

				var FE = goElement.GetComponent<ForgeElement>();
				if(null == FE)
					continue;

				var FEState = GetForgeElementState(FE, fLoadout);
				// UNLOCKED counts as ready because nodes without an element name always report
				// UNLOCKED.
				if(FEState != State.FORGED && FEState != State.UNLOCKED )
				{
					canBeUnlocked = false;
					break;
				}
			}
		}
		else
		{
			// we need AT LEAST ONE of our sub-elements to be ready for us to light up
			foreach(GameObject goElement in m_RequiredElements)
			{
				if(null == goElement)
					continue;

				var FE = goElement.GetComponent<ForgeElement>();
				if(null == FE)
					continue;

				var FEState = GetForgeElementState(FE, fLoadout);
				if(FEState == State.FORGED || FEState == State.UNLOCKED)
				{
					canBeUnlocked = true;
					break;
				}
			}			
		}

		//Check if forging has a time
		m_TimeUntilNextState = null;
		string val;
		// Only a "1/<ticks>" value sets the timer, and that value holds the finish tick.
		if(!string.IsNullOrEmpty(m_ElementName) && fLoadout.TryGetValue(m_ElementName, out val) && !string.IsNullOrEmpty(val) && val[0] == '1' && val[1] == '/')
		{
			m_TimeUntilNextState = new System.DateTime(long.Parse(val.Substring(2)));
		}

		State fEState = GetForgeElementState(this, fLoadout);
		//Element is already unlocked/locked and is just being updated
		if(fEState == State.UNLOCKED || fEState == State.LOCKED)
		{
			// Prereqs decide only between locked and unlocked. Forging and forged come straight
			// from the loadout.
			fEState = (canBeUnlocked) ? State.UNLOCKED : State.LOCKED; 
		}

		//Check if state has changed
		if(fEState != m_ElementState)
		{
			m_ElementState = fEState;
			// The first update and a change to unlocked refresh silently. Every other change also
			// plays the upgrade effect.
			if(m_InitialUpdate || fEState == State.UNLOCKED)
			{
				m_InitialUpdate = false;
				UpdateVisualState();
			}
			else
			{
				UpdateVisualState();
				PlayUpgradeFX();
			}
		}
	}

	/// <summary>
	/// Only the node whose name matches writes itself back, so a broadcast over many nodes returns
	/// that one.
	/// </summary>
	private void OnGetForgeElementByName(ref string elementName, ref ForgeElement forgeElement)
	{
		if(m_ElementName == elementName)
		{
			forgeElement = this;
		}
	}

	public void PlayUpgradeFX()
	{
		PlayUpgradeFX(m_ElementState);
	}

	public void PlayUpgradeFX( State state)
	{
		var GO = GetElementObjectByState(state);
		if(null != GO)
		{
			var FEUI = GO.GetComponent<ForgeElementUI>();
			if(null != FEUI && null != FEUI.m_UpgradeEffect)
			{
				BasicEffect.PlayEffect(gameObject, FEUI.m_UpgradeEffect);
			}
		}
	}

	/// <summary>
	/// An empty name gives UNLOCKED, a missing entry gives LOCKED, an empty value gives FORGED, and
	/// anything else gives FORGING.
	/// </summary>
	private State GetForgeElementState(ForgeElement FE, ForgeLoadout fLoadout)
	{
		State state = State.FORGED;

		//This ForgeElement unlock requirement is fulfiled by an upgrade
		if(!string.IsNullOrEmpty(FE.m_ElementName))
		{
			string val;
			if(fLoadout.TryGetValue(FE.m_ElementName, out val))
			{
				if(string.IsNullOrEmpty(val))
				{
					state = State.FORGED;
				}
				else
				{
					state = State.FORGING;
				}
			}
			else
			{
				state = State.LOCKED;
			}
		}
		else
		{
			state = State.UNLOCKED;
		}

		return state;
	}
}
