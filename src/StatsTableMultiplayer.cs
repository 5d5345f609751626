/*
 * Builds the end-of-match player table. UnSerializePlayers turns a JSON array of serialized player
 * strings into PlayerNode objects flagged as local or bot. CreateRows sorts such a list by a rule
 * chosen from the game mode and adds one table row per player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StatsTableMultiplayer : StatsTable
{
	public SpriteText	m_GameDataText;
	
	/// <summary>
	/// Each node is compared with the local account ID fetched by message, which stays 0 if nobody
	/// answers; a negative account ID marks a bot.
	/// </summary>
	public static ArrayList UnSerializePlayers( string PlayerStatsString )
	{
		long MyAccountID = 0;
		Messenger<long>.BroadcastToAllListeners("DrameLor:GetLocalAccountID", ref MyAccountID);
		
		ArrayList Players = new ArrayList();
		string[] JsonNodes = JsonWrapper.Deserialize<string[]>( PlayerStatsString );
		
		foreach( string Node in JsonNodes ) 
		{
			PlayerNode NewNode = new PlayerNode();
			NewNode.UnSerializeStats( Node );
			
			if( NewNode.Metrics.EndAccountID == MyAccountID )
			{
				NewNode.m_IsMe = true;
			}
			
			if( NewNode.Metrics.EndAccountID < 0 )
			{
				NewNode.m_IsBot = true;
			}
			
			Players.Add( NewNode );
		}
		
		return Players;
	}	
	
	public override void CreateRows( ArrayList PlayerStats, string Gamedata )
	{	
		UIListItem CreatedItem = null;
		UITableRow TableRow = null;
	
		// Fill in game data
		if ( null != m_GameDataText && null != Gamedata )
		{
			m_GameDataText.Text = Gamedata;
		}
	
		if ( null == m_RowsScrollList || null == m_DataRowTemplatePrefab )
			return;
			
		//Determine the kind of game	
		GameMode.GameModeEnum Mode = GameMode.GameModeEnum.DOTA; //Default
		Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetGameMode", ref Mode);

		//Sort the list
		IComparer ListSorter = null;
		// DOTA and the two attrition modes order players by team, then score; every other mode
		// orders by player kills.
		switch ( Mode )
		{
			case GameMode.GameModeEnum.DOTA:
			case GameMode.GameModeEnum.DOTAAttrition:
			case GameMode.GameModeEnum.CTFAttrition:
				ListSorter = new SortComparerPlayerNodeByTeamThenScore();
				break;
				
			default:
				ListSorter = new SortComparerPlayerNodeByKillsPlayer();
				break;
		}

		// ArrayList.Sort works in place, so the caller's list keeps the sorted order.
		PlayerStats.Sort( ListSorter );

		foreach( PlayerNode PlayerIter in PlayerStats )
		{
			CreatedItem = (UIListItem)( m_RowsScrollList.CreateItem( m_DataRowTemplatePrefab ) );
			TableRow = CreatedItem.GetComponent<UITableRow>();
			
			if( null != TableRow )
			{
				TableRow.SetData( PlayerIter, Mode );
			}
			else 
			{
				Debug.LogError( "Missing UITableRow component in stats template prefab." );
			}
		}
	}
	
	public override void DestroyRows()
	{		
		base.DestroyRows();
	}
}
