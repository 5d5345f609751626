/*
 * Wraps a uLink peer-to-peer component for talking to a lobby. Awake sets uLink timing and logging
 * and caches networkP2P in m_P2P, which every helper uses, so Awake must run before any of them.
 * The connect methods record their target as m_LobbyPeer, which RPCtoLobby and the argument-free
 * IsConnected then use. RPC and disconnect helpers catch exceptions, log a warning and return
 * false instead of throwing. Player records go to bytes and back through a uLink BitStream with no
 * count written, so the reader must be told how many to expect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using uLink;


[RequireComponent(typeof(uLinkNetworkP2P))]
public class NetworkLobbyBase : uLink.MonoBehaviour
{
	public NetworkLobbySettings m_Settings;

    // enumerations

    public enum PlayerState
    {
        InMenu = 0,
        InMatch = 1,
        InForge = 2,
        InAdventure = 3,
        /// <summary>
        /// Idle shares the value 0 with InMenu, so the two cannot be told apart at run time.
        /// </summary>
        Idle = InMenu
    }

    public enum PartyLeaveReasons
    {
       PLAYER_LEFT = 0,
         PLAYER_DISCONNECTED = 1,
         LEADER_LEFT = 2,
         LAST_PLAYER = 3,
         MAX_PARTY_CHANGED = 4,
    }


    public enum PartyInviteErrors
    {
        PARTY_FULL = 0,
        STILL_IN_MATCH = 1,
        ALREADY_IN_TEAM = 2,
        INVITEE_NOT_ONLINE = 3,
        INVITEE_IN_MATCH = 4,
        INVITEE_TIMED_OUT_RESPONSE = 5,
        INVITEE_DECLINED = 6,
        INVITEE_ALREADY_IN_TEAM = 7,
        INVITEE_HAS_ANOTHER_OFFER = 8,
        INVITER_NOT_ONLINE = 9,
        INVITER_IN_MATCH = 10,
        INVITEE_IS_SELF = 11,
        INVALID_SESSION = 12,
        INVITEE_INVALID_SESSION = 13
    }

    public enum GameType { ADVENTURE, BATTLE, TUTORIAL }

    protected uLink.NetworkP2P m_P2P = null;
    protected uLink.NetworkPeer m_LobbyPeer = NullPeer();

    public enum MatchTypes { PVP, PVP_WITH_AI, COOP, COOP_WITH_AI, COOP_TEAM_ONLY, ARAM, DUELING, PVE, RO_FIGHT, RO_FIGHT_BOTS, RO_BOSS_BERSERK, RO_BOSS_BERSERK_2P_BOTS, RO_BOSS_BERSERK_2P_HUMAN }
    public enum LoginErrors { INVALID_UID, INVALID_TOKEN, BAD_ACCOUNT, NOT_READY }
    // structures

    [System.Serializable]
    public class ServerPlayerInfo
    {
        public string Username = null;
        public long Uid = 0;
        public string Token = null;
        public long SessionID = 0;
        public int Team = 0;
    	public int SelectedShip;
    	public int SelectedShipSkin;
    	public int SelectedWeapon;
    	public int SelectedWeaponSkin;
    	public int SelectedAvatar;
    	public int SelectedAvatarSkin;
    	public string SelectedTech = null;
        public int[] SelectedOps = {-1 , -1};
        public int[] SelectedBoosts = {-1 , -1};
        public bool IsBot = false;
        public int LobbyID = 0;
        public int ShipMasteryLevel = 0;
        public int WeaponMasteryLevel = 0;
        public int ShipTier = 0;
        public string ForgeLoadout = null;
    }

    [System.Serializable]
    public class QueuedClientInfo
    {
        public float YourWaitTime;
        public float LastWaitTime;
        public int YourQueuePosition;
        public int QueuedClientCount;
        public int RequiredClientsForRoom;
        public int MatchesInProgress;
        public int RoomsWaitingToStart;
        public int EmptyServers;
        public int PlayersInSameTier;
    }

    // public variables

    public static int sm_DebugPortCheckOverride = 0;
    
    virtual protected void Awake()
    {
        uLink.NetworkTime.timeMeasurementFunction = uLink.NetworkTimeMeasurementFunction.BuiltIn;
        uLink.NetworkLog.minLevel = uLink.NetworkLogLevel.Off;
        uLink.NetworkLog.SetLevel(uLink.NetworkLogFlags.All, NetworkObject.sm_NetworkLogLevel);
        // Every helper below dereferences m_P2P, so calling one before Awake has run fails with a
        // null reference.
        m_P2P = networkP2P;
    }

    virtual protected void OnDestroy()
    {
    }

	/// <summary>
	/// Records are written back to back with no count or separator, so only the caller knows how
	/// many there are.
	/// </summary>
	protected byte[] SerializePlayerInfo(ServerPlayerInfo[] spiList)
	{
		var spiStream = new uLink.BitStream((byte[])null, 0, 0, true, false);
        if (spiList != null)
        {
            for (int p = 0; p < spiList.Length; p++)
            {
                spiStream.Serialize(ref spiList[p]);
            }
        }

		// If the stream never allocated a buffer, an empty array is returned so callers never
		// receive null.
		return spiStream._data == null ? new byte[0] : spiStream._data;
	}

	protected ServerPlayerInfo[] UnserializePlayerInfo(int numPlayers, byte[] data)
	{
		// The result always has numPlayers slots; when numPlayers is 0 or data is null or empty
		// nothing is read, e.g. numPlayers 3 with empty data returns three null entries. A
		// negative count throws when the array is allocated.
		ServerPlayerInfo[] spiList = new ServerPlayerInfo[numPlayers];

		if ((numPlayers > 0 && data != null) && (data.Length > 0))
		{
			// The bit length is the byte count times eight, e.g. 12 bytes gives 96 bits; records
			// are read back in the order SerializePlayerInfo wrote them.
			var spiStream = new uLink.BitStream(data, 0, data.Length * 8, false, false);
			for (int p = 0; p < spiList.Length; p++)
			{
				spiList[p] = new ServerPlayerInfo();
				spiStream.Serialize(ref spiList[p]);
			}
		}


		return spiList;
	}

    protected uLink.NetworkConnectionError InitializeLobby(int maxConnections, int listenPort)
    {
        // Only stores the limits on the disabled component; nothing here can fail, so NoError is
        // always returned.
        m_P2P.enabled = false;
        m_P2P.maxConnections = maxConnections;
        m_P2P.listenPort = listenPort;
		return uLink.NetworkConnectionError.NoError;
    }

    protected uLink.NetworkConnectionError ConnectToLobbyAsClient(string host, int remotePort)
    {
        m_P2P.enabled = false;
        // The peer is stored before Connect so the connection callbacks can recognise it as the
        // lobby; NoError is always returned, and real failures arrive later through uLink's
        // failure callback.
        m_LobbyPeer = new NetworkPeer(host, remotePort);    
        m_P2P.Connect(m_LobbyPeer);
		return uLink.NetworkConnectionError.NoError;
    }

    protected uLink.NetworkConnectionError ConnectToLobbyAsServer(string host, int remotePort)
    {
        m_P2P.enabled = false;
        m_LobbyPeer = new NetworkPeer(host, remotePort);   
        m_P2P.Connect(m_LobbyPeer);
		return uLink.NetworkConnectionError.NoError;
    }

    protected bool IsConnected()
    {
        return IsConnected(m_LobbyPeer);
    }

    protected bool IsConnected(uLink.NetworkPeer peer)
    {
        // With the override at 5000, a peer on port 4520 counts as connected whatever its real
        // status.
        if ((sm_DebugPortCheckOverride > 0) && (peer.port < sm_DebugPortCheckOverride))
        {
            return true;
        }

        return m_P2P.GetStatus(peer) == NetworkStatus.Connected;
    }

    protected bool IsConnecting()
    {
        return m_P2P.GetStatus(m_LobbyPeer) == NetworkStatus.Connecting;
    }

    /// <summary>
    /// Closes every connected or connecting peer, not only the lobby; a failure on one is logged,
    /// makes the result false, and the loop goes on to the rest. Cached RPCs are cleared afterwards
    /// even when some closes failed.
    /// </summary>
    protected bool Disconnect()
    {
		bool result = true;
        var peers = m_P2P.allConnections;
        for (int idx = 0; idx < peers.Length; idx++)
        {
            KeyValuePair<NetworkPeer, uLink.NetworkStatus> peer = peers[idx];
            if (peer.Value == uLink.NetworkStatus.Connected || peer.Value == uLink.NetworkStatus.Connecting)
            {
                try {
					m_P2P.CloseConnection(peer.Key, true, 1000);
				}
				catch ( Exception e ) {
					Utilities.LogDateWarning("Unable to close connection for Peer (status " + m_P2P.GetStatus(peer.Key).ToString() + ") (" + peer.Key.endpoint.ToString() + "): " + e.ToString());
					result = false;
                }
            }
        }
        m_P2P.ClearCachedRPCs();
		return result;
    }

    protected bool Disconnect(uLink.NetworkPeer peer)
    {
		bool result = true;
        try {
			m_P2P.CloseConnection(peer, true, 1000);
		}
		catch ( Exception e ) {
			Utilities.LogDateWarning("Unable to close connection for Peer due to status " + m_P2P.GetStatus(peer).ToString() + " (" + peer.endpoint.ToString() + "): " + e.ToString());
			result = false;
        }

		return result;
    }

    protected bool IsDisconnected(uLink.NetworkPeer peer)
    {
         return m_P2P.GetStatus(peer) == uLink.NetworkStatus.Disconnected;
    }

    /// <summary>
    /// A true result only means uLink accepted the call without throwing, not that the lobby
    /// received it.
    /// </summary>
    protected bool RPCtoLobby(string rpcName, params object[] args)
    {
		bool result = true;
		try {
			m_P2P.RPC(rpcName, m_LobbyPeer, args);
		}
		catch ( Exception e ) {
			Utilities.LogDateWarning("Unable to RPC to lobby (status " + m_P2P.GetStatus(m_LobbyPeer).ToString() + ") (" + m_LobbyPeer.endpoint.ToString() + "): " + e.ToString());
			result = false;
        }
		return result;
    }

	protected bool RPCtoPeer(string rpcName, uLink.NetworkPeer peer, params object[] args)
	{
		bool result = true;
		try {
			m_P2P.RPC(rpcName, peer, args);
        }
		catch ( Exception e ) {
			Utilities.LogDateWarning("Unable to RPC to Peer due to status " + m_P2P.GetStatus(peer).ToString() + " (" + peer.endpoint.ToString() + "): " + e.ToString());
			result = false;
        }
		return result;
	}

    protected bool RPCtoPeer(string rpcName, IList<uLink.NetworkPeer> peers, params object[] args)
    {
		bool result = true;
		try {
			m_P2P.RPC(rpcName, peers, args);
        }
		catch ( Exception e ) {
			Utilities.LogDateWarning("Unable to RPC to Peer List: " + e.ToString());
			result = false;
        }
		return result;
    }

    protected  bool RPCtoAll(string rpcName, params object[] args)
    {
		bool result = true;
		try {
			m_P2P.RPC(rpcName, uLink.PeerMode.Unverified, args);
		}
		catch ( Exception e ) {
			Utilities.LogDateWarning("Unable to RPC to All: " + e.ToString());
			result = false;
        }
		return result;
    }

    /// <summary>
    /// The unassigned peer is the "no lobby" marker that m_LobbyPeer starts with and is reset to on
    /// disconnect.
    /// </summary>
    public static NetworkPeer NullPeer()
    {
        return uLink.NetworkPeer.unassigned;
    }
}
