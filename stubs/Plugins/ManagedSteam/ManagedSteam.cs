// Stand-in for ManagedSteam (the managed Steamworks wrapper): Steam starts without a client, owns no DLC,
// keeps stats and achievements in memory and never authorizes a micro-transaction.
using System;
using System.Collections.Generic;
using ManagedSteam.CallbackStructures;

namespace ManagedSteam
{
	public interface IApps
	{
		event Action<DlcInstalled> DlcInstalled;
		bool IsDlcInstalled(SteamTypes.AppID appID);
		string GetCurrentGameLanguage();
	}

	public interface IFriends
	{
		event Action<GameOverlayActivated> GameOverlayActivated;
	}

	public interface IUtils
	{
		void SetOverlayNotificationPosition(SteamTypes.NotificationPosition position);
	}

	public interface IStats
	{
		event Action<UserStatsReceived> UserStatsReceived;
		event Action<UserStatsStored> UserStatsStored;
		bool RequestCurrentStats();
		bool SetAchievement(string name);
		bool GetAchievement(string name, out bool achieved);
		bool StoreStats();
	}

	public interface IUser
	{
		event Action<MicroTxnAuthorizationResponse> MicroTxnAuthorizationResponse;
		SteamTypes.UserDataFolder GetUserDataFolder();
	}

	public static class SteamTypes
	{
		public enum Result { OK = 1 }

		public enum NotificationPosition { BottomLeft }

		public struct AppID
		{
			private readonly ulong m_Value;
			public AppID(ulong value) { m_Value = value; }
			public override string ToString() { return m_Value.ToString(); }
			public override bool Equals(object obj) { return obj is AppID && ((AppID)obj).m_Value == m_Value; }
			public override int GetHashCode() { return m_Value.GetHashCode(); }
			public static bool operator ==(AppID a, AppID b) { return a.m_Value == b.m_Value; }
			public static bool operator !=(AppID a, AppID b) { return a.m_Value != b.m_Value; }
		}

		public struct SteamID
		{
			private readonly ulong m_Value;
			public SteamID(ulong value) { m_Value = value; }
			public override string ToString() { return m_Value.ToString(); }
		}

		public struct HAuthTicket
		{
			public uint AsUInt32;
		}

		public class UserDataFolder
		{
			public string Path;
		}
	}

	public class Steam
	{
		private static Steam s_Loaded;
		// Callbacks wait here until the game's next Update, as Steam's do.
		private readonly Queue<Action> m_Pending = new Queue<Action>();
		private readonly SteamApi m_Api;

		public event Action<Exception> ExceptionThrown;

		public SteamTypes.AppID AppID { get; private set; }
		public IApps Apps { get { return m_Api; } }
		public IFriends Friends { get { return m_Api; } }
		public IUtils Utils { get { return m_Api; } }
		public IStats Stats { get { return m_Api; } }
		public IUser User { get { return m_Api; } }

		private Steam()
		{
			AppID = new SteamTypes.AppID(0);
			m_Api = new SteamApi(this);
		}

		/// <summary>
		/// Never throws SteamInitializeFailedException here, unlike ManagedSteam, which does when
		/// no Steam client is running.
		/// </summary>
		public static Steam Initialize()
		{
			if (s_Loaded != null)
				throw new Exceptions.AlreadyLoadedException("Steam is already initialized.");
			s_Loaded = new Steam();
			return s_Loaded;
		}

		public void Update()
		{
			int count = m_Pending.Count;
			for (int i = 0; i < count; ++i)
			{
				try { m_Pending.Dequeue()(); }
				catch (Exception e)
				{
					if (ExceptionThrown != null) ExceptionThrown(e);
					else throw;
				}
			}
		}

		public void Shutdown() { ReleaseManagedResources(); }

		public void ReleaseManagedResources()
		{
			m_Pending.Clear();
			if (s_Loaded == this) s_Loaded = null;
		}

		private class SteamApi : IApps, IFriends, IUtils, IStats, IUser
		{
			private readonly Steam m_Steam;
			private readonly HashSet<string> m_Achievements = new HashSet<string>();
			private bool m_StatsReceived;

			public SteamApi(Steam steam) { m_Steam = steam; }

			public event Action<DlcInstalled> DlcInstalled;
			public event Action<GameOverlayActivated> GameOverlayActivated;
			public event Action<UserStatsReceived> UserStatsReceived;
			public event Action<UserStatsStored> UserStatsStored;
			public event Action<MicroTxnAuthorizationResponse> MicroTxnAuthorizationResponse;

			/// <summary>
			/// Always false here; Steam reports whether the user owns the DLC.
			/// </summary>
			public bool IsDlcInstalled(SteamTypes.AppID appID) { return false; }
			/// <summary>
			/// Fixed here; Steam returns the language the user picked for the game.
			/// </summary>
			public string GetCurrentGameLanguage() { return "english"; }
			/// <summary>
			/// Empty here; Steam moves the overlay's notification pop-ups to the given corner.
			/// </summary>
			public void SetOverlayNotificationPosition(SteamTypes.NotificationPosition position) { }

			public bool RequestCurrentStats()
			{
				m_Steam.m_Pending.Enqueue(() =>
				{
					m_StatsReceived = true;
					if (UserStatsReceived != null) UserStatsReceived(new UserStatsReceived { GameID = m_Steam.AppID, Result = SteamTypes.Result.OK });
				});
				return true;
			}

			public bool SetAchievement(string name)
			{
				if (!m_StatsReceived) return false;
				m_Achievements.Add(name);
				return true;
			}

			public bool GetAchievement(string name, out bool achieved)
			{
				achieved = m_Achievements.Contains(name);
				return m_StatsReceived;
			}

			public bool StoreStats()
			{
				if (!m_StatsReceived) return false;
				m_Steam.m_Pending.Enqueue(() =>
				{
					if (UserStatsStored != null) UserStatsStored(new UserStatsStored { GameID = m_Steam.AppID, Result = SteamTypes.Result.OK });
				});
				return true;
			}

			public SteamTypes.UserDataFolder GetUserDataFolder()
			{
				// Steam gives its own per-user folder; this stub uses a folder under Unity's
				// persistentDataPath.
				return new SteamTypes.UserDataFolder { Path = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "steam") };
			}
		}
	}
}

namespace ManagedSteam.Exceptions
{
	public class AlreadyLoadedException : Exception { public AlreadyLoadedException(string message) : base(message) { } }
	public class SteamInitializeFailedException : Exception { }
	public class SteamInterfaceInitializeFailedException : Exception { }
}

namespace ManagedSteam.CallbackStructures
{
	public struct DlcInstalled { public SteamTypes.AppID AppID; }
	public struct GameOverlayActivated { public bool Active; }
	public struct UserStatsReceived { public SteamTypes.AppID GameID; public SteamTypes.Result Result; }
	public struct UserStatsStored { public SteamTypes.AppID GameID; public SteamTypes.Result Result; }
	public struct MicroTxnAuthorizationResponse { public byte Authorized; public ulong OrderID; }
	public struct GetAuthSessionTicketResponse { public SteamTypes.HAuthTicket AuthTicket; public SteamTypes.Result Result; }
}
