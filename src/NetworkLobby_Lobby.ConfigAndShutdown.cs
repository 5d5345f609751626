// IMPORTANT: After changing this file in Unity - load it into Visual studio and save it so that files are encoded as UTF-8
using System;
using System.Collections;                   // For IRunnerCallBack

using System.Collections.Generic;           // For Generic.Lists for matchmaking
using System.Threading;                     // For multithreading database access.

using uLink;                                // All network communications are done thru uLink v3.1+
using Hashtable = System.Collections.Hashtable; // uLink implements .Net .Hashtable for us

using UnityEngine;
using System.Xml.Serialization;
using System.IO;
using Path = System.IO.Path;


using UENetworkView = UnityEngine.NetworkView;

public partial class NetworkLobby_Lobby : NetworkLobbyBase
{
	/// <summary>
	/// Applies one command and setting pair to the lobby's fields. MinClients commands are handed
	/// to ProcessMinClientConfigSettings first, and then the command is matched by exact name, so
	/// an unknown command changes nothing. Boolean settings count only "true" or "1" as on, so
	/// anything else, including "True", turns them off. Shutdown is not acted on here; it is only
	/// reported back to the caller through ShutdownCommand.
	/// </summary>
	private void ProcessConfigSetting(string command, string setting, ref bool ShutdownCommand)
	{
		// This runs for every command before the switch. Commands that start with
		// MinClientsForRoomCreate or MinClientsForMatchStart match no case below, so this call is
		// their only handling.
		ProcessMinClientConfigSettings(command, setting);

		switch (command)
		{
		case "ExternalIP":
			m_ExternalIP = setting;
			break;

		case "LobbyPort":
			// int.Parse throws on an empty or non-numeric setting, and this method catches
			// nothing, so a bad number ends processing of this pair with an exception to the
			// caller.
			m_LobbyPort = int.Parse(setting);
			break;

		case "MaxClientsForMatch":
			m_MaxClientsForMatch = int.Parse(setting);
			break;

		case "MaxServersPerMachine":
			m_MaxServersPerMachine = int.Parse(setting);
			break;

		case "FrameRate":
			m_TargetFrameRate = int.Parse(setting);
			break;

		case "UseULinkFrameRateFix":
			m_UseULinkFrameRateFix = (setting == "true" || setting == "1");
			break;

		case "FullRoomStartDelay":
			m_FullRoomStartDelay = float.Parse(setting);
			break;

		case "ImminentLaunchDelay":
			m_ImminentLaunchDelay = float.Parse(setting);
			break;

		case "UseFullRoomStartTimer":
			m_UseFullRoomStartTimer = (setting == "true" || setting == "1");
			break;

		case "LobbyCanSpawnServersDirectly":
			m_LobbyCanSpawnServersDirectly = (setting == "true" || setting == "1");
			break;

		case "LobbyManagesServerSpawning":
			m_LobbyManagesServerSpawning = (setting == "true" || setting == "1");
			break;

		case "RequiresEvenTeams":
			{
				bool newSetting = (setting == "true" || setting == "1");
				// Rooms are updated only on a real change, so re-reading an unchanged config
				// leaves every existing room as it is.
				if (m_RequiresEvenTeams != newSetting)
				{
					m_RequiresEvenTeams = newSetting;

					// update rooms immediately, too
					foreach (RoomInfo roomInfo in m_RoomList)
					{
						roomInfo.RequiresEvenTeams = newSetting;
					}
				}
			}
			break;

		case "MinPartySizeForForcedMatchups":
			m_MinPartySizeForForcedMatchups = int.Parse(setting);
			break;

		case "LargePartyWaitTimeThreshold":
			m_LargePartyWaitTimeThreshold = float.Parse(setting);
			break;

		case "AllowDeveloperOnlyShips":
			m_AllowDeveloperOnlyShips = (setting == "true" || setting == "1");
			break;

		case "AllowDeveloperOnlySkins":
			m_AllowDeveloperOnlySkins = (setting == "true" || setting == "1");
			break;

		case "AllowDeveloperOnlyOps":
			m_AllowDeveloperOnlyOps = (setting == "true" || setting == "1");
			break;

		case "RoomInProgressRequireEvenJoins":
			m_RoomsInProgressRequireEvenJoins = (setting == "true" || setting == "1");
			break;

		case "SendUserCountPeriod":
			{
				float newPeriod = float.Parse(setting);
				// Approximately keeps the current schedule when the same period is read again. On
				// a change, the old repeat is cancelled first so that two CheckSendNumUsersInLobby
				// schedules never overlap, and the first new call waits one full period.
				if (!Mathf.Approximately(newPeriod, m_SendUserCountPeriod))
				{
					m_SendUserCountPeriod = newPeriod;

					this.CancelInvoke("CheckSendNumUsersInLobby");
					this.InvokeRepeating("CheckSendNumUsersInLobby", m_SendUserCountPeriod, m_SendUserCountPeriod);
				}
			}
			break;

		case "CheckDisconnectedPlayersPeriod":
			{
				float newPeriod = float.Parse(setting);
				// This uses the same reschedule-on-change pattern as SendUserCountPeriod, here for
				// CheckForDisconnectedPlayers.
				if (!Mathf.Approximately(newPeriod, m_CheckDisconnectedPlayersPeriod))
				{
					m_CheckDisconnectedPlayersPeriod = newPeriod;

					this.CancelInvoke("CheckForDisconnectedPlayers");
					this.InvokeRepeating("CheckForDisconnectedPlayers", m_CheckDisconnectedPlayersPeriod, m_CheckDisconnectedPlayersPeriod);
				}
			}
			break;

		case "ApiHost":
			if (m_ApiHost != setting)
			{
				m_ApiHost = setting;
			}
			break;

		case "ApiPlatform":
			{
				// go set this on PlatformExtraInfo
				PlatformExtraInfo.SetPlatformOverride(setting, false);
			}
			break;

		case "ApiLanguage":
			if (m_ApiLanguage != setting)
				m_ApiLanguage = setting;
			break;

		case "ApiLogLevel":
			// The level is set only once the API object exists. Enum.Parse ignores case here, and
			// an unknown name makes it throw. A numeric string such as "42" parses even when no
			// member has that value, and IsDefined then drops it.
			if (null != m_QuavaVoAPI)
			{
				EndGamesAPI.LogLevel YesNoMaybe = (EndGamesAPI.LogLevel)Enum.Parse(typeof(EndGamesAPI.LogLevel), setting,true);
				if (Enum.IsDefined(typeof(EndGamesAPI.LogLevel),YesNoMaybe))
				{
					m_QuavaVoAPI.m_LogLevel = YesNoMaybe;
				}
			}
			break;

		case "ApiMaxRequests":
			{
				// This assigns through the type name, so it is a static value that is shared
				// rather than set per API object.
				EndGamesAPI.MaxSimultaneousUrlRequests = int.Parse(setting);
			}
			break;

		case "NetworkLogLevel":
			{
				// As with ApiLogLevel, undefined numeric values are dropped. SetLevel is skipped
				// when the parsed level already equals the current maximum level across all flags.
				uLink.NetworkLogLevel newLevel = (uLink.NetworkLogLevel)(byte)Enum.Parse(typeof(uLink.NetworkLogLevel), setting, true);
				if (Enum.IsDefined(typeof(uLink.NetworkLogLevel), newLevel) &&
				    newLevel != uLink.NetworkLog.GetMaxLevel(uLink.NetworkLogFlags.All))
				{
					uLink.NetworkLog.SetLevel(uLink.NetworkLogFlags.All, newLevel);
				}
			}
			break;

		case "Shutdown":
			ShutdownCommand = (setting == "true" || setting == "1");
			break;

		case "ShutdownMessage":
			m_ShutdownMessage = setting;
			break;

		case "ClientsInAvgWaitTime":
			m_ClientsInAvgWaitTime = int.Parse(setting);
			break;

		case "Kill":
			// Disconnect happens at once, but Quit is called by name five seconds later through
			// Invoke, and that method wraps Application.Quit.
			if (setting == "true" || setting == "1")
			{
				Disconnect();
				this.Invoke("Quit", 5.0f);
			}
			break;

		case "ForceOptionRefresh":
			{
				bool newSetting = (setting == "true" || setting == "1");
				// A refresh happens only when the setting goes from false to true. While it stays
				// true, later reads trigger nothing, so it must be set to false and then back to
				// true to force another refresh.
				if (newSetting != m_WantToRefreshOptions)
				{
					m_WantToRefreshOptions = newSetting;

					if (m_WantToRefreshOptions)
					{
						OptionRefresh();
					}
				}
			}
			break;

		case "OptionRefreshInterval":
			{
				float newSetting = float.Parse(setting);
				// Unlike the period cases above, this compares floats exactly. A value of zero or
				// below cancels the periodic OptionRefresh instead of rescheduling it.
				if (newSetting != m_OptionRefreshInterval)
				{
					m_OptionRefreshInterval = newSetting;

					// re-setup the repeated invoke
					this.CancelInvoke("OptionRefresh");

					if (m_OptionRefreshInterval > 0.0f)
					{
						InvokeRepeating("OptionRefresh", m_OptionRefreshInterval, m_OptionRefreshInterval);
					}
				}
			}
			break;

		case "NewbQueueLevel":
			{
				int newSetting = int.Parse(setting);
				// On a change, clients are re-split between the main queue and the level-1 queue
				// by AccountLevel. Example: at level 3, everyone in level-1 is merged back into
				// the main queue, and then clients with AccountLevel 3 or lower are copied into
				// level-1.
				if (newSetting != m_NewbQueueLvl)
				{
					m_NewbQueueLvl = newSetting;

					// first move all the q0 people back to main Q
					if (m_NewbQueueLvl > 0)
					{
						foreach (ClientInfo client in m_QueuedClientListLevel1.Values)
						{
							m_QueuedClientList.Add(client.Peer,client);
						}
						m_QueuedClientListLevel1.Clear();

						// then move eligible newbs from main Q into Q-1
						foreach (ClientInfo client in m_QueuedClientList.Values)
						{
							if (client.AccountLevel <= m_NewbQueueLvl)
							{
								m_QueuedClientListLevel1.Add(client.Peer,client);	// now on queue 0
							}
						}
						// Removal from the main queue happens in its own pass because
						// m_QueuedClientList cannot be modified while the previous loop enumerates
						// it.
						foreach (ClientInfo client in m_QueuedClientListLevel1.Values)
						{
							m_QueuedClientList.Remove(client.Peer);		// remove from main queue
						}
					}
					else // level is zero
					{
						// first move all the q0 people back to main Q
						foreach (ClientInfo client in m_QueuedClientListLevel1.Values)
						{
							m_QueuedClientList.Add(client.Peer, client);
						}
						m_QueuedClientListLevel1.Clear();
					}
					m_QueuedPlayersNeedUpdate = true;	// lobby array updater will notice this and tell clients immediately
				}
			}
			break;

		case "QueueMergeThreshold":
			m_QueueMergeThreshold = float.Parse(setting);
			break;

		case "RatingSlidePerInterval":
			m_RatingSlidePerInterval = int.Parse(setting);
			break;
		case "RatingInitialSlide":
			m_RatingInitialSlide = int.Parse(setting);
			break;
		case "RatingSlideInterval":
			m_RatingSlideInterval = float.Parse(setting);
			break;
		case "RoomRatingSlidePerInterval":
			m_RoomRatingSlidePerInterval = int.Parse(setting);
			break;
		case "RoomRatingSlideInterval":
			m_RoomRatingSlideInterval = float.Parse(setting);
			break;
		case "UseRoomCreateTimeForRating":
			m_UseRoomCreateTimeForRating = (setting == "true" || setting == "1");
			break;

		case "NewPlayerRatingAdjust":
			m_NewPlayerRatingAdjust = int.Parse(setting);
			break;

		case "MaxPartySize":
		{
			int oldPartySize = m_MaxPartySize;
			int newPartySize = int.Parse(setting);

			// Only a changed size is processed. When the new maximum is 1 or less, every client in
			// a party is removed from it. All connected clients, solo ones included, then receive
			// the new size in a single PartySize RPC.
			if (oldPartySize != newPartySize)
			{
				// handle existing party situation
				m_MaxPartySize = newPartySize;
				
				List<ClientInfo> allClients;
				this.GetAllClients(out allClients, true);
				if (null != allClients)
				{
					List<NetworkPeer> clientPeers = new List<NetworkPeer>();

					foreach (ClientInfo client in allClients)
					{
						if (m_MaxPartySize <= 1 && null != client.Party)
						{
							this.RemoveClientFromParty(client, PartyLeaveReasons.MAX_PARTY_CHANGED);
						}

						if (IsConnected(client.Peer))
						{
							clientPeers.Add(client.Peer);
						}
					}

					if (clientPeers.Count > 0)
					{
						RPCtoPeer("PartySize", clientPeers, m_MaxPartySize);
					}
				}
			}
		}
		break;

		case "MaxDevPartySize":
			m_MaxDevPartySize = int.Parse(setting);
			break;

		case "MinLevelForSoloPractice":
		{
			int oldSoloPracticeMinLevel = m_MinLevelForSoloPractice;
			int newSoloPracticeMinLevel = int.Parse(setting);
			// Connected clients hear of the new minimum only when it differs from the old one.
			if (oldSoloPracticeMinLevel != newSoloPracticeMinLevel)
			{
				m_MinLevelForSoloPractice = newSoloPracticeMinLevel;
				RPCtoAllClients("MinSoloLvl", m_MinLevelForSoloPractice);
			}
		}
		break;

		case "UseMetrics":
			m_UseMetrics = (setting == "true" || setting == "1");
			break;

		case "CreateBots":
			m_CreateBots = (setting == "true" || setting == "1");
			break;

		case "RequireValidSessionID":
			m_RequireValidSessionID = (setting == "true" || setting == "1");
			break;

		case "Watchdog":
			// The four Watchdog settings are passed straight to m_WatchDog setters.
			m_WatchDog.SetEnabled(setting == "true" || setting == "1");
			break;
		case "WatchdogCheckInterval":
			m_WatchDog.SetCheckInterval(float.Parse(setting));
			break;
		case "WatchdogMaxTime":
			m_WatchDog.SetMaxTime(int.Parse(setting));
			break;
		case "WatchdogPrefix":
			m_WatchDog.SetFilePrefix(setting);
			break;

		case "MigratePartyLeaders":
			m_MigratePartyLeaders = setting == "true" || setting == "1";
			break;

		case "RatingThresholdValue":
			// Each read replaces the whole threshold list; see ParseRatingThresholds.
			ParseRatingThresholds(setting);
			break;

		case "SkipCoopMatchFiltering":
			m_SkipCoopMatchFiltering = (setting == "true" || setting == "1");
			break;

		case "BanRoomLeaverForMinutes":
			m_BanRoomLeaverForMinutes = int.Parse(setting);
			break;

		case "BanOnLeaveRoomEnabled":
			m_BanOnLeaveRoomEnabled = (setting == "true" || setting == "1");
			break;

		// Chat spam alteration
		case "AllowableSecondsPerChat":
			m_AllowableSecondsPerChat = float.Parse(setting);
			break;
		case "ChatSpamCountLimit":
			m_ChatSpamCountLimit = int.Parse(setting);
			break;
		case "SpamMuteTimeInMinutes":
			m_SpamMuteTimeInMinutes = int.Parse(setting);
			break;
		case "SpamCountResetTimeSeconds":
			m_SpamCountResetTimeSeconds = float.Parse(setting);
			break;
		case "DevsCanSpamChat":
			m_DevsCanSpamChat = (setting == "true" || setting == "1");
			break;

		case "ChatGroups":
			// This rebuilds the groups and reassigns client chat groups only when the grouping has
			// grown or changed in count.
			ParseChatGroups(setting);
			break;

		case "ChatSplitByPlatform":
			m_ChatSplitByPlatform = (setting == "true" || setting == "1");
			break;

		case "AnnounceTierRandomRewards":
			m_AnnounceTierRandomRewards = int.Parse(setting);
			break;

		case "UseNewMatchmakingAlgorithm":
			m_UseNewMatchmakingAlgorithm = (setting == "true" || setting == "1");
			break;

		case "Timeout":
			{
				float setTimeout = float.Parse(setting);
				// The timeout goes to the global uLink config and, when present, to the m_P2P
				// config, and each is written only if it differs.
				if (uLink.Network.config.timeoutDelay != setTimeout)
				{
					uLink.Network.config.timeoutDelay = setTimeout;
				}
				if (null != m_P2P && m_P2P.config.timeoutDelay != setTimeout)
				{
					m_P2P.config.timeoutDelay = setTimeout;
				}
			}
			break;

		case "UseGlobalMapVote":
			{
				bool oldUseGlobalMapVote = m_UseGlobalMapVote;
				// Switching the vote off sends null, meaning empty vote info. Switching it on
				// zeroes the last-update time so that the next update goes out at once.
				m_UseGlobalMapVote = (setting == "true" || setting == "1");
				if (m_UseGlobalMapVote != oldUseGlobalMapVote)
				{
					if (!m_UseGlobalMapVote)
					{
						SendGlobalMapVoteInformation(null);		// empty map vote info
					}
					else
					{
						m_LastGlobalMapVoteUpdate = 0.0f;		// force the next SendGMVI update to happen immediately
					}
				}
			}
			break;
		case "GlobalMapVotePeriod":
			m_GlobalMapVotePeriod = float.Parse(setting);
			// adjust to make it seem sensible:
			if (m_GlobalMapVotePeriod < m_RemainingGlobalMapVoteTime)
			{
				m_RemainingGlobalMapVoteTime = m_GlobalMapVotePeriod;
				m_GlobalMapVoteChanged = true;
			}
			break;
		case "NumGlobalMapsForVoting":
			m_NumGlobalMapsForVoting = int.Parse(setting);
			break;
		case "GlobalMapVoteUpdatePeriod":
			m_GlobalMapVoteUpdatePeriod = float.Parse(setting);
			// Unlike the other periods, this restarts UpdateGlobalMapVote with zero delay on every
			// read, so even an unchanged value causes an immediate update.
			this.CancelInvoke("UpdateGlobalMapVote");
			this.InvokeRepeating("UpdateGlobalMapVote", 0.0f, m_GlobalMapVoteUpdatePeriod);
			break;
		case "GlobalMapAnnounceDevChanges":
			m_GlobalMapAnnounceDevChanges = (setting == "true" || setting == "1");
			break;

		case "UseInstancer":
			m_UseInstancer = setting == "true" || setting == "1";
			break;

		case "AmqpHost":
			m_AmqpHost = setting;
			break;

		case "AmqpPort":
			m_AmqpPort = int.Parse(setting);
			break;

		case "AmqpUsername":
			m_AmqpUsername = setting;
			break;

		case "AmqpPassword":
			m_AmqpPassword = setting;
			break;

		case "LobbyMetricsFile":
			sLobbyMetricsBaseFileName = setting;
			break;
		}
	}

