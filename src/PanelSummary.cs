/*
 * Builds and plays the end-of-match summary. It computes XP, in-game currency (IGC) and dragon and
 * weapon mastery rewards into one MatchEndStorage, then reveals the sorted sub-panels one at a
 * time and animates their bars. OnDisplayVictoryOrDefeat records the outcome and the stats string,
 * then calls FetchAndStoreCurrentXP. OnDisplayMatchEnd fetches again only if that first attempt
 * had no user record, scales the results by the reward-select multipliers and starts ShowSummary.
 * ShowSummary creates the Timers that Update advances each frame through CheckTimer and
 * CheckMasteryTimer, so a bar moves only after its panel has been brought in.
 */
using System.Collections;
using System.Collections.Generic;
using QuavaVo.Localization;
using UnityEngine;

public class PanelSummary : MonoBehaviour
{
    /// <summary>
    /// Per-option pickup counter. OptionID is matched against collection messages, and Awake resets
    /// Count, so the count covers only pickups made after this component wakes.
    /// </summary>
    [System.Serializable]
    public class ForgeElementData
    {
        public int OptionID;

        public SpriteText TextCount;
        [HideInInspector]
        public int Count = 0;
    }

    /// <summary>
    /// UI references and hidden XP state for one mastery track. prevXP and nextXP bound the current
    /// level, curXP is the stored XP and newXP the XP after this match, capped at nextXP. A nextXP
    /// of 0 marks a track with no further level.
    /// </summary>
    [System.Serializable]
    public class MasteryData
    {
        public SpriteText Name;
        public WebUIImage IconWeb;
        public UIProgressBar XpBar;
        public SpriteText XpGaugeText;
        public SpriteText NextLabel;
        public SpriteText NextTitle;
        public SpriteText CurrentLevel;
        public PackedSprite[] MasteryLevelIcon;
        public BasicEffect LevelUpEffect;
        public GameObject LevelUpEffectFiringPoint;

        [HideInInspector]
        public int curXP;
        [HideInInspector]
        public int newXP;
        [HideInInspector]
        public int curLevel;
        [HideInInspector]
        public int prevXP;
        [HideInInspector]
        public int nextXP;
        [HideInInspector]
        public Timer timer;
    }

    /// <summary>
    /// FetchAndStoreCurrentXP fills these figures once, UpdateStoredXpPostRewardSelect scales them
    /// in place and ShowSummary displays them; the same instance is also handed to
    /// MissionManager.MatchEnd.
    /// </summary>
    [System.Serializable]
    public class MatchEndStorage
    {
        public int xpCurrent;
        public int xpEarned;
        public int xpPossible;
        public int igcEarned;
        public int igcEarnedBonusExempt;
        public int igcPossible;
        public bool xpBoosted;
        public bool igcBoosted;
        public float xpBonusPercent;
        public float xpBonusMeter;
        public float xpBonusMeterRemaining;
        public float igcBonusPercent;
        public float igcBonusMeter;
        public float igcBonusMeterRemaining;
        public bool isAdventureMode;
        public bool isOffline;
        public bool isPvp;
    }

    /// <summary>
    /// Indexes into _SortedPanels. ShowSummary casts its loop index to this enum to choose which
    /// bar to animate, so the inspector order of the panels must match these entries.
    /// </summary>
    protected enum PanelOrder
    {
        CommanderHandle,
        XpEarnedWithBoost,
        CommanderXp,
        DragonMastery,
        WeaponMastery,
        IgcEarnedWithBoost,
        IgcOneTime,
        IgcTotal,
        IgcTotalNumber
    }

    /// <summary>
    /// Revealed in array order, with _pauseTime seconds between panels; each bar animation lasts
    /// _progressBarAnimateTime seconds.
    /// </summary>
    public UIPanel[] _SortedPanels;
    public float _pauseTime = 0.5f;
    public float _progressBarAnimateTime = 1.0f;

