/*
 * Refreshes the leaderboard when the panel is brought in, at most once per m_RefreshMinutes of
 * real time. RefreshLeaderboard stamps the time, waits until EndGamesAPI.m_Url is set, then
 * broadcasts a load request carrying OnLoadDragonLeaderboard as its callback. A successful
 * response restarts FillInLeaderboard, which sorts the leaders and adds one list entry per frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// This is the leaderboard controller
/// </summary>
public class PanelStatsLeaderboard : PanelUtility
{
	public LeaderboardEntry m_ListEntryPrefab;
	public UIScrollList m_ScrollList;
	public int m_RefreshMinutes = 15;
	
	private float m_LastRefresh = 0.0f;
	
	public override void Start ()
	{
		base.Start();
		
		if(null != m_ScrollList)
		{
			m_ScrollList.ClearList(true);
			m_ScrollList.prefabItems = new PrefabListItem[0];
		}
	}
	
	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);
		
		// Check if the time is elapsed.
		if((m_LastRefresh <= 0.0f) || (((Time.realtimeSinceStartup - m_LastRefresh) / 60.0f) >= m_RefreshMinutes))
		{
			// An m_LastRefresh of zero means no refresh has run yet. Otherwise, with the default
			// of 15, a bring-in 900 or more seconds after the last refresh starts a new one.
			StartCoroutine(RefreshLeaderboard());
		}
	}
	
	IEnumerator RefreshLeaderboard()
	{
		// The stamp is set before waiting for the URL, so bring-ins during the wait don't start a
		// second refresh.
		m_LastRefresh = Time.realtimeSinceStartup;
		
		// Trigger the leaderboard refresh
		while(EndGamesAPI.m_Url == null)
		{
			yield return null;
		}
		
		QuavaVoAPIModels.ResponseDelegate callback = OnLoadDragonLeaderboard;
		Messenger<QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:LoadDragonLeaderboard", ref callback);
	}
	
	void OnLoadDragonLeaderboard(System.Object objResponse)
	{
		QuavaVoAPIModels.LeaderboardResponse response = objResponse as QuavaVoAPIModels.LeaderboardResponse;
		
		if(response.success)
		{
			// Stopping by name ends any fill still in progress, so two responses never interleave
			// their entries. This works only because the fill is started by its string name.
			StopCoroutine("FillInLeaderboard");
			StartCoroutine("FillInLeaderboard", response.Leaders);
		}
	}
	
	IEnumerator FillInLeaderboard(QuavaVoAPIModels.Leader[] leaders)
	{
		if((null != m_ListEntryPrefab) && (null != m_ScrollList))
		{
			// Clear out all entries as soon as we get the callback
			m_ScrollList.ClearList(true);

			ArrayList sortedEntries = new ArrayList(leaders);
			sortedEntries.Sort(new LeaderboardEntrySortComparer());
			// Sorting happens before any entry is created, and each entry is added on its own
			// frame to spread the work.
			yield return null;

			for(int i = 0; i < sortedEntries.Count; i++)
			{
				IUIListObject listObj = m_ScrollList.CreateItem(m_ListEntryPrefab.gameObject);
				LeaderboardEntry entry = listObj.gameObject.GetComponent<LeaderboardEntry>();
				
				entry.SetFromLeader((QuavaVoAPIModels.Leader)sortedEntries[i]);
				yield return null;
			}

			Utilities.ScanChildrenUpward(m_ScrollList.transform);
		}
	}
}