	/// <summary>
	/// Rebuilds m_ChatGroups from groups separated by '|', each holding platform numbers separated
	/// by ','; groups are keyed 0, 1, 2 in the order written. Example: "1,2|3" gives {0:[1,2],
	/// 1:[3]}. A string with no '|' leaves the dictionary empty. Entries that fail to parse are
	/// skipped, but their group still takes a key.
	/// </summary>
	protected void ParseChatGroups(string stringToParse)
	{
		// remember old values
		Dictionary<int, List<int>> oldChatGroups = new Dictionary<int, List<int>>(m_ChatGroups);

		m_ChatGroups.Clear();

		bool anyNewGroups = false;

		if (!string.IsNullOrEmpty(stringToParse))
		{
			string[] chatStringArray = stringToParse.Split('|');
			if (chatStringArray.Length > 1)
			{
				int newKey = 0;
				for (int i = 0; i < chatStringArray.Length; i++)
				{
					string[] strPlatformsInGroup = chatStringArray[i].Split(',');
					List<int> PlatformsInGroup = new List<int>();
					for (int j = 0; j < strPlatformsInGroup.Length; j++)
					{
						int platform = -1;
						if (!int.TryParse(strPlatformsInGroup[j], out platform))
						{
							continue;
						}

						List<int> oldPlatformsForGroup = null;
						// The flag is set when a platform is under a key that did not exist
						// before, or was not in that key's old group. Platforms that are dropped
						// do not set it.
						if (oldChatGroups.TryGetValue(newKey,out oldPlatformsForGroup))
						{
							if (!oldPlatformsForGroup.Contains(platform))
							{
								anyNewGroups = true;
							}
						}
						else
						{
							anyNewGroups = true;
						}

						PlatformsInGroup.Add(platform);
					}
					m_ChatGroups.Add(newKey, PlatformsInGroup);
					newKey++;
				}
			}
		}

		// if not any new chat groups have any platforms that weren't part of the old chat groups...
		// don't do anything
		if (!anyNewGroups && (oldChatGroups.Count == m_ChatGroups.Count))
		{
			return;
		}

		// recalculate what chat group everyone is in
		foreach (ClientInfo client in m_IdleClientList.Values)
		{
			client.ChatGroupID = GetClientChatGroup(client.Platform);
		}

		foreach (ClientInfo client in m_QueuedClientList.Values)
		{
			client.ChatGroupID = GetClientChatGroup(client.Platform);
		}

		foreach (ClientInfo client in m_QueuedClientListLevel1.Values)
		{
			client.ChatGroupID = GetClientChatGroup(client.Platform);
		}

		foreach (ClientInfo client in m_SoloClientList.Values)
		{
			client.ChatGroupID = GetClientChatGroup(client.Platform);
		}
	}

