using UnityEngine;

///
/// This script is attached to the Scenario_Helper panel in the OrthographicCamera in the HUD prefab

public class ScenarioHelper : MonoBehaviour {

	/// <summary>
	/// HUD side panel that lists objective entries. Add, update and remove requests arrive by
	/// message.
	/// </summary>
	public	UIScrollList	m_HelperScrollList;
	public	GameObject		m_HelperEntryContainer;
	public	GameObject		m_HelperScenarioTitleContainer;
	public	GameObject		m_Notifierlight;
	/// <summary>
	/// While this is false, every add, update or completion turns on the notifier light.
	/// </summary>
	public	bool			m_Opened;
	public	bool			m_Notifications;
	
	private UIPanel			m_MyPanel;

	// Event Functions
	public void OnAddObjective(ref string Name,ref string Desc, ref int CurrentValue, ref int MaxValue)
	{
		// Create a new helper entry for this objective
		GameObject page = GameObject.Instantiate(m_HelperEntryContainer) as GameObject;
		if(null == page)
		{
			return;
		}

		ScenarioHelperEntry newEntry = page.GetComponent<ScenarioHelperEntry>();
		// Only a page that has a ScenarioHelperEntry is added to the scroll list.
		if(newEntry != null)
		{
			// CurrentValue is not passed on, so a new entry always shows 0 of MaxValue.
			newEntry.InitializeHelperEntry(ref Name, ref Desc, ref MaxValue);
			
			// add it to the scroll list
			m_HelperScrollList.AddItem(page);
			
			// if the helper window is closed, also flash the notification window
			if(!m_Opened)
			{
				m_Notifications = true;
				m_Notifierlight.SetActive(true);
			}
		}
		
	}
	
	/// <summary>
	/// The entry stays in the list. The CompleteObjective broadcast reaches every enabled entry,
	/// and each one checks the name itself.
	/// </summary>
	public void OnRemoveObjective(ref string Name, ref int MaxValue)
	{
		for(int i = 0; i < m_HelperScrollList.Count; ++i)
		{
	    	IUIListObject target = m_HelperScrollList.GetItem(i);
			// does this entry match our removal name tag?
			ScenarioHelperEntry foundit = target.gameObject.GetComponent<ScenarioHelperEntry>();
			if(null != foundit &&  (foundit.m_HelperObjectiveName == Name))
			{
				// just set it to done, its better for the player to see what he has done, better atmosphere
				// broadcast to the hud objective that one of the metrics objectives has been completed
				Messenger<string, int>.BroadcastToAllListeners("CompleteObjective", ref Name, ref MaxValue);
				m_HelperScrollList.RepositionItems();
					
				// if the helper window is closed, also flash the notification window
				if(!m_Opened)
				{
					m_Notifications = true;
					m_Notifierlight.SetActive(true);
				}
				break;
			}
		}
	}
	
