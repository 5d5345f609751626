using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The lobby's end of a game server's lobby link: keeps what the server reports.</summary>
public class ServerJobsTestLobby : ULinkTestLobby
{
	public string m_LoginToken;
	public string m_AckZone;
	public byte[] Serialize(NetworkLobbyBase.ServerPlayerInfo[] list) { return SerializePlayerInfo(list); }
	[RPC] void ServerLogin(string token, string ip, int port, string level, int count, byte[] players) { m_LoginToken = token; }
	[RPC] void BeginMatchAck(string zone, int port) { m_AckZone = zone; }
}

/// <summary>
/// The dedicated game server's jobs: its start from the lobby (login, LoadZone, the zone's server, BeginMatch)
/// and what it does with the game clients that join it over uLink.
/// </summary>
[Collection("Engine")]
public class ServerJobsTests : IDisposable
{
	const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
	readonly string m_Dir = Path.Combine(Path.GetTempPath(), "serverjobs-" + Guid.NewGuid().ToString("N"));
	readonly string m_OldDataPath = System.Environment.GetEnvironmentVariable("UNITY_DATA_PATH");

	public ServerJobsTests()
	{
		EngineDriver.Reset();
		Directory.CreateDirectory(m_Dir);
		System.Environment.SetEnvironmentVariable("UNITY_DATA_PATH", m_Dir);
	}

	public void Dispose()
	{
		Application.logMessageReceived -= NetworkObject.HandleLog;
		EngineDriver.Reset();
		System.Environment.SetEnvironmentVariable("UNITY_DATA_PATH", m_OldDataPath);
		try { Directory.Delete(m_Dir, true); } catch (IOException) { }
	}

	static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	static bool StepUntil(Func<bool> done, double seconds = 10)
	{
		Stopwatch sw = Stopwatch.StartNew();
		while (!done())
		{
			if (sw.Elapsed.TotalSeconds > seconds) return false;
			EngineDriver.Step(0.02f);
			Thread.Sleep(2);
		}
		return true;
	}

	/// <summary>A game client's wire end: uLink's frames over TCP (the client and the server can't share the static uLink.Network in one process).</summary>
	class WireClient : IDisposable
	{
		static readonly Type s_Link = typeof(uLink.Network).Assembly.GetType("uLink.Link");
		static readonly MethodInfo s_Read = typeof(uLink.BitStream).GetMethod("ReadValue", Any);
		readonly TcpClient m_Tcp = new TcpClient();
		public readonly ConcurrentQueue<(string name, object[] args)> m_RPCs = new ConcurrentQueue<(string, object[])>();
		public volatile bool m_Closed;

		public WireClient(int port)
		{
			m_Tcp.Connect(IPAddress.Loopback, port);
			new Thread(() =>
			{
				try
				{
					BinaryReader r = new BinaryReader(m_Tcp.GetStream());
					while (true)
					{
						BinaryReader f = new BinaryReader(new MemoryStream(r.ReadBytes(r.ReadInt32())));
						List<object> v = new List<object>();
						while (f.BaseStream.Position < f.BaseStream.Length) v.Add(s_Read.Invoke(null, new object[] { f }));
						if ((int)v[0] == 2) m_RPCs.Enqueue(((string)v[5], (object[])v[6]));
					}
				}
				catch (Exception) { m_Closed = true; }
			}) { IsBackground = true }.Start();
		}

		public object[] Got(string name) { foreach (var rpc in m_RPCs) if (rpc.name == name) return rpc.args; return null; }

		public void RPC(uLink.NetworkViewID view, string name, params object[] args)
		{
			byte[] frame = (byte[])s_Link.GetMethod("Frame").Invoke(null, new object[] { new object[] { 2, view.id, 0, 0.0, -1, name, args } });
			NetworkStream s = m_Tcp.GetStream();
			s.Write(BitConverter.GetBytes(frame.Length), 0, 4);
			s.Write(frame, 0, frame.Length);
		}

		public void Dispose() { m_Tcp.Close(); }
	}

	static object[] Login(long uid, string token)
	{
		return new object[] { uid, 1L, token, "", 0, 0, -1, -1, -1, -1, PlatformExtraInfo.Platform.STANDALONE_WIN };
	}

