// Stand-in for uLink's transport: length-prefixed frames over TCP on background threads, received
// frames queued and run on the main thread by a hidden pump object, and calls of the uLink_On*
// callbacks and [RPC] methods by name.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace uLink
{
	/// <summary>One TCP connection: frames in on a reader thread, out under a lock.</summary>
	internal class Link
	{
		readonly TcpClient m_Client;
		readonly NetworkStream m_Stream;
		readonly object m_Lock = new object();
		volatile bool m_Closed;
		public readonly IPEndPoint remote;
		public Action<BinaryReader> onFrame;
		public Action onClosed;
		/// <summary>Held while Network.isMessageQueueRunning is off (client/server links, not P2P).</summary>
		public bool gated;

		public Link(TcpClient client)
		{
			m_Client = client;
			m_Client.NoDelay = true;
			m_Stream = client.GetStream();
			remote = (IPEndPoint)client.Client.RemoteEndPoint;
		}

		public bool closed { get { return m_Closed; } }

		public void Start()
		{
			Thread t = new Thread(ReadLoop) { IsBackground = true, Name = "uLink link" };
			t.Start();
		}

		void ReadLoop()
		{
			try
			{
				BinaryReader r = new BinaryReader(m_Stream);
				while (true)
				{
					byte[] frame = r.ReadBytes(r.ReadInt32());
					Pump.Post(() => { if (onFrame != null) onFrame(new BinaryReader(new MemoryStream(frame))); }, gated);
				}
			}
			catch (Exception) { }
			if (!m_Closed)
			{
				m_Closed = true;
				m_Client.Close();
				Pump.Post(() => { if (onClosed != null) onClosed(); }, gated);
			}
		}

		public void Send(byte[] frame)
		{
			if (m_Closed) return;
			try
			{
				lock (m_Lock)
				{
					m_Stream.Write(BitConverter.GetBytes(frame.Length), 0, 4);
					m_Stream.Write(frame, 0, frame.Length);
				}
			}
			catch (Exception) { Close(); }
		}

		/// <summary>Closes without the onClosed callback: the caller reports it.</summary>
		public void Close()
		{
			m_Closed = true;
			try { m_Client.Close(); } catch (Exception) { }
		}

		public static byte[] Frame(params object[] values)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			foreach (object v in values) BitStream.WriteValue(w, v);
			return ms.ToArray();
		}

		public static T Read<T>(BinaryReader r) { return (T)BitStream.ConvertTo(BitStream.ReadValue(r), typeof(T)); }

		/// <summary>Accepts connections on a background thread and hands each one to the main thread.</summary>
		public static TcpListener Listen(int port, Action<Link> accepted)
		{
			TcpListener l = new TcpListener(IPAddress.Any, port);
			l.Start();
			Thread t = new Thread(() =>
			{
				try
				{
					while (true)
					{
						Link link = new Link(l.AcceptTcpClient());
						Pump.Post(() => accepted(link));
					}
				}
				catch (Exception) { }
			}) { IsBackground = true, Name = "uLink listen " + port };
			t.Start();
			return l;
		}

		/// <summary>Connects on a background thread; reports the link, or null and why, on the main thread.</summary>
		public static void Connect(string host, int port, Action<Link, NetworkConnectionError> done)
		{
			Thread t = new Thread(() =>
			{
				Link link = null;
				NetworkConnectionError error = NetworkConnectionError.ConnectionFailed;
				try
				{
					IPAddress ip = NetworkUtility.ResolveAddress(host);
					if (ip == null) error = NetworkConnectionError.ErrorUnableToResolveHost;
					else
					{
						TcpClient c = new TcpClient(AddressFamily.InterNetwork);
						if (c.ConnectAsync(ip, port).Wait((int)(Network.config.timeoutDelay * 1000))) link = new Link(c);
						else { c.Close(); error = NetworkConnectionError.ConnectionTimeout; }
					}
				}
				catch (SocketException) { error = NetworkConnectionError.ErrorUnableToResolveHost; }
				catch (Exception) { }
				Pump.Post(() => done(link, error));
			}) { IsBackground = true, Name = "uLink connect" };
			t.Start();
		}
	}

	/// <summary>Hidden object whose Update runs the received network events on the main thread.</summary>
	internal class Pump : UnityEngine.MonoBehaviour
	{
		static readonly ConcurrentQueue<Action> s_Queue = new ConcurrentQueue<Action>();
		static readonly ConcurrentQueue<Action> s_Gated = new ConcurrentQueue<Action>();
		static Pump s_Instance;

		public static void Post(Action a, bool gated = false) { (gated ? s_Gated : s_Queue).Enqueue(a); }

		public static void Ensure()
		{
			if (s_Instance != null) return;
			GameObject go = new GameObject("uLink");
			UnityEngine.Object.DontDestroyOnLoad(go);
			s_Instance = go.AddComponent<Pump>();
		}

		void Update()
		{
			Run(s_Queue);
			if (Network.isMessageQueueRunning) Run(s_Gated);
		}

		static void Run(ConcurrentQueue<Action> queue)
		{
			Action a;
			for (int n = queue.Count; n > 0 && queue.TryDequeue(out a); n--)
			{
				try { a(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		void OnDestroy() { if (s_Instance == this) s_Instance = null; }

		/// <summary>Calls a callback on every active script of the scene.</summary>
		public static void Broadcast(string method, params object[] args)
		{
			foreach (UnityEngine.MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
				if (mb != null && mb.isActiveAndEnabled) Call(mb, method, args);
		}

		/// <summary>Calls a callback on the scripts of one GameObject.</summary>
		public static void Send(GameObject go, string method, params object[] args)
		{
			foreach (UnityEngine.MonoBehaviour mb in go.GetComponents<UnityEngine.MonoBehaviour>())
				if (mb != null) Call(mb, method, args);
		}

		const BindingFlags c_Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static void Call(object target, string method, object[] args)
		{
			for (Type t = target.GetType(); t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(c_Flags))
				{
					if (m.Name != method) continue;
					int n = m.GetParameters().Length;
					if (n != 0 && n != args.Length) continue;
					Invoke(m, target, n == 0 ? new object[0] : args);
					return;
				}
			}
		}

		static void Invoke(MethodInfo m, object target, object[] args)
		{
			try { m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		/// <summary>Runs the [RPC] method of that name on the GameObject's scripts with the received
		/// arguments, adding the message info when the method's last parameter takes it.</summary>
		public static void CallRPC(GameObject go, string name, object[] args, object info)
		{
			bool found = false;
			foreach (UnityEngine.MonoBehaviour mb in go.GetComponents<UnityEngine.MonoBehaviour>())
			{
				if (mb == null) continue;
				for (Type t = mb.GetType(); t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
				{
					MethodInfo m = FindRPC(t, name);
					if (m == null) continue;
					found = true;
					ParameterInfo[] ps = m.GetParameters();
					object[] call = new object[ps.Length];
					bool withInfo = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType.IsInstanceOfType(info);
					if (ps.Length != args.Length && !withInfo)
					{
						Debug.LogError("uLink: RPC " + name + " takes " + ps.Length + " arguments, got " + args.Length);
						break;
					}
					for (int i = 0; i < args.Length; i++) call[i] = BitStream.ConvertTo(args[i], ps[i].ParameterType);
					if (withInfo) call[ps.Length - 1] = info;
					Invoke(m, mb, call);
					break;
				}
			}
			if (!found) Debug.LogWarning("uLink: no [RPC] method " + name + " on " + go.name);
		}

		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_RPCs = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		static MethodInfo FindRPC(Type t, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(t, name);
			MethodInfo found;
			if (s_RPCs.TryGetValue(key, out found)) return found;
			foreach (MethodInfo m in t.GetMethods(c_Flags))
				if (m.Name == name && m.IsDefined(typeof(RPC), true)) { found = m; break; }
			s_RPCs[key] = found;
			return found;
		}
	}
}
