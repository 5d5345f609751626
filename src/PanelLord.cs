/*
 * Fills a player profile panel from data that other components supply through Messenger string
 * channels. Start blanks every bound label and list, then requests the user record, current stats
 * and achievements, passing this class's own handlers as response delegates. Stats handlers write
 * label text directly. Achievement, mastery and match lists are built by coroutines that
 * instantiate one thumbnail per frame and then add them all to a scroll list in one batch,
 * bracketed by the startup loading counter. m_UserInfo is shared state: its first non-null fetch
 * triggers image loading and mastery building, and the mastery filter reads it. Handlers are
 * registered in OnEnable and removed in OnDisable.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PanelLord : PanelUtility
{
	/// <summary>
	/// One band of the leaver rating, edited as an element of m_LeaverDefinition; a new element
	/// starts as "Good" in green with a threshold of 0.
	/// </summary>
	[Serializable]
	public class LeaverDefinition
	{
		public int BelowAfkScore;
		public string Name = "Good";
		public Color TextColor = Color.green;
	}

	/// <summary>
	/// Per-option record that ProcessMasteries fills from GetMasteryInfo and the mastery comparers
	/// sort; category is the index into the {"ship", "weapon"} array (0 or 1), and -1 only until it
	/// is assigned.
	/// </summary>
	public class MasterySortInfo
	{
		public int MasteryXP;
		public int MasteryLevel;
		public int MasteryPrevXP;
		public int MasteryNextXP;
		public QuavaVoAPIModels.Option option;
		public int category = -1;
	}

	public UIPanelTab m_DefaultPanelTab;
	public UIPanelTab m_AchievementsPanelTab;
	public UIPanelTab m_AvatarsPanelTab;
	public UITextField m_Username;
	public SpriteText m_UsernameSpriteText;
	public SpriteText m_Rating;
	public SpriteText m_Leaver;
	public WebUIImage m_UserImage;
	public SpriteText m_FavoriteDragon;
	public WebUIImage m_FavoriteDragonImage;
	public SpriteText m_FavoriteWeapon;
	public WebUIImage m_FavoriteWeaponImage;

	public MasteryThumbnail m_MasteryThumbnailPrefab;
	public MasteryThumbnail m_NearestMasteryThumbnailPrefab;
	public UIScrollList m_MasteryScrollList;
	public UIScrollList m_NearestMasteryScrollList;
	/// <summary>
	/// Upper bound on the nearest-mastery thumbnails; fewer are built when fewer options pass the
	/// filter.
	/// </summary>
	public int m_NumNearestMasteries = 3;
	/// <summary>
	/// When true, every mastery goes into column 0 whatever its category, so the grid has one
	/// column.
	/// </summary>
	public bool m_OnlyUseOneMasteryList = false;
	/// <summary>
	/// Only x is read: column col is placed col * x units right of its row container, so with 102
	/// the weapon column sits 102 units right of the ship column.
	/// </summary>
	public Vector2 m_MasteryListOffsets = new Vector2(102f, -54f);

	public AchievementThumbnail m_AchievementThumbnailPrefab;
	public AchievementThumbnail m_NearestAchievementThumbnailPrefab;
	public UIScrollList m_AchievementScrollList;
	public UIScrollList m_NearestAchievementScrollList;
	public int m_NumNearestAchievements = 3;
	public Vector2 m_AchievementListOffsets = new Vector2(0f, -40f);

	public PlayerMatchThumbnail m_PlayerMatchThumbnailPrefab;
	public UIScrollList m_MatchesScrollList;
	
	public DisplayLevelPrefab m_DisplayLevel;
	
	public UIPanel m_EditProfile;
	public UIPanelManager m_EditProfilePanelManager;
	/// <summary>
	/// Compared with the current mission's option ID in Start; on a match the edit panel opens and
	/// receives this ID.
	/// </summary>
	public int m_NameChangeMissionOption = 4539;
	/// <summary>
	/// Compared with the current mission's option ID in Start and in OnPurchaseResponse.
	/// </summary>
	public int m_PurchaseAvatarMissionOption = 4544;

	public LeaverDefinition[] m_LeaverDefinition;
	public SpriteText m_Wins;
	public SpriteText m_KDR;
	public SpriteText m_Score;

	public SpriteText m_Wins_Ratio;
	public SpriteText m_KDR_Ratio;
	public SpriteText m_AverageScore;
	
	public SpriteText m_PlayerKills;
	public SpriteText m_StructureKills;
	public SpriteText m_MinionKills;
	public SpriteText m_TotalKills;
	
	public SpriteText m_PlayerAssists;
	public SpriteText m_StructureAssists;
	public SpriteText m_MinionAssists;
	public SpriteText m_TotalAssists;
	
	public SpriteText m_PlayerDeaths;
	public SpriteText m_StructureDeaths;
	public SpriteText m_MinionDeaths;
	public SpriteText m_TotalDeaths;

	/// <summary>
	/// Filled by reference through "DrameLor:GetUserInfo"; its being null before a fetch marks that
	/// fetch as the first one, which loads the image and masteries.
	/// </summary>
	QuavaVoAPIModels.UserRecord m_UserInfo = null;

	/// <summary>
	/// Values handed back by reference from OnGetFavoriteShip and OnGetFavoriteWeapon.
	/// </summary>
	int m_FavoriteShipID	= 0;
	int m_FavoriteWeaponID 	= 0;
	
	/// <summary>
	/// Throttle for LoadMatches: a m_LastRefresh of 0 means no request yet, and otherwise it holds
	/// Time.realtimeSinceStartup in seconds at the last request.
	/// </summary>
	int m_RefreshMinutes	= 5;
	float m_LastRefresh	 	= 0.0f;

	/// <summary>
	/// Static, so it carries over to whichever instance next brings in; any code can set it,
	/// OnBringInStart acts on it once and then clears it.
	/// </summary>
	static public string m_DisplayTabOnOpen = string.Empty;

	/// <summary>
	/// Each listener is keyed on this gameObject, and OnDisable removes the same set with the same
	/// keys and signatures, so changes here must be mirrored there.
	/// </summary>
	public override void OnEnable()
	{
		base.OnEnable();
		Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfo);
		Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo);
		Messenger<long, int, double, int>.AddListener(gameObject, "DrameLor:OnlineMatchFinished", OnOnlineMatchFinished);
		Messenger<int>.AddListener(gameObject, "GetFavoriteShip", OnGetFavoriteShip);
		Messenger<int>.AddListener(gameObject, "GetFavoriteWeapon", OnGetFavoriteWeapon);
		Messenger.AddListener(gameObject, "ShowComboPackSplash", OnShowComboPackSplash);
		Messenger.AddListener(gameObject, "ShowAvatarSelect", OnShowAvatarSelect);
		Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(gameObject, "DrameLor:PurchaseResponse", OnPurchaseResponse);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfo);
		Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo);
		Messenger<long, int, double, int>.RemoveListener(gameObject, "DrameLor:OnlineMatchFinished", OnOnlineMatchFinished);
		Messenger<int>.RemoveListener(gameObject, "GetFavoriteShip", OnGetFavoriteShip);
		Messenger<int>.RemoveListener(gameObject, "GetFavoriteWeapon", OnGetFavoriteWeapon);
		Messenger.RemoveListener(gameObject, "ShowComboPackSplash", OnShowComboPackSplash);
		Messenger.RemoveListener(gameObject, "ShowAvatarSelect", OnShowAvatarSelect);
		Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(gameObject, "DrameLor:PurchaseResponse", OnPurchaseResponse);
	}

	/// <summary>
	/// Order matters: labels are blanked first so that any data filled in just after does not get
	/// overwritten with placeholders.
	/// </summary>
	public override void Start()
	{
		base.Start();

		ClearSettings();

		// Passed by reference so that a listener can set it to true; when one does, user info is
		// pulled now instead of waiting for a refresh message.
		bool loaded = false;
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref loaded);
		if(loaded)
		{
			OnLoadUserInfo();
		}

		// -1 is passed by reference along with this panel's handler; the response arrives later
		// through OnLoadDragonPlayerAchievements.
		long matchID = -1;

		ShowCurrentStats();

		QuavaVoAPIModels.ResponseDelegate loadAchievementsDelegate = OnLoadDragonPlayerAchievements;
		Messenger<long, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:LoadDragonPlayerAchievements", ref matchID, ref loadAchievementsDelegate);

		MissionManager.Mission mission = MissionManager.GetCurrentMission();
		// The name-change mission opens the edit panel, through the panel manager when one is
		// assigned so the transition is managed, and then gives PanelLordEdit the mission option
		// ID.
		if (mission != null && mission.Option.OptionID == m_NameChangeMissionOption && m_EditProfile != null)
		{
			if(null != m_EditProfilePanelManager)
			{
				m_EditProfilePanelManager.BringIn(m_EditProfile, UIPanelManager.MENU_DIRECTION.NONE);
			}
			else
			{
				m_EditProfile.BringIn();
			}
			PanelLordEdit panelEdit = m_EditProfile.GetComponent<PanelLordEdit>();
			if (panelEdit)
			{
				panelEdit.nameChangeMissionID = m_NameChangeMissionOption;
			}		
		}
		// The avatar-purchase mission opens the avatar tab, using the same deferred path as the
		// ShowAvatarSelect message.
		if (mission != null && mission.Option.OptionID == m_PurchaseAvatarMissionOption && m_AvatarsPanelTab != null)
		{
			OnShowAvatarSelect();
		}
	}

	/// <summary>
	/// Runs on every bring-in: the default tab is reselected and the level display is rewound so
	/// OnBringInEnd can replay it.
	/// </summary>
	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);
		
		if(null != m_DefaultPanelTab && !m_DefaultPanelTab.Value)
		{
			m_DefaultPanelTab.Value = true;			
		}
		
		// Reset the levels back to start so that when we bring in we can replay the level up animation
		if (null != m_DisplayLevel)
		{
			m_DisplayLevel.ResetLevelAnimation();
		}
		
		// The request is trimmed and lowercased, so " Avatars " matches; only "avatars" has an
		// action, but any value is cleared so it fires once.
		if(!String.IsNullOrEmpty(m_DisplayTabOnOpen))
		{
			switch(m_DisplayTabOnOpen.Trim().ToLower())
			{
			case "avatars":
				OnShowAvatarSelect();
				break;
			}
			
			m_DisplayTabOnOpen = String.Empty;
		}			
	}
	
	public override void OnBringInEnd (EZTransition EZTFinished)
	{
		base.OnBringInEnd(EZTFinished);
		
		if (null != m_DisplayLevel)
		{
			m_DisplayLevel.ReplayLevelAnimation();
		}
	}

	/// <summary>
	/// Stat labels get "---" and the name fields get empty text, so a panel whose data never
	/// arrives shows placeholders rather than the last player's values.
	/// </summary>
	void ClearSettings()
	{
		string text = "---";

		if(null != m_Username)
			m_Username.Text = "";

		if(null != m_UsernameSpriteText)
			m_UsernameSpriteText.Text = "";
		
		if(null != m_Rating)
			m_Rating.Text = text;

		if(null != m_Leaver)
			m_Leaver.Text = text;

		if(null != m_FavoriteDragon)
			m_FavoriteDragon.Text = text;

		if(null != m_FavoriteWeapon)
			m_FavoriteWeapon.Text = text;

		if(null != m_Wins)
			m_Wins.Text = text;

		if(null != m_KDR)
			m_KDR.Text = text;

		if(null != m_Score)
			m_Score.Text = text;


		if(null != m_Wins_Ratio)
			m_Wins_Ratio.Text = text;

		if(null != m_KDR_Ratio)
			m_KDR_Ratio.Text = text;

		if(null != m_AverageScore)
			m_AverageScore.Text = text;


		if(null != m_PlayerKills)
			m_PlayerKills.Text = text;

		if(null != m_StructureKills)
			m_StructureKills.Text = text;

		if(null != m_MinionKills)
			m_MinionKills.Text = text;

		if(null != m_TotalKills)
			m_TotalKills.Text = text;		


		if(null != m_PlayerAssists)
			m_PlayerAssists.Text = text;

		if(null != m_StructureAssists)
			m_StructureAssists.Text = text;

		if(null != m_MinionAssists)
			m_MinionAssists.Text = text;

		if(null != m_TotalAssists)
			m_TotalAssists.Text = text;		
		

		if(null != m_PlayerDeaths)
			m_PlayerDeaths.Text = text;

		if(null != m_StructureDeaths)
			m_StructureDeaths.Text = text;
		
		if(null != m_MinionDeaths)
			m_MinionDeaths.Text = text;

		if(null != m_TotalDeaths)
			m_TotalDeaths.Text = text;		


		if(null != m_MasteryScrollList)
			m_MasteryScrollList.ClearList(true);
		if(null != m_NearestMasteryScrollList)
			m_NearestMasteryScrollList.ClearList(true);


		if(null != m_AchievementScrollList)
			m_AchievementScrollList.ClearList(true);
		if(null != m_NearestAchievementScrollList)
			m_NearestAchievementScrollList.ClearList(true);


		if(null != m_MatchesScrollList)
			m_MatchesScrollList.ClearList(true);
	}

	/// <summary>
	/// Reached from Start and from both user-info messages; shouldLoadAssets is read before the
	/// fetch, so the image and masteries load only on the first fetch that returns a record, and if
	/// a fetch comes back null the method stops and the next one still counts as the first.
	/// </summary>
	void OnLoadUserInfo()
	{
		bool shouldLoadAssets = (m_UserInfo == null);
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref m_UserInfo);

		if(m_UserInfo == null)
		{
			return;
		}

		// Text is assigned only when it differs, so repeated refreshes with unchanged data do not
		// reset the field.
		if (null != m_Username && m_Username.Text != m_UserInfo.Handle)
			m_Username.Text = m_UserInfo.Handle;
		if (null != m_UsernameSpriteText && m_UsernameSpriteText.Text != m_UserInfo.Handle)
			m_UsernameSpriteText.Text = m_UserInfo.Handle;

		if (null != m_Rating)
		{
			string rating = m_UserInfo.Rating.ToString();
			if (m_Rating.Text != rating)
				m_Rating.Text = rating;
		}

		if (shouldLoadAssets)
		{
			if (null != m_UserImage)
			{
				if (!String.IsNullOrEmpty(m_UserInfo.ImageUrl))
				{
					m_UserImage.LoadImage(m_UserInfo.ImageUrl);
				}
			}
		}

		if (shouldLoadAssets)
		{
			ProcessMasteries();
		}

		// Sent on every call that gets a record, unlike the image and mastery work.
		Messenger.BroadcastToAllListeners(MsgKeys.SetupDragonForLordPanel);
	}

	/// <summary>
	/// Finds the match thumbnail whose matchID equals the finished match and marks it claimed,
	/// stopping at the first hit; the reward arguments are not read here.
	/// </summary>
	void OnOnlineMatchFinished(ref long MatchID, ref int RewardOptionID, ref double IgcReward, ref int XpReward)
	{
		if(null == m_MatchesScrollList)
		{
			return;
		}
		
		for(int i=0, icount=m_MatchesScrollList.Count; i<icount; ++i)
		{
			IUIListObject itemObj = m_MatchesScrollList.GetItem(i);
			PlayerMatchThumbnail pmThumb = itemObj.gameObject.GetComponent<PlayerMatchThumbnail>();
			
			if(pmThumb.matchID == MatchID)
			{
				pmThumb.SetClaimed(true);
				return;
			}
		}
	}

	/// <summary>
	/// Query handler: the caller passes an int by reference and receives the stored ID.
	/// </summary>
	void OnGetFavoriteShip(ref int id)
	{
		id = m_FavoriteShipID;
	}

	void OnGetFavoriteWeapon(ref int id)
	{
		id = m_FavoriteWeaponID;
	}

	void OnShowComboPackSplash()
	{
		if(null != m_AvatarsPanelTab && m_AvatarsPanelTab.Value && null != m_DefaultPanelTab)
		{
			m_DefaultPanelTab.Value = true;
		}
	}

	/// <summary>
	/// Invoke with a zero delay defers the tab switch to a later update instead of changing tabs
	/// inside the current message or transition call.
	/// </summary>
	void OnShowAvatarSelect()
	{
		Invoke("DelayedShowAvatarSelect", 0.0f);
	}

	void DelayedShowAvatarSelect()
	{
		// The tab is set only when not already selected, so an open avatar tab is not toggled
		// again.
		if(null != m_AvatarsPanelTab && !m_AvatarsPanelTab.Value)
		{
			m_AvatarsPanelTab.Value = true;
		}
	}

	/// <summary>
	/// Requests stats with leaderboard ID 0; ShowAllTimeStats uses -1; both reply to
	/// OnLoadDragonPlayerStats.
	/// </summary>
	public void ShowCurrentStats()
	{
		LoadPlayerStats(0);
	}

	public void ShowAllTimeStats()
	{
		LoadPlayerStats(-1);
	}

	private void LoadPlayerStats(int leaderboardID)
	{
		long matchID = -1;
		QuavaVoAPIModels.ResponseDelegate loadStatsDelegate = OnLoadDragonPlayerStats;
		Messenger<long, int, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:LoadDragonPlayerStats", ref matchID, ref leaderboardID, ref loadStatsDelegate);
	}

	/// <summary>
	/// Response handler for LoadPlayerStats; a response without stats leaves the current labels as
	/// they are.
	/// </summary>
	void OnLoadDragonPlayerStats(object objResponse)
	{
		QuavaVoAPIModels.PlayerStatsResponse response = objResponse as QuavaVoAPIModels.PlayerStatsResponse;
		QuavaVoAPIModels.PlayerStats stats = response.Stats;

		if(stats == null)
		{
			return;
		}

		if (null != m_Leaver)
		{
			// Scans from the last entry down and takes the first whose threshold exceeds AfkScore;
			// with entries [{50,"A"},{10,"B"}], score 5 gives "B", score 30 gives "A", and score
			// 60 matches none and leaves the label unchanged.
			for (int i = m_LeaverDefinition.Length - 1; i >= 0; --i)
			{
				if (stats.AfkScore < m_LeaverDefinition[i].BelowAfkScore)
				{
					m_Leaver.Text = LocalizationManager.TryTranslate(m_LeaverDefinition[i].Name);
					m_Leaver.Color = m_LeaverDefinition[i].TextColor;
					break;
				}
			}
		}

		// Wins are colored by the markup and followed by a white slash and losses, which are
		// Matches - Wins: 10 matches and 6 wins give "[#94d528]6[#ffffff]/4".
		if(null != m_Wins)
			m_Wins.Text = "[#94d528]" + stats.Wins.ToString() + "[#ffffff]/" + (stats.Matches - stats.Wins).ToString();
		if(null != m_KDR)
			m_KDR.Text = "[#94d528]" + stats.KillsPlayer.ToString() + "[#ffffff]/" + stats.DeathsPlayer.ToString();
		if(null != m_Score)
			m_Score.Text = stats.TotalScore.ToString("N0");


		// "F2" fixes two decimals, so a ratio of 1.5 shows as "1.50".
		if(null != m_Wins_Ratio)
			m_Wins_Ratio.Text = stats.WinRatio.ToString("F2");
		if(null != m_KDR_Ratio)
			m_KDR_Ratio.Text = stats.KdRatio.ToString("F2");
		if(null != m_AverageScore)
			m_AverageScore.Text = "(" + LocalizationManager.Translate("UImainmenuassets_Avg") + ": " + stats.AvgScore.ToString("N0") + ")";


		if(null != m_PlayerKills)
			m_PlayerKills.Text = stats.KillsPlayer.ToString("N0");
		if(null != m_StructureKills)
			m_StructureKills.Text = stats.KillsStructures.ToString("N0");
		if(null != m_MinionKills)
			m_MinionKills.Text = stats.KillsAI.ToString("N0");
		if(null != m_TotalKills)
			m_TotalKills.Text = (stats.KillsPlayer + stats.KillsStructures + stats.KillsAI).ToString("N0");


		if(null != m_PlayerAssists)
			m_PlayerAssists.Text = stats.AssistsPlayer.ToString("N0");
		if(null != m_StructureAssists)
			m_StructureAssists.Text = stats.AssistsStructures.ToString("N0");
		if(null != m_MinionAssists)
			m_MinionAssists.Text = stats.AssistsAI.ToString("N0");
		if(null != m_TotalAssists)
			m_TotalAssists.Text = (stats.AssistsPlayer + stats.AssistsStructures + stats.AssistsAI).ToString("N0");


		if(null != m_PlayerDeaths)
			m_PlayerDeaths.Text = stats.DeathsPlayer.ToString("N0");
		if(null != m_StructureDeaths)
			m_StructureDeaths.Text = stats.DeathsStructures.ToString("N0");
		if(null != m_MinionDeaths)
			m_MinionDeaths.Text = stats.DeathsAI.ToString("N0");
		if(null != m_TotalDeaths)
			m_TotalDeaths.Text = (stats.DeathsPlayer + stats.DeathsStructures + stats.DeathsAI).ToString("N0");
	}

	/// <summary>
	/// Skips the request while fewer than m_RefreshMinutes have passed: with a last refresh at 100
	/// s, a call at 300 s gives 200/60 = 3.33 and is skipped, while one at 400 s gives 5.0 and goes
	/// through. The timestamp is set when the request is sent, not when it answers.
	/// </summary>
	void LoadMatches()
	{
		if (m_LastRefresh > 0 && ((((Time.realtimeSinceStartup - m_LastRefresh)/60)) < m_RefreshMinutes))
		{
			return;
		}

        long matchID = -1;
        QuavaVoAPIModels.ResponseDelegate loadMatchesDelegate = OnLoadDragonPlayerMatches;

        Messenger<long, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:LoadDragonPlayerMatches", 
                ref matchID, ref loadMatchesDelegate);

		m_LastRefresh = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// The named fill is stopped before a new one starts so two fills never add into the same list;
	/// StopCoroutine by name only affects coroutines started by name, which is why the string form
	/// is used.
	/// </summary>
	void OnLoadDragonPlayerMatches(object objResponse)
	{
		QuavaVoAPIModels.PlayerMatchesResponse response = objResponse as QuavaVoAPIModels.PlayerMatchesResponse;
		QuavaVoAPIModels.PlayerMatch[] matches = response.Matches;

        StopCoroutine("FillInPlayerMatches");
        StartCoroutine("FillInPlayerMatches", matches);
	}

    /// <summary>
    /// Saves the scroll position, clears the list and waits a frame, then builds one thumbnail per
    /// frame; all items are added in one batch and the old scroll position is restored.
    /// </summary>
    IEnumerator FillInPlayerMatches(QuavaVoAPIModels.PlayerMatch[] matches)
    {
		QuavaVoStartup.IncrementLoadingCount();

		float ScrollPos = 0.0f;
		if (null != m_MatchesScrollList)
		{
			ScrollPos = m_MatchesScrollList.ScrollPosition;
        	m_MatchesScrollList.ClearList(true);
			yield return null;
		}

        if (null != m_MatchesScrollList && null != m_PlayerMatchThumbnailPrefab)
        {            
            List<IUIListObject> itemsToAdd=new List<IUIListObject>();
            for(int i=0; i<matches.Length; ++i)
            {
				// Every thumbnail is spawned at Constants.Infinity; only those that carry an
				// IUIListObject component are added to the list.
				PlayerMatchThumbnail thumb = Instantiate(m_PlayerMatchThumbnailPrefab, Constants.Infinity, Quaternion.identity) as PlayerMatchThumbnail;
                thumb.SetFromPlayerMatch(matches[i]);

                Component c = (thumb as Component).GetComponent(typeof(IUIListObject));
                IUIListObject uiObj = c as IUIListObject;
                if (uiObj != null)
                {
                    itemsToAdd.Add(uiObj);
                }
                yield return null;
			}

			m_MatchesScrollList.BeginBatch();
			foreach(IUIListObject uiObj in itemsToAdd)
			{
				m_MatchesScrollList.AddItem(uiObj);
			}
			m_MatchesScrollList.EndBatch();
			// Set scroll position;
			m_MatchesScrollList.ScrollPosition = ScrollPos;
        }
		QuavaVoStartup.DecrementLoadingCount();
    }

	/// <summary>
	/// Both achievement lists are cleared right away; thumbnails are built only when at least one
	/// prefab is assigned and the response has a non-empty list.
	/// </summary>
	void OnLoadDragonPlayerAchievements(object objResponse)
	{
		QuavaVoAPIModels.PlayerAchievementsResponse response = objResponse as QuavaVoAPIModels.PlayerAchievementsResponse;
		List<QuavaVoAPIModels.Achievement> achievements = response.Achievements;

		if (null != m_AchievementScrollList)
			m_AchievementScrollList.ClearList(true);
		if (null != m_NearestAchievementScrollList)
			m_NearestAchievementScrollList.ClearList(true);
		
		if (null != m_AchievementThumbnailPrefab || null != m_NearestAchievementThumbnailPrefab)
		{
			if (achievements != null && achievements.Count > 0)
			{
				StartCoroutine(CreateAchievementThumbnails(achievements));
			}
		}		
	}
	
	/// <summary>
	/// Entries are copied into an ArrayList so that sorting for the nearest list leaves the
	/// original order untouched for the full list below.
	/// </summary>
	IEnumerator CreateAchievementThumbnails(List<QuavaVoAPIModels.Achievement> achievements)
	{
		QuavaVoStartup.IncrementLoadingCount();
		ArrayList sortedEntries=new ArrayList();
		for (int i=0; i<achievements.Count; ++i)
		{
			sortedEntries.Add(achievements[i]);
		}		
		
		if (null != m_NearestAchievementScrollList)
		{
			NearestAchievementThumbnailSortComparer nearComparer = new NearestAchievementThumbnailSortComparer();
			sortedEntries.Sort(nearComparer);
			List<IUIListObject> nearItemsToAdd=new List<IUIListObject>();
			for (int i=0; i<m_NumNearestAchievements && i < sortedEntries.Count; ++i)
			{
				Vector3 position = Constants.Infinity;					
				QuavaVoAPIModels.Achievement nearestAchievement = sortedEntries[i] as QuavaVoAPIModels.Achievement;
				// When the nearest prefab is missing, the full-list prefab is used, and each
				// nearest thumbnail gets OnNearAchievementPress as its press callback.
				AchievementThumbnail thumb = Instantiate((null != m_NearestAchievementThumbnailPrefab) ? m_NearestAchievementThumbnailPrefab : m_AchievementThumbnailPrefab, position, Quaternion.identity) as AchievementThumbnail;
				thumb.SetFromAchievement(nearestAchievement);
				thumb.SetCallback(OnNearAchievementPress);
				
				Component c = (thumb as Component).GetComponent(typeof(IUIListObject));
				IUIListObject uiObj=c as IUIListObject;
				if( uiObj!=null) { nearItemsToAdd.Add(uiObj); }
				
				yield return null;
			}
			
			m_NearestAchievementScrollList.BeginBatch();
	        foreach(IUIListObject uiObj in nearItemsToAdd)
	        {
	        	m_NearestAchievementScrollList.AddItem(uiObj);
	        }
			m_NearestAchievementScrollList.EndBatch();
		}
			
		List<IUIListObject> itemsToAdd=new List<IUIListObject>();
		// The full list keeps the response order; the coroutine yields a frame only for each
		// thumbnail that actually gets added.
		for(int i=0; i<achievements.Count; ++i)
		{			
			if (null != m_AchievementScrollList && null != m_AchievementThumbnailPrefab)
			{
				Vector3 position = Constants.Infinity;
				AchievementThumbnail thumb = Instantiate(m_AchievementThumbnailPrefab, position, Quaternion.identity) as AchievementThumbnail;
				thumb.SetFromAchievement(achievements[i]);

				Component c = (thumb as Component).GetComponent(typeof(IUIListObject));
				IUIListObject uiObj=c as IUIListObject;
				if( uiObj!=null)
				{
					itemsToAdd.Add(uiObj);
					yield return null;
				}
			}
		}
		
		if (null != m_AchievementScrollList)
		{
			m_AchievementScrollList.BeginBatch();
	        foreach(IUIListObject uiObj in itemsToAdd)
	        {
	        	m_AchievementScrollList.AddItem(uiObj);
	        }
			m_AchievementScrollList.EndBatch();
		}
		QuavaVoStartup.DecrementLoadingCount();
	}
	
	/// <summary>
	/// Looks up the full-list thumbnail with the pressed thumbnail's optionID, scrolls to it and
	/// switches to the achievements tab; with no match nothing changes.
	/// </summary>
	void OnNearAchievementPress(AchievementThumbnail nearThumb)
	{
		if (null == m_AchievementScrollList)
		{
			return;
		}
		
		for(int i=0, icount=m_AchievementScrollList.Count; i<icount; ++i)
		{
			IUIListObject itemObj = m_AchievementScrollList.GetItem(i);
			AchievementThumbnail thumb = itemObj.gameObject.GetComponent<AchievementThumbnail>();
			
			if(thumb.optionID == nearThumb.optionID)
			{
				m_AchievementScrollList.ScrollToItem(itemObj, 1f);
				
				if(null != m_AchievementsPanelTab)
				{
					m_AchievementsPanelTab.Value = true;
				}
				
				return;
			}
		}
	}
	
	/// <summary>
	/// Called only from OnLoadUserInfo after m_UserInfo is known to be non-null, which the
	/// hideUnlessOwned check depends on.
	/// </summary>
	void ProcessMasteries()
	{
		string[] categories = { "ship", "weapon" };
		
		if(null != m_MasteryScrollList)
			m_MasteryScrollList.ClearList(true);
		if(null != m_NearestMasteryScrollList)
			m_NearestMasteryScrollList.ClearList(true);

		if (null == m_MasteryThumbnailPrefab && null == m_NearestMasteryThumbnailPrefab)
		{
			return;
		}
		
		ArrayList sortedEntries=new ArrayList();
		
		for (int c=0; c<categories.Length; ++c)
		{
			Dictionary<int, QuavaVoAPIModels.Option> options = null;
			// The category string is passed by reference and a listener fills in the options
			// dictionary; a null or empty result skips that category.
			Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref categories[c], ref options);
			if (options == null || options.Count <= 0)
			{
				continue;
			}
			
			foreach (QuavaVoAPIModels.Option option in options.Values)
			{
				// Options that are not visible or are tagged hideAlways are dropped;
				// hideUnlessOwned ones stay for developers, for AutoSet options, and for options
				// where the user holds any tier.
				if (false == option.Visible)
					continue;
					
				if (option.HasExtra("hideAlways"))
					continue;
				
				if (option.HasExtra("hideUnlessOwned"))
				{
					if (false == m_UserInfo.IsDeveloper)
					{
						if (false == option.AutoSet && false == EndGamesAPIUtilities.HasAnyTier(option.UserValues))
						{
							continue;
						}
					}
				}

				// collect mastery data for sorting
				MasterySortInfo sortInfo = new MasterySortInfo();
				sortInfo.option = option;
				EndGamesAPIUtilities.GetMasteryInfo(option.OptionID, out sortInfo.MasteryXP, out sortInfo.MasteryLevel, out sortInfo.MasteryPrevXP, out sortInfo.MasteryNextXP);
				sortInfo.category = c;
				sortedEntries.Add(sortInfo);
			}
		}
		
		// The list is handed on unsorted; CreateMasteryThumbnails sorts it in place, once for the
		// nearest list and again for the grid.
		StartCoroutine(CreateMasteryThumbnails(sortedEntries));
	}
	
	/// <summary>
	/// The nearest and grid sections each pair their own loading increment with a decrement; the
	/// grid increment comes after the early exit, so leaving early leaves the counter balanced.
	/// </summary>
	IEnumerator CreateMasteryThumbnails(ArrayList sortedEntries)
	{
		if (null != m_NearestMasteryScrollList)
		{
			QuavaVoStartup.IncrementLoadingCount();
			NearestMasteryThumbnailSortComparer nearComparer = new NearestMasteryThumbnailSortComparer();
			sortedEntries.Sort(nearComparer);
			
			List<IUIListObject> nearItemsToAdd=new List<IUIListObject>();
			// Takes the first m_NumNearestMasteries entries after the nearest sort, falling back
			// to the grid prefab when no nearest prefab is assigned.
			for (int i=0; i<m_NumNearestMasteries && i < sortedEntries.Count; ++i)
			{
				MasterySortInfo masteryInfo = sortedEntries[i] as MasterySortInfo;
				
				Vector3 position = Constants.Infinity;
				MasteryThumbnail thumb = Instantiate((null != m_NearestMasteryThumbnailPrefab) ? m_NearestMasteryThumbnailPrefab : m_MasteryThumbnailPrefab, position, Quaternion.identity) as MasteryThumbnail;
				thumb.SetFromOption(masteryInfo.option.OptionID);
				thumb.SetDescription(masteryInfo.category);
				
				nearItemsToAdd.Add((thumb as Component).GetComponent(typeof(IUIListObject)) as IUIListObject);

				yield return null;
			}
			
			m_NearestMasteryScrollList.BeginBatch();
	        foreach(IUIListObject uiObj in nearItemsToAdd)
	        {
	        	m_NearestMasteryScrollList.AddItem(uiObj);
	        }
			m_NearestMasteryScrollList.EndBatch();
			QuavaVoStartup.DecrementLoadingCount();
		}
		
		if (null == m_MasteryThumbnailPrefab || null == m_MasteryScrollList)
		{
			yield break;
		}
		
		QuavaVoStartup.IncrementLoadingCount();
		
		MasteryThumbnailSortComparer comparer= new MasteryThumbnailSortComparer();
		sortedEntries.Sort(comparer);
		List<IUIListObject> itemsToAdd=new List<IUIListObject>();
		// split mastery info into separate lists to column them by type.
		List<MasterySortInfo>[] infoByCategory = new List<MasterySortInfo>[2];
		infoByCategory[0] = new List<MasterySortInfo>();
		infoByCategory[1] = new List<MasterySortInfo>();
		foreach (MasterySortInfo info in sortedEntries)
		{
			if (m_OnlyUseOneMasteryList == true)
			{
				infoByCategory[0].Add(info);
			}
			else if (info.category >= infoByCategory.Length)
			{
				Debug.LogWarning("Bad Category Fetching Mastery Info: " + info.option + ", " + info.category);
			}
			else
			{
				infoByCategory[info.category].Add(info);
			}
		}

		// Rows = the longer column, so 5 ships and 3 weapons give 5 rows, and rows 3 and 4 have
		// only a ship thumbnail; with one list, 8 entries give 8 rows in column 0.
		int largestEntry = Mathf.Max(infoByCategory[0].Count, infoByCategory[1].Count);
		for (int row = 0; row < largestEntry; ++row)
		{
			// Each row is a new container object that becomes the single list item; its thumbnails
			// are parented to it at column offsets.
			GameObject masteryList = new GameObject("MasteryList");
			masteryList.transform.position = Constants.Infinity;
			UIListItemContainer uiListItemContainer = masteryList.AddComponent<UIListItemContainer>();

			for (int col = 0; col < infoByCategory.Length; ++col)
			{
				if (row < infoByCategory[col].Count)
				{
					MasterySortInfo info = infoByCategory[col][row];
					Vector3 position = new Vector3(((float)col) * m_MasteryListOffsets.x, 0f, 0f) + masteryList.transform.position;
					MasteryThumbnail thumb = Instantiate(m_MasteryThumbnailPrefab,  position, Quaternion.identity) as MasteryThumbnail;
					thumb.SetFromOption(info.option.OptionID);
					thumb.SetDescription(info.category);
					thumb.transform.parent = masteryList.transform;

					Component c = (thumb as Component).GetComponent(typeof(IUIListObject));
					IUIListObject uiObj = c as IUIListObject;
					if (uiObj != null)
					{
						// The thumbnail's own list-item component is destroyed at once so that
						// ScanChildren below treats the row container, not each thumbnail, as the
						// list entry.
						DestroyImmediate(uiObj as MonoBehaviour);
					}

					yield return null;
				}
			}

			uiListItemContainer.ScanChildren();
			itemsToAdd.Add(uiListItemContainer);
		}

		m_MasteryScrollList.BeginBatch();
        foreach(IUIListObject uiObj in itemsToAdd)
        {
        	m_MasteryScrollList.AddItem(uiObj);
        }
		m_MasteryScrollList.EndBatch();
		
		Utilities.ScanChildrenUpward(m_MasteryScrollList.transform);
		
		QuavaVoStartup.DecrementLoadingCount();
	}

	/// <summary>
	/// Ignores failed purchases and purchases with no unlocks; otherwise it checks whether the
	/// bought option is an avatar option.
	/// </summary>
	void OnPurchaseResponse(ref int optionID, ref EndGamesAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result)
	{
		if (response != EndGamesAPI.PurchaseResponse.SUCCESS
			|| result == null
			|| result.Unlocks == null
			|| result.Unlocks.Count == 0
			)
		{
			return;
		}

		MissionManager.Mission mission = MissionManager.GetCurrentMission();

		QuavaVoAPIModels.Option[] options = EndGamesAPIUtilities.GetOptionsByType("avatar");
		bool bIsAvatar = false;
		for(int i = 0; i < options.Length; ++i)
		{
			if(options[i].OptionID == optionID)
			{
				bIsAvatar = true;
			}
		}

		// The menu message goes out only when the current mission is the avatar-purchase mission,
		// the avatar tab exists and the item was an avatar; it passes Menu.None by reference.
		if(mission != null 
				&& mission.Option.OptionID == m_PurchaseAvatarMissionOption 
				&& m_AvatarsPanelTab != null
				&& bIsAvatar)
		{
			MainMenuManager.Menu menu = MainMenuManager.Menu.None;
			Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
		}
	}
}
