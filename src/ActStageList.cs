using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static QuavaVoAPIModels;

/// <summary>
/// Lists the stages of m_CurrentAct in the scroll list, one item per visible stage. It builds only
/// once the act option and the user data are both loaded. m_OptionsLoaded stops later load events
/// from rebuilding it.
/// </summary>
public class ActStageList : MonoBehaviour
{
	#region Exposed GUI
	
	/// <summary>The scroll list.</summary>
	public UIScrollList m_ScrollList;

	/// <summary>The stage item prefab.</summary>
	public ActStageItem m_ItemPrefab;
    public Vector3 m_ItemOffset;
    public Vector2 m_ItemSpacing;
    public int m_ItemsPerRow;

	/// <summary>If <c>true</c> the items will be populated dynamically.</summary>
	public bool m_PopulateDynamically = false;
	
	#endregion

	#region Data (Protected)
	
    public bool m_Running = true;

	protected int m_CurrentAct = -1;
	
	/// <summary>The stage item containers.</summary>
	protected List<UIListItemContainer> m_Containers = new List<UIListItemContainer>();
	
	/// <summary>Indicates if options are loaded and ready for display.</summary>
	protected bool m_OptionsLoaded = false;
	
	/// <summary>Indicates if the scroll list build is running.</summary>
	protected bool m_BuildingScrollList = false;
	
	/// <summary>Indicates if component is enabled.</summary>
	protected bool m_IsEnabled = false;

	/// <summary>Indicates if start has been called.</summary>
	protected bool m_started = false;
	
	#endregion
	
	#region Event Handling
	
