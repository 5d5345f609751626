using UnityEngine;

/// <summary>
/// This script is attached to the Arrows button in the helper screen and handles them opening and closing of the window if pressed
/// </summary>

public class ScenarioDrawOpenButtonPressed : MonoBehaviour {

	// Variables
	private	UIPanel					m_ParentPanel;
	/// <summary>
	/// m_Ready is set only if the parent has both a UIPanel and a ScenarioHelper. Otherwise every
	/// press is ignored.
	/// </summary>
	private	ScenarioHelper			m_ParentScenarioHelper;
	private bool					m_Ready = false;
	
	// Use this for initialization
	void Start () 
	{
		if(transform.parent != null)
			{
				m_ParentPanel = transform.parent.GetComponent<UIPanel>();
				m_ParentScenarioHelper = transform.parent.GetComponent<ScenarioHelper>();
				
				if((m_ParentPanel != null) && (m_ParentScenarioHelper != null))
				{
					m_Ready = true;
				}
			}
	
	}
	
	// Update is called once per frame
	void Update () 
	{

	}
	
	/// <summary>
	/// Toggles the panel. In both directions it clears the notifier, since the player has now
	/// looked at it.
	/// </summary>
	void OnButtonPressed()
	{
		if(m_Ready)
		{
			if(m_ParentScenarioHelper.m_Opened)
			{
				m_ParentPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissBack);
				m_ParentScenarioHelper.m_Opened = false;
				m_ParentScenarioHelper.m_Notifierlight.SetActive(false);
				
				m_ParentScenarioHelper.m_Notifications = false;
					
			}
			else
			{
				m_ParentPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
				m_ParentScenarioHelper.m_Opened = true;
				m_ParentScenarioHelper.m_Notifierlight.SetActive(false);
			
				m_ParentScenarioHelper.m_Notifications = false;
				
			}
		}
	}
}
