/*
 * Builds a scroll list of thumbnails for the options of one category, optionally only those the
 * user holds a copy of. ProcessList runs on Start and after option or user data finishes loading,
 * but does nothing until the user is loaded and options are returned, and runs once until
 * ClearList resets m_ListLoaded. It reads tier and type from each option's Extras keys, sorts with
 * ThumbnailSortComparer by the configured keys, then a coroutine instantiates one prefab per
 * frame, groups them into rows and adds every row to the scroll list in one batch. Gaining the
 * first copy of an option in this category rebuilds the list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ENDGames.Localization;

public class TechThumbnailContainer : MonoBehaviour
{
	public GameObject m_ThumbnailPrefab;
	public Vector3 m_ThumbnailOffset;
	public Vector2 m_ThumbnailSpacing;
	/// <summary>
	/// At 1 or less each thumbnail is itself a list row; above 1 thumbnails are grouped into
	/// generated row containers of this size.
	/// </summary>
	public int m_ThumbnailsPerRow;
	
	public UIScrollList m_ScrollList;

	/// <summary>
	/// Keeps OnEnable and OnDisable from adding or removing the listeners twice.
	/// </summary>
	protected bool m_IsEnabled = false;
	protected bool m_ListLoaded = false;
	/// <summary>
	/// True while BuildScrollList runs; it pairs with one loading-count increment that must be
	/// undone exactly once.
	/// </summary>
	protected bool m_BuildingScrollList = false;

	public bool m_OnlyShowIfOwned = true;
	public string m_OptionCategory = "tech";
	public ThumbnailSortParams[] m_SortingOrder;
	
	/// <summary>
	/// Only the generated row containers; single thumbnails are found and destroyed through their
	/// DraroVikStoreItem in ClearList.
	/// </summary>
	protected List<UIListItemContainer> m_Containers = new List<UIListItemContainer>();

	[Serializable]
	public class ThumbnailSortParams
	{
		public ThumbnailSortOptions SortType;
		public bool Descending;
	}

	public enum ThumbnailSortOptions
	{
		OPTION_ID,
		TECH_TIER,
		TECH_TYPE,
		NAME,
	}

	protected class SortValues
	{
		/// <summary>
		/// Options with no tier keep -1, so an ascending tier sort places them before tiered
		/// options.
		/// </summary>
		public int optionID = -1;
		public int tier = -1;
		public string type = string.Empty;
		public string name = string.Empty;
	}

	public void OnEnable()
	{
		// Listeners are registered only in play mode or in builds, not while editing.
		if (!Application.isEditor || Application.isPlaying)
		{
			if (!m_IsEnabled)
			{
				m_IsEnabled = true;
				
				Messenger.AddListener(gameObject, "DrameLor:LoadOptionsComplete", new Callback(OnLoadOptionsComplete));
				Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", new Callback(OnLoadUserInfoComplete));
				Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "DrameLor:UserOptionsUpdated", new Callback<QuavaVoAPIModels.UserOptionUpdateList>(OnUserOptionsUpdated));
			}
		}
	}
	
	public void OnDisable()
	{
		if (!Application.isEditor || Application.isPlaying)
		{
			if (m_IsEnabled)
			{
				m_IsEnabled = false;
				Messenger.RemoveListener(gameObject, "DrameLor:LoadOptionsComplete", new Callback(OnLoadOptionsComplete));
				Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", new Callback(OnLoadUserInfoComplete));
				Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "DrameLor:UserOptionsUpdated", new Callback<QuavaVoAPIModels.UserOptionUpdateList>(OnUserOptionsUpdated));
			}
		}
	}

	public void Start()
	{
		ProcessList();
	}
	
	protected void OnLoadOptionsComplete()
	{
		ProcessList();
	}
	
	protected void OnLoadUserInfoComplete()
	{
		ProcessList();
	}

	void OnUserOptionsUpdated(ref QuavaVoAPIModels.UserOptionUpdateList optionList)
	{
        // When every option is already listed, gaining a copy changes nothing, so no rebuild is
        // needed.
        if (!m_OnlyShowIfOwned)
        {
            return;
        }

        for (int i = 0; i < optionList.Updates.Count; i++)
        {
            QuavaVoAPIModels.UserOptionUpdate update = optionList.Updates[i];
            QuavaVoAPIModels.UserOption uOption = update.UserOption;
            //find out if it is being added
            QuavaVoAPIModels.Option opt = null;
            // Matches only a first copy: the delta equals the new count, e.g. delta 1 and count 1,
            // not delta 1 and count 3. One match rebuilds for all updates, hence the return.
            if (update.CountDelta > 0 && uOption.Count == update.CountDelta && EndGamesAPIUtilities.GetOption(uOption.OptionID, out opt, Locale.xx) && opt.Type == m_OptionCategory)
            {
                ClearList();
                ProcessList();
                return;
            }
        }
	}

	protected void ProcessList()
	{
		// Further load events are no-ops once the list is built, until ClearList resets the flag.
		if (null == m_ThumbnailPrefab || m_ListLoaded)
		{
			return;
		}
		
		bool isLoaded = false;
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref isLoaded);
		if (!isLoaded)
		{
			return;
		}
		
		Dictionary<int, QuavaVoAPIModels.Option> options = null;
		Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref m_OptionCategory, ref options);

		if (options == null)
		{
			return;
		}
		
		// Set before the build starts so later load events cannot start a second one.
		m_ListLoaded = true;

		ArrayList sortedEntries = new ArrayList();
		
		foreach (QuavaVoAPIModels.Option option in options.Values)
		{
			SortValues parms = new SortValues();
			parms.optionID = option.OptionID;
			parms.name = option.Name;
			if (option.Extras != null)
			{
				foreach(string key in option.Extras.Keys)
				{
					// Keys of the form tier@N set the tier and msg@X the type; other keys are
					// ignored. int.Parse throws on a non-numeric tier.
					string[] parts = key.Split('@');
					if (parts.Length >= 2)
					{
						if (parts[0] == "tier")
						{
							parms.tier = int.Parse(parts[1]);
						}
						else if (parts[0] == "msg")
						{
							parms.type = parts[1];
						}
					}
				}
			}

            if (!m_OnlyShowIfOwned || EndGamesAPIUtilities.GetOptionCount(option.OptionID) > 0)
            {
                sortedEntries.Add(parms);
            }
		}
		
		ThumbnailSortComparer sorter = new ThumbnailSortComparer(m_SortingOrder);
		sortedEntries.Sort(sorter);
		
		// Stops a build already running, and releases its loading count, before the new one
		// starts.
		CancelBuildScrollList();
		
		// Started by name so CancelBuildScrollList can stop it with StopCoroutine by the same
		// string.
		StartCoroutine("BuildScrollList", new object[] { sortedEntries });
	}

	IEnumerator BuildScrollList(object[] args)
	{
		m_BuildingScrollList = true;
		QuavaVoStartup.IncrementLoadingCount();
		
		ArrayList sortedEntries = (ArrayList) args[0];

		List<IUIListObject> itemsToAdd;
		{
			UIListItemContainer containerList = null;
			itemsToAdd = new List<IUIListObject>();
			
			int yIndex = 0;
			int xIndex = 0;
			Vector3 basePosition = m_ThumbnailOffset;
			foreach (System.Object obj in sortedEntries)
			{
				SortValues option = (SortValues)obj;
				
				// The offset grows with the column, e.g. offset x 0 and spacing x 2 puts the third
				// thumbnail of a row at x 4.
				Vector3 position = basePosition + new Vector3(xIndex * m_ThumbnailSpacing.x, yIndex * m_ThumbnailSpacing.y, 0);

				GameObject listObj = GameObject.Instantiate(m_ThumbnailPrefab, position, Quaternion.identity) as GameObject;

				DraroVikStoreItem libItem = listObj.GetComponent<DraroVikStoreItem>();
				if(null != libItem)
				{
					libItem.m_OptionID = option.optionID;
					UpdateStoreItemImmediate(listObj, option.optionID);
				}
				
				if (m_ThumbnailsPerRow > 1)
				{
					//	if we don't already have a container lets make a new one
					if (null == containerList)
					{
						GameObject containerObj = new GameObject("ThumbContainer");
						// The container sits at Constants.Infinity, and each thumbnail is shifted
						// by that position so its offset within the container stays as computed.
						containerObj.transform.position = Constants.Infinity;
						containerObj.layer = gameObject.layer;
						
						containerList = containerObj.AddComponent<UIListItemContainer>();
						m_Containers.Add(containerList); // keep track of these so we can delete them later
					}
					
					listObj.transform.position += containerList.transform.position;
					listObj.transform.parent = containerList.transform;
					
					// A full row is closed and queued; with 3 per row and 7 thumbnails, two full
					// rows come from here and the last single thumbnail is added after the loop.
					if (++xIndex >= m_ThumbnailsPerRow)
					{
						containerList.ScanChildren();
						itemsToAdd.Add(containerList);
						containerList = null;
						xIndex = 0;
					}
				}
				else
				{
					listObj.transform.position = Constants.Infinity;
					UIListItemContainer container = listObj.GetComponent<UIListItemContainer>();
					if (null == container)
					{
						container = listObj.AddComponent<UIListItemContainer>();
					}
					container.ScanChildren();
					itemsToAdd.Add(container);
				}
				// One thumbnail per frame spreads the instantiation cost over frames.
				yield return null;
			}

			if (null != containerList)
			{
				containerList.ScanChildren();
				itemsToAdd.Add(containerList);
			}
		}

		// All rows are added in one batch after the loop, so the list never shows a half-built
		// set.
		m_ScrollList.BeginBatch();
		foreach (IUIListObject uiObj in itemsToAdd)
		{
			m_ScrollList.AddItem(uiObj);
		}
		m_ScrollList.EndBatch();
		Utilities.ScanChildrenUpward(m_ScrollList.transform);

		// Releases the loading count taken at the start; CancelBuildScrollList does the same if
		// the build is stopped early.
		QuavaVoStartup.DecrementLoadingCount();
		m_BuildingScrollList = false;
	}
	
	IEnumerator UpdateStoreItem(GameObject obj, int OptionID)
	{
		yield return null;	// give it a frame to update or it will destroy itself when it find it's option is null
		UpdateStoreItemImmediate(obj, OptionID);
	}
	
	void UpdateStoreItemImmediate(GameObject obj, int OptionID)
	{
		int maxCount = 0;
		// Sent only to that object; maxCount goes out as 0.
		Messenger<int, int>.Broadcast(obj, "UpdateOptionStoreItem", ref OptionID, ref maxCount);
	}
	
	void CancelBuildScrollList()
	{
		if (m_BuildingScrollList)
		{
			StopCoroutine("BuildScrollList");
			QuavaVoStartup.DecrementLoadingCount();
			m_BuildingScrollList = false;
		}
	}
	
	void ClearList()
	{
		CancelBuildScrollList();
		
		// Passing true also finds inactive items, so hidden thumbnails are destroyed as well.
		DraroVikStoreItem[] items = m_ScrollList.GetComponentsInChildren<DraroVikStoreItem>(true);
		for (int i = 0; i < items.Length; i++)
		{
			GameObject.Destroy(items[i].gameObject);
		}
		
		for (int i = 0; i < m_Containers.Count; i++)
		{
			GameObject.Destroy(m_Containers[i].gameObject);
		}
		
		m_ScrollList.ClearList(false);
		
		m_Containers.Clear();
		// Lets the next ProcessList build the list again.
		m_ListLoaded = false;
	}
	
	public class ThumbnailSortComparer : IComparer
	{
		public ThumbnailSortParams[] SortingOrder;
		
		public ThumbnailSortComparer(ThumbnailSortParams[] parms)
		{
			SortingOrder = parms;
		}
		
		/// <summary>
		/// Walks SortingOrder in order and the first key on which the two differ decides; ties fall
		/// through to the next key, and all ties or an empty array give 0. Descending swaps the
		/// signs. E.g. with tier then name ascending, two tier-2 entries named A and B give -1.
		/// </summary>
		public int Compare(System.Object x, System.Object y)
		{
			TechThumbnailContainer.SortValues v1 = (TechThumbnailContainer.SortValues) x;
			TechThumbnailContainer.SortValues v2 = (TechThumbnailContainer.SortValues) y;
			
			foreach (ThumbnailSortParams sort in SortingOrder)
			{
				int lessThan = sort.Descending ? 1 : -1;
				int greaterThan = !sort.Descending ? 1 : -1;
				
				switch (sort.SortType)
				{
					// An unknown sort type breaks out of the switch only, so the loop moves on to
					// the next key.
					default: break;
					case ThumbnailSortOptions.OPTION_ID:
					{
						if (v1.optionID < v2.optionID) return lessThan;
						else if (v2.optionID < v1.optionID) return greaterThan;
						continue;
					}
					
					case ThumbnailSortOptions.TECH_TIER:
					{
						if (v1.tier < v2.tier) return lessThan;
						else if (v2.tier < v1.tier) return greaterThan;
						continue;
					}
					
					case ThumbnailSortOptions.TECH_TYPE:
					{
						int result = v1.type.CompareTo(v2.type);
						if (result < 0) return lessThan;
						else if (result > 0) return greaterThan;
						continue;
					}
					
					case ThumbnailSortOptions.NAME:
					{
						int result = v1.name.CompareTo(v2.name);
						if (result < 0) return lessThan;
						else if (result > 0) return greaterThan;
						continue;
					}
				}
			}
			
			return 0;
		}
	}
}
