// Stand-in for uLink's NetworkP2P: a component that listens on listenPort and links to peers over
// TCP, reports uLink_OnPeerConnected/Disconnected and uLink_OnFailedToConnectToPeer to its
// GameObject, and runs peers' RPCs on its GameObject's [RPC] methods.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using UnityEngine;

namespace uLink
{
	public class NetworkP2P : UnityEngine.MonoBehaviour
	{
		public class Config { public float timeoutDelay = 30f; }

		public int maxConnections = 64;
		public readonly Config config = new Config();
		int m_ListenPort;
		TcpListener m_Listener;
		readonly Dictionary<NetworkPeer, Link> m_Links = new Dictionary<NetworkPeer, Link>();
		readonly HashSet<NetworkPeer> m_Connecting = new HashSet<NetworkPeer>();

		/// <summary>Setting a port starts listening on it (0 stops).</summary>
		public int listenPort
		{
			get { return m_ListenPort; }
			set
			{
				if (value == m_ListenPort && m_Listener != null) return;
				StopListening();
				m_ListenPort = value;
				if (value <= 0) return;
				Pump.Ensure();
				try { m_Listener = Link.Listen(value, OnAccepted); }
				catch (SocketException e) { Debug.LogError("uLink P2P: cannot listen on " + value + ": " + e.Message); }
			}
		}

		void StopListening()
		{
			if (m_Listener != null) m_Listener.Stop();
			m_Listener = null;
		}

		void OnAccepted(Link link)
		{
			if (this == null || m_Links.Count >= maxConnections) { link.Close(); return; }
			Add(new NetworkPeer(link.remote.Address.ToString(), link.remote.Port), link);
		}

		void Add(NetworkPeer peer, Link link)
		{
			m_Links[peer] = link;
			link.onFrame = r => OnFrame(peer, r);
			link.onClosed = () => Drop(peer, link);
			link.Start();
			Pump.Send(gameObject, "uLink_OnPeerConnected", peer);
		}

		void Drop(NetworkPeer peer, Link link)
		{
			Link known;
			if (!m_Links.TryGetValue(peer, out known) || known != link) return;
			m_Links.Remove(peer);
			if (this != null) Pump.Send(gameObject, "uLink_OnPeerDisconnected", peer);
		}

		public void Connect(NetworkPeer peer)
		{
			if (GetStatus(peer) != NetworkStatus.Disconnected) return;
			Pump.Ensure();
			m_Connecting.Add(peer);
			Link.Connect(peer.ipAddress, peer.port, (link, error) =>
			{
				bool wanted = m_Connecting.Remove(peer) && this != null;
				if (link != null && wanted) Add(peer, link);
				else if (link != null) link.Close();
				else if (wanted) Pump.Send(gameObject, "uLink_OnFailedToConnectToPeer", error);
			});
		}

		public NetworkStatus GetStatus(NetworkPeer peer)
		{
			Link link;
			if (m_Links.TryGetValue(peer, out link) && !link.closed) return NetworkStatus.Connected;
			return m_Connecting.Contains(peer) ? NetworkStatus.Connecting : NetworkStatus.Disconnected;
		}

		public KeyValuePair<NetworkPeer, NetworkStatus>[] allConnections
		{
			get
			{
				List<KeyValuePair<NetworkPeer, NetworkStatus>> all = new List<KeyValuePair<NetworkPeer, NetworkStatus>>();
				foreach (NetworkPeer p in m_Links.Keys) all.Add(new KeyValuePair<NetworkPeer, NetworkStatus>(p, GetStatus(p)));
				foreach (NetworkPeer p in m_Connecting) all.Add(new KeyValuePair<NetworkPeer, NetworkStatus>(p, NetworkStatus.Connecting));
				return all.ToArray();
			}
		}

		/// <summary>
		/// Both the notification flag and the timeout are ignored in this stub: the link is closed
		/// at once and the peer is dropped, where uLink would honor them.
		/// </summary>
		public void CloseConnection(NetworkPeer peer, bool sendDisconnectionNotification, int timeout)
		{
			Link link;
			m_Connecting.Remove(peer);
			if (!m_Links.TryGetValue(peer, out link)) return;
			link.Close();
			Drop(peer, link);
		}

		/// <summary>RPCs are not buffered here, so there is nothing to clear.</summary>
		public void ClearCachedRPCs() { }

		public void RPC(string rpcName, NetworkPeer target, params object[] args)
		{
			Link link;
			if (!m_Links.TryGetValue(target, out link) || link.closed)
				throw new InvalidOperationException("uLink P2P: not connected to " + target);
			link.Send(Link.Frame(rpcName, args));
		}

		public void RPC(string rpcName, IList<NetworkPeer> targets, params object[] args)
		{
			byte[] frame = Link.Frame(rpcName, args);
			Link link;
			foreach (NetworkPeer p in targets)
				if (m_Links.TryGetValue(p, out link)) link.Send(frame);
		}

		public void RPC(string rpcName, PeerMode mode, params object[] args)
		{
			RPC(rpcName, new List<NetworkPeer>(m_Links.Keys), args);
		}

		void OnFrame(NetworkPeer peer, BinaryReader r)
		{
			if (this == null) return;
			string name = Link.Read<string>(r);
			object[] args = Link.Read<object[]>(r) ?? new object[0];
			Pump.CallRPC(gameObject, name, args, new NetworkP2PMessageInfo(peer, this));
		}

		void OnDestroy()
		{
			StopListening();
			foreach (Link l in m_Links.Values) l.Close();
			m_Links.Clear();
			m_Connecting.Clear();
		}
	}
}