    public SpriteText _XpValueText;
    public SpriteText _IgcValueText ;
    public SpriteText _IgcValueBonusExemptText;
    public SpriteText _IgcTotalValueText;
    public string _BonusValueString = "(Remaining: {0}%)";
    public ForgeElementData[] _ForgeElements;
    public MasteryData _DragonMastery;
    public MasteryData _WeaponMastery;

    private MatchEndStorage _matchEnd = new MatchEndStorage();

    private bool _victory = false;
    private bool _brought = false;
    private string playerStatsString = null;
    /// <summary>
    /// The commander XP bar animation state that Update reads every frame; it runs only while
    /// _timerXPBarAnimation is non-null.
    /// </summary>
    private UIProgressBar _xpBar = null;
    private int _xpStartingPoint = 0;
    private int _xpEndingPoint = 0;
    private int _xpNextLevel = 100;
    private int _xpTotalEarned = 0;
    private SpriteText _textXPGaugeValue = null;
    private Timer _timerXPBarAnimation = null;
    /// <summary>
    /// Set once a user record was available and the rewards were computed, so OnDisplayMatchEnd
    /// does not compute them a second time.
    /// </summary>
    private bool _storedMatchEndStats = false;

    private void Awake()
    {
        // OnDestroy removes these same three handlers.
        Messenger<string, string>.AddListener( this.gameObject, MsgKeys.DisplayMatchEndScoreboard, new Callback<string,string>(OnDisplayMatchEnd) );
        Messenger<int,string,string>.AddListener( this.gameObject, MsgKeys.DisplayVictoryOrDefeat, new Callback<int,string,string>(OnDisplayVictoryOrDefeat));
        Messenger<int>.AddListener( this.gameObject, "CollectedForgeElement", new Callback<int>(OnCollectedForgeElement) );

        foreach (ForgeElementData ele in this._ForgeElements)
        {
            ele.Count = 0;
        }
    }
    
	// Use this for initialization
	void Start () {
	}
	
	void OnDestroy()
	{
		Messenger<string, string>.RemoveListener( this.gameObject, MsgKeys.DisplayMatchEndScoreboard, new Callback<string,string>(OnDisplayMatchEnd));
		Messenger<int,string,string>.RemoveListener( this.gameObject, MsgKeys.DisplayVictoryOrDefeat, new Callback<int,string,string>(OnDisplayVictoryOrDefeat));
        Messenger<int>.RemoveListener(this.gameObject, "CollectedForgeElement", new Callback<int>(OnCollectedForgeElement));
	}
	// Update is called once per frame
	void Update ()
	{               
        // Both calls do nothing until ShowSummary creates the timers; CheckTimer takes the timer
        // by ref so it can clear the field when the animation ends.
        CheckTimer(ref this._timerXPBarAnimation, this._textXPGaugeValue, this._xpBar, this._xpStartingPoint, this._xpEndingPoint, this._xpNextLevel);
        CheckMasteryTimer(this._DragonMastery);
        CheckMasteryTimer(this._WeaponMastery);

	}

    /// <summary>
    /// Every entry with a matching OptionID is incremented, so duplicate IDs in _ForgeElements each
    /// count; IDs with no match are ignored.
    /// </summary>
    void OnCollectedForgeElement(ref int OptionID)
    {
        foreach (ForgeElementData ele in this._ForgeElements)
        {
            if (ele.OptionID == OptionID)
            {
                ele.Count ++;
            }
        }
    }

    // send message to LevelManager for tracking end game/level.  Also start the scoreboard sequence
    private void OnDisplayVictoryOrDefeat(ref int WinningTeam, ref string PlayerStatsString, ref string GameDataString)
    {
        // Stays -1 if no listener answers GetLocalTeam, and then the match counts as a defeat
        // unless WinningTeam is also -1.
        int LocalTeam = -1;
		Messenger<int>.BroadcastToAllListeners (MsgKeys.GetLocalTeam, ref LocalTeam);
        
		// Check if winning team equals the player local team
        this._victory = (WinningTeam == LocalTeam);
        this.playerStatsString = PlayerStatsString;
		// FetchAndStoreCurrentXP reads _victory and playerStatsString, so both must be set before
		// this call.
		FetchAndStoreCurrentXP ();

        // Bring Summary Panel
        UIPanelManager manager = this.gameObject.GetComponentInParents<UIPanelManager>();
        UIPanel panel = this.GetComponent<UIPanel>();
        manager.BringIn(panel);
        // Tells OnDisplayMatchEnd that the panel is already in.
        this._brought = true;

	
	}
	
