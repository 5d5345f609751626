/*
 * Builds a scrollable list of thumbnails for one option category (ships, weapons or avatars) from
 * option data fetched through Messenger broadcasts. ProcessOptions gathers the option count, the
 * user-loaded flag and the options of this type, refreshes one ShipValues record per option in
 * m_SortedShips, marks hidden records, sorts them and then starts the BuildScrollList coroutine.
 * That coroutine places the thumbnails, wraps them in UIListItemContainer items, adds them to
 * m_ScrollList and restores the earlier scroll position or snapped item. Listeners registered in
 * OnEnable trigger rebuilds, and m_OptionsLoaded blocks repeat builds unless a refresh is forced.
 * When an item snaps in center selection mode, detail and pack panel messages are broadcast for
 * it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ENDGames.Localization;

public class ShipThumbnailContainer: MonoBehaviour
{
	public enum Type
	{
		SHIPS,
		WEAPONS,
		AVATARS
	}
	
	public enum FilterType
	{
		ALL,
		OWNED,
		PARENT_OWNED,
		NEW,
		POPULAR,
	}
	
	public enum ThumbnailSortOptions
	{
		OPTION_ID,
		SHIP_LIST_PREFAB_ORDER,
		IS_FREE,
		IS_FREE_NOT_OWNED,
		IS_OWNED,
		IS_OWNED_NOT_FREE,
		IS_COMING_SOON,
		IS_PLAYABLE,
		IS_BUYABLE,
		SHIP_NAME,
		IS_ON_SALE,
		RECOMMENDED,
	}
	
	[System.Serializable]
	public class ThumbnailSortParams
	{
		public ThumbnailSortOptions	SortType;
		public bool					Descending;
	}
	
	/// <summary>
	/// Cast to int and used as the index into c_GetCount, c_OptionType and c_GetIDFromIndex, so the
	/// enum order must match the order of those arrays.
	/// </summary>
	public Type						m_Type;
	public FilterType				m_Filter;
	/// <summary>
	/// While false, ProcessOptions returns at once; PopulateThumbnailContainer and
	/// ClearThumbnailContainer switch it.
	/// </summary>
	public bool 					m_Running = true;
	
	public PanelShipThumbnail		m_ThumbnailPrefab;
	public PanelPackThumbnail		m_BuyPackThumbnailPrefab;

	
	public Vector3					m_ShipThumbnailOffset;
	public Vector2					m_ShipThumbnailSpacing;
	/// <summary>
	/// Thumbnails per horizontal row; with more than one, thumbnails are grouped under shared
	/// ThumbContainer objects.
	/// </summary>
	public int						m_ShipsPerRow;
	public UIScrollList				m_ScrollList;
	
	public bool						m_SortContainerItems = true;
	public bool						m_HideUnusableEntries;
	
	public bool						m_PopulateDynamically;
	/// <summary>
	/// When true, each full row becomes its own list item; when false, every visible thumbnail goes
	/// into a single container and rows only move down in y.
	/// </summary>
	public bool						m_SeparateEntriesPerRow = true;

	public bool						m_RefreshOnOptionUpdate = true;
	
	public bool						m_CenterSelectionMode;
	public bool						m_AutoScrollOnAppear = true;
	public float					m_AutoScrollStartPercent = 1.0f;
	public bool						m_AutoScrollToBeginning = true;
	public float					m_AutoScrollDelay = 0.1f;
	public float					m_AutoScrollDuration = 2.0f;
	
	public string					m_WebDetailName = "";
	
	/// <summary>
	/// Values above zero turn on starters-only filtering until MissionManager reports this mission
	/// complete; zero or less leaves filtering off.
	/// </summary>
	public int						m_UnlockAllAtMission = -1;
	
	public List<int>				m_RecommendedOptionIDs = new List<int>();
	
	/// <summary>
	/// Set once a full build has been queued; ProcessOptions skips further builds until it is
	/// cleared or a forced refresh comes in.
	/// </summary>
	protected bool					m_OptionsLoaded;
	protected List<UIListItemContainer> m_Containers = new List<UIListItemContainer>();
	
	protected bool					m_BuildingScrollList;
	protected bool					m_IsEnabled;
	protected bool					m_started;
	protected bool					m_StartersOnly;
	
	/// <summary>
	/// Parent for thumbnails that are kept between rebuilds; they are parked here inactive instead
	/// of being destroyed.
	/// </summary>
	protected GameObject 			m_DummyHolder;
	
	/// <summary>
	/// Remembered so OnAwakenResting can replay the snap handling for the current item.
	/// </summary>
	protected IUIListObject			m_LastSnapped;
	
	protected string[]				c_GetCount 				= new string[] { MsgKeys.GetShipCount, MsgKeys.GetWeaponCount, MsgKeys.GetAvatarCount };
	protected string[]				c_OptionType			= new string[] { "ship", "weapon", "avatar" };
	protected string[]				c_GetIDFromIndex		= new string[] { MsgKeys.GetShipIDFromIndex, MsgKeys.GetWeaponIDFromIndex, MsgKeys.GetAvatarIDFromIndex };
	
	public ThumbnailSortParams[]	m_SortingOrder;
	
	protected ArrayList				m_SortedShips = new ArrayList();
	/// <summary>
	/// Sort and display record for one option; it keeps its thumbnail across rebuilds so existing
	/// thumbnails are reused rather than instantiated again.
	/// </summary>
	public class ShipValues
	{
		public int					index = -1;
		public int					optionID = -1;
		public string				name = "";
		public bool					comingSoon = true;
		public bool					free;
		public bool					owned;
		public bool					onSale;
		public bool					recommended;
		public bool					hidden;
		public PanelShipThumbnail	thumb;
	}

	public void Awake ()
	{
		// In the editor, only runs while playing, so edit mode never creates the holder or hooks
		// the scroll list.
		if (!Application.isEditor || Application.isPlaying)
		{
			m_DummyHolder = new GameObject("DummyHolder");
			m_DummyHolder.transform.parent = transform;
			
			if (null != m_ScrollList && m_CenterSelectionMode)
			{
				// Snapping is forced on so that every finished scroll lands on an item and fires
				// OnScrollListItemSnapped.
				m_ScrollList.AddFinishedAutoscrollingDelegate(OnScrollListItemSnapped);
				m_ScrollList.snap = true;
			}
		}
	}
	
	public void OnEnable ()
	{
		// m_IsEnabled keeps listeners from being added twice or removed when they were never
		// added.
		if ((!Application.isEditor || Application.isPlaying) &&
			!m_IsEnabled)
		{
			m_IsEnabled = true;
			
			Messenger.AddListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
			Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserOptionsComplete);
			Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "DrameLor:UserOptionsUpdated", OnUserOptionsUpdated);
			Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
			Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom);
			Messenger<int>.AddListener(gameObject, MsgKeys.MissionComplete, OnMissionComplete);
			Messenger<List<int>, ShipThumbnailContainer.Type>.AddListener(gameObject, "SetOptionForRecommendations", OnSetOptionForRecommendation);
			Messenger<PanelShipThumbnail>.AddListener(gameObject, "ShipThumbnailClicked", OnShipThumbnailClicked);
			Messenger<PanelPackThumbnail.PackType>.AddListener(gameObject, "PackThumbnailClicked", OnPackThumbnailClicked);
			Messenger<PanelPackThumbnail.PackType>.AddListener(gameObject, "OnDoneHatching", OnDoneHatching);
			Messenger<QuavaVoAPIModels.AwakenOptionResponse>.AddListener(gameObject, "AwakenOptionResponse", OnAwakenResting);

			// Covers being enabled again after Start when an earlier build never completed or was
			// cancelled by OnDisable.
			if (m_started && !m_OptionsLoaded)
			{
				ProcessOptions();
			}
		}
	}
	
	public void OnDisable ()
	{
		if ((!Application.isEditor || Application.isPlaying) &&
			m_IsEnabled)
		{
			m_IsEnabled = false;
			
			Messenger.RemoveListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
			Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserOptionsComplete);
			Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "DrameLor:UserOptionsUpdated", OnUserOptionsUpdated);
			Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
			Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom);
			Messenger<int>.RemoveListener(gameObject, MsgKeys.MissionComplete, OnMissionComplete);
			Messenger<List<int>, ShipThumbnailContainer.Type>.RemoveListener(gameObject, "SetOptionForRecommendations", OnSetOptionForRecommendation);
			Messenger<PanelShipThumbnail>.RemoveListener(gameObject, "ShipThumbnailClicked", OnShipThumbnailClicked);
			Messenger<PanelPackThumbnail.PackType>.RemoveListener(gameObject, "PackThumbnailClicked", OnPackThumbnailClicked);
			Messenger<PanelPackThumbnail.PackType>.RemoveListener(gameObject, "OnDoneHatching", OnDoneHatching);
			Messenger<QuavaVoAPIModels.AwakenOptionResponse>.RemoveListener(gameObject, "AwakenOptionResponse", OnAwakenResting);

			// A build stopped halfway leaves a partial list, so the loaded flag is cleared to
			// force a full rebuild on the next ProcessOptions.
			if (m_BuildingScrollList)
			{
				CancelBuildScrollList();
				m_OptionsLoaded = false;
			}
		}
	}
	
	public void Start ()
	{
		if (!Application.isEditor || Application.isPlaying)
		{
			m_started = true;
			ProcessOptions();
		
			bool lobbyState = false;
			// Each broadcast fills its flag by ref; both stay false if nothing answers.
			Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref lobbyState);
			bool preState = false;
			Messenger<bool>.BroadcastToAllListeners("GetIsInPreRoom", ref preState);
			
			if (lobbyState || preState)
			{
				// Always true inside this branch; it is passed by ref because OnJoinedLobbyRoom
				// takes its argument that way.
				bool joinedState = lobbyState | preState;
				OnJoinedLobbyRoom(ref joinedState);
			}
		}
	}
		
	protected void OnLoadOptionsComplete()
	{
		ProcessOptions();
	}
	
	protected void OnLoadUserOptionsComplete()
	{
		ProcessOptions();
	}

	protected void OnUserOptionsUpdated(ref QuavaVoAPIModels.UserOptionUpdateList updatedOptions)
	{
		if (null == updatedOptions || null == updatedOptions.Updates || !m_RefreshOnOptionUpdate)
		{
			return;
		}
		
		bool found = false;
		// Rebuilds only if at least one updated option is of this container's type; the first
		// match ends the search.
		foreach (QuavaVoAPIModels.UserOptionUpdate update in updatedOptions.Updates)
		{
			QuavaVoAPIModels.UserOption userOption = update.UserOption;
			QuavaVoAPIModels.Option option = null;
			if (EndGamesAPIUtilities.GetOption(userOption.OptionID, out option, Locale.xx) && 
				option.Type == c_OptionType[(int)m_Type])
			{
				found = true;
				break;
			}
		}
		
		if (found)
		{
			ProcessOptions(true);
		}
	}
	
	protected void OnMissionComplete(ref int optionID)
	{
		ProcessOptions(true);
	}
	
	protected void OnDoneHatching(ref PanelPackThumbnail.PackType packType)
	{
		// Ship packs refresh only the ships container and weapon packs only the weapons container;
		// any other pack type refreshes every container.
		if ((packType != PanelPackThumbnail.PackType.SHIP || Type.SHIPS == m_Type) && 
			(packType != PanelPackThumbnail.PackType.WEAPON || Type.WEAPONS == m_Type))
		{
			ProcessOptions(true);
		}
	}
	
	void OnSetOptionForRecommendation(ref List<int> recommendedOptionIDs, ref Type type)
	{
		if (m_Type != type)
		{
			return;
		}

		if (recommendedOptionIDs.Count > 0)
		{
			// see if new values are the same as the old ones
			if (m_RecommendedOptionIDs.Count == recommendedOptionIDs.Count)
			{
				bool different = false;
				for (int index = 0; index < m_RecommendedOptionIDs.Count; ++index)
				{
					if (!recommendedOptionIDs.Contains(m_RecommendedOptionIDs[index]))
					{
						different = true;
						break;
					}
				}
				if (!different)
				{
					return;
				}
			}
			// Copied so later changes to the caller's list do not reach this container.
			m_RecommendedOptionIDs = new List<int>(recommendedOptionIDs);
		}
		else
		{
			// An empty incoming list only triggers a rebuild if recommendations were set before.
			if (m_RecommendedOptionIDs.Count == 0)
			{
				return;
			}
			m_RecommendedOptionIDs.Clear();
		}
		
		ProcessOptions(true);
	}
	
	void OnShipThumbnailClicked (ref PanelShipThumbnail thumb)
	{
		// Same type filter as OnDoneHatching: ship thumbnails scroll only the ships list and
		// weapon thumbnails only the weapons list.
		if (m_CenterSelectionMode && 
			(thumb.m_Type != PanelShipThumbnail.Type.SHIP || m_Type == Type.SHIPS) &&
			(thumb.m_Type != PanelShipThumbnail.Type.WEAPON || m_Type == Type.WEAPONS))
		{
			UIListItemContainer containerList = thumb.GetComponent<UIListItemContainer>();
			if (null != containerList)
			{
				m_ScrollList.ScrollToItem(containerList, 1.0f);
			}
		}
	}
	
	void OnPackThumbnailClicked (ref PanelPackThumbnail.PackType thumbType)
	{
		if (m_CenterSelectionMode && 
			(thumbType != PanelPackThumbnail.PackType.SHIP || m_Type == Type.SHIPS) &&
			(thumbType != PanelPackThumbnail.PackType.WEAPON || m_Type == Type.WEAPONS))
		{
			// Index 0 holds the pack thumbnail when m_BuyPackThumbnailPrefab is set, because
			// BuildScrollList adds it first.
			m_ScrollList.ScrollToItem(0, 1.0f);
		}
	}
	
	protected void PopulateThumbnailContainer()
	{
		if (!m_Running)
		{
			m_Running = true;
			ProcessOptions();
		}
	}
	
	protected void ClearThumbnailContainer()
	{
		if (m_Running)
		{
			m_Running = false;
			m_OptionsLoaded = false;
			CancelBuildScrollList();
			ClearScrollList();
		}
	}
	
	/// <summary>
	/// Nothing is built until the option count is positive, the user is loaded and an option
	/// dictionary came back; otherwise m_OptionsLoaded stays false and a later event retries.
	/// </summary>
	protected void ProcessOptions(bool ForceRefresh = false)
	{
		if (!m_Running || (m_OptionsLoaded && !ForceRefresh))
		{
			return;
		}
		
		// Must run before the loop so PassesFilter sees the current starters-only state.
		CheckStarterStatus();
		
		int optionCount = 0;
		Messenger<int>.BroadcastToAllListeners(c_GetCount[(int)m_Type], ref optionCount);
		bool userLoaded = false;
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref userLoaded);
		string optionTypeKey = c_OptionType[(int)m_Type];
		Dictionary<int, QuavaVoAPIModels.Option> optionDict = null;
		Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref optionTypeKey, ref optionDict);

		if (null != optionDict && optionCount > 0 && userLoaded)
		{
			m_OptionsLoaded = true;
			
			if (null != m_ThumbnailPrefab && null != m_ScrollList)
			{
				// Saved before clearing so BuildScrollList can return the list to the same place
				// once rebuilt.
				float previousScrollPosition = m_ScrollList.ScrollPosition;
				int previousSnapIndex = -1;
				if (m_ScrollList.snap && null != m_ScrollList.SnappedItem)
				{
					previousSnapIndex = m_ScrollList.SnappedItem.Index;
				}
				
				// Passing false parks existing thumbnails under m_DummyHolder so the loop below
				// can reuse them.
				ClearScrollList(false);
			
				for (int optionIndex = 0; optionIndex < optionCount; ++optionIndex)
				{
					int optionID = -1;
					Messenger<int, int>.BroadcastToAllListeners(c_GetIDFromIndex[(int)m_Type], ref optionIndex, ref optionID);
				
					// Non-positive IDs, including the -1 left when no listener answers, are
					// skipped.
					if (optionID <= 0)
					{
						continue;
					}
				
					// get option by id
					QuavaVoAPIModels.Option shipOption = null;
					if (!optionDict.TryGetValue(optionID, out shipOption))
					{
						continue;
					}

					// create ship and preserve existing
					ShipValues shipValues = null;
					// Matches on optionID, so one record per option survives across rebuilds along
					// with its thumbnail.
					foreach (ShipValues testShipValues in m_SortedShips)
					{
						if (testShipValues.optionID == optionID)
						{
							shipValues = testShipValues;
							break;
						}
					}
					if (null == shipValues)
					{
						shipValues = new ShipValues();
						m_SortedShips.Add(shipValues);
					}
					
					shipValues.index = optionIndex;
					shipValues.optionID = optionID;
					shipValues.name = shipOption.Name;
					shipValues.comingSoon = !shipOption.Visible;
					shipValues.free = shipOption.AutoSet;
					// When UserValues is null, owned keeps its earlier value, false on a new
					// record.
					if (null != shipOption.UserValues)
					{
						shipValues.owned = EndGamesAPIUtilities.HasAnyTier(shipOption.UserValues);
					}
					shipValues.onSale = shipOption.IsOnSale;
					shipValues.recommended = m_RecommendedOptionIDs.Contains(shipOption.OptionID);
					// Example: with m_HideUnusableEntries on, a non-dev player and an option
					// neither free nor owned is hidden even if PassesFilter allows it; developers
					// only lose options that fail PassesFilter.
					shipValues.hidden = (m_HideUnusableEntries && 
										 !shipValues.free && 
										 !shipValues.owned && 
										 !GlobalSettings.IsDev) || 
										!PassesFilter(shipOption, GlobalSettings.IsDev);
				}

				if (m_SortContainerItems)
				{
					ThumbnailSortComparer comparer = new ThumbnailSortComparer(m_SortingOrder);
					m_SortedShips.Sort(comparer);
				}
				
				// Stops any running build first so only one BuildScrollList coroutine touches the
				// list; the string overload of StartCoroutine is what lets StopCoroutine stop it
				// by name.
				CancelBuildScrollList();
				StartCoroutine("BuildScrollList",
								new object[] {	m_SortedShips,
												previousScrollPosition,
												previousSnapIndex });
			}
		}
	}
	
	/// <summary>
	/// With destroyEntries true, thumbnails are destroyed and their records drop the reference;
	/// with false, they are deactivated and parked for reuse. Wrapper containers are destroyed
	/// either way.
	/// </summary>
	void ClearScrollList(bool destroyEntries = true)
	{
		foreach (ShipValues shipValues in m_SortedShips)
		{
			if (null != shipValues.thumb)
			{
				if (destroyEntries)
				{
					Destroy(shipValues.thumb.gameObject);
					shipValues.thumb = null;
				}
				else
				{
					shipValues.thumb.transform.parent = m_DummyHolder.transform;
					shipValues.thumb.gameObject.SetActive(false);
				}
			}
		}
		
		foreach (var container in m_Containers)
		{
			Destroy(container.gameObject);
		}
		
		m_ScrollList.ClearList(false);
		m_Containers.Clear();
	}
	
	void CancelBuildScrollList()
	{
		// Balances the IncrementLoadingCount made when BuildScrollList started, since the
		// coroutine will not reach its own decrement.
		if (m_BuildingScrollList)
		{
			StopCoroutine("BuildScrollList");
			QuavaVoStartup.DecrementLoadingCount();
			m_BuildingScrollList = false;
		}
	}
	
	/// <summary>
	/// Takes its inputs as an object array because it is started by name; args hold the sorted
	/// records, the earlier scroll position and the earlier snapped index.
	/// </summary>
	IEnumerator BuildScrollList (object[] args)
	{
		m_BuildingScrollList = true;
		QuavaVoStartup.IncrementLoadingCount();
		
		ArrayList sortedShips = args[0] as ArrayList;
		float scrollPosition = (float)args[1];
		int scrollIndex = (int)args[2];

		UIListItemContainer containerList = null;
		List<IUIListObject> itemsToAdd = new List<IUIListObject>();

	// figure out whether we need to yield
		bool requiresInstantiation = false;
		// Yielding only happens for newly instantiated thumbnails, so dynamic population is used
		// only when at least one visible record has none.
		foreach (ShipValues shipValues in sortedShips)
		{
			if (!shipValues.hidden && null == shipValues.thumb)
			{
				requiresInstantiation = true;
				break;
			}
		}
		// Dynamic mode adds items to the list as they are built across frames; otherwise they are
		// gathered and added in a single batch at the end.
		bool doPopulateDynamically = m_PopulateDynamically && requiresInstantiation;
		
		int yIndex = 0;
		int xIndex = 0;
		
		// don't subtract by one here, we already work off a zero-based coordinate system when setting up the ship panels
		Vector3 basePosition = m_ShipThumbnailOffset;
		// Grid slot (x, y) sits at offset + (x * spacing.x, y * spacing.y); slot (0, 0) is the
		// offset itself.
		Vector3 thumbPosition = basePosition + new Vector3(xIndex * m_ShipThumbnailSpacing.x, yIndex * m_ShipThumbnailSpacing.y, 0.0f);
		
		// The pack thumbnail takes the first slot and moves xIndex on, so ship thumbnails start in
		// the second column.
		if (m_BuyPackThumbnailPrefab != null)
		{
			GameObject obj = Instantiate(m_BuyPackThumbnailPrefab.gameObject, thumbPosition, Quaternion.identity) as GameObject;
			UIListItemContainer container = obj.GetComponent<UIListItemContainer>();

			if (null == container)
			{
				container = obj.AddComponent<UIListItemContainer>();
			}
			m_Containers.Add(container);
			
			container.ScanChildren();

			if (doPopulateDynamically)
			{
				m_ScrollList.AddItem(container);
			}
			else
			{
				itemsToAdd.Add(container);
			}
			++xIndex;
		}
		
		foreach (ShipValues shipValues in sortedShips) 
		{
			if (shipValues.hidden)
			{
				continue;
			}
			bool alreadyExisted = false;
			
			thumbPosition = basePosition + new Vector3(xIndex * m_ShipThumbnailSpacing.x, yIndex * m_ShipThumbnailSpacing.y, 0.0f);
			PanelShipThumbnail thumb = shipValues.thumb;
			GameObject thumbObj;

			if (null == thumb)
			{
				thumbObj = Instantiate(m_ThumbnailPrefab.gameObject, thumbPosition, Quaternion.identity) as GameObject;
				thumb = shipValues.thumb = thumbObj.GetComponent<PanelShipThumbnail>();
				if (m_CenterSelectionMode)
				{
					thumb.selectForScrollList = true;
				}
			}
			else
			{
				alreadyExisted = true;
				thumbObj = thumb.gameObject;
				thumb.gameObject.SetActive(true);
				// Taken out of m_DummyHolder before being placed, since reused thumbnails are
				// still parented there after ClearScrollList(false).
				thumb.transform.parent = null;
				thumb.transform.position = thumbPosition;
			}
			
			thumb.shipTypeIndex = shipValues.index;
			// Both flags take the same value, true when the option is not visible.
			thumb.isComingSoon = thumb.isDeveloperAccessible = shipValues.comingSoon;

			// Example with m_ShipsPerRow 3 and separate rows: thumbnails fill x 0, 1 and 2 of one
			// container, which is then added as an item and replaced by a new one at x 0.
			if (m_ShipsPerRow > 1 || !m_SeparateEntriesPerRow)
			{
				if (null == containerList)
				{
					GameObject containerObj = new GameObject("ThumbContainer");
					// The new container starts at Constants.Infinity, and each thumbnail is
					// shifted by that position so it stays at its slot relative to the container.
					containerObj.transform.position = Constants.Infinity;
					containerObj.layer = gameObject.layer;
					containerList = containerObj.AddComponent<UIListItemContainer>();
					containerList.includeTextInAutoCollider = false;
					m_Containers.Add(containerList);
				}

				thumbObj.transform.position += containerList.transform.position;
				thumbObj.transform.parent = containerList.transform;
				
				if (++xIndex >= m_ShipsPerRow)
				{
					if (m_SeparateEntriesPerRow)
					{
						containerList.ScanChildren();
						if (doPopulateDynamically)
						{
							m_ScrollList.AddItem(containerList);
						}
						else
						{
							itemsToAdd.Add(containerList);
						}

						containerList = null;

						xIndex = 0;
					}
					else
					{
						xIndex = 0;
						++yIndex;
					}
				}
			}
			else
			{
				// With one entry per item, the thumbnail itself becomes the list item and is moved
				// to Constants.Infinity before adding.
				thumbObj.transform.position = Constants.Infinity;
				
				UIListItemContainer container = thumbObj.GetComponent<UIListItemContainer>();
				if (null == container)
				{
					container = thumbObj.AddComponent<UIListItemContainer>();
				}
				
				container.ScanChildren();
				if (doPopulateDynamically)
				{
					m_ScrollList.AddItem(container);
				}
				else
				{
					itemsToAdd.Add(container);
				}
			}
			
			thumb.SetRecommended(shipValues.recommended);
			
			// Reused thumbnails cost little, so only new instantiations wait a frame, spreading
			// that work over frames.
			if (!alreadyExisted)
			{
				yield return null;
			}
		}
		
		// add final container
		if (null != containerList)
		{
			// A row left partly filled, or the single container when rows are not separated, has
			// not been added yet.
			containerList.ScanChildren();
			if (doPopulateDynamically)
			{
				m_ScrollList.AddItem(containerList);
			}
			else
			{
				itemsToAdd.Add(containerList);
			}
		}

		if (!doPopulateDynamically)
		{
			// Batch adding groups the additions so the list is updated once for all items.
			m_ScrollList.BeginBatch();
			foreach (var uiObj in itemsToAdd)
			{
				m_ScrollList.AddItem(uiObj);
			}
			m_ScrollList.EndBatch();
		}
		
		m_ScrollList.RepositionItems();
		Utilities.ScanChildrenUpward(m_ScrollList.transform);
		
		if (m_ScrollList.snap)
		{
			// With snapping, the earlier snapped index is restored; -1, meaning nothing was
			// snapped, becomes item 0.
			m_ScrollList.ScrollToItem(Mathf.Max(0, scrollIndex), 0.0f);
		}
		else
		{
			m_ScrollList.ScrollPosition = scrollPosition;
		}
		// Balances IncrementLoadingCount from the start of the coroutine.
		QuavaVoStartup.DecrementLoadingCount();
		m_BuildingScrollList = false;
	}
	
	protected void OnJoinedLobbyRoom(ref bool joined)
	{
		// Ignored until the list has items, so the first join before any build does not scroll or
		// rebuild.
		if (joined && null != m_ScrollList && m_ScrollList.Count > 0)
		{
			if (m_AutoScrollOnAppear)
			{
				// Jumps to the start percent at once, then scrolls over m_AutoScrollDuration after
				// m_AutoScrollDelay, giving a visible sweep.
				m_ScrollList.ScrollPosition = m_AutoScrollStartPercent;
				Invoke("DelayedScrollToBegin", m_AutoScrollDelay);
			}
			
			ProcessOptions(true);
		}
	}
	
	private void OnJoinedPreRoom(ref bool joined)
	{
		if (m_ScrollList != null && m_ScrollList.GetItem(0) != null)
		{
			m_ScrollList.ScrollToItem(0, 0.0f);
			// Called directly because the zero-duration scroll may not report a finished
			// autoscroll for the item already in place.
			OnScrollListItemSnapped(m_ScrollList.GetItem(0));
		}
	}

	private void OnAwakenResting(ref QuavaVoAPIModels.AwakenOptionResponse response)
	{
		if (response.success && m_ScrollList != null)
		{
			// Replays the last snap so the detail panels reflect the awakened option;
			// m_LastSnapped may be null, which the handler returns on.
			OnScrollListItemSnapped(m_LastSnapped);
		}
	}
	
	void DelayedScrollToBegin ()
	{
		// Scrolls to the first item, or to the last when m_AutoScrollToBeginning is false.
		m_ScrollList.ScrollToItem(m_AutoScrollToBeginning ? 0 : m_ScrollList.Count - 1, m_AutoScrollDuration);
	}
	
	/// <summary>
	/// Checks run in order: starters-only, then "hideAlways", then "hideUnlessOwned" for
	/// non-developers, and only then the filter type.
	/// </summary>
	bool PassesFilter(QuavaVoAPIModels.Option option, bool playerIsDeveloper)
	{
		// in starter mode, only starters pass
		if (m_StartersOnly && !option.HasExtra("starter"))
		{
			return false;
		}
		
		if (option.HasExtra("hideAlways"))
		{
			return false;
		}
		if (!playerIsDeveloper &&
			option.HasExtra("hideUnlessOwned"))
		{ 
			// Free (AutoSet) options or owned options still pass "hideUnlessOwned".
			if (!option.AutoSet &&
				!EndGamesAPIUtilities.HasAnyTier(option.UserValues))
			{
				return false;
			}
		}
		
		bool result = false;
		// ALL, NEW, POPULAR and the default case all pass every option; only OWNED and
		// PARENT_OWNED narrow the list.
		switch (m_Filter)
		{
		case FilterType.ALL:
			result = true;
			break;

		case FilterType.NEW:
			result = true;
			break;

		case FilterType.OWNED:
			result = EndGamesAPIUtilities.HasAnyTier(option.UserValues);
			break;

		case FilterType.PARENT_OWNED:
			result = option.IsParentUnlocked();
			break;

		case FilterType.POPULAR:
			result = true;
			break;

		default:
			result = true;
			break;
		}
	
		return result;
	}
	
	void CheckStarterStatus()
	{
		// When m_UnlockAllAtMission is zero or less, m_StartersOnly keeps whatever value it
		// already had.
		if (m_UnlockAllAtMission > 0)
		{
			m_StartersOnly = !MissionManager.IsMissionComplete(m_UnlockAllAtMission);
		}
	}
	
	private void OnScrollListItemSnapped (IUIListObject item)
	{
		RandomPackReveal.RandomPackState state = RandomPackReveal.RandomPackState.DEFAULT;
		Messenger<RandomPackReveal.RandomPackState>.BroadcastToAllListeners("GetRandomPackState", ref state);

		// don't show this panel if the random opening sequence is playing
		if (state == RandomPackReveal.RandomPackState.OPENING)
		{
			// Returns before m_LastSnapped is updated, so the previous snap is kept during the
			// opening sequence.
			return;
		}

		// Stored before the null check, so a null item clears the remembered snap.
		m_LastSnapped = item;
		
		if (item == null)
		{
			return;
		}

		PanelShipThumbnail shipPanel = item.gameObject.GetComponent<PanelShipThumbnail>();
		if (null != shipPanel)
		{
			int optionID = shipPanel.GetShipID();
			Messenger<string, int>.BroadcastToAllListeners("OpenWebDetailsByName", ref m_WebDetailName, ref optionID);

			bool populateVariants = true;
			Messenger<int, bool, string>.BroadcastToAllListeners("PrepareforSpecificParent", ref optionID, ref populateVariants, ref m_WebDetailName);
			// Any thumbnail type other than WEAPON maps to the SHIP pack type.
			PanelPackThumbnail.PackType packType = shipPanel.m_Type == PanelShipThumbnail.Type.WEAPON ? PanelPackThumbnail.PackType.WEAPON : PanelPackThumbnail.PackType.SHIP;
			Messenger<PanelPackThumbnail.PackType>.BroadcastToAllListeners("HideAllPackPanels", ref packType);

			bool lobbyState = false;
			Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref lobbyState);
			bool preState = false;
			Messenger<bool>.BroadcastToAllListeners("GetIsInPreRoom", ref preState);
			
			if (lobbyState || preState)
			{
				// Selection by snapping only takes effect while in the lobby or pre-room.
				shipPanel.OnShipSelectedBySnapping();
			}
		}
		
		PanelPackThumbnail packPanel = item.gameObject.GetComponent<PanelPackThumbnail>();
		if (null != packPanel)
		{
			PanelPackThumbnail.PackType packType = packPanel.m_Type;
			Messenger<PanelPackThumbnail.PackType>.BroadcastToAllListeners("HideAllPackPanels", ref packType);
			
			// -1 is sent as the option ID because a pack thumbnail has no single option.
			int optionID = -1;
			Messenger<string, int>.BroadcastToAllListeners("OpenWebDetailsByName", ref m_WebDetailName, ref optionID);
			Messenger<PanelPackThumbnail.PackType>.BroadcastToAllListeners("ShowPackPanel", ref packType);
		}
	}
}
