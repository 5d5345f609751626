/*
 * Adds the lobby connection lifecycle on top of the base class. Enabling registers Messenger
 * listeners on this GameObject for status queries and connect requests; disabling removes them and
 * drops any live or pending connection. uLink callbacks match each peer against m_LobbyPeer,
 * update it and call overridable OnLobby hooks. A failed connect counts an attempt and, within the
 * limit, waits in real time and calls ConnectToLobby again. ConnectToLobby here only refuses when
 * already connected or connecting and starts nothing itself, so connecting comes from an override
 * using ConnectAsClient or ConnectAsServer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using uLink;

public class NetworkLobbyPeer : NetworkLobbyBase
{
    public bool m_AutoConnect = false;
    /// <summary>
    /// A negative value retries without limit; 0 disables retries.
    /// </summary>
    public int m_ConnectRetries = 10;
    public float m_RetryDelay = 1f; //seconds
    protected int m_RetryAttempts = 0;
    
    virtual protected void OnEnable()
    {
        Messenger<bool>.AddListener(gameObject, MsgKeys.IsConnectedToLobby, OnIsConnectedToLobby);
        Messenger.AddListener(gameObject, MsgKeys.RequestConnectToLobby, OnRequestConnectToLobby);
    }

    virtual protected void OnDisable()
    {
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.IsConnectedToLobby, OnIsConnectedToLobby);
        Messenger.RemoveListener(gameObject, MsgKeys.RequestConnectToLobby, OnRequestConnectToLobby);

        // Disconnect closes every connected or connecting peer, not only the lobby.
        if ( (IsConnected() || IsConnecting()) )
		{
			Disconnect();
		}
    }

    virtual protected void Start()
    {
        if (m_AutoConnect)
        {
            ConnectToLobby();
        }
    }

    private void uLink_OnPeerConnected(NetworkPeer peer)
    {
        // Peers are matched with Equals; an endpoint mismatch is only logged and the incoming
        // instance still replaces the stored one. Any other peer is logged and ignored.
        if (NetworkLobbyBase.NullPeer() != m_LobbyPeer && peer.Equals(m_LobbyPeer))
        {
            if (peer.endpoint != m_LobbyPeer.endpoint)
            {
                Utilities.LogDateWarning("Got Mismatched Endpoints: " + peer.endpoint.ToString() + " (" + ((NetworkLobbyBase.NullPeer() != m_LobbyPeer) ? m_LobbyPeer.endpoint.ToString() : "null") + ")");
            }
            m_LobbyPeer = peer;
            OnLobbyConnected();
        }
        else
        {
            Utilities.LogDateWarning("Got Unknown Peer Connect: " + peer.endpoint.ToString() + " (" + ((NetworkLobbyBase.NullPeer() != m_LobbyPeer) ? m_LobbyPeer.endpoint.ToString() : "null") + ")");
        }
    }

    private void uLink_OnPeerDisconnected(NetworkPeer peer)
    {
        if (NetworkLobbyBase.NullPeer() != m_LobbyPeer && peer.Equals(m_LobbyPeer))
        {
            if (peer.endpoint != m_LobbyPeer.endpoint)
            {
                Utilities.LogDateWarning("Got Mismatched Endpoints: " + peer.endpoint.ToString() + " (" + ((NetworkLobbyBase.NullPeer() != m_LobbyPeer) ? m_LobbyPeer.endpoint.ToString() : "null") + ")");
            }
            // Resetting to the unassigned peer makes later lobby checks report disconnected; no
            // retry is started here, since only failed connects retry.
            m_LobbyPeer = NetworkLobbyBase.NullPeer();
            OnLobbyDisconnected();
        }
        else
        {
            Utilities.LogDateWarning("Got Unknown Peer Disconnect: " + peer.endpoint.ToString() + " (" + ((NetworkLobbyBase.NullPeer() != m_LobbyPeer) ? m_LobbyPeer.endpoint.ToString() : "null") + ")");
        }
    }

    private void uLink_OnFailedToConnectToPeer(uLink.NetworkConnectionError error)
    {
        OnLobbyFailedToConnect(error);
    }

    protected virtual void OnLobbyConnected()
    {
        Utilities.LogDate("Connected To Lobby");
        // A successful connect restores the full retry allowance for the next run of failures.
        m_RetryAttempts = 0;
    }

    protected virtual void OnLobbyDisconnected()
    {
        Utilities.LogDate("Disconnected From Lobby");
    }

    protected virtual void OnLobbyFailedToConnect(uLink.NetworkConnectionError error)
    {
        Utilities.LogDateError("Could not connect to Lobby: " + error.ToString());
        CheckRetryConnect();
    }

    protected virtual bool ConnectToLobby()
    {
        if (IsConnected() || IsConnecting())
        {
            Utilities.LogDate("Already Connected To Lobby - ignoring subsequent connect request");
            return false;
        }

        return true;
    }

    protected virtual  bool GetIsConnectedToLobby()
    {
        return IsConnected();
    }

    protected bool CheckRetryConnect()
    {
		//inf or exceed max retry attempts
        if ((m_RetryAttempts < m_ConnectRetries) || (m_ConnectRetries < 0))
        {
            m_RetryAttempts++;
            StartCoroutine(ReconnectToLobby(m_RetryDelay));
            return true;
        }
        return false;
    }

    IEnumerator ReconnectToLobby(float time)
    {
        var currentTime = Time.realtimeSinceStartup;
        // Real time is used, so Time.timeScale does not stretch the delay; the loop checks once
        // per frame.
        while((Time.realtimeSinceStartup - currentTime) < time)
        {
            yield return null;
        }

        // The result is ignored; a failure reported through OnLobbyFailedToConnect schedules the
        // next attempt.
        ConnectToLobby();
    }

    protected bool ConnectAsClient(string IP, int port)
    {
        Utilities.LogDate("Connecting to Lobby: " + IP + ":" + port.ToString());
        uLink.NetworkConnectionError err = ConnectToLobbyAsClient(IP, port);
        if (uLink.NetworkConnectionError.NoError != err)
        {
            OnLobbyFailedToConnect(err);
            return false;
        }

        return true;
    }

    protected bool ConnectAsServer(string IP, int port)
    {
        Utilities.LogDate("Connecting To Lobby: " + IP + ":" + port.ToString());
        uLink.NetworkConnectionError err = ConnectToLobbyAsServer(IP, port);
        if (uLink.NetworkConnectionError.NoError != err)
        {
            OnLobbyFailedToConnect(err);
            return false;
        }

        return true;
    }

    protected void OnIsConnectedToLobby(ref bool isConnected)
    {
        // Messenger passes the bool by reference, so the answer is written into the caller's
        // variable.
        isConnected = GetIsConnectedToLobby();
    }

    protected void OnRequestConnectToLobby()
    {
        ConnectToLobby();
    }
}