	// Load default scoreboard display
	public void OnDisplayMatchEnd(ref string PlayerStatsString, ref string Gamedata)
	{
        if (!this._brought)
        {
            UIPanelManager manager = this.gameObject.GetComponentInParents<UIPanelManager>();
            UIPanel panel = this.GetComponent<UIPanel>();
            manager.BringIn(panel);
        }

        this.playerStatsString = PlayerStatsString;
		// Retries the fetch with the latest stats string when the earlier attempt found no user
		// record.
		if (!this._storedMatchEndStats)
		{
			FetchAndStoreCurrentXP ();
		}
		// Scales the stored values in place, so it must run after the fetch and before ShowSummary
		// reads them.
		UpdateStoredXpPostRewardSelect();
		StartCoroutine(ShowSummary());
	}

	/// <summary>
	/// Without a user record it leaves every reward field except isAdventureMode untouched. The
	/// local player node comes from the offline node when the stats string is empty, or otherwise
	/// by unserialising the server stats. When no node is found, achievements, mastery and the
	/// MissionManager report are all skipped.
	/// </summary>
	private void FetchAndStoreCurrentXP()
	{
        // If we are in adventure, make sure all XP/IGC rewards are set.
        // Also, make sure bonuses are not active
        _matchEnd.isAdventureMode = !string.IsNullOrEmpty(GlobalSettings.sAdventureMapName);

		// Query client
		QuavaVoAPIModels.UserRecord info = null;
		// A null result means no listener supplied the user record.
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners( "DrameLor:GetUserInfo", ref info );
		if (info == null)
		{
            this._storedMatchEndStats = false;
            return;
		}

        this._storedMatchEndStats = true;

        // Grab local player to query ship type, weapon type 
        PlayerNode localNode = null;
        if (info != null)
        {
            // An empty stats string marks a local or offline match.
            if (string.IsNullOrEmpty(this.playerStatsString))
            {
                // Local/Offline stats, update our local stats
                Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref localNode);
            }
            else
            {
                // This is saved as a server stats match
                ArrayList stats = null;
                stats = StatsKeeper.UnserializePlayers(playerStatsString);
                // Looked up by EndAccountID; a null result skips achievements and mastery below.
                localNode = StatsKeeper.GetPlayerNode(info.EndAccountID, stats);
            }
        }


		float duration = MetricsManager.GetTimeElapsed();
        this._matchEnd.isPvp = false;
        // Reset first so it stays false if no listener answers.
        Messenger<bool>.BroadcastToAllListeners("GetLastMatchPVP", ref this._matchEnd.isPvp);

        if (_matchEnd.isAdventureMode) {
            // Adventure XP is the reward of the most recently completed adventure, or 0 if there
            // is none.
            this._matchEnd.xpPossible = (GlobalSettings.sAdventureRecentComplete != null) ? GlobalSettings.sAdventureRecentComplete.XpReward : 0;    
        } else {
            this._matchEnd.xpPossible = MetricsManager.CalcXpForMatch(duration, _victory, this._matchEnd.isPvp);
        }

        this._matchEnd.xpBoosted = false;
        this._matchEnd.igcBoosted = false;
        // Boosts apply only with the boost system enabled and no tutorial running. Each boost is
        // active while its expiry lies in the future or while its count is above zero.
        if (MetricsManager.BoostSystemEnabled && (info != null) && (!TutorialManager.IsTutorialActive()))
        {
            if ((info.XPExpire != null && info.XPExpire > System.DateTime.UtcNow) || info.XPCount > 0)
            {
                this._matchEnd.xpBoosted = true;
            }

            if ((info.IgcExpire != null && info.IgcExpire > System.DateTime.UtcNow) || info.IgcCount > 0)
            {
                this._matchEnd.igcBoosted = true;
            }
        }

