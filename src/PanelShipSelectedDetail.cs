/// <summary>
/// Tracks the local player's selected ship index from two lobby messages. While the pointer is over
/// a button, it asks listeners to turn that index into a ship ID and broadcasts that ID as the
/// hovered ship. When the pointer leaves, it broadcasts -1 instead. Listeners are added in Awake
/// and removed in OnDestroy, and the button's input delegate is hooked up in Start.
/// </summary>
public class PanelShipSelectedDetail : UnityEngine.MonoBehaviour
{
    public UIButton m_ButtonShip = null;

    private bool m_IsMouseOver = false;
    /// <summary>
    /// -1 means no ship is known yet, and OnMouseEnter does nothing until one of the two handlers
    /// replaces it.
    /// </summary>
    private int m_SelectedShipIndex = -1;
    private void Awake()
    {
        Messenger<int>.AddListener(gameObject, "SetLobbyShipType", OnSetLobbyShipType);
        Messenger<NetworkLobby_Client.PlayerInfo>.AddListener(gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated);
    }

    private void OnDestroy()
    {
        Messenger<int>.RemoveListener(gameObject, "SetLobbyShipType", OnSetLobbyShipType);
        Messenger<NetworkLobby_Client.PlayerInfo>.RemoveListener(gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated);
    }

    private void Start()
    {
        if (null != m_ButtonShip)
        {
            m_ButtonShip.AddInputDelegate(OnShipButtonInputDelegate);
        }
    }

    private void OnSetLobbyShipType(ref int shipType)
    {
        m_SelectedShipIndex = shipType;
    }

    public void OnLobbyPlayerUpdated(ref NetworkLobby_Client.PlayerInfo info)
    {
        // Updates from other players, and updates that carry -1, leave the last known index in
        // place.
        if (info.SelectedShip != -1 && info.IsLocalPlayer)
        {
            m_SelectedShipIndex = info.SelectedShip;
        }
    }

    public void OnMouseEnter()
    {
        if (m_SelectedShipIndex != -1)
        {
            int shipID = -1;
            m_IsMouseOver = true;
            // shipID stays -1 unless some listener writes a value into it through the ref
            // argument.
            Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIDFromIndex, ref m_SelectedShipIndex, ref shipID);
            PanelShipThumbnail.Type type = PanelShipThumbnail.Type.SHIP;
            Messenger<int, PanelShipThumbnail.Type>.BroadcastToAllListeners("MouseOverShip", ref shipID, ref type);
        }
    }

    public void OnMouseExit()
    {
        m_IsMouseOver = false;
        int shipID = -1;
        PanelShipThumbnail.Type type = PanelShipThumbnail.Type.SHIP;
        // Sends the same -1 that OnMouseEnter starts from, without checking whether an enter was
        // ever broadcast.
        Messenger<int, PanelShipThumbnail.Type>.BroadcastToAllListeners("MouseOverShip", ref shipID, ref type);
    }

    public void OnShipButtonInputDelegate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
        {
            // MOVE keeps arriving while the pointer moves over the button, so this flag limits the
            // enter broadcast to once per hover. The flag is set only once a ship index is known.
            if (!m_IsMouseOver)
            {
                OnMouseEnter();
            }
        }
        else if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
        {
            OnMouseExit();
        }
    }

}
