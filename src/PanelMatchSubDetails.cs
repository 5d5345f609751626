/*
 * Fills one player's match row from a MatchPlayer record, setting each assigned text or image
 * field and leaving unassigned ones alone; the record is kept for GetMatchPlayer.
 */
using UnityEngine;

using static QuavaVoAPIModels;

public class PanelMatchSubDetails : MonoBehaviour
{
    public SpriteText textUsername;
    public SpriteText textRank;
    public SpriteText textLevel;
    public SpriteText textGoldCollected;
    public SpriteText textAchievements;
    public SpriteText textScore;
    public SpriteText textBuildings;
    public SpriteText textKDR;
    public string formatKDR = "{0}/{1}";
    public WebUIImage webPortrait;
    public WebUIImage webShip;
    public WebUIImage webWeapon;

    private MatchPlayer matchPlayer;

    public void SetFromMatchPlayer(QuavaVoAPIModels.MatchPlayer mplayer)
    {
        // mplayer must be non-null whenever any field is assigned, since every branch reads from
        // it.
        matchPlayer = mplayer;

        // Set the Username
        if (null != textUsername)
        {
            textUsername.Text = mplayer.Handle;
        }

        // Set the Rank
        if (null != textRank)
        {
            textRank.Text = mplayer.MatchRank.ToString();
        }
        
        // Set the Level
        if (null != textLevel)
        {
            textLevel.Text = mplayer.Lvl.ToString();
        }

        // Set the Gold
        if (null != textGoldCollected)
        {
            // Gold and achievements always show a placeholder; the record's values are not used.
            textGoldCollected.Text = "---";
        }

        // Set the Achievements
        if (null != textAchievements)
        {
            textAchievements.Text = "---";
        }

        // Set the Score
        if (null != textScore)
        {
            textScore.Text = mplayer.Score.ToString();
        }

        // Set the Buildings
        if (null != textBuildings)
        {
            // The buildings field shows the player's structure kills.
            textBuildings.Text = mplayer.KillsStructures.ToString();
        }
        
        // Set the K/D
        if (null != textKDR)
        {
            // With the default format, 7 player kills and 3 total deaths show 7/3.
            textKDR.Text = string.Format(formatKDR, mplayer.KillsPlayer, mplayer.DeathsTotal);
        }

        // Set the Portrait
        if (null != webPortrait)
        {
            webPortrait.LoadImage(mplayer.ImageUrl);
        }

        // Set the Ship
        if (null != webShip)
        {
            Option option = null;
            // Ship and weapon thumbnails come from the option catalogue by ID; an ID that is not
            // found leaves the image as it was.
            if (EndGamesAPIUtilities.GetOption(mplayer.ShipOptionID, out option))
            {
                webShip.LoadImage(option.ThumbnailUrl);
            }
        }

        // Set the Weapon
        if (null != webWeapon)
        {
            Option option = null;
            if (EndGamesAPIUtilities.GetOption(mplayer.WeaponOptionID, out option))
            {
                webWeapon.LoadImage(option.ThumbnailUrl);
            }
        }
    }

    public MatchPlayer GetMatchPlayer()
    {
        return matchPlayer;
    }
}