        // Bonus is read as thousandths and capped at 0.25 for the level. For example, Bonus 100
        // gives xpBonus 0.1 and level 0.4, while Bonus 500 gives 0.5, capped to level 1. With the
        // bonus system off, xpBonus is 1 and so is the level.
        float xpBonus = ((info == null) || !MetricsManager.BonusSystemEnabled) ? 1f : (float)info.Bonus / 1000f;
        float xpBonusLevel = Mathf.Min(xpBonus, 0.25f) / 0.25f;

        // When boosted, every value here is 1. Otherwise the percent is the capped level, the
        // meter is the raw bonus and the remaining meter is the bonus above 0.25, floored at 0.
        // For example, 0.5 leaves 0.25 and 0.1 leaves 0.
        this._matchEnd.xpBonusPercent = this._matchEnd.xpBoosted ? 1f : xpBonusLevel;
        this._matchEnd.igcBonusPercent = this._matchEnd.igcBoosted ? 1f : xpBonusLevel;
        this._matchEnd.xpBonusMeter = this._matchEnd.xpBoosted ? 1f : xpBonus;
        this._matchEnd.igcBonusMeter = this._matchEnd.igcBoosted ? 1f : xpBonus;
        this._matchEnd.xpBonusMeterRemaining = this._matchEnd.xpBoosted ? this._matchEnd.xpBonusMeter : Mathf.Max((this._matchEnd.xpBonusMeter - 0.25f), 0);
        this._matchEnd.igcBonusMeterRemaining = this._matchEnd.igcBoosted ? this._matchEnd.igcBonusMeter : Mathf.Max((this._matchEnd.igcBonusMeter - 0.25f), 0);

        // Rounded up: 45 possible XP at 0.4 gives 18.
        this._matchEnd.xpEarned = Mathf.CeilToInt(this._matchEnd.xpPossible * this._matchEnd.xpBonusPercent);
		
        // Calculate the total IGC for the post game display only
		// It will also be added to the player node value to update the server in LevelManager
		this._matchEnd.igcEarned = 0;
        this._matchEnd.igcEarnedBonusExempt = 0;
        this._matchEnd.igcPossible =  0;

