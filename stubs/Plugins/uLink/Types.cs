// Stand-in for uLink's small value types, enums, message infos, settings and the global-namespace
// components (uLinkNetworkView, uLinkNetworkP2P, uLinkTargetFrameRateFix).
using System;
using System.Net;
using UnityEngine;

namespace uLink
{
	public enum NetworkStatus { Disconnected, Connecting, Connected }
	public enum NetworkPeerType { Disconnected, Server, Client }
	public enum RPCMode { Server, Others, All }
	public enum PeerMode { Unverified }
	public enum NetworkGroup { }
	public enum NetworkDisconnection { Disconnected, LostConnection }
	public enum NetworkConnectionError
	{
		NoError, ConnectionFailed, AlreadyConnectedToServer, AlreadyConnectedToAnotherServer, CreateSocketOrThreadFailure,
		IncorrectParameters, EmptyConnectTarget, ErrorUnableToResolveHost, ConnectionTimeout, IncompatibleVersions,
		TooManyConnectedPlayers, LimitedPlayers, InvalidPassword, ServerFull
	}
	public enum NetworkLogLevel : byte { Off, Error, Warning, Info, Debug }
	[Flags] public enum NetworkLogFlags { None = 0, All = -1 }
	public enum NetworkTimeMeasurementFunction { BuiltIn, DeltaTime, uLinkMonotonicTime }

