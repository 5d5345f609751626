/*
 * Shows the scoreboard both during a match, toggled with live stats, and after it, when serialized
 * stats arrive by message. Toggling fills or clears the stats table, the local player's
 * achievement table and the leaderboard according to visibility. At match end it destroys the
 * listed objects at once, then after a configurable delay shows the objects hidden during play and
 * opens the board unless it is already open. Continue steps through the panel tabs; from the last
 * one it returns to the startup scene, first showing an interstitial when the mobile SDK manager
 * exists.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using VectorExtension;

using AchievementTID = QuavaVoAPIModels.Option;

using DataMap = System.Collections.Generic.Dictionary<string, object>;

public class PanelScoreboard : PanelUtility
{
    /// <summary>
    /// Null entries in these arrays are skipped, but the arrays themselves must be assigned because
    /// they are iterated directly.
    /// </summary>
    public GameObject[]         m_ObjectsToDestroyOnMatchEnd    = null;
    public GameObject[]         m_ObjectsToHideMatchInProgress  = null;
    public float                m_DelayDisplayAtMatchEnd        = 2.0f;

    public StatsTable           m_StatsTable                    = null;
    public AchievementTable     m_AchievementTable              = null;
    public StatsTableLeaderboard  m_LeaderboardTable            = null;

    public UIPanelTab[]         m_PanelTabs                     = null;

    /// <summary>
    /// Tracks whether the board was opened by in-match toggling. DisplayNow reads it so the match
    /// end doesn't toggle an already open board closed.
    /// </summary>
    private bool m_IsOpenWhileMatchInProgress = false;

    private ArrayList           m_PlayerStats = null;
    private string              m_Gamedata = null;

    private QuavaVoAPIModels.UserRecord m_LocalPlayer = null;

    private int                 m_MultiAchievementWallPostID = 30;


    public override void OnEnable()
    {
        Messenger<string, string>.AddListener(this.gameObject, MsgKeys.DisplayMatchEndScoreboard, OnDisplayMatchEnd);
        Messenger<ArrayList>.AddListener( gameObject, "ToggleInProgressScoreboard", OnToggleMatchInProgress );

        Messenger.AddListener( gameObject, "RebuildAchievementTable", OnRebuildAchievementTable );
        Messenger<bool>.AddListener( gameObject, "IsScoreboardVisible", OnIsScoreboardVisible );

        base.OnEnable();
    }

    public override void OnDisable()
    {
        Messenger<string, string>.RemoveListener(this.gameObject, MsgKeys.DisplayMatchEndScoreboard, OnDisplayMatchEnd);
        Messenger<ArrayList>.RemoveListener( gameObject, "ToggleInProgressScoreboard", OnToggleMatchInProgress );

        Messenger.RemoveListener( gameObject, "RebuildAchievementTable", OnRebuildAchievementTable );
        Messenger<bool>.RemoveListener( gameObject, "IsScoreboardVisible", OnIsScoreboardVisible );

        base.OnDisable();
    }


    /// <summary>
    /// Hides the match-end-only objects, toggles the board, then flips the tracking flag, so
    /// successive calls alternate between open and closed.
    /// </summary>
    public void OnToggleMatchInProgress( ref ArrayList PlayerStats )
    {
        m_PlayerStats = PlayerStats;
        ShowGUINotNeededForMatchInProgress(false);
        OnToggle();
        m_IsOpenWhileMatchInProgress = !m_IsOpenWhileMatchInProgress;
    }

    /// <summary>
    /// Destroying happens immediately while display waits. DisplayNow is invoked by its name
    /// string, so renaming it breaks the delayed call; a delay of zero or less shows the board at
    /// once.
    /// </summary>
    public void OnDisplayMatchEnd(ref string PlayerStatsString, ref string Gamedata)
    {
        m_PlayerStats = StatsKeeper.UnserializePlayers(PlayerStatsString);
        m_Gamedata = Gamedata;
        if (m_DelayDisplayAtMatchEnd > 0.0f)
        {
            Invoke("DisplayNow", m_DelayDisplayAtMatchEnd);
        }
        else
        {
            DisplayNow();
        }
        DestroyGUINotNeededForMatchEnd();
    }


    /// <summary>
    /// The local player is fetched lazily, only while unknown. Each branch below reads m_IsVisible
    /// after the base toggle, so rows are built on open and destroyed on close; the achievement
    /// table also needs a known local player.
    /// </summary>
    public override void OnToggle()
    {
        if ( m_LocalPlayer == null )
        {
            Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref m_LocalPlayer);
        }

        base.OnToggle();

        if (null != m_StatsTable && m_PlayerStats != null)
        {
            if (m_IsVisible)
            {
                m_StatsTable.CreateRows(m_PlayerStats, m_Gamedata);
            }
            else
            {
                m_StatsTable.DestroyRows();
            }
        }

        if ( m_AchievementTable != null )
        {
            if ( m_IsVisible && m_LocalPlayer != null )
            {
                PopulateAchievementTable();
            }
            else
            {
                EmptyAchievementTable();
            }
        }

        if ( m_LeaderboardTable != null )
        {
            if ( m_IsVisible )
            {
                m_LeaderboardTable.DownloadLeaderboard();
            }
            else
            {
                m_LeaderboardTable.DestroyRows();
            }
        }
    }

    /// <summary>
    /// Keeps the scroll position across a rebuild by reading it before emptying and restoring it
    /// after repopulating. PopulateAchievementTable adds nothing while the board is hidden.
    /// </summary>
    private void OnRebuildAchievementTable()
    {
        float currentPosition = 0.0f;
        if ( m_AchievementTable != null )
        {
            currentPosition = m_AchievementTable.GetScrollListPosition();
        }

        EmptyAchievementTable();
        PopulateAchievementTable();

        if ( m_AchievementTable != null )
        {
            m_AchievementTable.ScrollListToPosition( currentPosition );
        }
    }

    /// <summary>
    /// Answers a visibility query by writing into the caller's ref argument.
    /// </summary>
    private void OnIsScoreboardVisible( ref bool isVisible )
    {
        isVisible = m_IsVisible;
    }


    protected void DisplayNow()
    {
        ShowGUINotNeededForMatchInProgress(true);
        if (!m_IsOpenWhileMatchInProgress)
        {
            OnToggle();
        }
    }

    private void ShowGUINotNeededForMatchInProgress(bool bShow)
    {
        foreach( GameObject obj in m_ObjectsToHideMatchInProgress )
        {
            if ( obj != null )
            {
                obj.SetActive(bShow);
            }
        }
    }

    private void DestroyGUINotNeededForMatchEnd()
    {
        foreach (GameObject obj in m_ObjectsToDestroyOnMatchEnd)
        {
            if (obj != null)
            {
                GameObject.Destroy(obj);
            }
        }
    }

    private void ShowAcheivementsPostPrompt()
    {
        List<int> achievements = null;

        if (achievements == null || achievements.Count == 0)
        {
            return;
        }

        int postID = 0;

        List<int> ids = new List<int>();
        foreach (int tID in achievements)
        {
            ids.Add(tID);
        }

        postID = m_MultiAchievementWallPostID;

        // Post is available to send!
        if (postID > 0)
        {
            // Make sure the component is attached
            FBPostToWall postGO = base.gameObject.GetComponent<FBPostToWall>();
            if (!postGO)
            {
                postGO = base.gameObject.AddComponent<FBPostToWall>();
            }

            postGO.SetWallPostID(postID);

            if ( ids.Count > 1 )
            {
                string[] stringIDs = Array.ConvertAll(ids.ToArray(), Convert.ToString);
                postGO.SetData( string.Join(",", stringIDs) );
            }

            // Send it to fb
            postGO.DoPost();
        }
    }


    private void PopulateAchievementTable()
    {
        if ( m_AchievementTable != null && m_IsVisible )
        {
            if ( m_LocalPlayer == null )
            {
                Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref m_LocalPlayer);
            }

            // Listeners may replace the stats list through the ref before the local player's node
            // is looked up in it.
            Messenger<ArrayList>.BroadcastToAllListeners( "RefreshPlayersStats", ref m_PlayerStats );

            PlayerNode playerNode = m_LocalPlayer == null ? null : StatsKeeper.GetPlayerNode(m_LocalPlayer.EndAccountID, m_PlayerStats);
            if (playerNode != null )
            {
                m_AchievementTable.CreateRows( playerNode.Metrics.UnlockedAchievements, playerNode.Metrics.ShipOptionID );
            }
        }
    }

    private void EmptyAchievementTable()
    {
        if ( m_AchievementTable != null )
        {
            m_AchievementTable.DestroyRows();
        }
    }


    private void Continue()
    {
        // If a tab is selected and the next one exists, selects the next and stops. The loop ends
        // before the last tab, so only from the last tab, or with no tab selected, does the flow
        // move on to leaving the scene.
        for ( int i = 0; i < m_PanelTabs.Length - 1; ++i )
        {
            if ( m_PanelTabs[i] != null && m_PanelTabs[i].Value && m_PanelTabs[i + 1] != null )
            {
                m_PanelTabs[i + 1].Value = true;
                return;
            }
        }

        if ( null != MobileSdkManager.Instance )
        {
            MobileSdkManager.Instance.ShowGameplayInterstitial( Continue_Startup );
        }
        else
        {
            Continue_Startup();
        }
    }

    private void Continue_Startup()
    {
        // The coroutine is started by its name string, which ties this call to the GoToStart
        // method name.
        StartCoroutine( "GoToStart" );
    }

    private IEnumerator GoToStart()
    {
        // first let the loading screen draw so that we have something to look at during loading
        yield return null;

        Debug.Log("Player Feedback Finished - Loading Main Menu");
        UserPressedExit.LoadScene("Zone-Startup");
    }
}