	/// <summary>
	/// Replaces m_RatingThresholdValues with the distinct integers from a comma-separated string,
	/// in the order they first appear, without sorting. Entries that TryParse rejects, such as
	/// empty ones, are skipped, while surrounding spaces are tolerated by its default style.
	/// Example: "100,abc,200,100" yields [100, 200].
	/// </summary>
	protected void ParseRatingThresholds(string stringToParse)
	{
		// split by ,
		string[] thresholdValueStrings = stringToParse.Split(new char[] { ',' });

		// reset present thresholds
		m_RatingThresholdValues.Clear();

		// for each split string
		foreach (string trimmedString in thresholdValueStrings)
		{				
			int newThreshold = 0;

			// parse as int
			if (int.TryParse(trimmedString, out newThreshold))
			{
				// if unique, add to server values list
				if (!m_RatingThresholdValues.Contains(newThreshold))
				{
					m_RatingThresholdValues.Add(newThreshold);
				}
			}
		}
	}

	/// <summary>
	/// The text left after the prefix is either empty, meaning the general value, or a match type
	/// name that selects a per-match slot.
	/// </summary>
	private void ProcessMinClientConfigSettings(string command, string setting)
	{
		if (command.StartsWith("MinClientsForRoomCreate"))
		{
			// trim off command cruft so that only the match type remains
			string commandSubstring = command.Substring("MinClientsForRoomCreate".Length);

			ProcessMinClientConfigSettingSubcommand(ref m_MinClientsForRoomCreate,
			                                        ref m_MinClientsForRoomCreateList,
			                                        ref m_MinClientsForRoomCreateByMatch,
			                                        ref m_MinClientsForRoomCreateListByMatch,
			                                        commandSubstring,
			                                        setting);
		}
		else if (command.StartsWith("MinClientsForMatchStart"))
		{
			// trim off command cruft so that only the match type remains
			string commandSubstring = command.Substring("MinClientsForMatchStart".Length);

			ProcessMinClientConfigSettingSubcommand(ref m_MinClientsForMatchStart,
			                                        ref m_MinClientsForMatchStartList,
			                                        ref m_MinClientsForMatchStartByMatch,
			                                        ref m_MinClientsForMatchStartListByMatch,
			                                        commandSubstring,
			                                        setting);
		}
	}

