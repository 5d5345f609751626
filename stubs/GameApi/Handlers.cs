// Stands in for the game's web API server: one handler a path, answering in the shapes QuavaVoAPIModels
// reads. Game- and premium-currency (IGC, PC) purchases spend the account's balances; real-money purchases answer unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameApi
{
	public partial class Server
	{
		/// <summary>The error code (and Transaction.ResultCode) of a purchase that needs real money.</summary>
		public const int Unpaid = 402;

		private Dictionary<string, Func<Request, JObject>> m_Handlers;

		private Dictionary<string, Func<Request, JObject>> Handlers()
		{
			return new Dictionary<string, Func<Request, JObject>>( StringComparer.OrdinalIgnoreCase ) {
				["game"] = Game,
				["account"] = LoadAccount,
				["account/create"] = CreateAccount,
				["account/modify"] = ModifyAccount,
				["account/options"] = r => Ok( new { UserOptions = Acc( r ).Options } ),
				["account/saveoptions"] = SaveOptions,
				["account/offlineaction"] = OfflineAction,
				["account/adddisciplinelog"] = AddDiscipline,
				["account/combinetier"] = CombineTier,
				["account/getsocialrequests"] = GetSocialRequests,
				["account/logsocialrequest"] = LogSocialRequest,
				["account/acceptsocialrequest"] = AcceptSocialRequest,
				["friends"] = r => Ok( new { FriendInfo = Acc( r ).Neighbors.Select( id => GetAccount( id ) ).Select( f => new { f.EndAccountID, f.PlatformUserID, f.Handle, f.FirstName, f.LastName, f.ImageUrl, f.Lvl, IsAppUser = true } ) } ),
				["friends/addneighbor"] = r => { Account f = m_Accounts.Values.FirstOrDefault( x => x.PlatformUserID == r.Get( "ReceiverPlatformID" ) ); if( f != null ) Acc( r ).Neighbors.Add( f.EndAccountID ); return Ok(); },
				["friends/removeneighbor"] = r => { Acc( r ).Neighbors.RemoveWhere( id => GetAccount( id ).PlatformUserID == r.Get( "ReceiverPlatformID" ) ); return Ok(); },
				["options"] = Options,
				["news"] = News,
				["iap/purchase"] = Purchase,
				["iap/sellback"] = Sellback,
				["iap/use"] = Use,
				["iap/init"] = RealMoney,
				["iap/finalize"] = RealMoney,
				["iap/verify"] = RealMoney,
				["iap/refresh"] = RealMoney,
				["iap/usepromocode"] = r => throw new ApiError( 2, "Unknown promo code" ),
				["forge/updateforgeloadout"] = r => { Acc( r ).Loadouts[r.Int( "OptionID" )] = r.Get( "Loadout" ); return Ok(); },
				["forge/autoforgeloadout"] = AutoForge,
				["forge/getforgeloadout"] = GetLoadout,
				["forge/forgeoption"] = ForgeOption,
				["forge/forgecombinedeductoption"] = r => Deduct( r, r.Int( "optionID" ), Math.Abs( r.Int( "delta", 1 ) ), "Deducted" ),
				["forge/smeltoption"] = r => Deduct( r, r.Int( "optionIDToSmelt" ), 1, "Smelted" ),
				["adventure/stagecomplete"] = StageComplete,
				["adventure/stagecontinue"] = StageContinue,
				["adventure/stagechest"] = StageChest,
				["adventure/stagerewardcheck"] = r => { Account a = Acc( r ); GrantEarned( a, Option( r.Int( "option" ) ), null ); return Ok( new { UserOptions = a.Options } ); },
				["adventure/actrewardcheck"] = r => { Account a = Acc( r ); GrantEarned( a, null, Option( r.Int( "actOptionID" ) ) ); return Ok( new { UserOptions = a.Options } ); },
				["adventure/awakerestingoption"] = r => Awaken( r, true ),
				["adventure/requestawakerestingoption"] = r => Awaken( r, false ),
				["games/dragon/shopdetail"] = ShopDetail,
				["games/dragon/playerstats"] = PlayerStats,
				["games/dragon/playermatches"] = PlayerMatches,
				["games/dragon/playerachievements"] = PlayerAchievements,
				["games/dragon/match"] = MatchDetail,
				["games/dragon/leaderboard"] = Leaderboard,
				["games/dragon/freerotation"] = r => Ok( m_Data["FreeRotation"] ),
				["metrics/dragon/startmatch"] = r => Ok( new { MatchID = m_NextMatchID++ } ),
				["metrics/dragon/savematch"] = SaveMatch,
				["metrics/dragon/playerreport"] = r => Ok(),
			};
		}

		private JObject Game( Request r )
		{
			JObject answer = Ok( new { GameInfo = m_Data["GameInfo"], ServerUTCTime = DateTime.UtcNow } );
			if( r.Bool( "GetLevels" ) )
				answer["Levels"] = m_Data["Levels"];
			if( r.Bool( "GetMasteryLevels" ) )
				answer["MasteryLevels"] = m_Data["MasteryLevels"];
			return answer;
		}

		private JObject LoadAccount( Request r )
		{
			Account a = Acc( r );
			a.NumOfLogins++;
			JObject answer = Ok( new { UserInfo = a } );
			if( r.Bool( "GetOptions" ) )
				answer["UserOptions"] = JArray.FromObject( a.Options );
			if( r.Bool( "GetMasteries" ) )
				answer["UserMasteries"] = JArray.FromObject( a.Masteries.Select( m => new { OptionID = m.Key, XP = m.Value } ) );
			if( r.Bool( "GetAppointments" ) )
				answer["UserAppointments"] = new JArray();
			if( r.Bool( "GetRecentRequests" ) )
				answer["UserRecentRequests"] = a.RecentRequests;
			if( r.Bool( "GetStreamLockouts" ) )
				answer["UserStreamLockouts"] = new JArray();
			if( r.Bool( "GetDisciplines" ) )
				answer["UserDisciplines"] = new JArray( a.Disciplines.Where( d => (DateTime)d["DisciplineEndDate"] > DateTime.UtcNow ) );
			if( r.Bool( "GetForgeLoadouts" ) )
				answer["UserForgeLoadouts"] = JArray.FromObject( a.Loadouts.Select( l => new { OptionID = l.Key, Loadout = l.Value } ) );
			return answer;
		}

		private JObject CreateAccount( Request r )
		{
			string platformUserID = r.Get( "PlatformUserID" );
			if( string.IsNullOrEmpty( platformUserID ) )
				throw new ApiError( 10, "PlatformUserID missing" );
			Account a = m_Accounts.Values.FirstOrDefault( x => x.PlatformUserID == platformUserID );
			bool isNew = a == null;
			if( isNew ) {
				string handle = r.Get( "Handle64" );
				handle = string.IsNullOrEmpty( handle ) ? null : System.Text.Encoding.UTF8.GetString( Convert.FromBase64String( handle ) );
				a = GetAccount( m_Accounts.Keys.DefaultIfEmpty( 0 ).Max() + 1, platformUserID, handle );
				a.ImageUrl = r.Get( "ImageUrl", a.ImageUrl );
				a.Locale = r.Get( "Locale", a.Locale );
			}
			return Ok( new { EndAccountID = a.EndAccountID, IsNew = isNew, UserInfo = r.Bool( "GetRecord" ) ? a : null, UserOptions = a.Options } );
		}

		/// <summary>Anyone may set AppSettings and a non-empty Handle; progression fields only from the Server agent.</summary>
		private JObject ModifyAccount( Request r )
		{
			Account a = Acc( r );
			if( string.IsNullOrWhiteSpace( r.Get( "Handle", a.Handle ) ) )
				throw new ApiError( 16, "A name can't be empty" );
			a.AppSettings = r.Get( "AppSettings", a.AppSettings );
			a.Handle = r.Get( "Handle", a.Handle );
			short before = a.Lvl;
			if( r.IsServer ) {
				a.XP = r.Int( "XP", a.XP );
				a.XPCount = r.Int( "XPCount", a.XPCount );
				a.IgcCount = r.Int( "IgcCount", a.IgcCount );
				a.Rating = (short)r.Int( "Rating", a.Rating );
				SetLevel( a );
			}
			return Ok( new { UserInfo = a, DidLevelUp = a.Lvl > before } );
		}

		/// <summary>
		/// Stores what the client saves, so a later load reads it back. Only an option no currency buys and the
		/// catalogue marks UserSettable is added, unlocked, counted up or given data this way; any other is the
		/// account's only once it owns it, and keeps its data (a subscription's expiry) and at most its count. A mission
		/// saved unlocked is claimed (MissionManager's claim): that pays its IgcReward, a mission not repeatable only once.
		/// </summary>
		private JObject SaveOptions( Request r )
		{
			Account a = Acc( r );
			JToken saved = ReadPayload( r.Get( "UserOptions" ) );
			foreach( UserOpt s in saved?.ToObject<List<UserOpt>>() ?? new List<UserOpt>() ) {
				JObject option;
				if( !m_Options.TryGetValue( s.OptionID, out option ) )
					continue;
				UserOpt uo = a.Find( s.OptionID, s.ParentOptionID );
				bool settable = IsFree( option ) && Flag( option, "UserSettable" );
				if( !settable && (uo == null || !uo.Unlocked) )
					continue;
				uo = uo ?? a.FindOrAdd( s.OptionID, s.ParentOptionID );
				if( s.Unlocked && !uo.Unlocked ) {
					if( (string)option["Type"] == "missions" && (Flag( option, "IsRepeatable" ) || uo.DateObtained == DateTime.MinValue) )
						a.IgcBalance += Num( option, "IgcReward" );
					uo.DateObtained = DateTime.UtcNow;
				}
				uo.Unlocked = s.Unlocked;
				uo.Count = settable ? s.Count : Math.Min( s.Count, uo.Count );
				uo.Progress = s.Progress;
				if( settable )
					uo.Data = s.Data;
			}
			return Ok( new { UserOptions = a.Options } );
		}

		/// <summary>oAction: 0 single-player start, 1 finish, 2 achievement, 3 multiplayer finish, 4 honor,
		/// 5 daily game, 6 combine tech, 7 end tech combine, 8 collect forge element.</summary>
		private JObject OfflineAction( Request r )
		{
			Account a = Acc( r );
			double igc = 0;
			int xp = 0;
			switch( r.Int( "oAction", -1 ) ) {
			case 0:
				a.MatchToken = Guid.NewGuid().ToString( "N" );
				break;
			case 1:
				if( a.MatchToken == null || r.Get( "token" ) != a.MatchToken )
					throw new ApiError( 11, "No single-player match started" );
				a.MatchToken = null;
				// The reward screen's rules: MetricsManager.CalcXpForMatch (5 XP a whole minute up to 10, 25 for a win; no
				// PVP bonus offline) and PanelRewardSelect.CalculateMinimumRewards (4 a whole minute up to 80), scaled by the
				// chosen mark's multipliers (GetRewardMultipliers: "reward", "xpreward", "igcreward"; none or 0 leaves them)
				// where the account holds the mark (a subscription, as HasSubscription checks it, unexpired).
				int minutes = (int)(double.TryParse( r.Get( "elapsed" ), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double elapsed ) ? Math.Max( 0, elapsed ) / 60 : 0);
				xp = 5 * Math.Min( minutes, 10 ) + (r.Bool( "won" ) ? 25 : 0);
				igc = Math.Min( 4 * minutes, 80 );
				UserOpt held = a.Find( r.Int( "mark" ), 0 );
				JObject mark = held?.Unlocked == true ? Option( held.OptionID ) : null;
				if( (string)mark?["Type"] == "subscription" && !((DateTime?)JObject.Parse( held.Data ?? "{}" )["Expires"] > DateTime.UtcNow) )
					mark = null;
				Func<string, double> multiplier = key => mark == null ? 0 : double.Parse( Extra( mark, key ) ?? Extra( mark, "reward" ) ?? "0", System.Globalization.CultureInfo.InvariantCulture );
				xp = multiplier( "xpreward" ) > 0 ? (int)Math.Round( xp * multiplier( "xpreward" ) ) : xp;
				igc = multiplier( "igcreward" ) > 0 ? Math.Round( igc * multiplier( "igcreward" ) ) : igc;
				break;
			case 2:
				JObject batch = (JObject)ReadPayload( r.Get( "oBatch" ) ) ?? new JObject { [r.Get( "optionID", "0" )] = 1 };
				// Every entry is checked before any is granted: all or none.
				foreach( JProperty entry in batch.Properties() )
					if( (string)Option( int.Parse( entry.Name ) )["Type"] != "achievement" )
						throw new ApiError( 2, "Option " + entry.Name + " is not an achievement" );
				foreach( JProperty entry in batch.Properties() ) {
					JObject option = Option( int.Parse( entry.Name ) );
					UserOpt uo = a.Find( int.Parse( entry.Name ), 0 );
					if( uo == null || !uo.Unlocked )
						igc += Num( option, "IgcReward" );
					if( uo == null || !uo.Unlocked || Flag( option, "IsRepeatable" ) )
						a.Grant( int.Parse( entry.Name ), 0, ProgressCompleted );
				}
				break;
			case 3:
				JObject player = m_Matches.TryGetValue( r.Long( "matchID" ), out JObject match ) ? match["Players"]?.FirstOrDefault( p => (long)p["ID"] == a.EndAccountID ) as JObject : null;
				if( player == null )
					throw new ApiError( 12, "Not in that match" );
				return Ok( new { Igc = (double)player["Igc"], XP = (int)player["Xp"], UserOptions = a.Options } );
			case 4:
				if( (string)Option( r.Int( "optionID" ) )["Type"] != "honor" )
					throw new ApiError( 2, "Option " + r.Int( "optionID" ) + " is not an honor" );
				GetAccount( r.Long( "targetAccountID" ) ).Grant( r.Int( "optionID" ), 0, ProgressCompleted );
				break;
			case 5:
				if( a.LastDailyPlay.HasValue && a.LastDailyPlay.Value.Date == DateTime.UtcNow.Date )
					throw new ApiError( 13, "Daily game already played today" );
				a.DailyConsecutive = (short)(a.LastDailyPlay.HasValue && a.LastDailyPlay.Value.Date == DateTime.UtcNow.Date.AddDays( -1 ) ? a.DailyConsecutive + 1 : 1);
				a.LastDailyPlay = DateTime.UtcNow;
				// One die a streak day, faces 0-5; PanelDaily counts a face under 5 as face + 1 and a 5 as 25.
				string dice = string.Concat( Enumerable.Range( 0, a.DailyConsecutive ).Select( d => Random.Shared.Next( 6 ) ) );
				igc = dice.Sum( d => d < '5' ? d - '0' + 1 : 25 );
				a.IgcBalance += igc;
				// A daily option's "daily" extra ("rewards@day:option[/parent]^count,...") grants the streak day's reward; the
				// option's data keeps the claim as PanelDailyCalendar reads it (Last, Days: the day claimed, reset after the last).
				string daily = r.Get( "optionID" ) == null ? null : Extra( Option( r.Int( "optionID" ) ), "daily" );
				int day = a.DailyConsecutive;
				if( daily != null )
				{
					UserOpt claim = a.FindOrAdd( r.Int( "optionID" ), 0 );
					JObject last = string.IsNullOrEmpty( claim.Data ) ? new JObject() : JObject.Parse( claim.Data );
					int rewards = System.Text.RegularExpressions.Regex.Matches( daily, "[0-9]+:" ).Count;
					day = (DateTime?)last["Last"] is DateTime l && l.Date == DateTime.UtcNow.Date.AddDays( -1 ) && (int?)last["Days"] < rewards ? (int)last["Days"] + 1 : 1;
					claim.Data = new JObject { ["Last"] = DateTime.UtcNow, ["Days"] = day, ["TotalDays"] = ((int?)last["TotalDays"] ?? 0) + 1 }.ToString( Newtonsoft.Json.Formatting.None );
				}
				foreach( System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches( daily ?? string.Empty, "([0-9]+):([0-9]+)/?([0-9]+)?\\^([0-9]+)" ) )
					if( int.Parse( m.Groups[1].Value ) == day )
						for( int n = int.Parse( m.Groups[4].Value ); n > 0; n-- )
							a.Grant( int.Parse( m.Groups[2].Value ), m.Groups[3].Success ? int.Parse( m.Groups[3].Value ) : 0, ProgressCompleted );
				// The client reads the streak from MatchToken's length and a die from each character.
				return Ok( new { Igc = igc, XP = 0, MatchToken = dice, UserOptions = a.Options } );
			case 6:
				int[] techs = { r.Int( "TechID0" ), r.Int( "TechID1" ), r.Int( "TechID2" ) };
				string result = Extra( Option( techs[0] ), "combine" );
				if( result == null || techs.Any( t => (a.Find( t, 0 )?.Count ?? 0) < techs.Count( u => u == t ) ) )
					throw new ApiError( 14, "Cannot combine those" );
				foreach( int t in techs )
					a.Find( t, 0 ).Count--;
				a.Grant( int.Parse( result ), 0, ProgressCompleted );
				break;
			case 7:
			case 8:
				break;
			default:
				throw new ApiError( 15, "Unknown oAction" );
			}
			a.IgcBalance += igc;
			a.XP += xp;
			SetLevel( a );
			return Ok( new { Igc = igc, XP = xp, MatchToken = a.MatchToken, UserOptions = a.Options } );
		}

		private JObject AddDiscipline( Request r )
		{
			Account a = Acc( r );
			a.Disciplines.Add( new JObject {
				["DisciplineAction"] = r.Int( "DisciplineAction" ),
				["DisciplineEndDate"] = DateTime.UtcNow.AddMinutes( r.Int( "BanTimeMinutes" ) ),
				["DisciplineMessage"] = r.Get( "BanMessage", string.Empty ),
			} );
			return Ok();
		}

		/// <summary>
		/// Three of a kind make one of the next (PanelCombineDragonsItem's count): a ship's or weapon's own copies
		/// (tier 1) or its dragontier option of tier N make its dragontier option of tier N + 1, under it; an option
		/// with a "combine=ID" extra makes that ID.
		/// </summary>
		private JObject CombineTier( Request r )
		{
			Account a = Acc( r );
			int optionID = r.Int( "CombineTierOptionID" ), parentID = r.Int( "ParentOptionID" );
			JObject option = Option( optionID );
			string type = (string)option["Type"], result = Extra( option, "combine" );
			int resultParent = parentID;
			if( result == null ) {
				string tier = parentID == 0 && (type == "ship" || type == "weapon") ? "1" : parentID != 0 && type == "dragontier" ? Extra( option, "tier" ) : null;
				result = (string)m_Options.Values.FirstOrDefault( o => tier != null && (string)o["Type"] == "dragontier" && Extra( o, "tier" ) == (int.Parse( tier ) + 1).ToString() )?["OptionID"];
				resultParent = parentID == 0 ? optionID : parentID;
			}
			UserOpt uo = a.Find( optionID, parentID );
			if( result == null || uo == null || uo.Count < 3 )
				throw new ApiError( 14, "Nothing to combine" );
			uo.Count -= 3;
			a.Grant( int.Parse( result ), resultParent, ProgressCompleted );
			return Ok( new { Result = "Combined", ResultOptionID = int.Parse( result ), UserOptions = a.Options } );
		}

		private JObject Options( Request r )
		{
			string[] types = r.Get( "Category", string.Empty ).Split( ',', StringSplitOptions.RemoveEmptyEntries );
			JArray options = new JArray( m_Options.Values.Where( o => types.Length == 0 || types.Contains( (string)o["Type"], StringComparer.OrdinalIgnoreCase ) ) );
			return Ok( new { Options = options, Hash = m_Options.Count.ToString() } );
		}

		private JObject News( Request r )
		{
			IEnumerable<JToken> items = m_Data["News"];
			if( r.Get( "Category" ) != null )
				items = items.Where( n => string.Equals( (string)n["Category"], r.Get( "Category" ), StringComparison.OrdinalIgnoreCase ) );
			if( r.Get( "NewsID" ) != null )
				items = items.Where( n => (int)n["NewsID"] == r.Int( "NewsID" ) );
			if( r.Get( "Featured" ) != null )
				items = items.Where( n => (bool)n["IsFeatured"] == r.Bool( "Featured" ) );
			return Ok( new { NewsItems = items.Take( r.Int( "MaxResults", int.MaxValue ) ) } );
		}

		private JObject Transaction( double igc, int optionID, double pc = 0 )
		{
			return JObject.FromObject( new { TransactionID = m_NextTransactionID++, CurrencyType = 0, ResultCode = 0, IgcAmount = igc, PcAmount = pc,
				Unlocks = new Dictionary<string, int> { [optionID.ToString()] = 1 }, Unlocked = new Dictionary<string, int> { [optionID.ToString()] = 1 } } );
		}

		/// <summary>
		/// pAgent IgcStore buys with the account's game currency, PcStore with its premium currency (at PcSaleCost
		/// while the option IsOnSale, as the store prices it). A purchase for neither store needs real money: unpaid.
		/// </summary>
		private JObject Purchase( Request r )
		{
			Account a = Acc( r );
			int optionID = r.Int( "OptionID" ), parentID = r.Int( "ParentOptionID" );
			JObject option = Option( optionID );
			bool pc = string.Equals( r.Get( "pAgent" ), "PcStore", StringComparison.OrdinalIgnoreCase );
			if( !pc && !string.Equals( r.Get( "pAgent" ), "IgcStore", StringComparison.OrdinalIgnoreCase ) )
				return RealMoney( r );
			string currency = pc ? "premium currency" : (string)m_Data["GameInfo"]["IgcName"];
			double cost = !pc ? Num( option, "IgcCost" ) : Num( option, "PcCost" ) > 0 ? Num( option, Flag( option, "IsOnSale" ) ? "PcSaleCost" : "PcCost" ) : 0;
			if( cost <= 0 )
				throw new ApiError( 2, "Option " + optionID + " is not sold for " + currency );
			UserOpt owned = a.Find( optionID, parentID );
			int maxCount = (int)Num( option, "MaxCount" );
			if( owned != null && owned.Unlocked && (!Flag( option, "IsRepeatable" ) || (maxCount > 0 && owned.Count >= maxCount)) )
				throw new ApiError( 4, "Already owned" );
			if( (pc ? a.PcBalance : a.IgcBalance) < cost )
				throw new ApiError( 3, "Not enough " + currency );
			if( pc )
				a.PcBalance -= cost;
			else
				a.IgcBalance -= cost;
			a.Grant( optionID, parentID, ProgressPurchased );
			return Ok( new { UserOptions = a.Options, Transaction = Transaction( pc ? 0 : -cost, optionID, pc ? -cost : 0 ) } );
		}

		/// <summary>Real-money purchases (iap/init, finalize, verify, refresh): no payment is ever taken, so unpaid.</summary>
		private JObject RealMoney( Request r )
		{
			JObject answer = Fail( Unpaid, "Payment required: this server takes no payments" );
			answer["Transaction"] = JObject.FromObject( new { TransactionID = -1, CurrencyType = 1, ResultCode = Unpaid, IgcAmount = 0, PcAmount = 0 } );
			return answer;
		}

		/// <summary>An owned option with a "sellback=N" extra gives one back for N game currency.</summary>
		private JObject Sellback( Request r )
		{
			Account a = Acc( r );
			int optionID = r.Int( "OptionID" ), parentID = r.Int( "ParentOptionID" );
			string refund = Extra( Option( optionID ), "sellback" );
			UserOpt uo = a.Find( optionID, parentID );
			if( refund == null || uo == null || !uo.Unlocked || uo.Count < 1 )
				throw new ApiError( 2, "Cannot sell that back" );
			uo.Unlocked = --uo.Count > 0;
			a.IgcBalance += double.Parse( refund );
			return Ok( new { UserOptions = a.Options, Transaction = Transaction( double.Parse( refund ), optionID ) } );
		}

		private JObject Use( Request r )
		{
			Account a = Acc( r );
			int optionID = r.Int( "OptionID" );
			UserOpt uo = a.Find( optionID, r.Int( "ParentOptionID" ) );
			if( !Flag( Option( optionID ), "IsRepeatable" ) || uo == null || uo.Count < 1 )
				throw new ApiError( 2, "Nothing to use" );
			uo.Count--;
			uo.Progress = ProgressUsed;
			return Ok( new { UserOptions = a.Options, Transaction = Transaction( 0, optionID ) } );
		}

		private JObject GetLoadout( Request r )
		{
			int optionID = r.Int( "optionID" );
			string loadout;
			Acc( r ).Loadouts.TryGetValue( optionID, out loadout );
			return Ok( new { OptionID = optionID, Loadout = loadout } );
		}

		private JObject ForgeOption( Request r )
		{
			Account a = Acc( r );
			int optionID = r.Int( "optionID" );
			return Ok( new { OptionID = optionID, NewCount = Forge( a, optionID, r.Int( "delta" ), r.Get( "extra" ), true ).Count } );
		}

		/// <summary>
		/// Uses up one held auto-forge item (an option with the "autoforge" extra, which ForgeManager has the account buy
		/// when it holds none; unpaid without one), saves the loadout and applies the posted Unlocks ({optionID: delta})
		/// as forge/forgeoption applies its delta, all or none.
		/// </summary>
		private JObject AutoForge( Request r )
		{
			Account a = Acc( r );
			UserOpt item = a.Options.FirstOrDefault( o => o.Unlocked && o.Count > 0 && m_Options.TryGetValue( o.OptionID, out JObject x ) && Extra( x, "autoforge" ) != null );
			if( item == null )
				throw new ApiError( Unpaid, "No auto-forge item held" );
			Dictionary<int, int> unlocks = JsonConvert.DeserializeObject<Dictionary<int, int>>( r.Get( "Unlocks", "{}" ) ) ?? new Dictionary<int, int>();
			foreach( bool apply in new[] { false, true } )
				foreach( KeyValuePair<int, int> u in unlocks )
					Forge( a, u.Key, u.Value, null, apply );
			item.Unlocked = --item.Count > 0;
			a.Loadouts[r.Int( "OptionID" )] = r.Get( "Loadout" );
			return Ok( new { UserOptions = a.Options } );
		}

		/// <summary>
		/// Changes an option's count by delta (with apply false, only checks it). Only options no currency buys
		/// may be counted up, and a priced one back to what the forge took of it.
		/// </summary>
		private UserOpt Forge( Account a, int optionID, int delta, string extra, bool apply )
		{
			int spent = a.ForgeSpent.GetValueOrDefault( optionID );
			if( delta > spent && !IsFree( Option( optionID ) ) )
				throw new ApiError( Unpaid, "Option " + optionID + " must be bought" );
			if( (a.Find( optionID, 0 )?.Count ?? 0) + delta < 0 )
				throw new ApiError( 3, "Not enough of option " + optionID );
			if( !apply )
				return null;
			a.ForgeSpent[optionID] = Math.Max( 0, spent - delta );
			UserOpt uo = a.FindOrAdd( optionID, 0 );
			uo.Count += delta;
			uo.Unlocked = uo.Count > 0;
			uo.Progress = ProgressCompleted;
			if( !string.IsNullOrEmpty( extra ) )
				uo.Data = extra;
			return uo;
		}

		private JObject Deduct( Request r, int optionID, int count, string result )
		{
			Account a = Acc( r );
			UserOpt uo = a.Find( optionID, 0 );
			if( uo == null || uo.Count < count )
				throw new ApiError( 3, "Not enough of option " + optionID );
			uo.Count -= count;
			uo.Unlocked = uo.Count > 0;
			return Ok( new { Result = result, ResultOptionID = optionID, UserOptions = a.Options } );
		}

		/// <summary>
		/// The stage the request's act and stage name, where the account may play it as ActStageItem decides it (its
		/// "prereq" option held, and the stage AutoSet or bought), and the account's progress on it as StageProgress
		/// reads it, for the request's difficulty and challenge.
		/// </summary>
		private JObject PlayableStage( Account a, Request r, out JObject progress )
		{
			JObject stage = m_Options.Values.FirstOrDefault( o => (string)o["Type"] == "stage" && Extra( o, "act" ) == r.Get( "act" ) && Extra( o, "stage" ) == r.Get( "stage" ) );
			if( stage == null )
				throw new ApiError( 2, "No such stage" );
			UserOpt uo = a.Find( (int)stage["OptionID"], (int)Num( stage, "ParentOptionID" ) );
			if( (Extra( stage, "prereq" ) != null && !Has( a, int.Parse( Extra( stage, "prereq" ) ) )) || !(Flag( stage, "AutoSet" ) || uo?.Unlocked == true) )
				throw new ApiError( 17, "Stage " + stage["OptionID"] + " is locked" );
			int difficulty = r.Int( "difficulty" ), challenge = r.Int( "challenge" );
			if( difficulty < 0 || difficulty >= 3 || challenge < 0 || challenge >= 5 )
				throw new ApiError( 2, "No such challenge" );
			progress = string.IsNullOrEmpty( uo?.Data ) ? JObject.FromObject( new { Difficulty = Enumerable.Range( 0, 3 ).Select( d => new { Stars = new int[5], Chests = new int[5], BestTimes = new int[5] } ) } ) : JObject.Parse( uo.Data );
			return stage;
		}

		/// <summary>
		/// Keeps the stage's progress: a star for the difficulty's challenge; pays the stage's IgcReward the first time
		/// and the XP its "xp" extra names each time. Then grants the rewards earned (GrantEarned) and names them in ExtraRewards,
		/// and the ship and weapon used (ShipOptionID, WeaponOptionID) rest for 24 hours.
		/// </summary>
		private JObject StageComplete( Request r )
		{
			Account a = Acc( r );
			JObject stage = PlayableStage( a, r, out JObject progress );
			int difficulty = r.Int( "difficulty" ), challenge = r.Int( "challenge" );
			bool already = (int)progress["Difficulty"][difficulty]["Stars"][challenge] != 0;
			progress["Difficulty"][difficulty]["Stars"][challenge] = 1;
			UserOpt uo = a.Grant( (int)stage["OptionID"], (int)Num( stage, "ParentOptionID" ), ProgressCompleted );
			uo.Data = progress.ToString( Formatting.None );
			int igc = already ? 0 : (int)Num( stage, "IgcReward" ), xp = int.Parse( Extra( stage, "xp" ) ?? "0" );
			a.IgcBalance += igc;
			a.XP += xp;
			SetLevel( a );
			List<int> rewards = GrantEarned( a, stage, m_Options.GetValueOrDefault( (int)Num( stage, "ParentOptionID" ) ) );
			foreach( int used in new[] { r.Int( "ShipOptionID" ), r.Int( "WeaponOptionID" ) } )
				if( m_Options.TryGetValue( used, out JObject item ) && ((string)item["Type"] == "ship" || (string)item["Type"] == "weapon") ) {
					UserOpt resting = a.FindOrAdd( used, 0 );
					JObject data = JObject.Parse( string.IsNullOrEmpty( resting.Data ) ? "{}" : resting.Data );
					data["AdventureLastUsed"] = DateTime.UtcNow;
					data["AdventureRestingFinished"] = DateTime.UtcNow.AddHours( 24 );
					resting.Data = data.ToString( Formatting.None );
				}
			return Ok( new { AlreadyComplete = already, XpReward = xp, IgcReward = igc, UpdatedData = uo.Data, ExtraRewards = rewards, ExtraIgc = (int)rewards.Sum( id => Num( Option( id ), "IgcReward" ) ) } );
		}

		/// <summary>The chest of the stage's difficulty and challenge opens once (StageProgress Chests), granting the options its "chest" extra names (ID,ID...).</summary>
		private JObject StageChest( Request r )
		{
			Account a = Acc( r );
			JObject stage = PlayableStage( a, r, out JObject progress );
			JToken chest = progress["Difficulty"][r.Int( "difficulty" )]["Chests"][r.Int( "challenge" )];
			if( (int)chest != 0 )
				return Ok( new { AlreadyOpened = true, RewardOptionIDs = new int[0] } );
			int[] rewards = (Extra( stage, "chest" ) ?? string.Empty).Split( ',', StringSplitOptions.RemoveEmptyEntries ).Select( int.Parse ).ToArray();
			foreach( int id in rewards )
				a.Grant( id, (int)Num( Option( id ), "ParentOptionID" ), ProgressCompleted );
			chest.Replace( 1 );
			a.FindOrAdd( (int)stage["OptionID"], (int)Num( stage, "ParentOptionID" ) ).Data = progress.ToString( Formatting.None );
			return Ok( new { AlreadyOpened = false, RewardOptionIDs = rewards } );
		}

		/// <summary>
		/// Grants, once, the rewards that stars earn, as the client's ReconcileAdventureRewards counts them: a stage's
		/// "reward=ID" once it has a star, an act's "rN=ID" once its stages hold N stars. Each pays its IgcReward;
		/// one that some currency buys is not unlocked this way.
		/// </summary>
		private List<int> GrantEarned( Account a, JObject stage, JObject act )
		{
			Func<JObject, int> stars = s => JObject.Parse( a.Find( (int)s["OptionID"], (int)Num( s, "ParentOptionID" ) )?.Data ?? "{}" )["Difficulty"]?.Sum( d => d["Stars"].Count( x => (int)x != 0 ) ) ?? 0;
			List<string> earned = new List<string>();
			if( stage != null && (string)stage["Type"] == "stage" && stars( stage ) > 0 )
				earned.Add( Extra( stage, "reward" ) );
			if( act != null && (string)act["Type"] == "act" )
				earned.AddRange( Enumerable.Range( 1, m_Options.Values.Where( o => (string)o["Type"] == "stage" && (int)Num( o, "ParentOptionID" ) == (int)act["OptionID"] ).Sum( stars ) ).Select( n => Extra( act, "r" + n ) ) );
			List<int> granted = new List<int>();
			foreach( JObject reward in earned.Where( id => id != null ).Select( id => Option( int.Parse( id ) ) ) ) {
				if( !IsFree( reward ) || a.Find( (int)reward["OptionID"], (int)Num( reward, "ParentOptionID" ) )?.Unlocked == true )
					continue;
				a.Grant( (int)reward["OptionID"], (int)Num( reward, "ParentOptionID" ), ProgressCompleted );
				a.IgcBalance += Num( reward, "IgcReward" );
				granted.Add( (int)reward["OptionID"] );
			}
			return granted;
		}

		/// <summary>A request (PanelSendRequest's, an inbox reply) from PlayerID, kept for each recipient (platform user ID) until answered.</summary>
		private JObject LogSocialRequest( Request r )
		{
			Account from = m_Accounts.Values.FirstOrDefault( x => x.PlatformUserID == r.Get( "PlayerID" ) );
			if( from == null )
				throw new ApiError( 10, "Unknown sender" );
			foreach( JProperty to in JObject.Parse( r.Get( "Requests", "{}" ) ).Properties() )
				m_SocialRequests.Add( (to.Name, new JObject { ["requestID"] = (m_NextRequestID++).ToString(), ["type"] = r.Get( "Type" ), ["title"] = r.Get( "Title" ),
					["message"] = r.Get( "Message" ), ["data"] = r.Get( "Data" ), ["timestamp"] = DateTime.UtcNow, ["from"] = from.PlatformUserID }) );
			return Ok();
		}

		private JObject GetSocialRequests( Request r )
		{
			Account a = Acc( r );
			return Ok( new { SocialRequests = m_SocialRequests.Where( s => s.To == a.PlatformUserID && (r.Get( "RequestID" ) == null || (string)s.Request["requestID"] == r.Get( "RequestID" )) ).Select( s => s.Request ) } );
		}

		/// <summary>An answered request leaves the inbox; an accepted one (a friend request) makes its sender and recipient friends.</summary>
		private JObject AcceptSocialRequest( Request r )
		{
			Account a = Acc( r );
			(string To, JObject Request) request = m_SocialRequests.FirstOrDefault( s => s.To == a.PlatformUserID && (string)s.Request["requestID"] == r.Get( "RequestID" ) );
			if( request.Request == null )
				throw new ApiError( 2, "No such request" );
			m_SocialRequests.Remove( request );
			Account from = m_Accounts.Values.FirstOrDefault( x => x.PlatformUserID == (string)request.Request["from"] );
			if( from != null && r.Get( "sAction" ) != "Ignore" ) {
				a.Neighbors.Add( from.EndAccountID );
				from.Neighbors.Add( a.EndAccountID );
			}
			return Ok();
		}

		/// <summary>
		/// Ends the rest of a ship or weapon a completed stage used (its data's AdventureLastUsed and
		/// AdventureRestingFinished, as PanelShipThumbnail reads them): paid, for the awaken option 4588's
		/// premium-currency price, or once the rest is over.
		/// </summary>
		private JObject Awaken( Request r, bool paid )
		{
			Account a = Acc( r );
			int optionID = r.Int( "restingOptionID" );
			UserOpt uo = a.Find( optionID, 0 );
			JObject data = JObject.Parse( string.IsNullOrEmpty( uo?.Data ) ? "{}" : uo.Data );
			if( data["AdventureRestingFinished"] == null )
				throw new ApiError( 2, "Option " + optionID + " is not resting" );
			double cost = paid ? Num( Option( 4588 ), "PcCost" ) : 0;
			if( !paid && (DateTime)data["AdventureRestingFinished"] > DateTime.UtcNow )
				throw new ApiError( 18, "Option " + optionID + " is still resting" );
			if( a.PcBalance < cost )
				throw new ApiError( 3, "Not enough premium currency" );
			a.PcBalance -= cost;
			data.Remove( "AdventureLastUsed" );
			data.Remove( "AdventureRestingFinished" );
			uo.Data = data.ToString( Formatting.None );
			return Ok( new { OptionIDAwoken = optionID } );
		}

		/// <summary>A continue costs option 4513's premium-currency price from the account's balance.</summary>
		private JObject StageContinue( Request r )
		{
			Account a = Acc( r );
			double cost = Num( Option( 4513 ), "PcCost" );
			if( a.PcBalance < cost )
				throw new ApiError( 3, "Not enough premium currency" );
			a.PcBalance -= cost;
			return Ok();
		}

		private JObject ShopDetail( Request r )
		{
			int optionID = r.Int( "optionID", -1 );
			return Ok( new { Details = m_Data["ShopDetails"].Where( d => optionID < 0 || (int)d["OptionID"] == optionID ) } );
		}

		private JObject PlayerStats( Request r )
		{
			Account a = Acc( r, "endAccountID" );
			return Ok( new { Stats = new { a.EndAccountID, KillsPlayer = a.Kills, DeathsTotal = a.Deaths, DeathsPlayer = a.DeathsBy.GetValueOrDefault( "Player" ),
				DeathsAI = a.DeathsBy.GetValueOrDefault( "AI" ), DeathsStructures = a.DeathsBy.GetValueOrDefault( "Structure" ), a.Matches, a.Wins, a.TotalScore,
				KdRatio = KdRatio( a ), WinRatio = WinRatio( a ), AvgScore = AvgScore( a ) } } );
		}

		private static decimal KdRatio( Account a ) { return a.Deaths == 0 ? a.Kills : (decimal)a.Kills / a.Deaths; }
		private static decimal WinRatio( Account a ) { return a.Matches == 0 ? 0 : (decimal)a.Wins / a.Matches; }
		private static int AvgScore( Account a ) { return a.Matches == 0 ? 0 : a.TotalScore / a.Matches; }

		private IEnumerable<Tuple<JObject, JObject>> MatchesOf( long id )
		{
			foreach( JObject match in m_Matches.Values )
				foreach( JObject player in match["Players"] ?? new JArray() )
					if( (long)player["ID"] == id )
						yield return Tuple.Create( match, player );
		}

		private JObject PlayerMatches( Request r )
		{
			Account a = Acc( r, "endAccountID" );
			return Ok( new { Matches = MatchesOf( a.EndAccountID ).Select( m => new { MatchID = (long)m.Item1["MatchID"], TimeEnded = (DateTime)m.Item1["TimeEnded"],
				MatchLength = (double)m.Item1["Length"], WinningTeam = (int)m.Item1["WinningTeam"], Conceded = (bool)m.Item1["Conceded"], Team = (int)m.Item2["Team"],
				Score = (int)m.Item2["Score"], IgcReward = (double)m.Item2["Igc"] } ) } );
		}

		private JObject PlayerAchievements( Request r )
		{
			Account a = Acc( r, "endAccountID" );
			return Ok( new { Achievements = m_Options.Values.Where( o => (string)o["Type"] == "achievement" ).Select( o => {
				UserOpt uo = a.Find( (int)o["OptionID"], 0 );
				return new { OptionID = (int)o["OptionID"], IsRepeatable = Flag( o, "IsRepeatable" ), AchievementAmount = (int)Num( o, "AchievementAmount" ),
					IgcReward = Num( o, "IgcReward" ), DateObtained = uo != null && uo.Unlocked ? uo.DateObtained : (DateTime?)null,
					Progress = uo == null ? 0 : (int)uo.Progress, Unlocks = uo == null || !uo.Unlocked ? 0 : Math.Max( 1, uo.Count ) };
			} ) } );
		}

		private JObject MatchDetail( Request r )
		{
			JObject match;
			if( !m_Matches.TryGetValue( r.Long( "matchID" ), out match ) )
				throw new ApiError( 2, "No such match" );
			Func<int, IEnumerable<object>> team = t => match["Players"].Where( p => (int)p["Team"] == t ).Select( p => new { Handle = (string)p["Handle"] ?? string.Empty,
				Rating = (short)p["Rating"], Lvl = (short)p["Lvl"], MatchRank = (int)p["Rank"], Score = (int)p["Score"], ShipOptionID = (int)p["Ship"],
				WeaponOptionID = (int)p["Weapon"], ShipMasteryLevel = (int)p["ShipMastery"], WeaponMasteryLevel = (int)p["WeaponMastery"], Afk = (short)p["Afk"] } );
			return Ok( new { Match = new { MatchID = (long)match["MatchID"], TimeEnded = (DateTime)match["TimeEnded"], MatchLength = (double)match["Length"],
				WinningTeam = (int)match["WinningTeam"], Conceded = (bool)match["Conceded"] }, Team0 = team( 0 ), Team1 = team( 1 ), MvpID = 0 } );
		}

		private JObject Leaderboard( Request r )
		{
			int rank = 0;
			return Ok( new { Leaders = m_Accounts.Values.Where( a => a.Matches > 0 ).OrderByDescending( a => a.Rating ).Take( 100 ).Select( a => new { Rank = ++rank, a.Handle,
				KillsPlayer = a.Kills, DeathsTotal = a.Deaths, a.Matches, a.Wins, KdRatio = KdRatio( a ), WinRatio = WinRatio( a ), AvgScore = AvgScore( a ), a.Rating } ).ToList() } );
		}

		/// <summary>
		/// The game server's match record: rewards, rating, player kills and all deaths, kept by the kind the Metrics name
		/// them (MetricsData's KdRatio counts them all), go to the players' accounts. Server agent only.
		/// </summary>
		private JObject SaveMatch( Request r )
		{
			if( !r.IsServer )
				throw new ApiError( 403, "Only the game server saves matches" );
			JObject match = JObject.Parse( r.Get( "match", "{}" ) );
			match["TimeEnded"] = DateTime.UtcNow;
			m_Matches[(long)match["MatchID"]] = match;
			foreach( JObject p in match["Players"] ?? new JArray() ) {
				if( (long)p["ID"] <= 0 || (bool)p["IsBot"] )
					continue;
				Account a = GetAccount( (long)p["ID"] );
				a.IgcBalance += (double)p["Igc"];
				a.XP += (int)p["Xp"];
				a.Rating += (short)p["RatingDelta"];
				a.Matches++;
				a.Wins += (int)p["Team"] == (int)match["WinningTeam"] ? 1 : 0;
				a.TotalScore += (int)p["Score"];
				a.Kills += (int?)(p["Metrics"] as JObject)?["Kills"]?["Player"] ?? 0;
				foreach( JProperty d in ((p["Metrics"] as JObject)?["Deaths"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>() ) {
					a.Deaths += (int)d.Value;
					a.DeathsBy[d.Name] = a.DeathsBy.GetValueOrDefault( d.Name ) + (int)d.Value;
				}
				SetLevel( a );
			}
			return Ok();
		}
	}
}
