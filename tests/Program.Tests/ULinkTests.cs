using UnityEngine;
using Xunit;
using static TestHarness;

/// <summary>The lobby's side of a lobby link: listens, remembers who joined and sends through the project's RPC helpers.</summary>
public class ULinkTestLobby : NetworkLobbyPeer
{
	public uLink.NetworkPeer m_Joined = uLink.NetworkPeer.unassigned;
	public string m_Host;
	public int m_Port;

	public void Listen(int port) { InitializeLobby(4, port); }
	public bool SendToPeer(string rpcName, uLink.NetworkPeer peer, params object[] args) { return RPCtoPeer(rpcName, peer, args); }
	public bool SendToLobby(string rpcName, params object[] args) { return RPCtoLobby(rpcName, args); }
	public int RetryAttempts { get { return m_RetryAttempts; } }
	void uLink_OnPeerConnected(uLink.NetworkPeer peer) { m_Joined = peer; }

	protected override bool ConnectToLobby()
	{
		return base.ConnectToLobby() && ConnectAsClient(m_Host, m_Port);
	}
	public void Connect(string host, int port) { m_Host = host; m_Port = port; ConnectToLobby(); }

	/// <summary>Another program's lobby, listening on the port, with its settings; the other program's zone loads must not unload it.</summary>
	public static T Open<T>(int port) where T : ULinkTestLobby
	{
		T lobby = new GameObject("Lobby").AddComponent<T>();
		lobby.gameObject.AddComponent<uLinkNetworkP2P>();
		lobby.m_Settings = lobby.gameObject.AddComponent<NetworkLobbySettings>();
		UnityEngine.Object.DontDestroyOnLoad(lobby.gameObject);
		lobby.Listen(port);
		return lobby;
	}
}

[Collection("Engine")]
public class ULinkTests
{
	static T MakePeer<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.AddComponent<uLinkNetworkP2P>();
		return go.AddComponent<T>();
	}

	[Fact]
	public void FailedLobbyConnectRetriesOnlyAsOftenAsAllowed()
	{
		ULinkTestLobby peer = MakePeer<ULinkTestLobby>("ULinkTestRetry");
		try
		{
			peer.m_ConnectRetries = 1;
			peer.m_RetryDelay = 0f;
			// Nothing listens on the port, so each attempt fails.
			peer.Connect("127.0.0.1", FreePort());
			StepUntil(() => peer.RetryAttempts == 1, 5);
			Assert.Equal(1, peer.RetryAttempts);
			// The retry fails too; with one retry allowed no further attempt is scheduled.
			StepUntil(() => false, 1);
			Assert.Equal(1, peer.RetryAttempts);
			// And with no lobby link the helpers report failure instead of throwing.
			Assert.False(peer.SendToLobby("ClientLogin", 1L));
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(peer.gameObject);
		}
	}
}
