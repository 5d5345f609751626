/*
 * Shows a hover panel of one player's match statistics. A "MouseOverTableRow" message brings the
 * panel in or dismisses it, and fills its text fields from that player's metrics. Kills, assists
 * and deaths are shown per opponent type, each with a weighted point value. The achievement score
 * is what remains of the player's total score after those weighted values are taken out. The panel
 * starts dismissed, with its buttons, sprites and text hidden.
 */
using UnityEngine;
using QuavaVo.Localization;

public class PlayerStatsDetails : PanelUtility
{
	public SpriteText m_PlayerName = null;
	public SpriteText m_PlayerRank = null;
	public SpriteText m_PlayerRating = null; 
	public WebUIImage m_PlayerPortrait = null; 
	
	// Kills
	public SpriteText m_KillsPlayer = null;
	public SpriteText m_KillsAI = null;
	public SpriteText m_KillsStructure = null;
	public SpriteText m_KillsTotal = null;
	
	// Assists
	public SpriteText m_AssistsPlayer = null;
	public SpriteText m_AssistsAI = null;
	public SpriteText m_AssistsStructure = null;
	public SpriteText m_AssistsTotal = null;
	
	// Deaths
	public SpriteText m_DeathsPlayer = null;
	public SpriteText m_DeathsAI = null;
	public SpriteText m_DeathsStructure = null;
	public SpriteText m_DeathsSelf = null;
	public SpriteText m_DeathsTotal = null;
	
	// Achievements
	public SpriteText m_AchievementScore = null;
	
	// Honor
	public SpriteText m_HonorTeamwork = null;
	public SpriteText m_HonorHelpful = null;
	public SpriteText m_HonorFriendly = null;
	public SpriteText m_HonorOpponent = null;
	
    /// <summary>
    /// When false, each stat cell shows only the count and the bracketed point value is left off.
    /// </summary>
    public bool m_AppendScoreValue = true;
	
	public override void OnEnable()
	{
		base.OnEnable();
		
		// The removal in OnDisable builds a fresh delegate for the same method; for this to match,
		// Messenger must compare delegates by target and method, as .NET delegate equality does.
		Messenger<bool,PlayerNode>.AddListener(gameObject, "MouseOverTableRow", 
			new Callback<bool, PlayerNode>(OnMouseOverTableRow));
	}
	
	public override void OnDisable()
	{
		base.OnDisable();
		
		Messenger<bool, PlayerNode>.RemoveListener(gameObject, "MouseOverTableRow", 
			new Callback<bool, PlayerNode>(OnMouseOverTableRow));
	}
	
	public override void Start()
	{
		base.Start();
		
		if(null != m_MyUIPanel)
		{
			// The panel starts dismissed and hidden until the first hover message brings it in.
			m_MyUIPanel.Dismiss();
		}
		
		Utilities.HideParentAndChildrenButtonsSpritesAndText(gameObject, true);
	}

	public override void OnDismissEnd(EZTransition EZTFinished)
	{
		// Player has changed levels but we're still here???
		if(null == this)
		{
			Debug.LogWarning("PlayerStatsDetails panel was destroyed but ended up inside of OnDismissEnd somehow?!");
			return;
		}
		
		base.OnDismissEnd(EZTFinished);
		
		// Hides the contents again after each dismiss, because OnMouseOverTableRow unhides them
		// when the panel is brought in.
		Utilities.HideParentAndChildrenButtonsSpritesAndText(gameObject, true);
	}
	
