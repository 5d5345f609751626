/*
 * Shows a leaderboard window in a stats table by exchanging messages. DownloadLeaderboard asks
 * listeners for the current game mode and broadcasts a refresh request. While the component is
 * enabled, the "LeaderboardRefreshed" reply goes to OnReceiveResults. That handler parses the XML
 * into PlayerInfo entries, finds the logged-in account among them, and adds up to eight rows to
 * the scroll list, ending at the player's own row when it is present. Each row's six cells come
 * from PlayerInfo.CreateRow, whose columns depend on the mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StatsTableLeaderboard : StatsTable
{
	/// <summary>
	/// One parsed leaderboard entry. Only DOTA entries fill deaths, and only the other modes fill
	/// highKills and highScrap; unfilled fields stay 0.
	/// </summary>
	private class PlayerInfo
	{
		public string	handle;
		public int		kills;
		public int		deaths;
		public int		scrap;
		public int		highScrap;
		public int		highKills;
		public int		rank;
		public string	endAccountID;
		public bool		founder;
		
		public string[] CreateRow( GameMode.GameModeEnum GameType )
		{
			switch ( GameType )
			{
				// DOTA columns are rank, handle, kills, deaths, kill/death ratio and scrap. The
				// ratio shows one decimal, e.g. 7 kills and 2 deaths give "3.5"; with 0 deaths the
				// raw kill count is shown instead of dividing. Founders get an "F:" prefix.
				case GameMode.GameModeEnum.DOTA:
					return new string[6] {	this.rank.ToString(),
											(founder == true) ? "F:" + this.handle : this.handle,
											this.kills.ToString(),
											this.deaths.ToString(),
											(this.deaths > 0) ? String.Format( "{0:0.0}", (float)this.kills / (float)this.deaths ) : this.kills.ToString(),
											this.scrap.ToString() };
				default:
					return new string[6] {	this.rank.ToString(),
											(founder == true) ? "F:" + this.handle : this.handle,
											this.kills.ToString(),
											this.highKills.ToString(),
											this.scrap.ToString(),
											this.highScrap.ToString() };
			}		
		}
	}

	//----------------------------------------------------------------------
	// Unity Component Interface 
	//----------------------------------------------------------------------
	public void OnEnable()
	{
		Messenger<string,GameMode.GameModeEnum>.AddListener(this.gameObject, "LeaderboardRefreshed", this.OnReceiveResults);				
	}
	
	public void OnDisable()
	{
		Messenger<string,GameMode.GameModeEnum>.RemoveListener(this.gameObject, "LeaderboardRefreshed", this.OnReceiveResults);
	}
	
	//----------------------------------------------------------------------
	// Methods 
	//----------------------------------------------------------------------
	public void DownloadLeaderboard()
	{	
		GameMode.GameModeEnum CurrentMode = GameMode.GameModeEnum.DOTA; //Default
		Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetGameMode", ref CurrentMode);
		
		Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("RefreshLeaderboard", ref CurrentMode);
	}
	
	/// <summary>
	/// Parsing and row building both follow the mode read here through "GetGameMode", which stays
	/// DOTA unless a listener writes to it.
	/// </summary>
	public void OnReceiveResults(ref string XMLData, ref GameMode.GameModeEnum Type)
	{
		GameMode.GameModeEnum GameType = GameMode.GameModeEnum.DOTA; //Default
		Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetGameMode", ref GameType);
		List<PlayerInfo> PlayerStats = new List<PlayerInfo>();
		
		// Parse the results, turn it into a list of PlayerInfo
		XMLParser XMLParse = new XMLParser();
		XMLNode TopNode = XMLParse.Parse( XMLData );
		// When the parser returns no top node, PlayerStats stays empty and the code below still
		// runs, adding no rows.
		if( TopNode != null )
		{
			XMLNodeList NodeList = null;
			// Only Survival and DOTA have an XML path; any other mode is logged and leaves
			// NodeList null, so no entries are read.
			switch ( GameType )
			{
				case GameMode.GameModeEnum.Survival:
					NodeList = TopNode.GetNodeList( "SurvivalModel>0>Leaders>0>Arcade1_TopKillRanked" );
					break;
					
				case GameMode.GameModeEnum.DOTA:
					NodeList = TopNode.GetNodeList( "DotaModel>0>Leaders>0>DotaStatRanked" );
					break;
					
				default:
					Utilities.LogDateError( "Unsupported leaderboard type:" + GameType.ToString() );
					break;
			}
				
			if( NodeList != null )
			{
				for( int i = 0; i < NodeList.Count; i++ )
				{
					XMLNode itemNode = (XMLNode)NodeList[i];
					
					// DOTA reads player kills and deaths; other modes read AI kills and best-ever
					// values. In both, founder is true whenever the founderSince text is
					// non-empty.
					if ( GameType == GameMode.GameModeEnum.DOTA )
					{
						PlayerStats.Add( new PlayerInfo()
						{	
							kills = System.Convert.ToInt32( itemNode.GetValue( "killsPlayer>0>_text" ) ),
							deaths = System.Convert.ToInt32( itemNode.GetValue( "deathsPlayer>0>_text" ) ),		
							scrap = System.Convert.ToInt32( itemNode.GetValue( "scrapCollected>0>_text" ) ),
							rank = System.Convert.ToInt32( itemNode.GetValue( "rank>0>_text" ) ),
							endAccountID = itemNode.GetValue( "endAccountID>0>_text" ),
							handle = itemNode.GetValue( "handle>0>_text" ),
							founder = itemNode.GetValue( "founderSince>0>_text" ).Length > 0 
						} );
					}
					else
					{
						PlayerStats.Add( new PlayerInfo()
						{	
							kills = System.Convert.ToInt32( itemNode.GetValue( "killsAI>0>_text" ) ),
							highKills = System.Convert.ToInt32( itemNode.GetValue( "highestKillsAI>0>_text" ) ),
							highScrap = System.Convert.ToInt32( itemNode.GetValue( "highestScrapCollected>0>_text" ) ),
							scrap = System.Convert.ToInt32( itemNode.GetValue( "scrapCollected>0>_text" ) ),
							rank = System.Convert.ToInt32( itemNode.GetValue( "rank>0>_text" ) ),
							endAccountID = itemNode.GetValue( "endAccountID>0>_text" ),
							handle = itemNode.GetValue( "handle>0>_text" ),
							founder = itemNode.GetValue( "founderSince>0>_text" ).Length > 0 
						} );
					}
				}
			}
		}
		
		UIListItem CreatedItem = null;
		UITableRow TableRow = null;
		
		// This guard comes after parsing, so a table without a scroll list or row prefab parses
		// the reply but shows nothing.
		if( null == m_RowsScrollList || null == m_DataRowTemplatePrefab )
			return;
			
		long LoginAccountID = 0;
		string NA = string.Empty;
		string NA2 = string.Empty;
		Messenger<long, string,string>.BroadcastToAllListeners( MsgKeys.GetLoginInfo, ref LoginAccountID, ref NA, ref NA2 );
		
		// Find the index of the Player's node
		int PlayerIndex = -1;
		for( int i = 0; i < PlayerStats.Count; ++i )
		{
			// Compared as strings because endAccountID holds the raw XML text. With no match,
			// PlayerIndex stays -1.
			if ( PlayerStats[i].endAccountID == LoginAccountID.ToString() )
			{
				PlayerIndex = i;
				break;
			}
		}
		
		// Makes the window of eight end at the player. Player at index 12 gives StartIndex 5 and
		// rows 5 to 12; index 3 or -1 gives 0, so the top eight show.
		int StartIndex = Mathf.Max( 0, PlayerIndex - 7 );

		// Stops early when fewer entries remain, e.g. 5 entries give 5 rows.
		for( int i = 0 ; (i < 8) && ( i + StartIndex < PlayerStats.Count ) ; ++i ) 
		{				
			CreatedItem = (UIListItem)( m_RowsScrollList.CreateItem( m_DataRowTemplatePrefab ) );
			TableRow = CreatedItem.GetComponent<UITableRow>();
			
			if( null != TableRow )
			{
				TableRow.SetData( PlayerStats[i+StartIndex].CreateRow( GameType ) );
			}
			else 
			{
				Debug.LogError( "Missing UITableRow component in stats template prefab." );
			}
		}
	}
}
