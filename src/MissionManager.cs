using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ENDGames.UI;
using ENDGames.Localization;
using static QuavaVoAPIModels;

public class MissionManager : MonoBehaviour {

	#region Serialized Members

	/// <summary>
	/// Display control that can be toggled for giving users an indication that they have an active mission.
	/// </summary>
	public GameObject m_Icon;
	
	/// <summary>
	/// Display control that is toggled if the mission is completed.
	/// </summary>
	public GameObject m_IconAttention;

	#endregion

	#region Members

	/// <summary>
	/// Mission state is static and shared by every MissionManager instance; each component only
	/// drives its own icon and dialog.
	/// </summary>
	private static List<Mission> m_Missions;
	private static List<Mission> m_RandomMissions;
	private static Mission m_CurrentMission;
	private static UserRecord m_UserInfo;

	private static bool m_AutoOpenNext = false;
	private static bool m_Init = false;

	private static int m_PreviousMissionID = 0;
	private static MainMenuManager.Menu m_OpenNextMenu = MainMenuManager.Menu.None;

	#endregion

	#region Classes and Enums

	public class Mission
	{
		public Option Option;
		public MissionData Data;
		public int LevelReq = 0;
		public int OptionReq = 0;
		public MissionType Type = MissionType.CUSTOM;
		public bool OfflineOnly = false;
		public bool PvpOnly = false;
		public string MatchValue;
		public Projectile.OriginatorType OriginatorType;
		public GameMode.GameModeEnum GMode = GameMode.GameModeEnum.All;
		public Stats.OpponentType OpponentType = Stats.OpponentType.Player;
		public MainMenuManager.Menu Menu;
		public int Total = 1;
		public bool AutoOpen = false;
		public MainMenuManager.Menu OpenOnClaim = MainMenuManager.Menu.None;
	}

	[System.Serializable]
	public class MissionData
	{
		public bool Completed = false;
		public int Progress = 0;
	}

	public enum MissionType
	{
		CUSTOM,
		ADVENTURE,
		COLLECT,
		KILL,
		KILLWITH,
		PLAY,
		WIN,
		MENU,
		PURCHASE,
		ACHIEVE
	}

	/// <summary>
	/// Completed missions sort first, so a mission ready to claim is chosen before any unfinished
	/// one. Next come missions with an Option, by ascending OptionID.
	/// </summary>
	protected class MissionSortComparer : IComparer<Mission>
	{
		public int Compare(Mission x, Mission y)
		{
			if (x.Data.Completed && !y.Data.Completed)
			{
				return -1;
			}
			else if (y.Data.Completed && !x.Data.Completed)
			{
				return 1;
			}
			else if (x.Option != null && y.Option == null)
			{
				return -1;
			}
			else if (x.Option == null && y.Option != null)
			{
				return 1;
			}
			else if (x.Option != null && y.Option != null)
			{
				return x.Option.OptionID.CompareTo(y.Option.OptionID);
			}
			return 0;
		}
	}

	#endregion

	#region Behavior Methods

	/// <summary>
	/// Unity hook
	/// </summary>
	private void Start()
	{
		// The icon's button calls OpenMissionDialog by name, so renaming the method breaks the
		// button.
		if (null != m_Icon)
		{
			UIButton btn = m_Icon.GetComponent<UIButton>();
			btn.scriptWithMethodToInvoke = this;
			btn.methodToInvoke = "OpenMissionDialog";

			RefreshControls();
		}
	}

	/// <summary>
	/// Hook to messaging system
	/// </summary>
	private void OnEnable()
	{
		Messenger.AddListener(gameObject, MsgKeys.MissionAvailable, new Callback(RefreshControls));

		Messenger<int>.AddListener(gameObject, MsgKeys.MissionUpdate, new Callback<int>(OnMissionUpdate));
		Messenger<int>.AddListener(gameObject, MsgKeys.MissionComplete, new Callback<int>(OnMissionUpdate));
		Messenger<int, EndGamesAPI.PurchaseResponse, string, TransactionResult>.AddListener(gameObject, "DrameLor:PurchaseResponse", new Callback<int, EndGamesAPI.PurchaseResponse, string, TransactionResult>(OnPurchaseResponse));
		Messenger.AddListener(gameObject, MsgKeys.LoadingFinished, new Callback(OnLoadingFinished));
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, new Callback<bool>(OnJoinedLobbyRoom));