	protected void OnMouseOverTableRow(ref bool isMouseOver, ref PlayerNode playerNode)
	{
		if(null != m_MyUIPanel)
		{
			// Both a hover and a non-null player are needed to show the panel; any other message
			// dismisses it.
			if (isMouseOver && playerNode != null)
			{
				m_MyUIPanel.BringIn();
				Utilities.HideParentAndChildrenButtonsSpritesAndText(gameObject, false);
			}
			else
			{
				m_MyUIPanel.Dismiss();
			}
			
			// The text refreshes whenever a player is supplied, even on mouse-out, so the fields
			// still show that player while the dismiss transition plays.
			if (playerNode != null)
			{
				Utilities.UpdateTextOnParentAndChildren(m_PlayerName, playerNode.Metrics.Handle, false);
				// Values of zero or below are shown as placeholders: "-" for rank and "---" for
				// rating.
				Utilities.UpdateTextOnParentAndChildren(m_PlayerRank, playerNode.Metrics.AccountLevel <= 0 ? "-" : playerNode.Metrics.AccountLevel.ToString(), false);
				Utilities.UpdateTextOnParentAndChildren(m_PlayerRating, playerNode.Metrics.Rating <= 0 ? "---": playerNode.Metrics.Rating.ToString(), false);
				
				// Kills
				int killsplayer = playerNode.Metrics.Totals.GetKills(Stats.OpponentType.Player);
				int killsai = playerNode.Metrics.Totals.GetKills(Stats.OpponentType.AI);
				int killsstructure = playerNode.Metrics.Totals.GetKills(Stats.OpponentType.Structure);
				int killstotal = killsplayer + killsai + killsstructure;
				
				// Each count is weighted by opponent type. For 3 player kills, 5 AI kills and 1
				// structure kill: 300 + 100 + 150 = 550 points.
				int killsplayerv = killsplayer * 100;
				int killsaiv = killsai * 20;
				int killsstructurev = killsstructure * 150;
				int killstotalv = killsplayerv + killsaiv + killsstructurev;
				
				Utilities.UpdateTextOnParentAndChildren(m_KillsPlayer, GetDisplayValue(killsplayer, killsplayerv), false);
				Utilities.UpdateTextOnParentAndChildren(m_KillsAI, GetDisplayValue(killsai, killsaiv), false);
				Utilities.UpdateTextOnParentAndChildren(m_KillsStructure, GetDisplayValue(killsstructure, killsstructurev), false);
				Utilities.UpdateTextOnParentAndChildren(m_KillsTotal, GetDisplayValue(killstotal, killstotalv), false);
				
				// Assists
				int assistsplayer = playerNode.Metrics.Totals.GetAssists(Stats.OpponentType.Player);
				int assistsai = playerNode.Metrics.Totals.GetAssists(Stats.OpponentType.AI);
				int assistsstructure = playerNode.Metrics.Totals.GetAssists(Stats.OpponentType.Structure);
				int assiststotal = assistsplayer + assistsai + assistsstructure;
				
				int assistsplayerv = assistsplayer * 35;
				int assistsaiv = assistsai * 8;
				int assistsstructurev = assistsstructure * 50;
				int assiststotalv = assistsplayerv + assistsaiv + assistsstructurev;
				
				Utilities.UpdateTextOnParentAndChildren(m_AssistsPlayer, GetDisplayValue(assistsplayer, assistsplayerv), false);
				Utilities.UpdateTextOnParentAndChildren(m_AssistsAI, GetDisplayValue(assistsai, assistsaiv), false);
				Utilities.UpdateTextOnParentAndChildren(m_AssistsStructure, GetDisplayValue(assistsstructure, assistsstructurev), false);
				Utilities.UpdateTextOnParentAndChildren(m_AssistsTotal, GetDisplayValue(assiststotal, assiststotalv), false);
				
				// Deaths
				int deathsplayer = (playerNode.Metrics.Totals.GetDeaths(Stats.OpponentType.Player) + playerNode.Metrics.Totals.GetDeaths(Stats.OpponentType.Other));
				int deathsai = playerNode.Metrics.Totals.GetDeaths(Stats.OpponentType.AI);
				int deathsstructure = playerNode.Metrics.Totals.GetDeaths(Stats.OpponentType.Structure);
				int deathsself = playerNode.Metrics.Totals.GetDeaths(Stats.OpponentType.Self);
				int deathstotal = deathsplayer + deathsai + deathsstructure + deathsself;
				
				// Death weights are negative, so the bracketed death values and their total are
				// zero or below.
				int deathsplayerv = deathsplayer * -45;
				int deathsaiv = deathsai * -25;
				int deathsstructurev = deathsstructure * -35;
				int deathsselfv = deathsself * -45;
				int deathstotalv = deathsplayerv + deathsaiv + deathsstructurev + deathsselfv;
				
				Utilities.UpdateTextOnParentAndChildren(m_DeathsPlayer, GetDisplayValue(deathsplayer, deathsplayerv), false);
				Utilities.UpdateTextOnParentAndChildren(m_DeathsAI, GetDisplayValue(deathsai, deathsaiv), false);
				Utilities.UpdateTextOnParentAndChildren(m_DeathsStructure, GetDisplayValue(deathsstructure, deathsstructurev), false);
				Utilities.UpdateTextOnParentAndChildren(m_DeathsSelf, GetDisplayValue(deathsself, deathsselfv), false);
				Utilities.UpdateTextOnParentAndChildren(m_DeathsTotal, GetDisplayValue(deathstotal, deathstotalv), false);
				
				// Removes the weighted kill, assist and death values from the score. With Score
				// 1000, kills 550, assists 70 and deaths -90 this gives 1000 - (550 + 70 - 90) =
				// 470. Because the death total is negative, deaths raise this figure.
				int achievementscore = playerNode.Metrics.Score - 
										(killstotalv + 
										 assiststotalv + 
										 deathstotalv);
				
				Utilities.UpdateTextOnParentAndChildren(m_AchievementScore, achievementscore.ToString(), false);
				
				// Honor
				Utilities.UpdateTextOnParentAndChildren(m_HonorFriendly, playerNode.Metrics.HonorFriendly.ToString(), false);
				Utilities.UpdateTextOnParentAndChildren(m_HonorHelpful, playerNode.Metrics.HonorHelpful.ToString(), false);
				Utilities.UpdateTextOnParentAndChildren(m_HonorOpponent, playerNode.Metrics.HonorOpponent.ToString(), false);
				Utilities.UpdateTextOnParentAndChildren(m_HonorTeamwork, playerNode.Metrics.HonorTeamwork.ToString(), false);
			}
		}
	}
	
	/// <summary>
	/// Formats a stat cell: with score values on, 5 kills worth 100 points become "5 (100)";
	/// otherwise just "5".
	/// </summary>
	protected string GetDisplayValue(int amount, int pointvalue)
	{
		if(!m_AppendScoreValue)
		{
			return amount.ToString();
		}
		else
		{
			return amount.ToString() + " (" + pointvalue.ToString() + ")";
		}
	}
}
