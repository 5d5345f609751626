// Stand-in for uLink's NetworkView: a component with a view ID, owner and initial data, whose RPCs
// go by name to the same view on the other programs.
using System.Collections.Generic;
using UnityEngine;

namespace uLink
{
	public class NetworkView : UnityEngine.MonoBehaviour
	{
		static readonly Dictionary<NetworkViewID, NetworkView> s_Views = new Dictionary<NetworkViewID, NetworkView>();

		NetworkViewID m_ViewID;
		internal bool m_Instantiated;
		public Component observed;
		public NetworkView parent;
		public NetworkPlayer owner = NetworkPlayer.server;
		public BitStream initialData = new BitStream(null, 0, 0, false, false);

		public NetworkViewID viewID
		{
			get { return m_ViewID; }
			set
			{
				NetworkView old;
				if (s_Views.TryGetValue(m_ViewID, out old) && old == this) s_Views.Remove(m_ViewID);
				m_ViewID = value;
				if (value != NetworkViewID.unassigned) s_Views[value] = this;
			}
		}


		public static NetworkView Find(NetworkViewID viewID)
		{
			NetworkView v;
			return s_Views.TryGetValue(viewID, out v) && v != null ? v : null;
		}

		internal static NetworkView[] All()
		{
			List<NetworkView> views = new List<NetworkView>();
			foreach (NetworkView v in s_Views.Values) if (v != null) views.Add(v);
			return views.ToArray();
		}

		/// <summary>A scene view without an ID takes one from its object's path, the same in every
		/// program that builds the scene (what an ID set in the editor does).</summary>
		void Start()
		{
			if (m_ViewID != NetworkViewID.unassigned || m_Instantiated) return;
			uint hash = 2166136261;
			for (Transform t = transform; t != null; t = t.parent)
				foreach (char c in t.name + "/") hash = (hash ^ c) * 16777619;
			// Objects of one path take the next free IDs, in the order they start (the same in every program).
			int id = (int)(hash % 999999) + 1;
			while (Find(new NetworkViewID(id)) != null) id = id % 999999 + 1;
			viewID = new NetworkViewID(id);
		}

		void OnDestroy() { viewID = NetworkViewID.unassigned; }

		public void RPC(string rpcName, RPCMode mode, params object[] args) { Network.SendRPC(this, rpcName, mode, NetworkPlayer.unassigned, false, args); }
		public void RPC(string rpcName, NetworkPlayer target, params object[] args) { Network.SendRPC(this, rpcName, RPCMode.Server, target, true, args); }
		public void RPC<T>(string rpcName, RPCMode mode, T arg) { RPC(rpcName, mode, new object[] { arg }); }

		/// <summary>Loopback TCP carries unreliable RPCs like reliable ones.</summary>
		public void UnreliableRPC(string rpcName, RPCMode mode, params object[] args) { RPC(rpcName, mode, args); }
		public void UnreliableRPC(string rpcName, NetworkPlayer target, params object[] args) { RPC(rpcName, target, args); }
	}
}