	///<summary>Called when enabled.</summary>
	public void OnEnable()
	{
		// Guard so the listeners are added only once per enable.
		if (m_IsEnabled == false)
		{
			m_IsEnabled = true;
			
			Messenger.AddListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
			Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserOptionsComplete);
			
			// process the options immediately if start has already been called
			if(m_started == true && m_OptionsLoaded == false)
			{
				// Load events arrive only while listening, so a load that finished while disabled
				// is picked up here.
				ProcessOptions();
			}
		}
	}
	
	///<summary>Called when disabled.</summary>
	public void OnDisable()
	{
		if (m_IsEnabled == true)
		{
			m_IsEnabled = false;
		
			Messenger.RemoveListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
			Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserOptionsComplete);

			if (m_BuildingScrollList)
			{
				CancelBuildScrollList();
				m_OptionsLoaded = false;
			}
		}
	}
	
	/// <summary>Called when the component first gets loaded.</summary>
	public void Start()
	{
		m_started = true;
		ProcessOptions();
	}

	/// <summary>
	/// OnLoadOptionsComplete is called when options have finished loading.
	/// </summary>
	protected void OnLoadOptionsComplete()
	{
		ProcessOptions();
	}
	
	/// <summary>
	/// OnLoadUserOptionsComplete is called when user info has finished loading.
	/// </summary>
	protected void OnLoadUserOptionsComplete()
	{
        ProcessOptions();
	}

	/// <summary>
	/// The same act is ignored. A different act forces a rebuild even though options are already
	/// marked loaded.
	/// </summary>
	public void LoadAct(int actNum)
	{
		if (m_CurrentAct == actNum)
			return;
		
		m_CurrentAct = actNum;
		ProcessOptions(true);
	}
    protected void PopulateThumbnailContainer()
    {
        // m_Running gates ProcessOptions. Clearing also resets m_OptionsLoaded so the next
        // populate rebuilds.
        if (m_Running)
            return;

        m_Running = true;

        ProcessOptions();
    }
    protected void ClearThumbnailContainer()
    {
        if (!m_Running)
            return;

        m_Running = false;
        m_OptionsLoaded = false;

        CancelBuildScrollList();
        ClearScrollList();
    }

	#endregion

	/// <summary>Processes the stage options of the current act.</summary>
    public void ProcessOptions(bool ForceRefresh = false)
    {
        if (!m_Running)
        {
            return;
        }

        // Once built, repeated load events do nothing unless the refresh is forced.
        if (m_OptionsLoaded && !ForceRefresh)
        {
            return;
        }

        bool loggedIn = false;
        // Stays false if no listener answers, which is treated as not logged in.
        Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref loggedIn);

		QuavaVoAPIModels.Option act = EndGamesAPIUtilities.GetActOption(m_CurrentAct);

        // Returns before m_OptionsLoaded is set, so a later load-complete event retries.
        if (act == null || loggedIn == false)
        {
            return;
        }

        Dictionary<int, QuavaVoAPIModels.Option> stages = act.Children;

        if (stages == null)
        {
            stages = new Dictionary<int, QuavaVoAPIModels.Option>();
        }

		// Set before the prefab and list check, so missing references also stop any retry.
		m_OptionsLoaded = true;
		
		// ensure proper vars are set
		if (null == m_ItemPrefab ||
		    null == m_ScrollList)
		{
			return;
		}

		// Read before clearing so the rebuilt list can be returned to the same scroll position.
		var lastScrollPos = m_ScrollList.ScrollPosition;
		ClearScrollList();
		
		var sortedEntries = new ArrayList();
		foreach (Option stage in stages.Values)
		{
			// check for sanity before adding to list
            if(stage.Visible == false ||
			   stage.Type != "stage")
			{
				continue;
			}
			
			var itemValues = new ItemValues();
			itemValues.option = stage;
			// Throws if the "stage" extra is missing or not numeric. m_OptionsLoaded is already
			// true by then, so events won't retry.
			itemValues.stageIndex = int.Parse(stage.GetExtra("stage"));
			sortedEntries.Add(itemValues);
		}

		var sorter = new ActStageItemThumbnailSortComparer();
		sortedEntries.Sort(sorter);
		
		// Stops a running build first so two coroutines never fill the same list. The string form
		// of StartCoroutine is what lets StopCoroutine find it by name.
		CancelBuildScrollList();
		StartCoroutine("BuildScrollList", new object[] {sortedEntries, lastScrollPos});
    }
	
	/// <summary>Clears all items in the scroll list.</summary>
	private void ClearScrollList()
	{
		// Includes inactive items.
		ActStageItem[] items = m_ScrollList.GetComponentsInChildren<ActStageItem>(true);
		foreach (ActStageItem item in items)
		{
			// Destroy is deferred to the end of the frame, so items are detached to stop them
			// counting as children in the meantime.
			item.transform.parent = null;
			Destroy(item.gameObject);
		}
		
		foreach (UIListItemContainer container in m_Containers)
		{
			Destroy(container.gameObject);
		}
		
		m_ScrollList.ClearList(false);
		m_Containers.Clear();
	}
	
	/// <summary>Cancels the build scroll list job.</summary>
	private void CancelBuildScrollList()
	{
		if (m_BuildingScrollList)
		{
			// The stopped coroutine never reaches its own decrement, so the loading count is
			// balanced here.
			StopCoroutine("BuildScrollList");
			QuavaVoStartup.DecrementLoadingCount();
			m_BuildingScrollList = false;
		}
	}
	
	/// <summary>
	/// BuildScrollList is used to populate the scroll list with the
	/// sorted entries.
	/// </summary>
	/// <param name="args">
	/// A <see cref="System.Object[]"/>
	/// </param>
	private IEnumerator BuildScrollList(object[] args)
	{
		// Paired with the decrement at the end or in CancelBuildScrollList.
		m_BuildingScrollList = true;
		QuavaVoStartup.IncrementLoadingCount();

		var sortedEntries = (ArrayList)args[0];
		// Unboxing needs the exact type, so args[1] must hold a float.
		float scrollPosition = (float)args[1];
		
		var itemsToAdd = new List<IUIListObject>();
		var yIndex = 0;
		var xIndex = 0;
        
        var basePosition = m_ItemOffset;

		foreach (ItemValues values in sortedEntries)
		{
			// instantiate the stage item
			var itemOffset = basePosition + new Vector3(xIndex * m_ItemSpacing.x, yIndex * m_ItemSpacing.y, 0f );
			var obj = Instantiate(m_ItemPrefab.gameObject, itemOffset, Quaternion.identity) as GameObject;
			var item = obj.GetComponent<ActStageItem>();

			item.SetFromOption(values.option);
			// Parked at Constants.Infinity until RepositionItems places it in the list.
			obj.transform.position = Constants.Infinity;
            
			var collider = obj.GetComponent<UIListItemContainer>();
			if (null == collider)
			{
				collider = obj.AddComponent<UIListItemContainer>();
			}
			
			collider.ScanChildren();
			
			if (true == m_PopulateDynamically)
			{
				m_ScrollList.AddItem(collider);
			}
			else
			{
				itemsToAdd.Add(collider);
			}

			// Creates one item per frame to spread the instantiation cost.
			yield return null;
		}
		
		if (!m_PopulateDynamically)
		{
			// Adds all collected items in one batch.
			m_ScrollList.BeginBatch();
			foreach (IUIListObject uiObj in itemsToAdd)
			{
				m_ScrollList.AddItem(uiObj);
			}
			m_ScrollList.EndBatch();
		}
		
		m_ScrollList.RepositionItems();
		Utilities.ScanChildrenUpward(m_ScrollList.transform);
		// Restored after repositioning, so the position applies to the final layout.
		m_ScrollList.ScrollPosition = scrollPosition;
		
		QuavaVoStartup.DecrementLoadingCount();
		m_BuildingScrollList = false;
    }

	public class ItemValues
	{
		public Option option;
		public int stageIndex;
	}
}
