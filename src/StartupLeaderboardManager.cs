/*
 * Shows a small leaderboard panel for one game mode, fetching data on demand and filling name,
 * rank and score rows around the current player. A show request through UIShowStartupLeaderboard
 * broadcasts RefreshLeaderboard once and sets m_WaitingData. OnReceiveResults then parses the
 * LeaderboardRefreshed XML and brings the panel in unless a hide arrived meanwhile. The four flags
 * carry this state between the two handlers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StartupLeaderboardManager : MonoBehaviour
{
    protected class PlayerEntry
    {
        public String Name;
        public float Score;
        public String ID;
        public int Rank;
    };

	/// <summary>
	/// Parallel arrays indexed by on-screen row; rows are counted from m_Names, so m_Ranks and
	/// m_Score need at least as many entries.
	/// </summary>
	public SpriteText[] m_Ranks;
	public SpriteText[] m_Names;
	public SpriteText[] m_Score;
	
	public Color m_TextColorNormal;
	public Color m_TextColorSelf;
	
    public GameMode.GameModeEnum m_Mode = GameMode.GameModeEnum.All;
	
	protected UIPanelBase m_Panel = null;	
	protected bool m_Loaded = false;
	protected bool m_WaitingData = false;
	protected bool m_Showing = false;
	protected bool m_DismissOnReceive = false;
    // Use this for initialization
    public void Awake()
    {
		m_Panel = GetComponent<UIPanelBase>();
    }
	
	public void OnEnable()
	{
		Messenger<bool, GameMode.GameModeEnum>.AddListener(gameObject, "UIShowStartupLeaderboard", OnUIShowStartupLeaderboard);		
		Messenger<string, GameMode.GameModeEnum>.AddListener( this.gameObject, "LeaderboardRefreshed", OnReceiveResults );
	}
	public void OnDisable()
	{
		Messenger<bool, GameMode.GameModeEnum>.RemoveListener(gameObject, "UIShowStartupLeaderboard", OnUIShowStartupLeaderboard);		
		Messenger<string, GameMode.GameModeEnum>.RemoveListener( this.gameObject, "LeaderboardRefreshed", OnReceiveResults );
	}	
	
	public void OnUIShowStartupLeaderboard(ref bool Enabled, ref GameMode.GameModeEnum Type)
	{
        if (null == m_Panel)
        {
            return;
        }

        // A request for another mode, or a hide for this mode, dismisses the panel. With m_Mode
        // Survival and Type DOTA it dismisses even though Enabled is true.
        if (Type != m_Mode || (!Enabled && Type == m_Mode))
        {
            if (m_WaitingData)
            {
                m_DismissOnReceive = true;
            }
            if (m_Showing)
            {
                m_Showing = false;
                m_Panel.Dismiss();
            }
        }
        else
        {
            m_DismissOnReceive = false;
            if (!m_Loaded)
            {
                if (!m_WaitingData)
                {
                    m_WaitingData = true;
                    Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("RefreshLeaderboard", ref Type);
                }
            }
            else if ( !m_Showing && !m_Names[0].IsHidden())
            {
				// Row 0 is hidden only when the parsed list was empty, so an empty board is not
				// shown again.
				m_Showing = true;
                m_Panel.BringIn();				
            }	
        }
	}
	
	public void OnReceiveResults(ref string XMLData, ref GameMode.GameModeEnum Type)
	{		
        // Replies this instance did not ask for, or for another mode, are ignored so one mode's
        // data never fills another's rows.
        if (!m_WaitingData || Type != m_Mode)
        {
            return;
        }

        m_Loaded = true;
        m_WaitingData = false;
		
		List<PlayerEntry> Players = new List<PlayerEntry>();
		
		XMLParser Parser = new XMLParser();
        XMLNode root = Parser.Parse(XMLData);
		if (null != root)
		{
            XMLNodeList List = null;

			switch(m_Mode)
			{
			case GameMode.GameModeEnum.Survival:
				List = root.GetNodeList("SurvivalModel>0>Leaders>0>Arcade1_TopKillRanked");
				break;
            case GameMode.GameModeEnum.DOTA:
                List = root.GetNodeList("DotaModel>0>Leaders>0>DotaStatRanked");
                break;
			}
				
			// Modes other than Survival and DOTA leave List null and produce no players.
			if(List != null)
			{
				for (int i = 0; i < List.Count; i++)
				{
					XMLNode PlayExp = (XMLNode)List[i];
					if(m_Mode == GameMode.GameModeEnum.Survival)
					{
						Players.Add(new PlayerEntry
							{ 
							Score = Convert.ToInt32(PlayExp.GetValue("highestKillsAI>0>_text")),
							ID = PlayExp.GetValue("endAccountID>0>_text"),
							Rank = i+1,
							Name = PlayExp.GetValue("handle>0>_text")
							});
					}
					else if(m_Mode == GameMode.GameModeEnum.DOTA)
					{
						Players.Add(new PlayerEntry
							{ 
							Score = Convert.ToInt32(PlayExp.GetValue("wins>0>_text")),
							ID = PlayExp.GetValue("endAccountID>0>_text"),
							Rank = i+1,
							Name = PlayExp.GetValue("handle>0>_text")
							});
					}
				}
			}
			
			long CurrentCloudID = 0;
			string RealName = String.Empty;    
			string Country = String.Empty;    
			Messenger<long, string, string>.BroadcastToAllListeners(MsgKeys.GetLoginInfo, ref CurrentCloudID, ref RealName, ref Country);
			
			// Stays -1 when the logged-in ID is absent; IDs are matched as decimal text.
			int MyIndex = -1;
			for(int i =0; i < Players.Count; i++)
			{
				if(Players[i].ID == CurrentCloudID.ToString())
				{
					MyIndex = i;
					break;
				}
			}
			
			// Slides the window so the player sits on the last row when beyond it. With 5 rows and
			// MyIndex 7, StartIndex is 3 and ranks 4 to 8 appear; an absent player gives 0.
			int StartIndex = Mathf.Max(0, MyIndex - (m_Names.Length - 1));
			
			for(int i = StartIndex; (i - StartIndex) < m_Names.Length; i++)
			{
				int Loc = i - StartIndex;
				if(i < Players.Count)
				{
					if(Players[i].ID == CurrentCloudID.ToString() )
					{
						m_Names[Loc].SetColor(m_TextColorSelf);
						m_Ranks[Loc].SetColor(m_TextColorSelf);
						m_Score[Loc].SetColor(m_TextColorSelf);
					}
					else
					{
						m_Names[Loc].SetColor(m_TextColorNormal);
						m_Ranks[Loc].SetColor(m_TextColorNormal);
						m_Score[Loc].SetColor(m_TextColorNormal);						
					}				
					
					m_Names[Loc].Text = Players[i].Name;
					m_Score[Loc].Text = Players[i].Score.ToString();
					m_Ranks[Loc].Text = Players[i].Rank.ToString();
					m_Names[Loc].Hide(false);
					m_Ranks[Loc].Hide(false);
					m_Score[Loc].Hide(false);
				}
				else
				{
					m_Names[Loc].Hide(true);
					m_Ranks[Loc].Hide(true);
					m_Score[Loc].Hide(true);
				}
			}
		}
		
		// An empty result leaves the panel down, but the data still counts as loaded.
		if(Players.Count > 0)
		{
			if (!m_DismissOnReceive)
			{
				m_Showing = true;
				m_Panel.BringIn();
			}
			m_DismissOnReceive = false;
		}
		
    }
}
