using UnityEngine;

public class PanelOps : PanelUtility
{
	public bool m_FetchPanelManagerFromParent = true; //bubble it up to the main perks menu - so when you dismiss the parent it won't dismiss the active perk - more inline with how the user expects it to behave - but just make it a panel utility so I can just swap out the panels instead of building the logic into the PerkList
	public UIPanelManager m_PanelManager; //drag the perk list panel in here
	
	public override void Awake()
	{
		base.Awake();
		// When enabled, this overwrites any manager set in the inspector. If no parent has one,
		// DismissMe falls back to dismissing the panel directly.
		if (m_FetchPanelManagerFromParent) { 
			m_PanelManager = Utilities.GetComponentInParents<UIPanelManager>(gameObject);
		}
	}
	
	public override void OnEnable()
	{
		base.OnEnable();
		// Each listener is removed in OnDisable, which keeps one registration per enable.
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
		Messenger.AddListener(gameObject, MsgKeys.DisconnectedFromLobby, OnDisconnectedFromLobby);
	}	
	
	public override void OnDisable()
	{
		base.OnDisable();		
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);		
		Messenger.RemoveListener(gameObject, MsgKeys.DisconnectedFromLobby, OnDisconnectedFromLobby);
	}
	
	void OnJoinedLobbyRoom (ref bool joined)
	{
		// Only a failed or left lobby room closes the panel. A true value is ignored.
		if (!joined) {
			if (m_IsVisible) { DismissMe(); }
		}
	}
	
	void OnDisconnectedFromLobby ()
	{
		if (m_IsVisible) {
			DismissMe();
		}
	}
	
	void DismissMe ()
	{
		if (null != m_PanelManager) {
			//just dismiss this panel even if it's not active if the panelManager thinks it is
			if (null != m_PanelManager.CurrentPanel && m_PanelManager.CurrentPanel.name == m_MyUIPanel.name) {
				m_PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
			}
		} else { //if there's no panel manager
			m_MyUIPanel.Dismiss(); //just trigger it
		}
	}
}