	/// <summary>
	/// An empty suffix updates the general value and table. Otherwise the suffix must equal a
	/// MatchTypes name exactly, case included, and that name's position in GetNames is the array
	/// index. GetNames is ordered by value, so this lines up with the (int)matchType index in
	/// UpdateDynamicSettings when the values run 0, 1, 2 and so on. Names that match nothing, or
	/// indices past either array, are ignored.
	/// </summary>
	private void ProcessMinClientConfigSettingSubcommand(ref int minClients,
	                                                     ref List<KeyValuePair<int, int>> minClientList,
	                                                     ref int[] minClientsByMatch,
	                                                     ref List<KeyValuePair<int, int>>[] minClientListByMatch,
	                                                     string subcommand,
	                                                     string setting)
	{
		// general case for MinClientsXXYY
		if (subcommand == string.Empty)
		{
			ProcessIndividualMinClientConfigSetting(ref minClients, ref minClientList, setting);
		}
		else
		{
			// this is for MinClientsForRoomCreateXX, where XX is the name of a match type
			string[] matchTypes = Enum.GetNames(typeof(MatchTypes));

			int numMatchTypes = matchTypes.Length;
			for (int i = 0; i < numMatchTypes; i++)
			{
				if (matchTypes[i] == subcommand)
				{
					if (minClientsByMatch.Length > i && minClientListByMatch.Length > i)
					{
						ProcessIndividualMinClientConfigSetting(ref minClientsByMatch[i], ref minClientListByMatch[i], setting);
					}
					return;
				}
			}
		}
	}