	[Fact]
	public void LobbyStartsTheMatchAndTheServerAdmitsOnlyListedPlayers()
	{
		int lobbyPort = FreePort(), gamePort = FreePort();
		File.WriteAllLines(Path.Combine(m_Dir, "serverconfig.txt"), new[] { "Lobby=true", "LobbyIP=127.0.0.1", "LobbyPort=" + lobbyPort, "Watchdog=false", "UseULinkFrameRateFix=false" });
		ServerJobsTestLobby lobby = new GameObject("Lobby").AddComponent<ServerJobsTestLobby>();
		lobby.gameObject.AddComponent<uLinkNetworkP2P>();
		lobby.m_Settings = lobby.gameObject.AddComponent<NetworkLobbySettings>();
		UnityEngine.Object.DontDestroyOnLoad(lobby.gameObject); // the lobby is another program: the zone load must not unload it
		lobby.Listen(lobbyPort);

		// The server's first scene, as the host builds it; a loaded zone gets its NetworkObject.
		EngineDriver.BuildScene(gos =>
		{
			gos[0].GetComponent<NetworkLobby_Server>().m_Settings = gos[0].GetComponent<NetworkLobbySettings>();
			gos[0].GetComponent<NetworkLobby_Server>().m_AutoConnect = true;
			gos[0].GetComponent<NetworkLobby_Server>().m_ServerToken = "server-secret";
		}, ("NetworkLobby", new[] { typeof(uLinkNetworkP2P), typeof(NetworkLobbySettings), typeof(NetworkLobby_Server) }), ("ServerSelectZone", new[] { typeof(ServerSelectZone) }));
		NetworkObject server = null;
		EngineDriver.LevelLoaded = level => EngineDriver.BuildScene(gos =>
		{
			server = gos[0].GetComponent<NetworkObject>();
			server.m_PrefabList = new GameObject[0];
			server.m_ConnectPort = gamePort;
		}, ("NetworkObject", new[] { typeof(uLink.NetworkView), typeof(NetworkObject) }));

		// The lobby checks the version; the server logs in with its token.
		Assert.True(StepUntil(() => lobby.m_Joined != uLink.NetworkPeer.unassigned), "the server did not connect to the lobby");
		lobby.SendToPeer("VersionCheck", lobby.m_Joined, lobby.m_Settings.m_LobbyVersion);
		Assert.True(StepUntil(() => lobby.m_LoginToken != null), "no ServerLogin");
		Assert.Equal("server-secret", lobby.m_LoginToken);

		// LoadZone: the zone loads and its NetworkObject starts the uLink server.
		lobby.SendToPeer("LoadZone", lobby.m_Joined, "Zone-MOBA");
		Assert.True(StepUntil(() => uLink.Network.isServer), "the zone's server did not start");
		Assert.Equal("Zone-MOBA", Application.loadedLevelName);
		Assert.Equal(gamePort, uLink.Network.listenPort);

		// BeginMatch: the player list reaches the zone and the lobby gets its ack.
		NetworkLobbyBase.ServerPlayerInfo[] players = { new NetworkLobbyBase.ServerPlayerInfo { Uid = 7, Token = "token-7", Username = "Seven", Team = 1 } };
		lobby.SendToPeer("BeginMatch", lobby.m_Joined, players.Length, lobby.Serialize(players), NetworkLobbyBase.MatchTypes.PVP);
		Assert.True(StepUntil(() => lobby.m_AckZone != null), "no BeginMatchAck");
		Assert.Equal("Zone-MOBA", lobby.m_AckZone);

		uLink.NetworkViewID view = server.networkView.viewID;
		using (WireClient listed = new WireClient(gamePort))
		using (WireClient stranger = new WireClient(gamePort))
		{
			// Each client is asked for its version first.
			Assert.True(StepUntil(() => listed.Got("RPCCheckVersionNumber") != null && stranger.Got("RPCCheckVersionNumber") != null));
			Assert.Equal("1.0.1.11.c", listed.Got("RPCCheckVersionNumber")[0]);

			stranger.RPC(view, "RPCClientLogin", Login(7, "stolen-token"));
			listed.RPC(view, "RPCClientLogin", Login(7, "token-7"));
			Assert.True(StepUntil(() => stranger.m_Closed && listed.Got("RPCMatch") != null), "the wrong token was not closed or the listed one not admitted");
			Assert.False(listed.m_Closed);
		}
	}
}
