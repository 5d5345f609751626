using UnityEngine;
using System;
using ENDGames.Localization;
using UnityEngine.Internal;

/// <summary>
/// Shows one player's name, score and portrait in a match list. Hovering fills the tooltip's
/// sub-details panel.
/// </summary>
public class PlayerMatchDetailThumbnail : MonoBehaviour
{
	/// <summary>
	/// UI text for the username
	/// </summary>
	public SpriteText textUsername;
	/// <summary>
	/// UI text for the match score
	/// </summary>
	public SpriteText textScore;
	/// <summary>
	/// UI image for the profile portrait of the player
	/// </summary>
	public WebUIImage webPortrait;
	/// <summary>
	/// UI image for the prestige medal of the player
	/// </summary>
	public WebUIImage webMedal;
	/// <summary>
	/// UI clickable button for rolling over the player info to show a sub-details dialog
	/// </summary>
	public UIButton btnRollover;

	/// <summary>
	/// Cached match player data
	/// </summary>
	protected QuavaVoAPIModels.MatchPlayer matchPlayer = null;
	/// <summary>
	/// Tooltip to utilize for displaying sub-details for the player
	/// </summary>
	protected PanelMatchSubDetails subDetailsPanel;

	/// <summary>
	/// Initializes references for the thumbnail
	/// </summary>
	public void Awake( )
	{
		var myHasTooltip = GetComponent<HasTooltip>( );
		if ( myHasTooltip != null )
		{
			myHasTooltip.m_TooltipDelegate += OnButtonRollover;
			// The panel is found only if the tooltip instance exists at Awake. Without it,
			// hovering just returns true.
			if ( myHasTooltip.m_TooltipInstance != null )
			{
				subDetailsPanel = myHasTooltip.m_TooltipInstance.GetComponent<PanelMatchSubDetails>( );
			}
		}
	}

	/// <summary>
	/// Sets the thumbnail UI from the cached match player information
	/// </summary>
	/// <param name="mplayer">Input cached match player data</param>
	public void SetFromMatchPlayer( QuavaVoAPIModels.MatchPlayer mplayer )
	{
		matchPlayer = mplayer;

		if ( mplayer != null )
		{
			if ( textUsername != null )
			{
				textUsername.Text = mplayer.Handle;
			}

			if ( textScore != null )
			{
				textScore.Text = mplayer.Score.ToString();
			}

			if ( webMedal != null )
			{
				// The medal stays hidden whether or not a player is given.
				webMedal.EndColor = Color.clear;
			}

			if ( webPortrait != null )
			{
				webPortrait.EndColor = Color.white;
				webPortrait.LoadImage( mplayer.ImageUrl );
			}
		}
		else
		{
			if ( textUsername != null )
			{
				textUsername.Text = String.Empty;
			}

			if ( textScore != null )
			{
				textScore.Text = String.Empty;
			}

			if ( webMedal != null )
			{
				webMedal.EndColor = Color.clear;
			}

			if ( webPortrait != null )
			{
				// The portrait is hidden but no image is loaded.
				webPortrait.EndColor = Color.clear;
			}
		}
	}

	/// <summary>
	/// Returns false when nothing is cached. On roll-off, it also returns false when the panel is
	/// showing a different player object (reference comparison), i.e. another thumbnail has taken
	/// the panel.
	/// </summary>
	public bool OnButtonRollover ( bool over )
	{
		if ( over )
		{
			if ( matchPlayer == null )
			{
				return false;
			}

			if ( subDetailsPanel != null )
			{
				subDetailsPanel.SetFromMatchPlayer( matchPlayer );
			}
		}
		else
		{
			if ( matchPlayer == null )
			{
				return false;
			}

			if ( subDetailsPanel != null && subDetailsPanel.GetMatchPlayer() != matchPlayer )
			{
				return false;
			}
		}

		return true;
	}
}
