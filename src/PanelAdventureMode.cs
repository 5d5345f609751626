/*
 * Hides and shows other panels around this one and reports a starting map position. Bringing it in
 * dismisses PanelsToRemove, also dismisses PanelsToRemoveExceptInLobby when the player is not in
 * the lobby, brings in PanelsToActivate, and 0.1 s later broadcasts the marker's position.
 * Dismissing it reverses all three lists. Start asks "GetIsInLobby" for the lobby state, and
 * JoinedLobbyRoom messages keep it current while the component is enabled.
 */
using UnityEngine;

public class PanelAdventureMode : PanelUtility
{
    public UIPanel[] PanelsToRemove;
    /// <summary>
    /// Left up on bring-in while m_InLobby is true.
    /// </summary>
    public UIPanel[] PanelsToRemoveExceptInLobby;
    public UIPanel[] PanelsToActivate;
	public GameObject m_InitialPositionGameObject;
    
    protected bool m_InLobby;

    public override void OnEnable()
    {
        base.OnEnable();
        Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
    }

    public override void Start()
    {
        // Listeners write the current lobby state into m_InLobby through the ref argument.
        Messenger<bool>.BroadcastToAllListeners("GetIsInLobby",/*b=*/ref m_InLobby);
    }

    public void OnJoinedLobbyRoom(ref bool joinedRoom)
    {
        m_InLobby = joinedRoom;
    }
   
    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);

        foreach (UIPanel panel in PanelsToRemove)
        {
            panel.Dismiss();
        }
        if (!m_InLobby)
        {
            foreach (UIPanel panel in PanelsToRemoveExceptInLobby)
            {
                panel.Dismiss();
            }
        }

        foreach (UIPanel panel in PanelsToActivate)
        {
            panel.BringIn();
        }

        // Unity's Invoke finds MoveToInitialPosition by its name string, so renaming the method
        // silently stops this delayed call.
        Invoke("MoveToInitialPosition", 0.1f);
    }

    public override void OnDismissStart(EZTransition EZTFinished)
    {
        base.OnDismissStart(EZTFinished);
        
        // Both lists come back, whatever the lobby state was when the panel was brought in.
        foreach (UIPanel panel in PanelsToRemove)
        {
            panel.BringIn();
        }

        foreach (UIPanel panel in PanelsToRemoveExceptInLobby)
        {
            panel.BringIn();
        }

        foreach (UIPanel panel in PanelsToActivate)
        {
            panel.Dismiss();
        }
    }

	void MoveToInitialPosition()
	{
        if(m_InitialPositionGameObject != null)
			{
			float x   = m_InitialPositionGameObject.transform.position.x;
			float y   = m_InitialPositionGameObject.transform.position.y;

			float yRot = 0;
			float zRot = 0;
		
			// Only the marker's world x and y are sent, and both rotations are zero.
			Messenger<float,float,float,float>.BroadcastToAllListeners("POIPositionNotification",/*p=*/ref x, /*p=*/ref y, /*p=*/ref yRot, /*p=*/ref zRot);
			}
	}


}