	public void OnUpdateObjective(ref string Name, ref int CurrentValue, ref int MaxValue)
	{
		for(int i = 0; i < m_HelperScrollList.Count; ++i)
		{
	    	IUIListObject target = m_HelperScrollList.GetItem(i);
			ScenarioHelperEntry foundit = target.gameObject.GetComponent<ScenarioHelperEntry>();
			// does this entry match our name tag and also ensure this objective isnt already completed?
			if(null != foundit &&  (foundit.m_HelperObjectiveName == Name) && !foundit.m_Complete)
			{
				// Shows the description with current and required counts in separate colours. With
				// current 3 and required 5, it reads "* - desc [3/5]" once the tags are stripped.
				foundit.m_HelperValue.Text = "* - "+foundit.m_HelperDesc+" [[#FE2E2E#]"+CurrentValue.ToString()+"[#FFFFFF#]/[#04B404#]"+MaxValue.ToString()+"[#FFFFFF#]]";
				// Just recenter the panels so we get the new widths in
				m_HelperScrollList.RepositionItems();
				
				// if the helper window is closed, also flash the notification window
				if(!m_Opened)
				{
					m_Notifications = true;
					m_Notifierlight.SetActive(true);
				}
				break;
			}
		}
	}
	
	
	// Use this for initialization
	void OnEnable()
	{
		// Register functions to events
		Messenger<string, string, int, int>.AddListener( this.gameObject, "AddObjective", OnAddObjective);
		Messenger<string, int>.AddListener( this.gameObject, "RemoveObjective", OnRemoveObjective);
		Messenger<string, int, int>.AddListener( this.gameObject, "UpdateObjective", OnUpdateObjective);
		Messenger<Scenario>.AddListener(this.gameObject, "NewScenario",	OnNewScenario );
		
		// Send out a broadcast to listenning scenario controllers
		GameObject obj = this.gameObject;
		Messenger<GameObject>.BroadcastToAllListeners("ScenarioHelperOnline", ref obj);
		
		//position us on teh left side of the screen only if our camera is active
		GameObject cameraObject = GameObject.Find("OrthographicCamera");
		if(null == cameraObject) return;
		Camera ourscreen = cameraObject.GetComponent<Camera>();
		if(null == ourscreen) return;
		
		// These things grab components in other game objects they are dependent upon
		// They cant be executed in the awake phase because they rely on the engine
		// initializing the HUD cameras etc which is happening at the start phase
		// the user may also be using gamepad so this class in particular can use improvement
		// we dont want to loose the ability to use our component because its moved to the right side of the screen
		// We want to ensure its locked fo the left side of the screen
		// The Unity Engine automatically sets our component relative values to {1920,1080} or {0,0} etc even though we
		// actually have relative aspect screen dimensions surrounded by blackspace (widescreen support)

		EZScreenPlacement ourcameraportal = gameObject.GetComponent<EZScreenPlacement>();
		
		if(null != ourcameraportal)
		{
			ourcameraportal.renderCamera = ourscreen;
			
			// update portal relavitve to the parent
			GameObject minimap = GameObject.Find("UI_Panel_Minimap");
			if(minimap != null)
			{
				
				ourcameraportal.relativeObject = minimap.transform;			// base it off the relative transform rotate along with it
				// Parenting to the minimap makes the helper move and rotate with it.
				transform.parent = minimap.transform;	// make sure our scenario helpers rotation is relative to the minimap
				
			}
			else
			{
				// nope, doesnt exist so lets just be relative to the screen camera
				ourcameraportal.relativeObject = ourscreen.transform;
			}

			// get our panel
			m_MyPanel = gameObject.GetComponent<UIPanel>();
			if(null == m_MyPanel)
			{
				Debug.Log("No Scenario Helper Panel Found!");
			}
			else
			{
				// Show the helper window automatically
				m_MyPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
				// The panel opens on enable, so new objectives do not light the notifier until the
				// player closes it.
				m_Opened = true;
			}
		}

	}
	
	void OnDisable()
	{
		// Unregister functions from events
		Messenger<string, string, int, int>.RemoveListener( this.gameObject, "AddObjective", OnAddObjective);
		Messenger<string, int>.RemoveListener( this.gameObject, "RemoveObjective", OnRemoveObjective);
		Messenger<string, int, int>.RemoveListener( this.gameObject, "UpdateObjective", OnUpdateObjective);
		Messenger<Scenario>.RemoveListener(this.gameObject, "NewScenario",	OnNewScenario );
		
	}
	
	void OnNewScenario(ref Scenario Scenario)
	{
		// Lets update our scenario title
		if(null == Scenario) return;

		// Update title
		SpriteText myScenarioText = m_HelperScenarioTitleContainer.GetComponentInChildren<SpriteText>();
		if(null != myScenarioText)
		{
			myScenarioText.Text = Scenario.m_ScenarioName;
		}
		
		// Now lets loop through all our objectives and add them to our objective list
		foreach(ScenarioObjective so in Scenario.m_Objectives)
		{
			if(!so.m_Locked)
			{
				OnAddObjective(ref so.m_ObjectiveName, ref so.m_Description, ref so.m_CurrentCount, ref so.m_RequiredCount);
			}
		}
		
	}
	
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