	public struct NetworkViewID : IEquatable<NetworkViewID>
	{
		public readonly int id;
		public NetworkViewID(int id) { this.id = id; }
		public static readonly NetworkViewID unassigned = new NetworkViewID(0);
		public bool Equals(NetworkViewID o) { return id == o.id; }
		public override bool Equals(object o) { return o is NetworkViewID && Equals((NetworkViewID)o); }
		public override int GetHashCode() { return id; }
		public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.id == b.id; }
		public static bool operator !=(NetworkViewID a, NetworkViewID b) { return a.id != b.id; }
		public override string ToString() { return id == 0 ? "ViewID unassigned" : "ViewID " + id; }
	}

	/// <summary>A connected program: id 1 is the server, clients count up from 2, 0 is unassigned.</summary>
	public struct NetworkPlayer : IEquatable<NetworkPlayer>
	{
		public readonly int id;
		public NetworkPlayer(int id) { this.id = id; }
		public static readonly NetworkPlayer unassigned = new NetworkPlayer(0);
		public static readonly NetworkPlayer server = new NetworkPlayer(1);
		public bool isConnected { get { return Network.IsConnected(this); } }
		public string ipAddress { get { IPEndPoint ep = Network.EndPointOf(this); return ep != null ? ep.Address.ToString() : ""; } }
		public int port { get { IPEndPoint ep = Network.EndPointOf(this); return ep != null ? ep.Port : 0; } }
		public int averagePing { get { return Network.GetAveragePing(this); } }
		/// <summary>
		/// Gives the average ping, unlike uLink, whose lastPing is the most recent measurement.
		/// </summary>
		public int lastPing { get { return Network.GetAveragePing(this); } }
		public bool Equals(NetworkPlayer o) { return id == o.id; }
		public override bool Equals(object o) { return o is NetworkPlayer && Equals((NetworkPlayer)o); }
		public override int GetHashCode() { return id; }
		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.id == b.id; }
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.id != b.id; }
		public override string ToString() { return id.ToString(); }
	}

	/// <summary>Carries a NetworkPlayer by reference-type box (a Messenger payload).</summary>
	public class NetworkPlayerWrapper
	{
		public NetworkPlayer np;
		public NetworkPlayerWrapper(ref NetworkPlayer player) { np = player; }
	}

	public class NetworkEndPoint
	{
		public readonly string ipAddress;
		public readonly int port;
		public NetworkEndPoint(string ipAddress, int port) { this.ipAddress = ipAddress; this.port = port; }
		public override string ToString() { return ipAddress + ":" + port; }
		public static explicit operator string(NetworkEndPoint ep) { return ep == null ? null : ep.ToString(); }
		public override bool Equals(object o) { NetworkEndPoint e = o as NetworkEndPoint; return (object)e != null && e.ipAddress == ipAddress && e.port == port; }
		public override int GetHashCode() { return (ipAddress ?? "").GetHashCode() ^ port; }
		public static bool operator ==(NetworkEndPoint a, NetworkEndPoint b) { return ReferenceEquals(a, b) || ((object)a != null && a.Equals(b)); }
		public static bool operator !=(NetworkEndPoint a, NetworkEndPoint b) { return !(a == b); }
	}

	/// <summary>A P2P link's far end, known by address and port.</summary>
	public struct NetworkPeer : IEquatable<NetworkPeer>
	{
		public readonly string ipAddress;
		public readonly int port;
		public NetworkPeer(string host, int port) { ipAddress = host; this.port = port; }
		public NetworkPeer(int port) : this("0.0.0.0", port) { }
		public static readonly NetworkPeer unassigned = default(NetworkPeer);
		public NetworkEndPoint endpoint { get { return new NetworkEndPoint(ipAddress, port); } }
		public bool Equals(NetworkPeer o) { return ipAddress == o.ipAddress && port == o.port; }
		public override bool Equals(object o) { return o is NetworkPeer && Equals((NetworkPeer)o); }
		public override int GetHashCode() { return (ipAddress ?? "").GetHashCode() ^ port; }
		public static bool operator ==(NetworkPeer a, NetworkPeer b) { return a.Equals(b); }
		public static bool operator !=(NetworkPeer a, NetworkPeer b) { return !a.Equals(b); }
		public override string ToString() { return ipAddress + ":" + port; }
	}

	public class NetworkMessageInfo
	{
		public NetworkPlayer sender;
		public NetworkView networkView;
		public double rawServerTimestamp;
		public NetworkMessageInfo(NetworkPlayer sender, NetworkView view, double time) { this.sender = sender; networkView = view; rawServerTimestamp = time; }
	}

	public class NetworkP2PMessageInfo
	{
		public NetworkPeer sender;
		public NetworkP2P networkP2P;
		public NetworkP2PMessageInfo(NetworkPeer sender, NetworkP2P p2p) { this.sender = sender; networkP2P = p2p; }
	}

	/// <summary>A game server as a lobby lists it.</summary>
	public class PlayerServer
	{
	}

	public class NetworkConfig
	{
		public float timeoutDelay = 30f;
		public int handshakeRetriesMaxCount = 5;
		public float handshakeRetryDelay = 2.5f;
	}

	/// <summary>Emulated loss/latency settings: kept, not applied (loopback TCP is reliable).</summary>
	public class NetworkEmulation
	{
		public float chanceOfDuplicates, chanceOfLoss, maxLatency, minLatency;
		public float maxBandwidth;
	}

	public static class NetworkLog
	{
		public static NetworkLogLevel minLevel = NetworkLogLevel.Warning;
		static NetworkLogLevel s_Level = NetworkLogLevel.Warning;
		/// <summary>
		/// The flags are ignored in this stub, so one level covers every log category, unlike
		/// uLink, which sets a level per flag.
		/// </summary>
		public static void SetLevel(NetworkLogFlags flags, NetworkLogLevel level) { s_Level = level; }
		public static NetworkLogLevel GetMaxLevel(NetworkLogFlags flags) { return s_Level; }
	}

	public static class NetworkTime
	{
		public static NetworkTimeMeasurementFunction timeMeasurementFunction = NetworkTimeMeasurementFunction.BuiltIn;
		static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();
		internal static double s_Offset;
		internal static double localTime { get { return s_Clock.Elapsed.TotalSeconds; } }
		/// <summary>Seconds on the server's clock: a client takes the server's time when it joins.</summary>
		public static double serverTime { get { return localTime + s_Offset; } }
	}

	public static class NetworkUtility
	{
		public static IPAddress ResolveAddress(string host)
		{
			IPAddress ip;
			if (IPAddress.TryParse(host, out ip)) return ip;
			foreach (IPAddress a in Dns.GetHostAddresses(host))
				if (a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) return a;
			return null;
		}
	}

	/// <summary>Script base with the view and P2P link on its GameObject.</summary>
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
		public NetworkP2P networkP2P { get { return GetComponent<NetworkP2P>(); } }
	}
}

public class uLinkNetworkView : uLink.NetworkView { }

public class uLinkNetworkP2P : uLink.NetworkP2P { }

/// <summary>Holds the wanted frame rate and hands it to the player loop.</summary>
public class uLinkTargetFrameRateFix : UnityEngine.MonoBehaviour
{
	public static int targetFrameRate = -1;
	public static void SetTargetFrameRate(int frameRate)
	{
		targetFrameRate = frameRate;
		Application.targetFrameRate = frameRate;
	}
}