		Messenger<UserOptionUpdateList>.AddListener(gameObject, "DrameLor:UserOptionsUpdated", new Callback<UserOptionUpdateList>(OnOptionsUpdated));
		Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", new Callback(OnUserInfoRefreshed));
	}

	private void OnDisable()
	{
		Messenger.RemoveListener(gameObject, MsgKeys.MissionAvailable, new Callback(RefreshControls));

		Messenger<int>.RemoveListener(gameObject, MsgKeys.MissionUpdate, new Callback<int>(OnMissionUpdate));
		Messenger<int>.RemoveListener(gameObject, MsgKeys.MissionComplete, new Callback<int>(OnMissionUpdate));
		Messenger<int, EndGamesAPI.PurchaseResponse, string, TransactionResult>.RemoveListener(gameObject, "DrameLor:PurchaseResponse", new Callback<int, EndGamesAPI.PurchaseResponse, string, TransactionResult>(OnPurchaseResponse));
		Messenger.RemoveListener(gameObject, MsgKeys.LoadingFinished, new Callback(OnLoadingFinished));
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, new Callback<bool>(OnJoinedLobbyRoom));

		Messenger<UserOptionUpdateList>.RemoveListener(gameObject, "DrameLor:UserOptionsUpdated", new Callback<UserOptionUpdateList>(OnOptionsUpdated));
		Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", new Callback(OnUserInfoRefreshed));
	}

	/// <summary>
	/// Updates the controls after the mission has been reconciled.
	/// </summary>
	/// <param name="optionID">Option identifier.</param>
	private void OnMissionUpdate(ref int optionID)
	{
		RefreshControls();
	}

	private void OnLoadingFinished()
	{
		if (null != m_CurrentMission)
		{
			// A mission completed while loading pops its dialog once controls refresh.
			if (m_CurrentMission.Data.Completed)
			{
				m_AutoOpenNext = true;
			}

			RefreshControls();
		}
	}

	private void OnJoinedLobbyRoom(ref bool isInLobby)
	{
		bool showIcon = (null != m_CurrentMission);

		if (null != m_Icon)
		{
			// Inside the lobby both icons are hidden; outside it both show whenever a mission
			// exists, whether or not it is completed.
			m_Icon.SetActive((!isInLobby) && showIcon);
		}

		if (null != m_IconAttention)
		{
			m_IconAttention.SetActive((!isInLobby) && showIcon);
		}
	}

	private void RefreshControls()
	{
		if (null == m_CurrentMission)
		{
			if (null != m_Icon)
			{
				m_Icon.SetActive(false);
			}
			
			if (null != m_IconAttention)
			{
				m_IconAttention.SetActive(false);
			}
		}
		else
		{
			if (null != m_Icon)
			{
				m_Icon.SetActive(true);
			}

			if (null != m_IconAttention)
			{
				m_IconAttention.SetActive(m_CurrentMission.Data.Completed);
			}

			// If autoOpen was set to true, pop the mission dialog
			if (m_CurrentMission.AutoOpen || m_AutoOpenNext)
			{
				OpenMissionDialog();
			}

			// The one-shot flag is cleared after every refresh that has a mission. AutoOpen
			// missions still open on each refresh.
			m_AutoOpenNext = false;
		}
	}

	/// <summary>
	/// Sends DisplayMenu message with MissionDialog to action, waiting for main menu to be accepting new dialogs.
	/// </summary>
	private void OpenMissionDialog()
	{
		// WaitForNoMenu schedules its own retry, so returning here postpones the dialog rather
		// than dropping it.
		if (null == m_CurrentMission || WaitForNoMenu())
		{
			// return if we don't have any missions to open or active menu is taking too long.
			return;
		}

		// A menu queued by a claim opens in place of the mission dialog, once.
		if (MainMenuManager.Menu.None != m_OpenNextMenu)
		{
			Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref m_OpenNextMenu);
			m_OpenNextMenu = MainMenuManager.Menu.None;
			return;
		}

		MainMenuManager.Menu menu = MainMenuManager.Menu.MissionDialog;
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);

		// The point-of-interest focus is sent only for unfinished missions.
		if (null != m_CurrentMission && !m_CurrentMission.Data.Completed)
		{
			// initiate focus onto POI if mission requires
			if (m_CurrentMission.Option.HasExtra("focus"))
			{
				string poiName = m_CurrentMission.Option.GetExtra("focus");
				Messenger<string>.BroadcastToAllListeners(MsgKeys.FocusMenuPOI, ref poiName);
			}
		}
	}

	private bool WaitForNoMenu()
	{
		MenuState activeMenu = MenuState.None;

		Messenger<MenuState>.BroadcastToAllListeners("GetMenuState", ref activeMenu);
		if (MenuState.None != activeMenu)
		{
			// menu is currently active, try and display this menu again in 0.1 seconds.
			CancelInvoke("OpenMissionDialog");
			Invoke("OpenMissionDialog", 0.1f);

			return true;
		}

		return false;
	}

	private void OnPurchaseResponse(ref int optionID, ref EndGamesAPI.PurchaseResponse response, ref string message, ref TransactionResult result)
	{
		// verify success
		if (!response.Equals(EndGamesAPI.PurchaseResponse.SUCCESS) || null == m_CurrentMission)
		{
			return;
		}

		// if this is the mission option, then end it
		if (optionID == m_CurrentMission.Option.OptionID)
		{
			Messenger<int>.BroadcastToAllListeners(MsgKeys.MissionComplete, ref m_CurrentMission.Option.OptionID);
			m_PreviousMissionID = m_CurrentMission.Option.OptionID;

			// forces mission to do a last check for completion. e.g. first run result
			SetNextMission(true);
			return;
		}

		// Other purchases only count toward PURCHASE missions.
		if (m_CurrentMission.Type != MissionType.PURCHASE)
		{
			return;
		}

		// compare response options with mission match value
		bool match = false;
		// TryParse leaves count at 0 when MatchValue is not numeric, so only the option type
		// comparison can match. Unlock keys that are not integers are ignored.
		int count = -1;
		int.TryParse(m_CurrentMission.MatchValue, out count);

		foreach (string key in result.Unlocks.Keys)
		{
			Option option = null;
			int value = 0;
			
			if (int.TryParse(key, out value))
			{
				if (count > 0 && value == count)
				{
					match = true;
				}
				else if(EndGamesAPIUtilities.GetOption(value, out option, Locale.xx) 
				        && option.Type.ToLower().Equals(m_CurrentMission.MatchValue))
				{
					match = true;
				}
			}

			if (match)
			{
				// One matching unlock completes the mission outright; Total is not counted for
				// purchases.
				CompleteMission(m_CurrentMission.Option.OptionID);
				break;
			}
		}
	}

	private void OnOptionsUpdated(ref UserOptionUpdateList updateList)
	{
		SetNextMission();
	}

	private void OnUserInfoRefreshed()
	{
		// if the current mission isn't completed and the user info has updated, then try and reconcile this data	
		if (null != m_CurrentMission
		    && !m_CurrentMission.Data.Completed
		    && ReconcileActiveMission(m_CurrentMission))
		{
			m_AutoOpenNext = true;
			SaveCurrentMission(true);
		}
	}

	#endregion

	#region Static Public Methods

	/// <summary>
	/// Initialize the entire component
	/// </summary>
	public static void Init()
	{
		// m_Init is set only at the end of the try, so a run that throws leaves it false and a
		// later call starts over with new lists.
		if (m_Init)
		{
			return;
		}

		Debug.Log("Initializing Mission Manager...");

		try
		{
			// get initial user info for filtering missions
			Messenger<UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref m_UserInfo);

			// fetch all of the missions and userdata
			m_Missions = new List<Mission>();
			m_RandomMissions = new List<Mission>();
			Option[] options = EndGamesAPIUtilities.GetOptionsByType("missions");

			int currentMission = GlobalSettings.GetCurrentMission();

			for (int i = 0, iMax = options.Length; i < iMax; i++)
			{
				// filter the options down to only those that match the criteria
				if (!options[i].UserValues.Unlocked || options[i].IsRepeatable)
				{
					Mission mission = new Mission { Option = options[i], Data = options[i].UserValues.DeserializeData<MissionData>() };

					// build default user mission data when nothing has saved yet.
					if (null == mission.Data)
					{
						mission.Data = new MissionData();
					}

					// parse the option requirements
					ParseRequirements(mission);

					// parse the option mission info
					ParseMission(mission);

					// "random" missions form a separate unsorted pool, used only when no ordered
					// mission is playable.
					if (mission.Option.HasExtra("random"))
					{					
						m_RandomMissions.Add(mission);
					}
					else
					{
						m_Missions.Add(mission);
					}

					// has to happen after the level and req are set
					if (currentMission == mission.Option.OptionID && IsMissionPlayable(mission))
					{
						m_CurrentMission = mission;
					}
				}
			}

			// sort the missions by completion and option id
			m_Missions.Sort(new MissionSortComparer());

			// initialize the current mission and display missions
			SetNextMission();

			// check first time user so we don't stick user with incorrect mission
			CheckFirstTimePlayer();

			m_Init = true;
		}
		catch{ }
	}

	/// <summary>
	/// First time users have a level 2 mission, but on restart, we want them to have a mission that aligns with 
	/// their level.
	/// </summary>
	public static void CheckFirstTimePlayer()
	{
		// Applies only above level 1 while the current mission carries "first". It clears the
		// current mission without choosing another; the next SetNextMission does that.
		if (m_UserInfo.Lvl > 1 && null != m_CurrentMission && m_CurrentMission.Option.HasExtra("first"))
		{
			m_CurrentMission = null;
			int currentMissionID = 4570;
			float percent = UserOption.s_ProgressCompleted;
			int cost = 0;
			string optionData = null;
			Messenger<int, int, float, string>.BroadcastToAllListeners("DrameLor:SaveOption", ref currentMissionID, ref cost, ref percent, ref optionData);
		}
	}

	/// <summary>
	/// Gets the current mission.
	/// </summary>
	/// <returns>The current mission.</returns>
	public static Mission GetCurrentMission()
	{
		return m_CurrentMission;
	}

	public static bool IsFirstMission()
	{
		if (null != m_CurrentMission && m_CurrentMission.Option.HasExtra("first") && !m_CurrentMission.Data.Completed)
		{
			return true;
		}
		return false;
	}

	public static bool IsMissionComplete()
	{
		if (null == m_CurrentMission)
		{
			return false;
		}

		return m_CurrentMission.Data.Completed;
	}

	public static bool IsMissionComplete(int optionID)
	{
		// Owning the option counts as complete; otherwise the current mission's flag decides.
		bool missionCompleted = EndGamesAPIUtilities.GetHasOption(optionID);

		if (!missionCompleted && null != m_CurrentMission && m_CurrentMission.Option.OptionID == optionID)
		{
			missionCompleted = m_CurrentMission.Data.Completed;
		}

		return missionCompleted;
	}

	/// <summary>
	/// Complete the mission with specified optionID, pending the mission option has the user the option already.
	/// </summary>
	/// <param name="optionID">Option identifier.</param>
	public static void CompleteMission(int optionID)
	{
		if (null != m_CurrentMission && m_CurrentMission.Option.OptionID == optionID)
		{
			SaveCurrentMission(true);
		}
	}

	public static void ClaimCurrentReward()
	{
		if (null != m_CurrentMission && m_CurrentMission.Data.Completed)
		{
			SaveCurrentMission(true, true);
		}
	}

	public static void AdventureComplete()
	{
		// MatchValue holds "act-stage", compared with the stage just finished.
		if (null != m_CurrentMission && m_CurrentMission.Type == MissionType.ADVENTURE && m_CurrentMission.MatchValue.Equals(GlobalSettings.sAdventureAct.ToString() + "-" + GlobalSettings.sAdventureStage.ToString()))
		{
			CompleteMission(m_CurrentMission.Option.OptionID);
		}
	}

	public static void MatchEnd(PlayerNode player, PanelSummary.MatchEndStorage data, bool victory, Dictionary<string, MetricsManager.UnlockedAchievement> achievements)
	{
		// Progress is skipped for offline-only missions in online matches, PvP-only missions in
		// non-PvP matches, and missions already completed.
		if (null == m_CurrentMission || (m_CurrentMission.OfflineOnly && !data.isOffline) || (m_CurrentMission.PvpOnly && !data.isPvp) || (null != m_CurrentMission.Data && m_CurrentMission.Data.Completed))
		{
			return;
		}

		// figure out current mode and compare to what mission wants
		GameMode.GameModeEnum gameMode = GameMode.GameModeEnum.DOTA;
		Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetGameMode", ref gameMode);

		switch (m_CurrentMission.Type)
		{
		case MissionType.COLLECT:
			if (m_CurrentMission.MatchValue == "gold")
			{
				m_CurrentMission.Data.Progress += player.Metrics.Totals.AtomCollected;
			}
			else if (m_CurrentMission.MatchValue == "crystal")
			{
				m_CurrentMission.Data.Progress += data.igcEarned;
			}
			break;
		case MissionType.KILL:
			m_CurrentMission.Data.Progress += player.Metrics.Totals.GetKills(m_CurrentMission.OpponentType);
			break;
		case MissionType.KILLWITH:
			if (m_CurrentMission.OriginatorType == Projectile.OriginatorType.WEAPON)
			{
				m_CurrentMission.Data.Progress += player.Metrics.Totals.KillsWithWeapon;
			}
			else if (m_CurrentMission.OriginatorType == Projectile.OriginatorType.SHIP)
			{
				m_CurrentMission.Data.Progress += player.Metrics.Totals.KillsWithShip;
			}
			break;
		case MissionType.PLAY:
			if (m_CurrentMission.GMode == GameMode.GameModeEnum.All || gameMode == m_CurrentMission.GMode)
			{
				m_CurrentMission.Data.Progress += 1;
			}
			break;
		case MissionType.WIN:
			if (victory
			    && (m_CurrentMission.GMode == GameMode.GameModeEnum.All || gameMode == m_CurrentMission.GMode))
			{
				m_CurrentMission.Data.Progress += 1;
			}
			break;
		case MissionType.ACHIEVE:
			
			int achievementID = -1;
			
			// match value may be the achievement option id or the achievement name; we don't require data key here because the unlocked achievements handle this check.
			if (null == achievements || !int.TryParse(m_CurrentMission.MatchValue, out achievementID))
			{
				break;
			}
			
			bool isNew = false;
			Option achievement;

			foreach (MetricsManager.UnlockedAchievement unlocked in achievements.Values)
			{
				if (unlocked.OptionID == achievementID)
				{
					isNew = true;
					break;
				}
			}

			// if we reward more than once, always only incrament progress by 1
			if (!isNew && EndGamesAPIUtilities.GetHasOption(achievementID, out achievement) && !achievement.IsRepeatable)
			{
				isNew = true;
			}

			if (isNew)
			{
				m_CurrentMission.Data.Progress += 1;
			}
			break;
		}

		// dirty bit to save new data if we're still below the threshold
		bool shouldSave = false;

		// check if we are done and update the progress if we aren't passing the total amount
		if (m_CurrentMission.Data.Progress >= m_CurrentMission.Total)
		{
			m_CurrentMission.Data.Progress = m_CurrentMission.Total;
			shouldSave = true;
		}
		else
		{
			if (m_CurrentMission.Option.HasExtra("matchReset"))
			{
				m_CurrentMission.Data.Progress = 0;				
			}
		}
		
		// A save with false still writes the new progress and sends MissionUpdate.
		SaveCurrentMission(shouldSave);
	}

	public static void MenuVisit(MainMenuManager.Menu menu)
	{
		if (null != m_CurrentMission && m_CurrentMission.Type == MissionType.MENU && m_CurrentMission.Menu == menu)
		{
			CompleteMission(m_CurrentMission.Option.OptionID);
		}
	}

	#endregion

	#region Static Private Methods

	/// <summary>
	/// Sets the next mission based on filtering criteria.
	/// </summary>
	private static void SetNextMission(bool autoOpen = false)
	{
		// get user info in case we were already in the menu when a level update occurred
		Messenger<UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref m_UserInfo);

		// IsMissionPlayable reads m_UserInfo.Lvl, so nothing is chosen without user info.
		if (null == m_UserInfo)
		{
			return;
		}

		// Drops a current mission that no longer qualifies, for example one just claimed or now
		// owned and not repeatable. A null mission also fails here.
		if (!IsMissionPlayable(m_CurrentMission))
		{
			m_CurrentMission = null;
		}

		// first choose a priority mission - we have to search entire list of missions for ones that are ready to claim
		if (null == m_CurrentMission && null != m_Missions && m_Missions.Count > 0)
		{
			for (int i = 0, iMax = m_Missions.Count; i < iMax; i++)
			{
				if (IsMissionPlayable(m_Missions[i]))
				{
					m_CurrentMission = m_Missions[i];
					break;
				}
			}
		}

		// nothing was found in the normal mission queue then pick randomly from random ones
		if (null == m_CurrentMission && null != m_RandomMissions && m_RandomMissions.Count > 0)
		{
			List<int> availableRandom = new List<int>();

			for (int i = 0, iMax = m_RandomMissions.Count; i < iMax; i++)
			{
				if (IsMissionPlayable(m_RandomMissions[i]))
				{
					availableRandom.Add(i);
				}
			}

			if (availableRandom.Count > 0)
			{
				// Unity's integer Random.Range excludes the upper bound, so the index always falls
				// inside availableRandom.
				m_CurrentMission = m_RandomMissions[availableRandom[Random.Range(0, availableRandom.Count)]];
			}
		}

		if (null == m_CurrentMission)
		{
			Debug.LogWarning("No available missions found.");
			// 0 is stored when no mission qualifies.
			GlobalSettings.SetCurrentMission(0);
		}
		else
		{
			Debug.Log("Mission set: " + m_CurrentMission.Option.OptionID + ": " + m_CurrentMission.Option.Name);
			GlobalSettings.SetCurrentMission(m_CurrentMission.Option.OptionID);
		}

		// An "autocomplete" mission is claimed as soon as it is picked. The claim calls
		// SetNextMission again, so each autocomplete mission picked in a row is claimed in turn
		// before any dialog is offered.
		if (null != m_CurrentMission && null != m_CurrentMission.Option && m_CurrentMission.Option.HasExtra("autocomplete"))
		{
			m_AutoOpenNext = false;
			SaveCurrentMission(true, true);
		}
		else if (null != m_CurrentMission && null != m_CurrentMission.Option && !m_CurrentMission.Data.Completed && ReconcileActiveMission(m_CurrentMission))
		{
			// this particular mission is completed and should be saved; once done, then do actual background save and continue to next mission
			m_AutoOpenNext = true;
			SaveCurrentMission(true);
		}
		else
		{
			m_AutoOpenNext = autoOpen;
			Messenger.BroadcastToAllListeners(MsgKeys.MissionAvailable);
		}
	}

	private static bool IsMissionPlayable(Mission mission)
	{
		if (null == mission)
		{
			return false;
		}

		// the previous mission is not eligible for new current missions until activeMission is updated
		if (mission.Option.OptionID == m_PreviousMissionID)
		{
			return false;
		}

		// this mission is not valid for this account based on requirements matching
		if (mission.LevelReq > m_UserInfo.Lvl)
		{
			return false;
		}

		// this mission is not valid because the user has to have purchased a particular unlock
		if (mission.OptionReq > 0 && !EndGamesAPIUtilities.GetHasOption(mission.OptionReq))
		{
			return false;
		}

		// if this mission is not repeatable and they have it, move on to next
		if (EndGamesAPIUtilities.GetHasOption(mission.Option.OptionID) && !mission.Option.IsRepeatable)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Writes the current mission's data to the option store and broadcasts MissionComplete on a
	/// claim, otherwise MissionUpdate. Passing false for completed also clears the Completed flag.
	/// With no current mission it only tries to pick one.
	/// </summary>
	private static void SaveCurrentMission(bool completed, bool claim = false)
	{
		if (null != m_CurrentMission)
		{
			// we have an update to make to the current mission save it
			m_CurrentMission.Data.Completed = completed;

			if (completed)
			{
				m_CurrentMission.Data.Progress = m_CurrentMission.Total;
			}

			// Claiming replaces the data with a fresh record, so a claim always stores Completed
			// false and Progress 0, whatever was set just above. A repeatable mission picked again
			// starts from zero.
			if (claim)
			{
				m_CurrentMission.Data = new MissionData();
			}

			int cost = 0;
			float percent = claim ? UserOption.s_ProgressCompleted : 0f;
			string optionData = JsonWrapper.Serialize(m_CurrentMission.Data);

			Messenger<int, int, float, string>.BroadcastToAllListeners("DrameLor:SetOption", ref m_CurrentMission.Option.OptionID, ref cost, ref percent, ref optionData);
			Messenger.BroadcastToAllListeners("DrameLor:SaveUserOptions");

			if (claim)
			{
				Messenger<int>.BroadcastToAllListeners(MsgKeys.MissionComplete, ref m_CurrentMission.Option.OptionID);
			}
			else
			{
				Messenger<int>.BroadcastToAllListeners(MsgKeys.MissionUpdate, ref m_CurrentMission.Option.OptionID);
			}

			if (completed)
			{
				MetricsAPI.LogClientEvent("Mission:Complete:" + m_CurrentMission.Option.MetricKey);
			}
			else if (claim)
			{
				MetricsAPI.LogClientEvent("Mission:Claimed:" + m_CurrentMission.Option.MetricKey);
			}
		}		

		// The claimed mission's ID must be stored before SetNextMission runs, so that
		// IsMissionPlayable rejects it and it is not picked again straight away. OpenOnClaim is
		// queued here for the next OpenMissionDialog.
		if (null == m_CurrentMission || claim)
		{
			if (null != m_CurrentMission)
			{
				m_PreviousMissionID = m_CurrentMission.Option.OptionID;
				m_OpenNextMenu = m_CurrentMission.OpenOnClaim;
			}

			// we also need to set a new mission when this last mission is presented to create a chain of event missions.
			SetNextMission(claim);
		}
	}

	/// <summary>
	/// Reads "key@value" pairs separated by commas: "rank@5,oid@123" gives LevelReq 5 and OptionReq
	/// 123. Unknown keys and entries without '@' are skipped. A non-numeric value becomes 0, which
	/// means no requirement.
	/// </summary>
	private static void ParseRequirements(Mission mission)
	{
		if (!mission.Option.HasExtra("req"))
		{
			return;
		}

		// break open the requirements and fill in the option for this mission
		string[] reqs = mission.Option.GetExtra("req").Split(new char[] { ',' });

		for (int i = 0, iMax = reqs.Length; i < iMax; i++)
		{
			string[] reqPairs = reqs[i].Split(new char[] { '@' });

			if (reqPairs.Length < 2)
			{
				continue;
			}

			if (reqPairs[0] == "oid")
			{
				int.TryParse(reqPairs[1], out mission.OptionReq);
			}
			else if (reqPairs[0] == "rank")
			{
				int.TryParse(reqPairs[1], out mission.LevelReq);
			}
		}
	}

	/// <summary>
	/// Reads "TYPE*target@count" with case-insensitive enum names: "win*All@3" gives Type WIN,
	/// GMode All, Total 3. Without '*' the defaults CUSTOM and Total 1 stay, and the pvp, offline
	/// and autoOpen extras are not read.
	/// </summary>
	private static void ParseMission(Mission mission)
	{
		if (!mission.Option.HasExtra("mission"))
		{
			return;
		}

		try
		{
			// break open the requirements and fill in the option for this mission			
			string[] missionProperties = mission.Option.GetExtra("mission").Split(new char[] { '*' });

			if (missionProperties.Length < 2)
			{
				return;
			}

			// An unknown enum name throws, and the catch below keeps whatever fields were set
			// before it.
			mission.Type = (MissionType)System.Enum.Parse(typeof(MissionType), missionProperties[0], true);
			mission.PvpOnly = mission.Option.HasExtra("pvp");
			mission.OfflineOnly = mission.Option.HasExtra("offline");
			mission.AutoOpen = mission.Option.HasExtra("autoOpen");

			if (mission.Option.HasExtra("openonclaim"))
			{
				mission.OpenOnClaim = (MainMenuManager.Menu)System.Enum.Parse(typeof(MainMenuManager.Menu), mission.Option.GetExtra("openonclaim"), true);
			}

			string[] missionSubProperties = missionProperties[1].Split(new char[] { '@' });

			if (missionSubProperties.Length > 1)
			{
				// every mission should have a number, even if it is one
				int.TryParse(missionSubProperties[1], out mission.Total);
			}

			switch (mission.Type)
			{
			case MissionType.COLLECT:
			case MissionType.PURCHASE:
			case MissionType.ACHIEVE:
			case MissionType.ADVENTURE:
				mission.MatchValue = missionSubProperties[0].ToLower();
				break;
			case MissionType.MENU:
				mission.Menu = (MainMenuManager.Menu)System.Enum.Parse(typeof(MainMenuManager.Menu), missionSubProperties[0], true);
				break;
			case MissionType.KILL:
				mission.OpponentType = (Stats.OpponentType)System.Enum.Parse(typeof(Stats.OpponentType), missionSubProperties[0], true);
				break;
			case MissionType.KILLWITH:
				mission.OriginatorType = (Projectile.OriginatorType)System.Enum.Parse(typeof(Projectile.OriginatorType), missionSubProperties[0], true);
				break;
			case MissionType.PLAY:
			case MissionType.WIN:
				mission.GMode = (GameMode.GameModeEnum)System.Enum.Parse(typeof(GameMode.GameModeEnum), missionSubProperties[0], true);
				break;
			}
		}
		catch{ }
	}

	/// <summary>
	/// Checks stored account data for a mission already met outside normal tracking. It applies
	/// only to missions carrying the "reconcile" extra.
	/// </summary>
	private static bool ReconcileActiveMission(Mission mission)
	{
		bool completed = false;

		if (null == mission || null == mission.Option || !mission.Option.HasExtra("reconcile"))
		{
			return completed;
		}

		int optionID;

		if (mission.Type == MissionType.PURCHASE)
		{
			int countValue = -1;

			// A numeric MatchValue is an option ID that must be owned at least once. Otherwise it
			// is an option type, and any option of that type with user values counts.
			if (int.TryParse(mission.MatchValue, out countValue))
			{
				if (EndGamesAPIUtilities.GetOptionCount(countValue) > 0)
				{
					completed = true;
				}
			}
			else
			{
				// obtain options of type and match it against local unlocked options
				Dictionary<int, Option> options = null;

				Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref mission.MatchValue, ref options);

				if (null != options)
				{
					foreach (Option option in options.Values)
					{
						if (null != option && null != option.UserValues && option.UserValues.Count > 0)
						{
							completed = true;
							break;
						}
					}
				}
			}
		}
		else if (mission.Type == MissionType.ADVENTURE)
		{
			// obtain the actual option for the adventure stage
			// can align user values to this stage
			// check if user options values are complete
			// only reconcile the adventure stage option with user values - child options should handle bonus update
			string[] adventureIds = mission.MatchValue.Split(new char[] { '-' });

			int actID, stageID;

			if (adventureIds.Length > 1 && int.TryParse(adventureIds[0], out actID) && int.TryParse(adventureIds[1], out stageID))
			{
                Option stage = EndGamesAPIUtilities.GetStageOption(actID, stageID);
                UserOption progress = stage?.GetSiblingValues(stage.OptionID);

				// do we have a save data record?
                if (null != progress && !string.IsNullOrEmpty(progress.Data))
                {
                    StageProgress data = progress.DeserializeData<StageProgress>();

                    // is the data completed?
                    if (null != data && data.TotalCount() > 0)
                    {
                        completed = true;
                    }                        
                }
			}
		}
		else if (mission.Type == MissionType.ACHIEVE)
		{
			// match for achievements is simple because the achievements are unique, so just check for presence of option in achievement.
			bool hasOption = int.TryParse(mission.MatchValue, out optionID) && EndGamesAPIUtilities.GetOptionCount(optionID) >= mission.Total;

			if (hasOption)
			{
				completed = true;
			}
		}		

		return completed;
	}

	#endregion
}