		// Non-repeatable achievements go to the bonus-exempt total. Repeatable ones add their
		// IgcValue to the earned total and the option reward times the count to the possible
		// total. Achievements whose option lookup fails add nothing.
		if (localNode != null && localNode.Metrics.UnlockedAchievements != null)
		{
            foreach(MetricsManager.UnlockedAchievement a in localNode.Metrics.UnlockedAchievements.Values) {
                QuavaVoAPIModels.Option option = null;
                Messenger<int,QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref a.OptionID, ref option);
                if (option != null) {
                    if (option.IsRepeatable == false) {
                        this._matchEnd.igcEarnedBonusExempt += a.IgcValue;
                    } else {
                        this._matchEnd.igcEarned += a.IgcValue;
                        // An IgcReward of 12.6 rounds to 13, so a count of 3 adds 39.
                        this._matchEnd.igcPossible += Mathf.RoundToInt((float)option.IgcReward) * a.Count;
                    }
                }
            }
        }

        // Adjust total IGC earned if we are below the minimum
        if (!_matchEnd.isAdventureMode)
        {
		    // The minimum adjusts only igcEarned, and only outside adventures; the adventure
		    // reward is added after it.
		    PanelRewardSelect.CalculateMinimumRewards(ref this._matchEnd.igcEarned, duration);
        }

        if (_matchEnd.isAdventureMode && (GlobalSettings.sAdventureRecentComplete != null))
        {
            _matchEnd.igcEarned += GlobalSettings.sAdventureRecentComplete.IgcReward;
            _matchEnd.igcPossible += GlobalSettings.sAdventureRecentComplete.IgcReward;
        }

        // Runs when this is neither a connected client nor a server. isOffline is preset to true
        // so it stays true if no listener answers; a false answer zeroes the XP reward and removes
        // the XP boost.
        if ((uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected) == false && !uLink.Network.isServerOrCellServer)
        {            
            this._matchEnd.isOffline = true;
            Messenger<bool>.BroadcastToAllListeners("IsOfflineMatchActive", ref this._matchEnd.isOffline);
            if (_matchEnd.isOffline == false)
            {
                _matchEnd.xpBoosted = false;
                _matchEnd.xpEarned = 0;
                _matchEnd.xpPossible = 0;
            }
        }

        this._matchEnd.xpCurrent = info.CurrentLvlXP;

        if (localNode != null)
        {
            PlayerShipListUI.SShipInfo info2 = null;
            // Get the mastery xp of the tank
            Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromIndex, ref localNode.Metrics.ShipType, ref info2);
            // Both mastery tracks get the same match XP.
            AssignMastery(this._DragonMastery, info2, this._matchEnd.xpEarned);

            // Get the mastery Xp of the weapon

            PlayerShipListUI.SShipInfo info3 = null;
            Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetWeaponInfoFromIndex, ref localNode.Metrics.WeaponType, ref info3);
            AssignMastery(this._WeaponMastery, info3, this._matchEnd.xpEarned);
            // Then forward end game data to the online server
            MissionManager.MatchEnd(localNode, this._matchEnd, _victory, localNode.Metrics.UnlockedAchievements);
        }
	}

    /// <summary>
    /// Applies the multipliers chosen in PanelRewardSelect, rounding to the nearest integer; for
    /// example, 18 XP at 1.5 becomes 27. It then recomputes each mastery's newXP from its unchanged
    /// curXP.
    /// </summary>
    private void UpdateStoredXpPostRewardSelect()
    {
        _matchEnd.xpEarned = Mathf.RoundToInt(_matchEnd.xpEarned * PanelRewardSelect.RewardMultiplers.XP);
        _matchEnd.xpPossible = Mathf.RoundToInt(_matchEnd.xpPossible * PanelRewardSelect.RewardMultiplers.XP);
        _matchEnd.igcEarned = Mathf.RoundToInt(_matchEnd.igcEarned * PanelRewardSelect.RewardMultiplers.IGC);
        _matchEnd.igcEarnedBonusExempt = Mathf.RoundToInt(_matchEnd.igcEarnedBonusExempt * PanelRewardSelect.RewardMultiplers.IGC);
        _matchEnd.igcPossible = Mathf.RoundToInt(_matchEnd.igcPossible * PanelRewardSelect.RewardMultiplers.IGC);

        UpdateMasteryXp(_DragonMastery, _matchEnd.xpEarned);
        UpdateMasteryXp(_WeaponMastery, _matchEnd.xpEarned);
    }

    /// <summary>
    /// Example: prevXP 100, nextXP 300, curXP 250 and a gain of 80 give 330, which is capped to
    /// 300, so the gauge shows "200 / 200". With nextXP 0, curXP and newXP are both pinned to
    /// prevXP.
    /// </summary>
    private void UpdateMasteryXp(MasteryData data, int xpGained)
    {
        data.newXP = data.curXP + xpGained;
        if (data.nextXP == 0)
        {
            data.curXP = data.newXP = data.prevXP;
        }
        if (data.newXP > data.nextXP)
            data.newXP = data.nextXP;
        Utilities.UpdateTextOnParentAndChildren(data.XpGaugeText, (data.newXP - data.prevXP).ToString() + " / " + (data.nextXP - data.prevXP).ToString(), false);	
    }

    /// <summary>
    /// Returns without any change when either argument is null. The icon is activated but kept
    /// hidden until ShowSummary reveals it together with its panel.
    /// </summary>
    private void AssignMastery(MasteryData data, PlayerShipListUI.SShipInfo info, int xpGained)
    {
        if (null == data || null == info)
            return;

		// Update the icon first
		if (null != data.IconWeb)
		{
			data.IconWeb.gameObject.SetActive(true);
			data.IconWeb.Hide(true);
			QuavaVoAPIModels.Option option = null;
			if (EndGamesAPIUtilities.GetOption(info.optionID, out option))
			{
				data.IconWeb.LoadImage(option.ThumbnailUrl);
			}
		}
		Utilities.UpdateTextOnParentAndChildren(data.Name, info.option.Name, false);

        // Fills curXP, curLevel, prevXP and nextXP for this option.
        EndGamesAPIUtilities.GetMasteryInfo(info.optionID, out data.curXP, out data.curLevel, out data.prevXP, out data.nextXP);
        
        UpdateMasteryXp(data, xpGained);

        if (data.XpBar != null)
            data.XpBar.Value = data.nextXP <= 0 ? 1 : (data.curXP - data.prevXP) / (float)(data.nextXP - data.prevXP);
        if (data.XpGaugeText != null)
            Utilities.HideParentAndChildrenButtonsSpritesAndText(data.XpGaugeText.gameObject, data.nextXP == 0);
        UpdateMasteryLabels(data, data.curLevel);

    }

    /// <summary>
    /// The level indexes five tiers. Any level past the last one blanks the current-level text. At
    /// the last tier or above, the next label and title are hidden. For example, level 2 shows tier
    /// 2 as current and tier 3 as next.
    /// </summary>
    protected void UpdateMasteryLabels(MasteryData data, int level)
    {
        string[] Masteries = {
            "UImainmenuassets_None",
            "UImainmenuassets_Bronze",
            "UImainmenuassets_Silver",
            "UImainmenuassets_Gold",
            "UImainmenuassets_Platinum"
        };

        Utilities.UpdateTextOnParentAndChildren(data.CurrentLevel, level < Masteries.Length ? LocalizationManager.Translate("UImainmenuassets_CurrentLevel", null, LocalizationManager.Translate(Masteries[level])) : string.Empty, false);

        Utilities.UpdateTextOnParentAndChildren(data.NextTitle, level < Masteries.Length - 1 ? LocalizationManager.Translate(Masteries[level + 1]) : string.Empty, false);

        if (data.NextLabel != null)
            Utilities.HideParentAndChildrenButtonsSpritesAndText(data.NextLabel.gameObject, level >= Masteries.Length - 1);

        if (data.NextTitle != null)
            Utilities.HideParentAndChildrenButtonsSpritesAndText(data.NextTitle.gameObject, level >= Masteries.Length - 1);

        // Only the icon whose index equals the level stays visible; if the level is past the
        // array, all icons are hidden.
        for (int i = 0; i < data.MasteryLevelIcon.Length; i++)
        {
            if (data.MasteryLevelIcon[i] != null)
                Utilities.HideParentAndChildrenButtonsSpritesAndText(data.MasteryLevelIcon[i].gameObject, i != level);
        }
    }

	/// <summary>
	/// Fills every text first and waits a frame. It then brings in each sorted panel with a pause
	/// after each one, starting the matching bar timer as each panel appears.
	/// </summary>
	private IEnumerator ShowSummary()
	{
        // Query client
		QuavaVoAPIModels.UserRecord info = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners( "DrameLor:GetUserInfo", ref info );

        // When boosted, the commander bar uses the earned XP multiplied by XpRewards.WIN_BOOST.
        _xpTotalEarned = (this._matchEnd.xpBoosted) ? 
            Mathf.RoundToInt(this._matchEnd.xpEarned * XpRewards.WIN_BOOST) : 
            this._matchEnd.xpEarned;

        if (info != null)
		{
			this._xpStartingPoint = this._matchEnd.xpCurrent;
			this._xpNextLevel = info.NextLvlXP;

            SpriteText childTextFromPanel;
            SpriteText valText;

            childTextFromPanel = GetChildTextFromPanel((int)PanelOrder.CommanderHandle);
            valText = childTextFromPanel;

			if (null != childTextFromPanel)
			{
				valText.Text = info.Handle;
			}
		}
		else
		{
            // They end game during tutorial or offline
			this._xpStartingPoint = 12;
			this._xpNextLevel = 100;
		}
		
		// The end point stays within [start, next level]: start 80, 40 earned and next level 100
		// give 100.
		this._xpEndingPoint = Mathf.Clamp(this._xpStartingPoint + this._xpTotalEarned, this._xpStartingPoint, this._xpNextLevel);

        if (null != this._XpValueText) {
		    // This text shows the possible XP, not the earned XP.
		    this._XpValueText.Text =  this._matchEnd.xpPossible.ToString();
        }
		if (null != this._IgcValueText) { 
			this._IgcValueText.Text = this._matchEnd.igcEarned.ToString();
		}
        if (null != this._IgcValueBonusExemptText)
        {
            this._IgcValueBonusExemptText.Text = this._matchEnd.igcEarnedBonusExempt.ToString();
        }
		if (null != this._IgcTotalValueText) { 
			// The total is the earned IGC plus the bonus-exempt IGC.
			this._IgcTotalValueText.Text = (this._matchEnd.igcEarned + this._matchEnd.igcEarnedBonusExempt).ToString();
		} 

        // The gauge and level texts are found by child-name substring inside the CommanderXp
        // panel.
        SpriteText XPgaugeTxt = GetChildTextFromPanel((int)PanelOrder.CommanderXp, "Gauge");
        if (null != XPgaugeTxt)
        {
            XPgaugeTxt.Text = this._xpStartingPoint.ToString() + " / " + this._xpNextLevel.ToString();
            this._textXPGaugeValue = XPgaugeTxt;
        }

        SpriteText spriteLevel = GetChildTextFromPanel((int)PanelOrder.CommanderXp, "Level");
        if (null != spriteLevel)
        {

            spriteLevel.Text = (info == null) ? "1" : info.Lvl.ToString();
        }

        foreach (ForgeElementData ele in this._ForgeElements)
        {
            if (null != ele.TextCount)
            {
                ele.TextCount.Text = ele.Count.ToString();
            }
        }

        
        yield return null;  // Wait for 1 frame

		// Scoreboard display - bring in panel
		for (int i = 0; i < this._SortedPanels.Length; i++ )
		{
			// Null slots are skipped without the pause.
			if (null == this._SortedPanels[i]) continue;

            // An inactive panel has Start called explicitly and is activated before BringIn.
            if (this._SortedPanels[i].gameObject.activeSelf == false)
            {
                this._SortedPanels[i].Start();
                this._SortedPanels[i].gameObject.SetActive(true);
            }
            this._SortedPanels[i].BringIn();

			// The timers are created here so each bar starts animating only when its own panel
			// appears; the commander bar first jumps to its starting fraction.
			switch ((PanelOrder)i) {
				case PanelOrder.CommanderXp:
					this._xpBar = this._SortedPanels[i].gameObject.GetComponentInChildren<UIProgressBar>();
					if (null != this._xpBar) { 
						this._timerXPBarAnimation = new Timer(this._progressBarAnimateTime);
						this._xpBar.Value = (float)this._xpStartingPoint / (float)this._xpNextLevel;
					} 
                    break;
                case PanelOrder.DragonMastery:
                    this._DragonMastery.timer = new Timer(_progressBarAnimateTime);
                    if (null != this._DragonMastery.IconWeb)
                        this._DragonMastery.IconWeb.Hide(false);
					break;
				case PanelOrder.WeaponMastery:
					this._WeaponMastery.timer = new Timer(_progressBarAnimateTime);			
					if (null != this._WeaponMastery.IconWeb)
						this._WeaponMastery.IconWeb.Hide(false);	
					break;					

			}
            yield return new WaitForSeconds(_pauseTime);
		}
	}

    /// <summary>
    /// Animates upward only. If destValue is not above startValue plus 0.001, only the initial text
    /// is set. Each frame, SmoothDamp moves the value toward the destination using time as the
    /// smoothing time, and the text is reassigned only when the formatted string changes.
    /// </summary>
    protected IEnumerator SetValueOverTime(SpriteText sprite, float startValue, float destValue, float time, string textFormat, string suffix)
    {
        if (sprite == null)
        {
            yield break;
        }

        float curValue = startValue;
        string valString = curValue.ToString(textFormat);
        if (suffix != null)
        {
            valString += suffix;
        }

        if (sprite.Text != valString)
        {
            sprite.Text = valString;
        }

        float velocity = 0.0f;

        float lastTime = Time.time;
        while (curValue < destValue - 0.001f)
        {
            yield return null;

            float curTime = Time.time;

            curValue = Mathf.SmoothDamp(curValue, destValue, ref velocity, time, float.MaxValue, curTime - lastTime);
            lastTime = curTime;

            valString = curValue.ToString(textFormat);
            if (suffix != null)
            {
                valString += suffix;
            }

            if (sprite.Text != valString)
            {
                sprite.Text = valString;
            }

        }
    }

    //  Get Child Text From Panel.  Note there's another way to do this - find the Label text attribute
    protected SpriteText GetChildTextFromPanel(int index, string textContains = null)
    {
        // Returns null for an index past the array or an empty slot.
        if (index >= this._SortedPanels.Length || this._SortedPanels[index] == null)
        {
            return null;
        }

        return GetChildText(this._SortedPanels[index].gameObject, textContains);
    }

    /// <summary>
    /// Includes inactive children. Returns the first text whose object name contains textContains
    /// (case-sensitive), or simply the first text when textContains is null.
    /// </summary>
    protected SpriteText GetChildText(GameObject obj, string textContains = null)
    {
        SpriteText[] spriteTextsAttached = obj.GetComponentsInChildren<SpriteText>(true);
        foreach (SpriteText txt in spriteTextsAttached)
        {
            if (textContains == null || txt.name.Contains(textContains))
            {
                return txt;
            }
        }

        return null;
    }

    /// <summary>
    /// Interpolates from start to end by the timer's elapsed fraction. For example, start 20, end
    /// 60, next 100 at half time gives 40, a bar of 0.4 and "40 / 100". The frame on which the
    /// timer reports it has elapsed is the last update, because the timer is then cleared.
    /// </summary>
    protected void CheckTimer(ref Timer timer, SpriteText text, UIProgressBar bar, int start, int end, int next)
    {
        if (timer != null)
        {
            timer.Update(Time.deltaTime);
            float elapsed = Mathf.Lerp((float)start, (float)end, timer.GetElapsedAsPercent());

            if (null != bar)
            {
                bar.Value = elapsed / (float)next;
            }
            if (null != text)
            {
                text.Text = ((int)elapsed).ToString() + " / " + next.ToString();
            }

            if (timer.GetIsElapsed())
            {
                timer = null;
            }
        }
    }

    /// <summary>
    /// Values are passed relative to prevXP. The level-up block runs only on the frame the timer is
    /// cleared, since later frames return early; it plays the effect and shows the labels for the
    /// next level when newXP reached nextXP.
    /// </summary>
    protected void CheckMasteryTimer(MasteryData data)
    {
        if (data.timer == null)
            return;

        CheckTimer(ref data.timer, data.XpGaugeText, data.XpBar, data.curXP - data.prevXP, data.newXP - data.prevXP, data.nextXP - data.prevXP);

        if (data.timer == null && data.nextXP > 0 && data.newXP >= data.nextXP)
        {
            if (null != data.LevelUpEffect && null != data.LevelUpEffectFiringPoint)
            {
                BasicEffect.PlayEffect(data.LevelUpEffectFiringPoint, data.LevelUpEffect);
            }

            UpdateMasteryLabels(data, data.curLevel + 1);
        }

    }
}
