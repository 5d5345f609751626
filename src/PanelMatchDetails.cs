/*
 * Shows a two-team match summary on request. A DisplayMatchDetails message with a match ID closes
 * any open summary and asks the DrameLor:LoadDragonMatch service for that match. The callback then
 * fills both five-slot rosters and the text fields before bringing the panel in. m_CurrentMatchID
 * ties callbacks to the latest request, and m_PanelActive keeps BringIn and Dismiss paired.
 */
using UnityEngine;
using static QuavaVoAPIModels;

public class PanelMatchDetails : PanelUtility
{
    public PlayerMatchDetailThumbnail[] m_Team0Players = new PlayerMatchDetailThumbnail[5];
    public PlayerMatchDetailThumbnail[] m_Team1Players = new PlayerMatchDetailThumbnail[5];
    public SpriteText m_TextMatchID;
    public SpriteText m_TextMatchWinner;
    public SpriteText m_TextMatchEndTime;
    public SpriteText m_TextMatchDuration;
    public UIButton m_ButtonClose;

    public string m_Team0MatchWinnerText;
    public string m_Team1MatchWinnerText;

    protected long m_CurrentMatchID = -1;
    protected bool m_PanelActive = false;

    // MonoBehaviour overrides
    public override void Awake()
    {
        base.Awake();

        if (null != m_ButtonClose)
        {
            m_ButtonClose.scriptWithMethodToInvoke = this;
            // The close button calls Close by name.
            m_ButtonClose.methodToInvoke = "Close";
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();

        Messenger<long>.AddListener(gameObject, "DisplayMatchDetails", OnDisplayMatchDetails);
    }

    public override void OnDisable()
    {
        base.OnDisable();

        Messenger<long>.RemoveListener(gameObject, "DisplayMatchDetails", OnDisplayMatchDetails);
    }

    private void OnDisplayMatchDetails(ref long matchID)
    {
        Close();

        m_CurrentMatchID = matchID;
        // A negative ID only closes the panel; no load is requested.
        if (matchID >= 0)
        {
            QuavaVoAPIModels.ResponseDelegate GetMatchDetails = new QuavaVoAPIModels.ResponseDelegate(OnLoadDragonMatchComplete);
            Messenger<long, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:LoadDragonMatch", ref matchID, ref GetMatchDetails);
        }   
    }

    private void OnLoadDragonMatchComplete(object response)
    {
        if (response is QuavaVoAPIModels.MatchResponse)
        {
            QuavaVoAPIModels.MatchResponse matchDetails = response as QuavaVoAPIModels.MatchResponse;
            // A response whose match ID no longer matches the latest request is dropped, so only
            // the latest request is shown.
            if (matchDetails.Match.MatchID == m_CurrentMatchID)
            {
                FillInDetails(matchDetails);

                // BringIn runs only while the panel is inactive; a further fill for the same open
                // panel just refreshes its contents.
                if (!m_PanelActive)
                {
                    BringIn();
                    
                    m_PanelActive = true;
                }
            }
        }
    }

    private void FillInDetails(QuavaVoAPIModels.MatchResponse match)
    {
        FillInTeamDetails(m_Team0Players, match.Team0);
        FillInTeamDetails(m_Team1Players, match.Team1);

        if (null != m_TextMatchID)
        {
            m_TextMatchID.Text = "Match " + match.Match.MatchID;
        }

        if (null != m_TextMatchWinner)
        {
            if (match.Match.WinningTeam == (int)GameUI.PlayerTeam.Team0)
            {
                m_TextMatchWinner.Text = m_Team0MatchWinnerText;
            }
            else if (match.Match.WinningTeam == (int)GameUI.PlayerTeam.Team1)
            {
                m_TextMatchWinner.Text = m_Team1MatchWinnerText;
            }
            else
            {
                // Any WinningTeam value that is neither team shows Draw.
                m_TextMatchWinner.Text = "Draw";
            }
        }

        if (null != m_TextMatchEndTime)
        {
            // Uses a 12-hour clock with the AM/PM designator right after the seconds, so a 2:05:09
            // PM end shows 02:05:09PM after the date.
            m_TextMatchEndTime.Text = match.Match.TimeEnded.ToString("MM/dd/yyyy hh:mm:sstt");
        }
        if (null != m_TextMatchDuration)
        {
            System.TimeSpan time = System.TimeSpan.FromSeconds(match.Match.MatchLength);
            // Prints the minute and second components, two digits each: a MatchLength of 125 gives
            // 02:05.
            m_TextMatchDuration.Text = time.Minutes.ToString("D2") + ":" + time.Seconds.ToString("D2");
        }
    }

    private void FillInTeamDetails(PlayerMatchDetailThumbnail[] players, QuavaVoAPIModels.MatchPlayer[] matchPlayers)
    {
        if ((players != null) && (matchPlayers != null))
        {
            for (int i = 0; i < players.Length; ++i)
            {
                // Slots past the roster length get null, so three players fill slots 0 to 2 and
                // slots 3 and 4 receive null; a null array on either side leaves every slot
                // untouched.
                MatchPlayer mplayer = (i < matchPlayers.Length) ? matchPlayers[i] : null;
                players[i].SetFromMatchPlayer(mplayer);
            }
        }
    }

    private void Close()
    {
        if (m_PanelActive)
        {
            Dismiss();
            
            m_PanelActive = false;
        }
    }
}
