using UnityEngine;
using System;
using ENDGames.Localization;
using UnityEngine.Internal;

/// <summary>
/// One match-history row. Its buttons broadcast matchID so listeners can show details or the reward
/// reclaim prompt.
/// </summary>
public class PlayerMatchThumbnail : MonoBehaviour
{
	/// <summary>
	/// Format of the kill-death ratio
	/// </summary>
	public string formatKDR = "{0}/{1}";

	/// <summary>
	/// UI text for the match id
	/// </summary>
	public SpriteText textName;
	/// <summary>
	/// UI text for the date of the match
	/// </summary>
	public SpriteText textDate;
	/// <summary>
	/// UI text for the length of the match
	/// </summary>
	public SpriteText textLength;
	/// <summary>
	/// UI text for the players in match
	/// </summary>
	public SpriteText textPlayers;
	/// <summary>
	/// UI text for the match outcome for displaying player information
	/// </summary>
	public SpriteText textOutcome;
	/// <summary>
	/// UI text for the score received in the match
	/// </summary>
	public SpriteText textScore;
	/// <summary>
	/// UI text for the kill-death ratio in the match
	/// </summary>
	public SpriteText textKDR;
	/// <summary>
	/// UI text for the experience received in the match
	/// </summary>
	public SpriteText textXP;
	/// <summary>
	/// UI text for the credits received in the match
	/// </summary>
	public SpriteText textIGC;
	/// <summary>
	/// UI clickable button for declaring that this match should display detailed statistics in the Match Details dialog
	/// </summary>
	public UIButton buttonDetails;
	/// <summary>
	/// UI clickable button for declaring unclaimed rewards for the match
	/// </summary>
	public UIButton buttonUnclaimed;

	/// <summary>
	/// Match identifier for this thumbnail
	/// </summary>
	public long matchID = -1;
	/// <summary>
	/// Credits for this match
	/// </summary>
	protected int igcAmount = 0;
	/// <summary>
	/// Experience for this match
	/// </summary>
	protected int xpAmount = 0;

	/// <summary>
	/// Initializes references for the thumbnail
	/// </summary>
	public void Awake( )
	{
		if ( buttonDetails != null )
		{
			// The button calls these methods by name, so renaming OnButtonDetails or
			// OnButtonUnclaimed stops the clicks from working.
			buttonDetails.scriptWithMethodToInvoke = this;
			buttonDetails.methodToInvoke = "OnButtonDetails";
		}

		if ( buttonUnclaimed != null )
		{
			buttonUnclaimed.scriptWithMethodToInvoke = this;
			buttonUnclaimed.methodToInvoke = "OnButtonUnclaimed";
		}
	}

	/// <summary>
	/// Sets the match thumbnail UI from cached match data
	/// </summary>
	/// <param name="match">Input cached match data</param>
	public void SetFromPlayerMatch( QuavaVoAPIModels.PlayerMatch match )
	{
		// match is dereferenced without a check and must not be null.
		matchID = match.MatchID;

		if ( textName != null )
		{
			textName.Text = match.MatchID.ToString();
		}
		
		if ( textDate != null )
		{
			// "/" and ":" become the current culture's separators. "hh" is 12-hour and "tt"
			// follows the seconds with no space, e.g. "09:05:03PM".
			textDate.Text = match.TimeEnded.ToString( "MM/dd/yyyy hh:mm:sstt" );
		}

		if ( textLength != null )
		{
			TimeSpan ts = TimeSpan.FromSeconds( match.MatchLength );
			// Hours are dropped: 3725 s is 1 h 2 min 5 s and shows as "02:05".
			textLength.Text = ts.Minutes.ToString("D2") + ":" + ts.Seconds.ToString("D2");
		}

		if ( textPlayers != null )
		{
			// For example, 4 and 3 players give "4v3".
			textPlayers.Text = match.Team0Players.ToString() + "v" + match.Team1Players.ToString();
		}
		
		if ( textOutcome != null )
		{
			// Winning takes priority, so a winning team that conceded still shows as won.
			textOutcome.Text = LocalizationManager.Translate( match.Team == match.WinningTeam ? "UIMainMenuAssets_Won" : ( match.Conceded ? "UIMainMenuAssets_Conceded" : "UIMainMenuAssets_Lost" ) );
		}
		
		if ( textScore != null )
		{
			textScore.Text = match.Score.ToString();
		}
		
		if ( textKDR != null )
		{
			// Kills over total deaths as text, e.g. "7/3"; no division takes place.
			textKDR.Text = String.Format( formatKDR, match.KillsPlayer, match.DeathsTotal );
		}

		bool rewardsClaimed = true;
		// The amounts are stored in fields so OnButtonUnclaimed sends the same values that are
		// displayed.
		Utilities.CalculatePreviousRewards( match, out igcAmount, out xpAmount, out rewardsClaimed );

		if ( textXP != null )
		{
			textXP.Text = xpAmount.ToString();
		}

		if ( textIGC != null )
		{
			textIGC.Text = igcAmount.ToString();
		}

		SetClaimed( rewardsClaimed );
	}

	/// <summary>
	/// Sets the UI for the claimed status of this match
	/// </summary>
	/// <param name="claimed">Flag indicating claimed status</param>
	public void SetClaimed( bool claimed )
	{
		if ( buttonUnclaimed != null )
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText( buttonUnclaimed.gameObject, claimed );
		}
	}
	
	/// <summary>
	/// Returns 0 for IDs of 0 or less, for unknown options and for options without a "reward"
	/// extra. float.Parse uses the current culture and throws on text that is not a number.
	/// </summary>
	public static float GetRewardScalar( int rewardOptionID )
	{
		QuavaVoAPIModels.Option option = null;
		if( rewardOptionID > 0 )
		{
			if(EndGamesAPIUtilities.GetOption( rewardOptionID, out option )
            && option.HasExtra("reward") )
				{
					return float.Parse(option.GetExtra("reward"), System.Globalization.CultureInfo.InvariantCulture);
				}
		}
		return 0.0f;
	}
	
	public void OnButtonDetails()
	{
		// matchID is passed by ref, so listeners can change this field.
		Messenger<long>.BroadcastToAllListeners( "DisplayMatchDetails", ref matchID );
	}

	public void OnButtonUnclaimed()
	{
		Messenger<int, int, long>.BroadcastToAllListeners( "ShowRewardReclaimConfirm", ref igcAmount, ref xpAmount, ref matchID );
	}
}