	/// <summary>
	/// A setting with a comma is a population table, and a setting without one is a single minimum.
	/// Example: "0-2,20-4,50-6" gives the pairs (0,2), (20,4) and (50,6) and leaves minClients as
	/// it was. "3" sets minClients to 3 and leaves the table null, so ProcessMinClientVar will not
	/// override it.
	/// </summary>
	private void ProcessIndividualMinClientConfigSetting(ref int minClients,
	                                                     ref List<KeyValuePair<int, int>> minClientList,
	                                                     string setting)
	{
		minClientList = null;

		if (setting.Contains(","))
		{
			string[] minClientListArray = setting.Split(',');
			foreach (string minClientSubstr in minClientListArray)
			{
				string[] subMinClientListArray = minClientSubstr.Split('-');

				if (null == minClientList)
				{
					minClientList = new List<KeyValuePair<int, int>>();
				}

				// Each entry must be two integers joined by '-'; a missing part or a non-number
				// throws. Pairs are kept in the written order, and ProcessMinClientVar expects
				// ascending population keys.
				minClientList.Add(new KeyValuePair<int, int>(int.Parse(subMinClientListArray[0]), int.Parse(subMinClientListArray[1])));
			}
			if (minClientList.Count == 0)
			{
				Debug.LogError("Invalid MinClients config:" + setting);
			}
		}
		else // single number
		{
			minClients = int.Parse(setting);
		}
	}

