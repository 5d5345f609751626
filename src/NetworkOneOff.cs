/*
 * Keeps a lightweight object's position, optional rotation and non-kinematic Rigidbody velocity in
 * step from the server to clients, either by RPC when the object has a networkView or through
 * NetworkObject.sm_Self when it has none. On the server, Init takes a unique ID from
 * NetworkOneOffManager, the first SetTeam message sends the initial spawn, SendOnce pushes state
 * shortly after each enable, and ListenForPlayer replays state to one player. Clients read team
 * and an optional collectable player ID from instantiate data and apply packed state in SPV.
 * GetOneOffData, DeserializeOneOff and UpdateFromOneOffData share one stream layout, so they must
 * agree on m_IncludeRotation and on the Rigidbody setup.
 */
using UnityEngine;

public class NetworkOneOff : uLink.MonoBehaviour
{
    public bool m_IncludeRotation;
    public bool m_HasCollectablePlayerID;

    /// <summary>
    /// Stays -1 on clients unless SetUniqueID sets it; only the server draws IDs in Init.
    /// </summary>
    protected int m_UniqueID = -1;
    protected bool m_DestroyFlag = false;

    protected int m_Team = -1;
    /// <summary>
    /// Only OnSetTeam sets this, and OnListenForPlayer replays a spawn to a player only once it is
    /// true.
    /// </summary>
    protected bool m_SentCreate = false;
    protected bool m_SentDestroy = false;

    void Awake()
    {
        Init();
    }

    void PoolAwake()
    {
        Init();
    }

    /// <summary>
    /// Runs from both Awake and PoolAwake, so a reused instance gets its flags cleared and, on the
    /// server, a fresh ID.
    /// </summary>
    void Init()
    {
        m_DestroyFlag = false;
        m_SentCreate = false;
        m_SentDestroy = false;

        if (uLink.Network.isServerOrCellServer)
        {
            m_UniqueID = NetworkOneOffManager.GetSingleton().GetNewUniqueID();
        }
    }

    void OnDestroy()
    {
        HandleDestroy();
    }

    void OnPoolDestroy()
    {
        HandleDestroy();
    }

    /// <summary>
    /// Only objects without a networkView are reported to sm_Self. The flag is set whether or not a
    /// message went out, so a later OnDestroy after OnPoolDestroy sends nothing.
    /// </summary>
    void HandleDestroy()
    {
        if (uLink.Network.isServerOrCellServer &&
            (!m_SentDestroy) &&
            (null == networkView) &&
            (null != NetworkObject.sm_Self))
        {
            NetworkObject.sm_Self.ClientDestroyOneOff(m_UniqueID);
        }
        m_SentDestroy = true;
    }

    void uLink_OnNetworkInstantiate(uLink.NetworkMessageInfo info)
    {
        // The read order is an int team first, then a long only when m_HasCollectablePlayerID is
        // set, so the instantiating side must write them in that order.
        if (uLink.Network.isClient && !info.networkView.initialData.isEOF)
        {
            int teamID;
            if (info.networkView.initialData.TryRead(out teamID))
            {
                Messenger<int>.Broadcast(gameObject, "SetTeam", ref teamID);
            }
            else
            {
                Debug.LogWarning("Failed to get team info from NetworkInstantiate");
            }

            if (m_HasCollectablePlayerID)
            {
                long collectablePlayerID;
                if (info.networkView.initialData.TryRead(out collectablePlayerID))
                {
                    Messenger<long>.Broadcast(gameObject, "SetCollectablePlayer", ref collectablePlayerID);
                }
                else
                {
                    Debug.LogWarning("Failed to get endAccountID info from NetworkInstantiate");
                }
            }
        }
    }

    public void OnEnable()
    {
        Messenger<bool>.AddListener(gameObject, "SetDestroyFlag", OnSetDestroyFlag);
        Messenger<uLink.NetworkPlayerWrapper, bool>.AddListener(gameObject, "ListenForPlayer", OnListenForPlayer);
        Messenger<int>.AddListener(gameObject, "SetTeam", OnSetTeam);
        // CancelInvoke in OnDisable drops this pending call if the object is disabled within 0.1
        // s.
        Invoke("SendOnce", 0.1f);	// Not sure why this needs a delay, but it seems to
    }

    public void OnDisable()
    {
        Messenger<bool>.RemoveListener(gameObject, "SetDestroyFlag", OnSetDestroyFlag);
        Messenger<uLink.NetworkPlayerWrapper, bool>.RemoveListener(gameObject, "ListenForPlayer", OnListenForPlayer);
        Messenger<int>.RemoveListener(gameObject, "SetTeam", OnSetTeam);
        CancelInvoke();
    }

