/*
 * Builds the map vote list once from the "zone" options. This happens at Start or when options
 * finish loading, whichever first finds a lookup. Options with a "random" extra are left out. The
 * rest are sorted by option ID, and each gets an instantiated row filled with image, title,
 * description and zone ID.
 */
using System.Collections;
using System.Collections.Generic;
using static QuavaVoAPIModels;
using UnityEngine;

public class MapVoteScrollList : MonoBehaviour
{
	public MapVoteItemContainer m_MapVoteContainerPrefab;
	public UIScrollList m_MapVoteScrollList;
	protected bool m_ListPopulated;
	
	void Start()
	{
		PopulateMaps();
	}
	
	public void OnEnable()
	{
		Messenger.AddListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
	}
	
	public void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
	}
	
	private void OnLoadOptionsComplete()
	{
		PopulateMaps();
	}
	
	private void PopulateMaps()
	{
		// Stops a later LoadOptionsComplete from adding the rows a second time.
		if (m_ListPopulated)
		{
			return;
		}
		
		string typeName = "zone";
		Dictionary<int, Option> optionLookup = null;
		Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref typeName, ref optionLookup);
		// A null lookup leaves m_ListPopulated false, so the load-complete message retries.
		if (null == optionLookup)
		{
			return;
		}
		
		// Set before the prefab and list checks, so missing references also end further attempts.
		m_ListPopulated = true;
		
		// Populate the scroll list
		if (m_MapVoteContainerPrefab != null && m_MapVoteScrollList != null)
		{
			ArrayList sortedList = new ArrayList();
			foreach (Option option in optionLookup.Values)
			{
				if (!option.HasExtra("random"))
				{
					sortedList.Add(option);
				}
			}
			
			MapVoteSortComparer sorter = new MapVoteSortComparer();
			
			sortedList.Sort(sorter);
			
			// Populate the UIScrollList
			foreach (Option option in sortedList)
			{
				MapVoteItemContainer item;
				item = GameObject.Instantiate(m_MapVoteContainerPrefab) as MapVoteItemContainer;
				item.m_MapImage.LoadImage(option.ImageUrl);
				item.m_MapTitle.Text = option.Name;
				item.m_MapDescription.Text = option.Description;
				item.m_DropDownEntry.SetZoneID(option.OptionID);
				m_MapVoteScrollList.AddItem(item);
			}

			// Lets the newly added rows pick up the saved preferences.
			Messenger.BroadcastToAllListeners("UpdateMapPrefsItems");
		}
	}
}