	/// <summary>
	/// This is called by name through Invoke, five seconds after the Kill command.
	/// </summary>
	private void Quit()
	{
		Application.Quit();
	}

	/// <summary>
	/// Broadcasts the refresh message with force set to true. Both ForceOptionRefresh and the
	/// repeating invoke from OptionRefreshInterval call this.
	/// </summary>
	private void OptionRefresh()
	{
		bool forceRefresh = true;
		Messenger<bool>.BroadcastToAllListeners("DrameLor:Refresh",ref forceRefresh);
	}

	/// <summary>
	/// The coroutine waits one frame, then broadcasts the host and language with an ID of -1 and a
	/// null token.
	/// </summary>
	private IEnumerator SetApiHost(string apiHost, string lang)
	{
		yield return null;

		long lEID = -1;
		string token = null;
		Messenger<string, long, string, string>.BroadcastToAllListeners("DrameLor:SetExternalInfo", ref apiHost, ref lEID, ref token, ref lang);
	}

	/// <summary>
	/// Gathers the connected peers among all clients, solo included, and sends them one RPC
	/// together. If no one is connected, nothing is sent.
	/// </summary>
	private void RPCtoAllClients(string rpcName, params object[] args)
	{
		List<ClientInfo> allClients;
		GetAllClients(out allClients,true);

		List<NetworkPeer> clientPeers = new List<NetworkPeer>();

		foreach (ClientInfo client in allClients)
		{
			if (IsConnected(client.Peer))
			{
				clientPeers.Add(client.Peer);
			}
		}

		if (clientPeers.Count > 0)
		{
			RPCtoPeer(rpcName, clientPeers, args);
		}
	}
	