    /// <summary>
    /// Replays current state to one player: an RPC addressed to that player when there is a
    /// networkView, otherwise a spawn through sm_Self, but only after the first spawn has gone out.
    /// </summary>
    public void OnListenForPlayer(ref uLink.NetworkPlayerWrapper Player, ref bool Enabled)
    {
        if (uLink.Network.isServerOrCellServer && Enabled)
        {
            byte[] data;
            GetOneOffData(out data);
            if (null != networkView)
            {
                NetworkManager.RPC(networkView, "SPV", Player.np, data);
            }
            else if (
                (null != NetworkObject.sm_Self) &&
                (m_SentCreate))
            {
                NetworkObject.sm_Self.ClientSpawnOneOff(gameObject, m_UniqueID, m_Team, data, Player.np);
            }
        }
    }

    public void OnSetTeam(ref int Team)
    {
        m_Team = Team;

        // SetTeam also triggers the first spawn on the server. It targets NetworkPlayer.unassigned
        // rather than a single player as OnListenForPlayer does.
        if (uLink.Network.isServerOrCellServer &&
            (!m_SentCreate) &&
            (null == networkView) &&
            (null != NetworkObject.sm_Self))
        {
            // Set before sending, so later SetTeam messages only update m_Team until Init clears
            // the flag again.
            m_SentCreate = true;
            byte[] data;
            GetOneOffData(out data);
            NetworkObject.sm_Self.ClientSpawnOneOff(gameObject, m_UniqueID, Team, data, uLink.NetworkPlayer.unassigned);
        }
    }

    void SendOnce()
    {
        if (uLink.Network.isServerOrCellServer)
        {
            byte[] data;
            GetOneOffData(out data);
            if (null != networkView)
            {
                NetworkManager.RPC(networkView, "SPV", uLink.RPCMode.All, data);
            }
            else if (null != NetworkObject.sm_Self)
            {
                NetworkObject.sm_Self.ClientUpdateOneOff(m_UniqueID, data, uLink.NetworkPlayer.unassigned);
            }
        }
    }

    [RPC]
    void SPV(byte[] data)
    {
        // The server ignores this; clients apply it only while connected.
        if ((uLink.Network.isClient) &&
            (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            UpdateFromOneOffData(data);
        }
    }

    /// <summary>
    /// Layout: position, then rotation if m_IncludeRotation, then velocity if a Rigidbody exists
    /// and is not kinematic. A reader whose settings differ would read fields that were never
    /// written.
    /// </summary>
    void GetOneOffData(out byte[] data)
    {
        uLink.BitStream bitStream = new uLink.BitStream(null, 0, 0, true, false);

        bitStream.Write(transform.position);
        if (m_IncludeRotation)
        {
            bitStream.Write(transform.rotation);
        }
        if ((null != GetComponent<Rigidbody>()) &&
            !GetComponent<Rigidbody>().isKinematic)
        {
            bitStream.Write(GetComponent<Rigidbody>().velocity);
        }
        data = bitStream._data;
    }

    public void DeserializeOneOff(byte[] data, out Vector3 position, out Quaternion rotation, out Vector3 velocity)
    {
        // The bit length is bytes × 8, e.g. 12 bytes for a position alone gives 96 bits.
        uLink.BitStream bitStream = new uLink.BitStream(data, 0, data.Length * 8, false, false);

        // Reads the same layout without touching the transform. Absent parts come back as identity
        // rotation and zero velocity.
        position = bitStream.Read<Vector3>();
        if (m_IncludeRotation)
        {
            rotation = bitStream.Read<Quaternion>();
        }
        else
        {
            rotation = Quaternion.identity;
        }

        if ((null != GetComponent<Rigidbody>()) &&
            !GetComponent<Rigidbody>().isKinematic)
        {
            velocity = bitStream.Read<Vector3>();
        }
        else
        {
            velocity = new Vector3();
        }
    }

    public void UpdateFromOneOffData(byte[] data)
    {
        uLink.BitStream bitStream = new uLink.BitStream(data, 0, data.Length * 8, false, false);

        // Writes straight into the transform and Rigidbody. Rotation and velocity keep their old
        // values when they are not in the stream.
        transform.position = bitStream.Read<Vector3>();
        if (m_IncludeRotation)
        {
            transform.rotation = bitStream.Read<Quaternion>();
        }
        if ((null != GetComponent<Rigidbody>()) &&
            !GetComponent<Rigidbody>().isKinematic)
        {
            GetComponent<Rigidbody>().velocity = bitStream.Read<Vector3>();
        }
    }

    public void OnSetDestroyFlag(ref bool DestroyFlag)
    {
        m_DestroyFlag = DestroyFlag;
    }

    public void SetUniqueID(int NewID)
    {
        m_UniqueID = NewID;
    }

    public int GetUniqueID()
    {
        return m_UniqueID;
    }
}
