/*
 * Fills one leaderboard row's text fields from a Leader record and points the row's recent-match
 * button at this component by method name. Each field is written through a helper that updates the
 * text on the parent and its children. Fields left unassigned are passed to that helper as they
 * are.
 */
using static QuavaVoAPIModels;
using UnityEngine;

public class LeaderboardEntry : MonoBehaviour
{
    public SpriteText m_TextAvgScore;
    public SpriteText m_TextDeaths;
    public SpriteText m_TextKdr;
    public SpriteText m_TextUsername;
    public SpriteText m_TextRating;
    public SpriteText m_TextRank;
    public SpriteText m_TextWins;
    public SpriteText m_TextKills;
    public SpriteText m_TextWinLossRatio;
    public SpriteText m_TextLosses;
    public UIButton m_BtnRecentMatch;

    private Leader m_Leader;

    private void Awake()
    {
        if (null != m_BtnRecentMatch)
        {
            // The button looks up its method by this name, so the string must match
            // OnBtnRecentMatch.
            m_BtnRecentMatch.scriptWithMethodToInvoke = this;
            m_BtnRecentMatch.methodToInvoke = "OnBtnRecentMatch";
        }
    }

    public void SetFromLeader(Leader leader)
    {
        // The leader is stored even when null, and a null leader leaves the texts as they were.
        m_Leader = leader;
        if (m_Leader != null)
        {
            Utilities.UpdateTextOnParentAndChildren(m_TextAvgScore, m_Leader.AvgScore.ToString(), false);
            Utilities.UpdateTextOnParentAndChildren(m_TextDeaths, m_Leader.DeathsTotal.ToString(), false);
            // Ratios show two decimals, so 1.5 becomes "1.50".
            Utilities.UpdateTextOnParentAndChildren(m_TextKdr, m_Leader.KdRatio.ToString("F2"), false);
            Utilities.UpdateTextOnParentAndChildren(m_TextUsername, m_Leader.Handle.ToString(), false);
            Utilities.UpdateTextOnParentAndChildren(m_TextRating, m_Leader.Rating.ToString(), false);
            Utilities.UpdateTextOnParentAndChildren(m_TextRank, m_Leader.Rank.ToString(), false);
            Utilities.UpdateTextOnParentAndChildren(m_TextWins, m_Leader.Wins.ToString(), false);
            Utilities.UpdateTextOnParentAndChildren(m_TextKills, m_Leader.KillsPlayer.ToString(), false);
            Utilities.UpdateTextOnParentAndChildren(m_TextWinLossRatio, m_Leader.WinRatio.ToString("F2"), false);
            // Losses are matches minus wins, so 12 matches and 7 wins show 5.
            Utilities.UpdateTextOnParentAndChildren(m_TextLosses, (m_Leader.Matches - m_Leader.Wins).ToString(), false);
        }
    }

    private void OnBtnRecentMatch()
    {

    }
}