	/// <summary>
	/// Always assigns a new list built from the client dictionaries in a fixed order. When
	/// IncludeSolo is false, m_SoloClientList and m_ClientsInAdventure are left out. A client held
	/// in two dictionaries appears twice.
	/// </summary>
	private void GetAllClients(out List<ClientInfo> clients,bool IncludeSolo)
	{
		clients = new List<ClientInfo>();

		foreach (ClientInfo client in m_IdleClientList.Values)
		{
			clients.Add(client);
		}

		foreach (ClientInfo client in m_QueuedClientList.Values)
		{
			clients.Add(client);
		}

		foreach (ClientInfo client in m_QueuedClientListLevel1.Values)
		{
			clients.Add(client);
		}

		foreach (ClientInfo client in m_ClientsInRooms.Values)
		{
			clients.Add(client);
		}

		foreach (ClientInfo client in m_ClientsInPreRoom.Values)
		{
			clients.Add(client);
		}

		foreach (ClientInfo client in m_ClientsWaitingOnUserInfo.Values)
		{
			clients.Add(client);
		}

		if (!IncludeSolo)
		{
			return;
		}

		foreach (ClientInfo client in m_SoloClientList.Values)
		{
			clients.Add(client);
		}

		foreach (ClientInfo client in m_ClientsInAdventure.Values)
		{
			clients.Add(client);
		}
	}

	/// <summary>
	/// Tells every connected client about the shutdown, moves them back to idle and out of parties,
	/// then empties the queues, rooms and room timers. Each room's server is returned from the
	/// assigned list to the empty list. Completion is signalled here only when no active servers
	/// remain.
	/// </summary>
	private void PrepareForShutdown()
	{
		m_HasNotifiedShutdownComplete = false;

		List<ClientInfo> allClients;
		GetAllClients(out allClients,true);

		foreach (ClientInfo client in allClients)
		{
			if (IsConnected(client.Peer))
			{
				RPCtoPeer("LobbyShutdown", client.Peer, m_ShutdownMessage,false);
			}

			// put client back into idle list
			ClientInfo removedClient;
			// The ContainsKey test runs first, so idle clients are never removed and re-added. A
			// client is added to idle only when RemoveClientFromQueues reports that it was found.
			if (!m_IdleClientList.ContainsKey(client.Peer) && RemoveClientFromQueues(client.Peer,out removedClient))
			{
				m_IdleClientList.Add(client.Peer, client);
			}

			// bump them out of any parties
			if (null != client.Party)
			{
				RemoveClientFromParty(client, PartyLeaveReasons.PLAYER_LEFT);
			}
		}
		// Clearing after the loop is allowed because the loop walks the separate list returned by
		// GetAllClients, not these dictionaries.
		m_QueuedClientList.Clear();
		m_QueuedClientListLevel1.Clear();
		m_ClientsInRooms.Clear();
		m_ClientsInPreRoom.Clear();
		m_ClientsWaitingOnRejoin.Clear();

		foreach (RoomInfo roomInfo in m_RoomList)
		{
			roomInfo.Clients.Clear();
			CancelRoomTimers(roomInfo);

			if (null != roomInfo.Server)
			{
				m_AssignedServerList.Remove(roomInfo.Server.Peer);
				m_EmptyServerList.Add(roomInfo.Server.Peer, roomInfo.Server);
			}
		}
		m_RoomList.Clear();

		// While servers are still active, completion is not signalled here.
		if (m_ActiveServerList.Count == 0)
		{
			NotifyShutdownComplete();
		}
	}

	/// <summary>
	/// Resets the completion flag and sends LobbyShutdownCancel to connected clients. The queues,
	/// parties and rooms cleared by PrepareForShutdown are not restored.
	/// </summary>
	private void CancelShutdown()
	{
		m_HasNotifiedShutdownComplete = false;

		List<ClientInfo> allClients;
		GetAllClients(out allClients,true);

		foreach (ClientInfo client in allClients)
		{
			if (IsConnected(client.Peer))
			{
				RPCtoPeer("LobbyShutdownCancel", client.Peer);
			}
		}
	}

	/// <summary>
	/// Writes the current local time to shutdowncomplete.txt under Application.dataPath, replacing
	/// any earlier file. The flag is set only if the write succeeds; any exception is logged and
	/// leaves the flag false.
	/// </summary>
	private void NotifyShutdownComplete()
	{
		try
		{
			Debug.Log("Shutdown is ready");
			StreamWriter writer = System.IO.File.CreateText(Application.dataPath + "/shutdowncomplete.txt");
			if (null != writer)
			{
				writer.WriteLine(System.DateTime.Now);
				writer.Close();
			}
			m_HasNotifiedShutdownComplete = true;
		}
		catch (Exception)
		{
			Debug.Log( "Unable to notify of ShutdownComplete:" + Application.dataPath + "/shutdowncomplete.txt");
		}
	}

