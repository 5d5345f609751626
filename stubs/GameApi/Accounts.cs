// Stands in for the game's web API server: its catalogue (from gamedata.json) and its accounts, kept in
// memory and made on first use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameApi
{
	/// <summary>A user option or achievement as UserOption reads it; ParentOptionID places a child option.</summary>
	public class UserOpt
	{
		public int OptionID;
		public DateTime DateObtained = DateTime.MinValue;
		public int ParentOptionID;
		public float Progress;
		public bool Unlocked;
		public int Count;
		public string Data;
	}

	/// <summary>The account record, serialized as the client's UserRecord; the rest is not sent with it.</summary>
	public class Account
	{
		public long EndAccountID;
		public string Handle;
		public double IgcBalance;
		public double PcBalance;
		public string ImageUrl = string.Empty;
		public string PlatformUserID;
		public bool IsAdmin;
		public bool IsDeveloper;
		public string AppSettings;
		public int NumOfLogins;
		public short Lvl = 1;
		public int XP;
		public int CurrentLvlXP;
		public int NextLvlXP;
		public int XPCount;
		public DateTime? XPExpire;
		public int IgcCount;
		public DateTime? IgcExpire;
		public short Rating;
		public int TimezoneOffset;
		public short Bonus;
		public DateTime? LastDailyPlay;
		public short DailyConsecutive;
		public string Locale = "en";
		public JObject CurrencyInfo;
		public bool PremiumUser;
		public int? FavoriteWeaponOption;
		public int? FavoriteDragonOption;

		[JsonIgnore] public List<UserOpt> Options = new List<UserOpt>();
		[JsonIgnore] public Dictionary<int, int> Masteries = new Dictionary<int, int>();
		[JsonIgnore] public Dictionary<int, string> Loadouts = new Dictionary<int, string>();
		[JsonIgnore] public List<JObject> Disciplines = new List<JObject>();
		[JsonIgnore] public HashSet<long> Neighbors = new HashSet<long>();
		[JsonIgnore] public JObject RecentRequests = new JObject();
		[JsonIgnore] public string MatchToken;
		/// <summary>What forge/forgeoption took of each option, which an auto-forge may refund.</summary>
		[JsonIgnore] public Dictionary<int, int> ForgeSpent = new Dictionary<int, int>();
		[JsonIgnore] public int Matches, Wins, Kills, Deaths, TotalScore;
		/// <summary>Deaths by the kind (Stats.OpponentType) a match's metrics name them.</summary>
		[JsonIgnore] public Dictionary<string, int> DeathsBy = new Dictionary<string, int>();

		/// <summary>The handle's first word and the rest, as the friends answer's first and last names.</summary>
		[JsonIgnore] public string FirstName { get { return Handle.Split( ' ', 2 )[0]; } }
		[JsonIgnore] public string LastName { get { return Handle.Contains( ' ' ) ? Handle.Split( ' ', 2 )[1] : string.Empty; } }

		public UserOpt Find( int optionID, int parentID )
		{
			return Options.FirstOrDefault( o => o.OptionID == optionID && o.ParentOptionID == parentID );
		}

		public UserOpt FindOrAdd( int optionID, int parentID )
		{
			UserOpt uo = Find( optionID, parentID );
			if( uo == null )
				Options.Add( uo = new UserOpt { OptionID = optionID, ParentOptionID = parentID } );
			return uo;
		}

		/// <summary>Unlocks the option (one more of a repeatable one) with the given progress marker.</summary>
		public UserOpt Grant( int optionID, int parentID, float progress )
		{
			UserOpt uo = FindOrAdd( optionID, parentID );
			if( !uo.Unlocked )
				uo.DateObtained = DateTime.UtcNow;
			uo.Unlocked = true;
			uo.Count++;
			uo.Progress = progress;
			return uo;
		}
	}

	public partial class Server
	{
		// UserOption progress markers.
		public const float ProgressCompleted = -1f, ProgressPurchased = -2f, ProgressUsed = -4f;

		private JObject m_Data;
		private Dictionary<int, JObject> m_Options = new Dictionary<int, JObject>();
		private Dictionary<long, Account> m_Accounts = new Dictionary<long, Account>();
		private Dictionary<long, JObject> m_Matches = new Dictionary<long, JObject>();
		private long m_NextMatchID = 1;
		private long m_NextTransactionID = 1;
		private List<(string To, JObject Request)> m_SocialRequests = new List<(string, JObject)>();
		private long m_NextRequestID = 1;

		private void LoadData( string path )
		{
			m_Data = JObject.Parse( File.ReadAllText( path ) );
			foreach( JObject option in m_Data["Options"] )
				m_Options[(int)option["OptionID"]] = option;
		}

		/// <summary>The account named by the ID parameter ("ID", "id" or "endAccountID"), made on first use.</summary>
		public Account Acc( Request req, string name = "ID" )
		{
			long id = req.Long( name, req.Long( "endAccountID" ) );
			if( id <= 0 )
				throw new ApiError( 10, "Invalid account ID" );
			return GetAccount( id );
		}

		public Account GetAccount( long id, string platformUserID = null, string handle = null )
		{
			Account acc;
			if( m_Accounts.TryGetValue( id, out acc ) )
				return acc;
			JObject start = (JObject)m_Data["NewAccount"];
			acc = new Account {
				EndAccountID = id,
				Handle = handle ?? "Player" + id,
				PlatformUserID = platformUserID ?? id.ToString(),
				IgcBalance = (double)start["IgcBalance"],
				PcBalance = (double)start["PcBalance"],
				Rating = (short)start["Rating"],
				CurrencyInfo = (JObject)start["CurrencyInfo"],
				// The data file names developer and admin accounts by ID.
				IsDeveloper = m_Data["Developers"]?.Values<long>().Contains( id ) == true,
				IsAdmin = m_Data["Admins"]?.Values<long>().Contains( id ) == true,
			};
			foreach( int optionID in start["UserOptions"] )
				acc.Grant( optionID, 0, ProgressCompleted );
			SetLevel( acc );
			m_Accounts[id] = acc;
			return acc;
		}

		public JObject Option( int optionID )
		{
			JObject option;
			if( !m_Options.TryGetValue( optionID, out option ) )
				throw new ApiError( 2, "Option " + optionID + " not found" );
			return option;
		}

		public static double Num( JObject option, string field )
		{
			JToken value = option[field];
			return value == null ? 0 : (double)value;
		}

		public static bool Flag( JObject option, string field )
		{
			JToken value = option[field];
			return value != null && (bool)value;
		}

		/// <summary>An Extra value, read as Option.Extras does ("a=b|c"); null when absent.</summary>
		public static string Extra( JObject option, string key )
		{
			foreach( string pair in ((string)option["Extra"] ?? string.Empty).ToLower().Split( '|' ) ) {
				string[] parts = pair.Split( '=' );
				if( parts[0] == key.ToLower() )
					return parts.Length == 2 ? parts[1] : pair;
			}
			return null;
		}

		/// <summary>An option no currency buys: the only kind a client may unlock or count up on its own.</summary>
		public static bool IsFree( JObject option )
		{
			return Num( option, "IgcCost" ) <= 0 && Num( option, "PcCost" ) <= 0 && Num( option, "PcSaleCost" ) <= 0 && Num( option, "IapCost" ) <= 0;
		}

		/// <summary>Whether the account has the option as the client's GetHasOption reads it: AutoSet or unlocked (a repeatable
		/// one with a count), and its parent, if any, AutoSet or unlocked.</summary>
		public bool Has( Account acc, int optionID )
		{
			JObject option = Option( optionID );
			int parent = (int)Num( option, "ParentOptionID" );
			UserOpt uo = acc.Find( optionID, parent ) ?? acc.Find( optionID, 0 );
			return (Flag( option, "AutoSet" ) || (uo != null && uo.Unlocked && (!Flag( option, "IsRepeatable" ) || uo.Count > 0)))
				&& (!m_Options.TryGetValue( parent, out JObject p ) || Flag( p, "AutoSet" ) || acc.Find( parent, 0 )?.Unlocked == true);
		}

		/// <summary>Sets Lvl, CurrentLvlXP and NextLvlXP from XP; returns the IGC the levels gained reward.</summary>
		public double SetLevel( Account acc )
		{
			double reward = 0;
			short before = acc.Lvl;
			acc.NextLvlXP = 0;
			foreach( JObject level in m_Data["Levels"].OrderBy( l => (int)l["XP"] ) ) {
				if( (int)level["XP"] <= acc.XP ) {
					acc.Lvl = (short)level["Lvl"];
					acc.CurrentLvlXP = (int)level["XP"];
					if( acc.Lvl > before )
						reward += (double)level["IgcReward"];
				}
				else {
					acc.NextLvlXP = (int)level["XP"];
					break;
				}
			}
			acc.IgcBalance += reward;
			return reward;
		}
	}
}
