// Stand-in for uLink's Network (client/server): InitializeServer listens on TCP, Connect joins it,
// the uLink_On* callbacks, RPC routing between server and clients, Network.Instantiate/Destroy
// with view IDs, buffered instantiates for late joiners, and the server's clock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace uLink
{
	public static class Network
	{
		// Frame kinds
		const int c_Welcome = 1, c_RPC = 2, c_Instantiate = 3, c_Destroy = 4;
		// RPC targets other than a player id
		const int c_ToServer = -1, c_ToOthers = -2;

		public static readonly NetworkConfig config = new NetworkConfig();
		public static readonly NetworkEmulation emulation = new NetworkEmulation();
		public static float sendRate = 15;
		public static float trackRate;
		public static bool isAuthoritativeServer = true;
		public static bool isMessageQueueRunning = true;
		public static string licenseKey;

		static NetworkStatus s_Status = NetworkStatus.Disconnected;
		static NetworkPeerType s_PeerType = NetworkPeerType.Disconnected;
		static NetworkPlayer s_Player = NetworkPlayer.unassigned;
		static TcpListener s_Listener;
		static int s_ListenPort;
		static int s_MaxConnections;
		static int s_NextPlayer = 2;
		static int s_NextViewID = 1;
		static Link s_ServerLink;
		static readonly Dictionary<NetworkPlayer, Link> s_Clients = new Dictionary<NetworkPlayer, Link>();
		static readonly Dictionary<int, byte[]> s_Buffered = new Dictionary<int, byte[]>();
		static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();

		public static NetworkStatus status { get { return s_Status; } }
		public static NetworkPeerType peerType { get { return s_PeerType; } }
		public static bool isServer { get { return s_PeerType == NetworkPeerType.Server; } }
		public static bool isServerOrCellServer { get { return isServer; } }
		public static bool isClient { get { return s_PeerType == NetworkPeerType.Client; } }
		public static NetworkPlayer player { get { return s_Player; } }
		public static int listenPort { get { return s_ListenPort; } }

		public static NetworkPlayer[] connections
		{
			get
			{
				if (isClient) return s_Status == NetworkStatus.Connected ? new[] { NetworkPlayer.server } : new NetworkPlayer[0];
				return new List<NetworkPlayer>(s_Clients.Keys).ToArray();
			}
		}

		public static NetworkView[] networkViews { get { return NetworkView.All(); } }

		#region server

		/// <summary>
		/// useNat is ignored. The server listens on TCP, where uLink's server uses UDP.
		/// </summary>
		public static NetworkConnectionError InitializeServer(int maxConnections, int listenPort, int listenPortEnd, bool useNat)
		{
			if (s_PeerType != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToServer;
			Pump.Ensure();
			for (int port = listenPort; port <= Math.Max(listenPort, listenPortEnd); port++)
			{
				try { s_Listener = Link.Listen(port, OnPlayerArrived); s_ListenPort = port; break; }
				catch (SocketException) { }
			}
			if (s_Listener == null) return NetworkConnectionError.CreateSocketOrThreadFailure;
			s_MaxConnections = maxConnections;
			s_PeerType = NetworkPeerType.Server;
			s_Status = NetworkStatus.Connected;
			s_Player = NetworkPlayer.server;
			NetworkTime.s_Offset = 0;
			Pump.Post(() => Pump.Broadcast("uLink_OnServerInitialized"));
			return NetworkConnectionError.NoError;
		}


		/// <summary>A cell server serves behind a cell proxy that this stand-in does not have.</summary>
		public static NetworkConnectionError InitializeCellServer(int maxConnections, string ip, int port)
		{
			return NetworkConnectionError.IncorrectParameters;
		}

		static void OnPlayerArrived(Link link)
		{
			if (!isServer || s_Clients.Count >= s_MaxConnections) { link.Close(); return; }
			NetworkPlayer p = new NetworkPlayer(s_NextPlayer++);
			s_Clients[p] = link;
			link.gated = true;
			link.onFrame = r => OnServerFrame(p, r);
			link.onClosed = () => DropPlayer(p);
			link.Start();
			link.Send(Link.Frame(c_Welcome, p.id, NetworkTime.serverTime));
			foreach (byte[] inst in s_Buffered.Values) link.Send(inst);
			Pump.Broadcast("uLink_OnPlayerConnected", p);
		}

		static void DropPlayer(NetworkPlayer p)
		{
			if (!s_Clients.Remove(p)) return;
			Pump.Broadcast("uLink_OnPlayerDisconnected", p);
		}

		/// <summary>
		/// sendDisconnectionNotification is ignored here; the link is just closed.
		/// </summary>
		public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
		{
			Link link;
			if (isServer && s_Clients.TryGetValue(target, out link)) { link.Close(); DropPlayer(target); }
			else if (isClient && target == NetworkPlayer.server) Disconnect();
		}


		#endregion

		#region client

		/// <summary>
		/// loginData is ignored here, unlike uLink, which sends it to the server for approval. Any
		/// client is let in while there is room.
		/// </summary>
		public static NetworkConnectionError Connect(string host, int remotePort, params object[] loginData)
		{
			if (s_PeerType != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToServer;
			if (string.IsNullOrEmpty(host)) return NetworkConnectionError.EmptyConnectTarget;
			Pump.Ensure();
			s_PeerType = NetworkPeerType.Client;
			s_Status = NetworkStatus.Connecting;
			Link.Connect(host, remotePort, (link, error) =>
			{
				if (s_Status != NetworkStatus.Connecting) { if (link != null) link.Close(); return; }
				if (link == null)
				{
					Reset();
					Pump.Broadcast("uLink_OnFailedToConnect", error);
					return;
				}
				s_ServerLink = link;
				link.gated = true;
				link.onFrame = r => { if (s_ServerLink == link) OnClientFrame(r); };
				link.onClosed = () => { if (s_ServerLink == link) LoseServer(NetworkDisconnection.LostConnection); };
				link.Start();
			});
			return NetworkConnectionError.NoError;
		}

		public static void Disconnect() { Disconnect(0); }

		/// <summary>
		/// timeout is ignored here; links close at once.
		/// </summary>
		public static void Disconnect(int timeout)
		{
			if (isServer)
			{
				foreach (Link l in s_Clients.Values) l.Close();
				s_Clients.Clear();
				s_Listener.Stop();
				s_Listener = null;
				DestroyNetworkObjects();
				Reset();
				Pump.Broadcast("uLink_OnServerUninitialized");
			}
			else if (isClient)
			{
				bool wasConnected = s_Status == NetworkStatus.Connected;
				if (s_ServerLink != null) s_ServerLink.Close();
				if (wasConnected) LoseServer(NetworkDisconnection.Disconnected);
				else Reset();
			}
		}

		static void LoseServer(NetworkDisconnection why)
		{
			DestroyNetworkObjects();
			Reset();
			Pump.Broadcast("uLink_OnDisconnectedFromServer", why);
		}

		static void Reset()
		{
			s_ServerLink = null;
			s_Status = NetworkStatus.Disconnected;
			s_PeerType = NetworkPeerType.Disconnected;
			s_Player = NetworkPlayer.unassigned;
			s_ListenPort = 0;
			s_Buffered.Clear();
		}

		static void DestroyNetworkObjects()
		{
			foreach (NetworkView v in NetworkView.All())
				if (v.m_Instantiated) UnityEngine.Object.Destroy(v.gameObject);
		}

		#endregion

		#region frames

		static void OnClientFrame(BinaryReader r)
		{
			int kind = Link.Read<int>(r);
			if (kind == c_Welcome)
			{
				s_Player = new NetworkPlayer(Link.Read<int>(r));
				NetworkTime.s_Offset = Link.Read<double>(r) - NetworkTime.localTime;
				s_Status = NetworkStatus.Connected;
				Pump.Broadcast("uLink_OnConnectedToServer");
			}
			else if (kind == c_RPC)
			{
				int view = Link.Read<int>(r), sender = Link.Read<int>(r);
				double sent = Link.Read<double>(r);
				Link.Read<int>(r);
				RunRPC(view, new NetworkPlayer(sender), sent, Link.Read<string>(r), Link.Read<object[]>(r));
			}
			else if (kind == c_Instantiate) RunInstantiate(r);
			else if (kind == c_Destroy) RunDestroy(Link.Read<int>(r));
		}

		static void OnServerFrame(NetworkPlayer from, BinaryReader r)
		{
			if (!s_Clients.ContainsKey(from)) return;
			int kind = Link.Read<int>(r);
			if (kind == c_RPC)
			{
				int view = Link.Read<int>(r);
				Link.Read<int>(r);
				double sent = Link.Read<double>(r);
				int target = Link.Read<int>(r);
				string name = Link.Read<string>(r);
				object[] args = Link.Read<object[]>(r);
				if (target == c_ToOthers)
					foreach (KeyValuePair<NetworkPlayer, Link> c in s_Clients)
						if (c.Key != from) c.Value.Send(Link.Frame(c_RPC, view, from.id, sent, target, name, args));
				if (target == c_ToServer || target == c_ToOthers || target == NetworkPlayer.server.id) RunRPC(view, from, sent, name, args);
				else if (target > 0) SendTo(new NetworkPlayer(target), Link.Frame(c_RPC, view, from.id, sent, target, name, args));
			}
			else if (kind == c_Instantiate)
			{
				byte[] frame = ((MemoryStream)r.BaseStream).ToArray();
				NetworkView v = RunInstantiate(r);
				if (v == null) return;
				s_Buffered[v.viewID.id] = frame;
				foreach (KeyValuePair<NetworkPlayer, Link> c in s_Clients)
					if (c.Key != from) c.Value.Send(frame);
			}
			else if (kind == c_Destroy)
			{
				int id = Link.Read<int>(r);
				Destroy(new NetworkViewID(id));
			}
		}

		static void SendTo(NetworkPlayer p, byte[] frame)
		{
			Link link;
			if (isServer && s_Clients.TryGetValue(p, out link)) link.Send(frame);
			else if (isClient && s_ServerLink != null) s_ServerLink.Send(frame);
		}

		static void SendToAll(byte[] frame)
		{
			if (isServer) foreach (Link l in s_Clients.Values) l.Send(frame);
			else if (s_ServerLink != null) s_ServerLink.Send(frame);
		}

		static void RunRPC(int view, NetworkPlayer sender, double sent, string name, object[] args)
		{
			NetworkView v = NetworkView.Find(new NetworkViewID(view));
			if (v == null) { Debug.LogWarning("uLink: RPC " + name + " for unknown " + new NetworkViewID(view)); return; }
			Pump.CallRPC(v.gameObject, name, args ?? new object[0], new NetworkMessageInfo(sender, v, sent));
		}

		/// <summary>Sends an RPC of a view: runs it here when this side is a target, and routes the rest
		/// through the server.</summary>
		internal static void SendRPC(NetworkView view, string name, RPCMode mode, NetworkPlayer target, bool toPlayer, object[] args)
		{
			int to = toPlayer ? target.id : mode == RPCMode.Server ? c_ToServer : c_ToOthers;
			bool here = toPlayer ? target == s_Player : mode == RPCMode.All || (mode == RPCMode.Server && isServer);
			double now = NetworkTime.serverTime;
			if (here) RunRPC(view.viewID.id, s_Player, now, name, args);
			if (s_Status != NetworkStatus.Connected || (toPlayer && target == s_Player) || (isServer && to == c_ToServer)) return;
			byte[] frame = Link.Frame(c_RPC, view.viewID.id, s_Player.id, now, to, name, args);
			if (isServer && toPlayer) SendTo(target, frame);
			else SendToAll(frame);
		}

		#endregion

		#region objects

		public static NetworkViewID AllocateViewID()
		{
			// Each player allocates in its own range, so ids never collide.
			return new NetworkViewID(Math.Max(1, s_Player.id) * 1000000 + s_NextViewID++);
		}

		public static GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation, int group, params object[] initialData)
		{
			return (GameObject)Instantiate((UnityEngine.Object)prefab, position, rotation, group, initialData);
		}

		public static UnityEngine.Object Instantiate(UnityEngine.Object prefab, Vector3 position, Quaternion rotation, int group, params object[] initialData)
		{
			GameObject go = prefab is Component ? ((Component)prefab).gameObject : (GameObject)prefab;
			s_Prefabs[go.name] = go;
			BitStream data = new BitStream(true);
			foreach (object o in initialData) data.WriteObject(o);
			byte[] frame = Link.Frame(c_Instantiate, AllocateViewID().id, s_Player.id, go.name, position, rotation, data._data ?? new byte[0]);
			NetworkView v = RunInstantiate(new BinaryReader(new MemoryStream(frame)));
			if (isServer) s_Buffered[v.viewID.id] = frame;
			SendToAll(frame);
			return prefab is Component ? (UnityEngine.Object)v.GetComponent(prefab.GetType()) : v.gameObject;
		}

		/// <summary>Called with explicit type arguments; prefab is not typed T, so plain calls pick the overloads above.</summary>
		public static T Instantiate<T, D>(UnityEngine.Object prefab, Vector3 position, Quaternion rotation, NetworkGroup group, D initialData) where T : UnityEngine.Object
		{
			return (T)Instantiate((UnityEngine.Object)prefab, position, rotation, (int)group, new object[] { initialData });
		}

		static NetworkView RunInstantiate(BinaryReader r)
		{
			r.BaseStream.Position = 0;
			Link.Read<int>(r);
			int view = Link.Read<int>(r), owner = Link.Read<int>(r);
			string prefabName = Link.Read<string>(r);
			Vector3 pos = Link.Read<Vector3>(r);
			Quaternion rot = Link.Read<Quaternion>(r);
			byte[] data = Link.Read<byte[]>(r);
			GameObject prefab;
			if (!s_Prefabs.TryGetValue(prefabName, out prefab)) prefab = Resources.Load(prefabName) as GameObject;
			if (prefab == null) { Debug.LogError("uLink: no prefab named " + prefabName + " to instantiate"); return null; }
			GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab, pos, rot);
			NetworkView v = go.GetComponent<NetworkView>() ?? go.AddComponent<NetworkView>();
			v.m_Instantiated = true;
			v.owner = new NetworkPlayer(owner);
			v.viewID = new NetworkViewID(view);
			v.initialData = new BitStream(data, 0, data.Length * 8, false, false);
			Pump.Send(go, "uLink_OnNetworkInstantiate", new NetworkMessageInfo(new NetworkPlayer(owner), v, NetworkTime.serverTime));
			return v;
		}

		public static void Destroy(GameObject go)
		{
			NetworkView v = go == null ? null : go.GetComponent<NetworkView>();
			if (v != null && v.viewID != NetworkViewID.unassigned) Destroy(v.viewID);
			else if (go != null) UnityEngine.Object.Destroy(go);
		}

		public static void Destroy(NetworkViewID viewID)
		{
			RunDestroy(viewID.id);
			s_Buffered.Remove(viewID.id);
			if (s_Status == NetworkStatus.Connected) SendToAll(Link.Frame(c_Destroy, viewID.id));
		}

		static void RunDestroy(int view)
		{
			NetworkView v = NetworkView.Find(new NetworkViewID(view));
			if (v != null) { v.viewID = NetworkViewID.unassigned; UnityEngine.Object.Destroy(v.gameObject); }
		}

		public static void DestroyPlayerObjects(NetworkPlayer owner)
		{
			foreach (NetworkView v in NetworkView.All())
				if (v.owner == owner && v.m_Instantiated) Destroy(v.viewID);
		}

		/// <summary>RPCs are not buffered here, so there is nothing to remove.</summary>
		public static void RemoveRPCs(NetworkPlayer owner) { }

		#endregion

		internal static bool IsConnected(NetworkPlayer p)
		{
			return isServer ? s_Clients.ContainsKey(p) || p == s_Player : s_Status == NetworkStatus.Connected && (p == s_Player || p == NetworkPlayer.server);
		}

		internal static IPEndPoint EndPointOf(NetworkPlayer p)
		{
			Link link;
			if (isServer && s_Clients.TryGetValue(p, out link)) return link.remote;
			if (isClient && p == NetworkPlayer.server && s_ServerLink != null) return s_ServerLink.remote;
			return null;
		}

		/// <summary>Loopback links have no measurable round trip.</summary>
		public static int GetAveragePing(NetworkPlayer p) { return IsConnected(p) ? 0 : -1; }
	}
}