	/// <summary>
	/// Broadcasts a news request with the category name and ID, no skip value and a top of -1, and
	/// passes MaintenanceNewsLoaded as the callback.
	/// </summary>
	void CheckForMaintenanceNews()
	{
		// Time to make the lobby query us for news!  We can join this as soon as EndGamesAPI.GetNewsByCategory returns.
		System.Nullable<int> NotifyCategoryID = 5; //hard code the news ID to 5 cause sprint 10 foo same as model notify category id of "notifications".
		System.Nullable<int> skip = null;

		int top = -1;
		string notifyCategoryIDName = "notifications";

		QuavaVoAPIModels.ResponseDelegate maintenanceNewsLoadedEvent = new QuavaVoAPIModels.ResponseDelegate(MaintenanceNewsLoaded);
		Messenger<string, Nullable<int>, Nullable<int>, int, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:GetNewsByCategory", ref notifyCategoryIDName, ref NotifyCategoryID, ref skip, ref top, ref maintenanceNewsLoadedEvent);
	}

	/// <summary>
	/// A null response changes nothing. A successful list with items takes the first item's
	/// Subject, and a failed or non-NewsList response clears the message. A successful but empty
	/// list keeps the previous message. Clients get MaintStatusUpdt only when the message changed.
	/// </summary>
	void MaintenanceNewsLoaded(object response)
	{
		if (null != response)
		{
			string oldMessage = m_MaintenanceMessage;
			QuavaVoAPIModels.NewsList newsResult = response as QuavaVoAPIModels.NewsList;

			// Now that we have the result, we need to handle it.
			if ( null != newsResult && null != newsResult.NewsItems && newsResult.NewsItems.Count > 0 && newsResult.success )
			{
				m_MaintenanceMessage = newsResult.NewsItems[0].Subject;
			}
			else if ( null == newsResult || !newsResult.success )
			{
				m_MaintenanceMessage = string.Empty;
			}

			if ( oldMessage != m_MaintenanceMessage )
			{
				RPCtoAllClients("MaintStatusUpdt", m_MaintenanceMessage);
			}
		}
	}

	/// <summary>
	/// Population counts clients in the rooms of active servers plus idle clients and both queues;
	/// pre-room, solo, adventure and waiting clients are not counted. Every general and per-match
	/// minimum is then re-read from its table.
	/// </summary>
	private void UpdateDynamicSettings()
	{
		// get the pop
		int currentPop = 0;
		foreach (ServerInfo server in m_ActiveServerList.Values)
		{
			// Each active server is expected to have a Room here.
			currentPop += server.Room.Clients.Count;
		}
		currentPop += m_IdleClientList.Count + m_QueuedClientList.Count + m_QueuedClientListLevel1.Count;

		// adjust
		ProcessMinClientVar("MinClientsForMatchStart", ref m_MinClientsForMatchStart, m_MinClientsForMatchStartList, currentPop);
		ProcessMinClientVar("MinClientsForRoomCreate", ref m_MinClientsForRoomCreate, m_MinClientsForRoomCreateList, currentPop);

		Array matchTypes = System.Enum.GetValues(typeof(MatchTypes));
		// The loop steps by one from the lowest to the highest MatchTypes value and indexes the
		// per-match arrays with (int)matchType, so those arrays must cover that whole range.
		for (MatchTypes matchType = (MatchTypes)matchTypes.GetValue(0); matchType <= (MatchTypes)matchTypes.GetValue(matchTypes.Length - 1); matchType++)
		{
			ProcessMinClientVar(
				"MinClientsForMatchStart" + matchType.ToString(),
				ref m_MinClientsForMatchStartByMatch[(int)matchType],
				m_MinClientsForMatchStartListByMatch[(int)matchType],
				currentPop);

			ProcessMinClientVar(
				"MinClientsForRoomCreate" + matchType.ToString(),
				ref m_MinClientsForRoomCreateByMatch[(int)matchType],
				m_MinClientsForRoomCreateListByMatch[(int)matchType],
				currentPop);
		}
	}

	/// <summary>
	/// Walks the ascending table and keeps the Value of the last pair whose Key is at or below
	/// currentPop. Example: with (0,2), (20,4) and (50,6), a population of 35 gives 4 and a
	/// population of 10 gives 2. A null table, or a population below the first Key, keeps the
	/// previous value. The result is logged only on change.
	/// </summary>
	private void ProcessMinClientVar(string minClientVarName, ref int minClients, List<KeyValuePair<int, int>> minClientsPerPop, int currentPop)
	{
		int oldMinClientValue = minClients;

		if (null != minClientsPerPop)
		{
			// list is sorted already
			foreach (KeyValuePair<int, int> requirementPair in minClientsPerPop)
			{
				if (currentPop >= requirementPair.Key)
				{
					minClients = requirementPair.Value;
				}
				else
				{
					break;
				}
			}
		}

		if (oldMinClientValue != minClients)
		{
			Debug.Log("Updating " + minClientVarName + ":" + minClients.ToString());
		}
	}
}
