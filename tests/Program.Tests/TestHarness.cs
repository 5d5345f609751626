// The harness code the test classes share: free loopback ports, stepping frames until a condition holds,
// reflection on project members, the web API stand-in and a clean engine scene between tests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;

internal static class TestHarness
{
	public const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

	public static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	/// <summary>Steps frames (with a little real time for sockets and threads) until done() or the time is up.</summary>
	public static bool StepUntil(Func<bool> done, double seconds = 10, float step = 0.02f)
	{
		Stopwatch sw = Stopwatch.StartNew();
		while (!done())
		{
			if (sw.Elapsed.TotalSeconds > seconds) return false;
			EngineDriver.Step(step);
			System.Threading.Thread.Sleep(2);
		}
		return true;
	}

	/// <summary>Calls a method of the object (or a static one of the type).</summary>
	public static object Call(object target, string method, params object[] args)
	{
		Type t = target as Type ?? target.GetType();
		return t.GetMethod(method, Any).Invoke(target is Type ? null : target, args);
	}

	static FieldInfo Field(object target, string field)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(field, Any);
			if (f != null) return f;
		}
		throw new MissingFieldException(field);
	}

	public static object Get(object target, string field) { return Field(target, field).GetValue(target); }

	public static void Set(object target, string field, object value) { Field(target, field).SetValue(target, value); }

	/// <summary>The web API stand-in on a free loopback port, started.</summary>
	public static GameApi.Server StartGameApi()
	{
		GameApi.Server api = new GameApi.Server("http://127.0.0.1:" + FreePort() + "/game_api/");
		api.Start();
		return api;
	}

	/// <summary>The first EndGamesAPI of the process keeps itself: let the test's next one be that first one.</summary>
	public static void ForgetEndGamesAPI()
	{
		typeof(EndGamesAPI).GetField("m_Init", Any).SetValue(null, false);
		EndGamesAPI.m_GameInfo = null;
	}

	/// <summary>
	/// Clears the engine scene, and the Messenger listeners the destroyed objects still hold: a test's own
	/// listeners (lambdas on its objects) would otherwise answer a later test's BroadcastToAllListeners.
	/// </summary>
	public static void Reset()
	{
		EngineDriver.Reset();
		List<GameObject> gone = new List<GameObject>();
		foreach (GameObject go in MessengerInternal.s_EventRegistry.Keys)
			if (go == null) gone.Add(go);
		foreach (GameObject go in gone) MessengerInternal.s_EventRegistry.Remove(go);
	}

	public static QuavaVoAPIModels.UserRecord User()
	{
		QuavaVoAPIModels.UserRecord user = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref user);
		return user;
	}

	public static bool UserLoaded()
	{
		bool loaded = false;
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref loaded);
		return loaded;
	}

	/// <summary>Buys an option the way the store does; returns what DrameLor:PurchaseResponse reported, or null.</summary>
	public static EndGamesAPI.PurchaseResponse? Purchase(int optionID, EndGamesAPI.CurrencyType currency)
	{
		int parent = 0;
		EndGamesAPI.PurchaseResponse? response = null;
		GameObject store = new GameObject("store");
		Callback<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult> onResponse =
			(ref int id, ref EndGamesAPI.PurchaseResponse r, ref string msg, ref QuavaVoAPIModels.TransactionResult t) => response = r;
		Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(store, "DrameLor:PurchaseResponse", onResponse);
		try
		{
			Messenger<int, int, EndGamesAPI.CurrencyType>.BroadcastToAllListeners("DrameLor:PurchaseOption", ref optionID, ref parent, ref currency);
			StepUntil(() => response != null);
		}
		finally
		{
			Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(store, "DrameLor:PurchaseResponse", onResponse);
			UnityEngine.Object.Destroy(store);
		}
		return response;
	}

	/// <summary>The first scene's PlayerShipList with the host's prefabs: gamedata's ships 1-4, weapons 6-8 and avatars 10-11.</summary>
	public static void ShipList()
	{
		EngineDriver.BuildScene(gos =>
		{
			PlayerShipList list = gos[0].GetComponent<PlayerShipList>();
			list.m_ShipPrefabs = HostProgram.s_ships;
			list.m_WeaponPrefabs = HostProgram.s_weapons;
			list.m_AvatarPrefabs = HostProgram.s_avatars;
		}, ("PlayerShipList", new[] { typeof(PlayerShipList) }));
	}

	/// <summary>A tap on the button, as EZ GUI passes it; the named method runs in the next frame.</summary>
	public static void Press(UIButton button)
	{
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		button.OnInput(ref ptr);
		EngineDriver.Step(0.02f);
	}
}

/// <summary>
/// One end of a uLink connection on the test's side: uLink's frames over TCP (a client and a server can't share the
/// static uLink.Network in one process). Keeps the RPCs that arrive.
/// </summary>
internal abstract class WireEnd : IDisposable
{
	static readonly Type s_Link = typeof(uLink.Network).Assembly.GetType("uLink.Link");
	static readonly MethodInfo s_Read = typeof(uLink.BitStream).GetMethod("ReadValue", TestHarness.Any);
	protected TcpClient m_Tcp;
	public readonly System.Collections.Concurrent.ConcurrentQueue<(string name, object[] args)> m_RPCs = new System.Collections.Concurrent.ConcurrentQueue<(string, object[])>();
	public volatile bool m_Closed;

	/// <summary>On a thread of its own: connect(), then read frames until the connection closes.</summary>
	protected void Read(Action connect)
	{
		new System.Threading.Thread(() =>
		{
			try
			{
				connect();
				System.IO.BinaryReader r = new System.IO.BinaryReader(m_Tcp.GetStream());
				while (true)
				{
					System.IO.BinaryReader f = new System.IO.BinaryReader(new System.IO.MemoryStream(r.ReadBytes(r.ReadInt32())));
					List<object> v = new List<object>();
					while (f.BaseStream.Position < f.BaseStream.Length) v.Add(s_Read.Invoke(null, new object[] { f }));
					if ((int)v[0] == 2) m_RPCs.Enqueue(((string)v[5], (object[])v[6]));
				}
			}
			catch (Exception) { m_Closed = true; }
		}) { IsBackground = true }.Start();
	}

	public object[] Got(string name) { foreach (var rpc in m_RPCs) if (rpc.name == name) return rpc.args; return null; }

	protected void Send(params object[] values)
	{
		byte[] frame = (byte[])s_Link.GetMethod("Frame").Invoke(null, new object[] { values });
		lock (this)
		{
			NetworkStream s = m_Tcp.GetStream();
			s.Write(BitConverter.GetBytes(frame.Length), 0, 4);
			s.Write(frame, 0, frame.Length);
		}
	}

	public virtual void Dispose() { if (m_Tcp != null) m_Tcp.Close(); }
}
