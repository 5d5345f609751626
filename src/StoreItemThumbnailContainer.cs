using System.Collections;
using System.Collections.Generic;
using static QuavaVoAPIModels;
using UnityEngine;

/// <summary>
/// Controlls creating instances of StoreItemThumbnail based on the options
/// retrieved from option lists
/// </summary>
public class StoreItemThumbnailContainer : MonoBehaviour
{
    /// <summary>
    /// reference to the StoreItemThumbnail prefab
    /// </summary>
    public StoreItemThumbnail m_ThumbnailPrefab;

    /// <summary>
    /// offset to first thumbnail instance when built
    /// </summary>
    public Vector3 m_ThumbnailOffset;

    /// <summary>
    /// horizontal \ vertical distance between thumbnails
    /// </summary>
    public Vector2 m_ThumbnailSpacing;

    /// <summary>
    /// how many thumbnails should appear per row
    /// </summary>
    public int m_ThumbnailsPerRow;

    /// <summary>
    /// reference to the UIScrollList component
    /// </summary>
    public UIScrollList m_ScrollList;

    /// <summary>
    /// hide any items that have no cost
    /// </summary>
    public bool m_HideIfNoCost;

    /// <summary>
    /// the id of this container
    /// </summary>
    public string m_ContainerID;

    /// <summary>
    /// thumbnails are added to the scrolllist dynamically, as opposed to all at once
    /// </summary>
    public bool m_PopulateDynamically;

    /// <summary>
    /// flag if we have loaded the options
    /// </summary>
    protected bool m_OptionsLoaded;

    /// <summary>
    /// flag if building the thumbnail UIListItemContainers
    /// </summary>
    protected bool m_BuildingScrollList;

    /// <summary>
    /// used to keep track of if events are added
    /// </summary>
    protected bool m_IsEnabled;

    /// <summary>
    /// what type of filtering should be applied to the list instances
    /// </summary>
    protected FilterType m_Filter;

    /// <summary>
    /// Flag used to see if initialization has started
    /// </summary>
    protected bool m_started;

    /// <summary>
    /// public flag used to indicate if this container is active
    /// </summary>
    public bool m_Running = true;

    /// <summary>
    /// string values of the option types supported by this container
    /// </summary>
    public string[] m_Categories = new string[1];

    /// <summary>
    /// parent item option id to use when SPECIFIC_PARENT is the active filter
    /// </summary>
    public int m_SpecificParent = -1;

    /// <summary>
    /// Ways to sort the thumbnails
    /// </summary>
    public ThumbnailSortParams[] m_SortingOrder;

    // filter options
    public enum FilterType
    {
        ALL = 0,
        OWNED,
        PARENT_OWNED,
        NEW,
        POPULAR,
        SPECIFIC_PARENT
    };

    // thumbnail sorting options
    public enum ThumbnailSortOptions
    {
        OPTION_ID = 0,
        NAME,
        IAP_COST,
        IGC_COST,
        PC_COST,
        IS_ON_SALE,
        PARENT_OPTION_ID,
        IS_OWNED,
        IS_FREE,
        IS_OWNED_OR_FREE,
        CATEGORY_NAME,
        CATEGORY_INDEX
    };

    // stores values of parsed in options used for sorting thumbnails
    public class ItemValues
    {
        public int optionID = -1;
        public string name = string.Empty;
        public bool comingSoon = true;
        public int parentOptionID = 0;
        public bool free = false;
        public bool owned = false;
        public bool onSale = false;
        public double iapCost = 0;
        public double igcCost = 0;
        public double pcCost = 0;
        public string category = string.Empty;
        public int categoryIndex = -1;
    };

    protected List<UIListItemContainer> m_Containers = new List<UIListItemContainer>();

    private List<UIListItemContainer> m_PendingItems = new List<UIListItemContainer>();

    [System.Serializable]
    public class ThumbnailSortParams
    {
        public ThumbnailSortOptions SortType;
        public bool Descending;
    }

    /// <summary>
    /// Add listening events
    ///  </summary>
    public void OnEnable()
    {
        // Listeners are only added in a built player or in play mode, so running in the editor
        // outside play mode never subscribes anything.
        if ((Application.isEditor == false) || (Application.isPlaying == true))
        {
            if (m_IsEnabled == false)
            {
                // Set before subscribing so that a second OnEnable without an OnDisable in between
                // never adds the same listeners twice.
                m_IsEnabled = true;

                Messenger.AddListener(this.gameObject, "DrameLor:LoadOptionsComplete", this.OnLoadOptionsComplete);
                Messenger.AddListener(this.gameObject, "DrameLor:LoadUserInfoComplete", this.OnLoadUserOptionsComplete);
                Messenger.AddListener(this.gameObject, "FilterMine", this.OnFilterMine);

                if (!string.IsNullOrEmpty(m_ContainerID))
                {
                    // Subscribed only when the container has an ID, because
                    // PrepareForSpecificParent acts only on a matching ID.
                    Messenger<int, bool, string>.AddListener(this.gameObject, "PrepareforSpecificParent", this.PrepareForSpecificParent);
                }

                // The first OnEnable runs before Start, so m_started is still false and Start does
                // the first load. This branch only retries when the object is re-enabled after
                // Start and the options never finished loading.
                if ((m_started == true) && (m_OptionsLoaded == false))
                {
                    ProcessOptions(false);
                }
            }
        }
    }

    /// <summary>
    /// Remove listening events
    /// </summary>
    public void OnDisable()
    {
        if ((Application.isEditor == false) || (Application.isPlaying == true))
        {
            if (m_IsEnabled == true)
            {
                m_IsEnabled = false;

                if (m_BuildingScrollList == true)
                {
                    CancelBuildScrollList();
                    m_OptionsLoaded = false;
                }

                Messenger.RemoveListener(this.gameObject, "DrameLor:LoadOptionsComplete", this.OnLoadOptionsComplete);
                Messenger.RemoveListener(this.gameObject, "DrameLor:LoadUserInfoComplete", this.OnLoadUserOptionsComplete);
                Messenger.RemoveListener(this.gameObject, "FilterMine", this.OnFilterMine);

                // Must mirror the condition in OnEnable so the listener that is removed is the one
                // that was added.
                if (string.IsNullOrEmpty(m_ContainerID) == false)
                {
                    Messenger<int, bool, string>.RemoveListener(this.gameObject, "PrepareforSpecificParent", this.PrepareForSpecificParent);
                }
            }
        }
    }

    /// <summary>
    /// Initialization
    /// </summary>
    public void Start()
    {   
        if ((Application.isEditor == false) || (Application.isPlaying == true))
        {
            m_started = true;

            ProcessOptions();
        }
    }

    /// <summary>
    /// Triggered when dramelor has loaded all options
    /// </summary>
    protected void OnLoadOptionsComplete()
    {
        ProcessOptions();
    }


    /// <summary>
    /// Triggered when user options are received from dramelor
    /// </summary>
    protected void OnLoadUserOptionsComplete()
    {
        ProcessOptions();
    }

    /// <summary>
    /// filter with mine
    /// </summary>
    private void OnFilterMine()
    {
        FilterMine();
    }

    /// <summary>
    /// Populate the thumbnails
    /// </summary>
    protected void PopulateThumbnailContainer()
    {
        // ProcessOptions returns early while m_Running is false, so the flag must be set before
        // calling it.
        if (m_Running == false)
        {
            m_Running = true;

            ProcessOptions();
        }
    }

    /// <summary>
    /// Remove any thumbnails from the layout
    /// </summary>
    protected void ClearThumbnailContainer()
    {
        if (m_Running == true)
        {
            m_Running = false;
            // Cleared so the next ProcessOptions rebuilds instead of returning early as already
            // loaded.
            m_OptionsLoaded = false;

            // The build is stopped before the list is cleared; otherwise the coroutine would keep
            // adding rows to the emptied list.
            CancelBuildScrollList();
            ClearScrollList();
        }
    }

    /// <summary>
    /// Prepares only items with specified parent ID
    /// </summary>
    /// <param name="specificParentToShow"> parent id of items to include </param>
    /// <param name="setFilterNow"> set filter immediately </param>
    /// <param name="containerID"> storefront container it belongs to </param>
    public void PrepareForSpecificParent(ref int specificParentToShow, ref bool setFilterNow, ref string containerID)
    {
        // The message goes to every container, and only the one whose m_ContainerID matches
        // reacts.
        if (containerID != null && m_ContainerID != null && containerID.Equals(m_ContainerID))
        {
            m_SpecificParent = specificParentToShow;
            if (setFilterNow)
            {
                // The list is filtered and sorted synchronously inside ProcessOptions, so it is
                // built with SPECIFIC_PARENT before the filter is reset below.
                ChangeFilter(FilterType.SPECIFIC_PARENT);
                ProcessOptions(true);
            }

             //set filter back to all if we are switching from specific parent
            if (m_Filter == FilterType.SPECIFIC_PARENT)
            {
                // After this reset the shown list still holds only the specific parent's items
                // while m_Filter reads ALL. A later ChangeFilter(SPECIFIC_PARENT) therefore always
                // counts as a change and rebuilds. When setFilterNow is false, only
                // m_SpecificParent is stored and nothing is rebuilt.
                m_Filter = FilterType.ALL;
            }
        }
    }

    /// <summary>
    /// Request option information and build thumbails if datas available
    /// </summary>
    /// <param name="ForceRefresh"> force data refresh, even if they have been loaded </param>
    public void ProcessOptions(bool ForceRefresh = false)
    {
        // Nothing is done while stopped, or when options are already loaded and no refresh is
        // forced.
        if (m_Running == false || (m_OptionsLoaded == true && ForceRefresh == false))
        {
            return;
        }

        // no need to do anything if dramelor is still loading -- it will send an event
        // when load options and user options are done
        bool isUserComplete = false;
        // Stays false if no listener answers, and then the method returns below without building.
        Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref isUserComplete);

        Dictionary<int, Option> optionList = null;

        // With an empty m_Categories, optionList stays null and nothing is ever built.
        if (m_Categories.Length != 0)
        {
                // With several categories the per-type dictionaries are merged. A type with no
                // answer is skipped, and a later category overwrites an earlier one that has the
                // same OptionID.
                if (m_Categories.Length > 1)
                {
                    for (int i = 0; i < m_Categories.Length; ++i)
                    {
                        Dictionary<int, Option> byType = null;

                        Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref m_Categories[i], ref byType);

                        if (byType == null)
                        {
                            continue;
                        }

                        if (optionList == null)
                        {
                            optionList = new Dictionary<int, Option>();
                        }

                        foreach (KeyValuePair<int, Option> entry in byType)
                        {
                            optionList[entry.Key] = entry.Value;
                        }
                    }
                }
                else
                {
                    // With one category the listener fills optionList directly, so it may stay
                    // null.
                    Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref m_Categories[0], ref optionList);
                }
        }

        // no options loaded yet
        if ((optionList == null) || (isUserComplete == false))
        {
            // Both the options and the user info must be loaded before building.
            return;
        }

        // Marked as loaded before the prefab and list check, so missing references do not cause a
        // retry on every later event.
        m_OptionsLoaded = true;

        if ((null == m_ThumbnailPrefab) || (null == m_ScrollList))
        {
            return;
        }

        // store back the list position
        float ScrollPosition = m_ScrollList.ScrollPosition;

        // The scroll position is read before this clear so the rebuilt list can be put back at the
        // same place.
        ClearScrollList();

        ArrayList sortedItems = new ArrayList();

        foreach (Option option in optionList.Values)
        {
            if (PassesFilter(option))
            {
                ItemValues item = new ItemValues();

                item.optionID = option.OptionID;
                item.parentOptionID = option.ParentOptionID;
                item.name = option.Name;
                // comingSoon is the inverse of Visible.
                item.comingSoon = !option.Visible;
                item.free = option.AutoSet;
                item.iapCost = option.IapCost;
                item.igcCost = option.IgcCost;
                // Only the PC price is swapped for the sale price, so PC_COST sorting uses what is
                // actually charged. The IAP and IGC costs are never adjusted.
                item.pcCost = option.IsOnSale ? option.PcSaleCost : option.PcCost;
                item.onSale = option.IsOnSale;
                item.category = option.Type;
                // -1 when the option's type is not listed in m_Categories.
                item.categoryIndex = GetCategoryIndex(option.Type);
                if (option.UserValues != null)
                {
                    // owned stays false when the option has no user values.
                    item.owned = option.UserValues.Unlocked;
                }

                sortedItems.Add(item);
            }
        }

        StoreItemThumbnailSortComparer sortComparer = new StoreItemThumbnailSortComparer(m_SortingOrder);
        // ArrayList.Sort is not stable, so items that tie on every sort rule can come out in any
        // order.
        sortedItems.Sort(sortComparer);

        // cancel build just in case
        CancelBuildScrollList();

        // klick off the thumbnail builder
        StartCoroutine("BuildScrollList", new object[] { sortedItems, ScrollPosition });
    }
    /// <summary>
    /// Move the thumbnails back into the object pool
    /// </summary>
    private void ClearScrollList()
    {
        // Inactive thumbnails are included. Each one is detached before Destroy because Destroy
        // only takes effect later in the frame, and detaching removes it from the list's hierarchy
        // at once.
        StoreItemThumbnail[] thumbnails = m_ScrollList.GetComponentsInChildren<StoreItemThumbnail>(true);

        foreach (StoreItemThumbnail thumbnail in thumbnails)
        {
            thumbnail.transform.parent = null;
            Destroy(thumbnail.gameObject);
        }

        // Only the row containers from multi-column builds are tracked here. In single-column
        // builds the thumbnail is its own container and is destroyed in the loop above.
        foreach (UIListItemContainer container in m_Containers)
        {
            Destroy(container.gameObject);
        }

        // false: the list is not asked to destroy the items, since they are destroyed above.
        m_ScrollList.ClearList(false);

        m_Containers.Clear();
    }

    /// <summary>
    /// A running build holds one increment of the loading count. Stopping the build must release
    /// it, because the coroutine's own decrement at the end will not run.
    /// </summary>
    private void CancelBuildScrollList()
    {
        if (m_BuildingScrollList == true)
        {
            // Stopping by name only works because the build is started by name, and that form
            // passes a single argument, which is why the list and position are packed into an
            // object array.
            StopCoroutine("BuildScrollList");
            foreach (UIListItemContainer pending in m_PendingItems)
            {
                if (pending != null)
                {
                    Destroy(pending.gameObject);
                }
            }
            m_PendingItems.Clear();
            QuavaVoStartup.DecrementLoadingCount();
            m_BuildingScrollList = false;
        }
    }

     /// <summary>
     /// yield coroutine to create thumbnail containers
     /// </summary>
    private IEnumerator BuildScrollList(object[] args)
    {
        // These run before the first yield, so the flag and the loading count are already set when
        // StartCoroutine returns.
        m_BuildingScrollList = true;

        QuavaVoStartup.IncrementLoadingCount();

        ArrayList sortedEntries = (ArrayList)args[0];

        // store back the list position
        float ScrollPosition = (float)args[1];

        List<UIListItemContainer> itemsToAdd = m_PendingItems;
        itemsToAdd.Clear();

        // 1 wide, so just yield once per item count for timing spread
        if (m_ThumbnailsPerRow <= 1)
        {
            // Single column: each thumbnail is its own list item, and one frame is yielded per
            // item to spread the instantiation cost.
            foreach (ItemValues values in sortedEntries)
            {
                GameObject thumbnail = Instantiate(
                    m_ThumbnailPrefab.gameObject,
                    m_ThumbnailOffset,
                    Quaternion.identity) as GameObject;

                StoreItemThumbnail thumb = thumbnail.GetComponent<StoreItemThumbnail>();
                thumb.isComingSoon = values.comingSoon;
                thumb.SetFromOption(values.optionID);

                thumbnail.transform.position = Constants.Infinity;

                UIListItemContainer container = thumbnail.GetComponent<UIListItemContainer>();
                // A container is added when the prefab has none, so the thumbnail can be used as a
                // list item.
                if (container == null)
                {
                    container = thumbnail.AddComponent<UIListItemContainer>();
                }
                // Scanned after SetFromOption so the container picks up the thumbnail's filled-in
                // children.
                container.ScanChildren();

                if (m_PopulateDynamically)
                {
                    m_ScrollList.AddItem(container);
                }
                else
                {
                    itemsToAdd.Add(container);
                }

                yield return null;
            }
        }
            // at least 2 wide per means we need containers holding a row of thumbnails each
        else
        {
            UIListItemContainer listContainer = null;
            
            // counters for the thumbnail position within a container
            int yIndex = 0;
            int xIndex = 0;

            Vector3 basePosition = m_ThumbnailOffset;
            // Example with 3 per row and spacing.x 120: xIndex 0, 1, 2 give x offsets 0, 120, 240
            // from m_ThumbnailOffset, and the 4th item starts a new row at 0. yIndex is never
            // changed here, so y is always the offset's y.
            foreach (ItemValues values in sortedEntries)
            {
                // get current thumbnail Position
                Vector3 thumbPosition = basePosition +
                    new Vector3((xIndex * m_ThumbnailSpacing.x), (yIndex * m_ThumbnailSpacing.y), 0);

                GameObject thumbnail = Instantiate(
                    m_ThumbnailPrefab.gameObject,
                    thumbPosition,
                    Quaternion.identity) as GameObject;

                StoreItemThumbnail thumb = thumbnail.GetComponent<StoreItemThumbnail>();
                thumb.isComingSoon = values.comingSoon;
                thumb.SetFromOption(values.optionID);


                if (null == listContainer)
                {
                    GameObject containerObj = new GameObject("ThumbContainer");
                    containerObj.transform.position = Constants.Infinity;

                    // The row container takes this object's layer.
                    containerObj.layer = gameObject.layer;
                    
                    listContainer = containerObj.AddComponent<UIListItemContainer>();
                    // Tracked so ClearScrollList can destroy the row later.
                    m_Containers.Add(listContainer);
                }
                
                // Reparenting keeps the world position, so adding the container's position first
                // leaves thumbPosition as the local offset inside the row.
                thumbnail.transform.position += listContainer.transform.position;

                thumbnail.transform.parent = listContainer.transform;

                // A full row is finished and handed to the list.
                if (++xIndex >= m_ThumbnailsPerRow)
                {
                    listContainer.ScanChildren();

                    if (m_PopulateDynamically)
                    {
                        m_ScrollList.AddItem(listContainer);
                    }
                    else
                    {
                        itemsToAdd.Add(listContainer);
                    }

                    listContainer = null;

                    xIndex = 0;
                }

                yield return null;
            }

            // update last container -->if we exited loop before hitting nothing else to add
            //  ie: we have 6 items, adding 4 container each time
            //  we enter this loop, do two more entries and container still needs work
            if (null != listContainer)
            {
                // A partial last row: for example, 7 items at 3 per row give rows of 3, 3 and 1.
                listContainer.ScanChildren();
                if (m_PopulateDynamically)
                {
                    m_ScrollList.AddItem(listContainer);
                }
                else
                {
                    itemsToAdd.Add(listContainer);
                }
            }
        }

        // don't cause a reposition everytime instantiating 
        if (!m_PopulateDynamically)
        {
            // Batched so the list repositions once for the whole set instead of once per added
            // item.
            m_ScrollList.BeginBatch();
            foreach (IUIListObject uiObj in itemsToAdd)
            {
                m_ScrollList.AddItem(uiObj);
            }
            m_ScrollList.EndBatch();
        }

        // Move all the list items
        m_ScrollList.RepositionItems();

        // update the items so you can scroll properly
        Utilities.ScanChildrenUpward(m_ScrollList.transform);

        // put it back where it was before we started
        m_ScrollList.ScrollPosition = ScrollPosition;

        // Balances the increment at the start. If the build is stopped early,
        // CancelBuildScrollList does this instead.
        QuavaVoStartup.DecrementLoadingCount();

        m_BuildingScrollList = false;
    }

    /// <summary>
    /// Validate the store option based on filter options
    /// </summary>
    /// <param name="option"> store option to check </param>
    private bool PassesFilter(Option option)
    {
        // Options marked hideUnlessOwned are removed under every filter until they are unlocked.
        if (option.HasExtra("hideUnlessOwned") && ((option.UserValues == null) || (option.UserValues.Unlocked == false)))
        {
            return false;
        }

        // Uses the regular PC cost, not the sale cost.
        if (m_HideIfNoCost == true && option.IapCost == 0 && option.IgcCost == 0 && option.PcCost == 0)
        {
            return false;
        }

        switch (m_Filter)
        {
            // ALL, NEW and POPULAR pass every option. Only OWNED, PARENT_OWNED and SPECIFIC_PARENT
            // narrow the list.
            case FilterType.ALL:
                {
                    return true;
                }
            case FilterType.NEW:
                {
                    return true;
                }
            case FilterType.OWNED:
                {
                    return ((option.UserValues != null) && (option.UserValues.Unlocked == true));
                }
            case FilterType.PARENT_OWNED:
                {
                    return (option.IsParentUnlocked() == true);
                }
            case FilterType.POPULAR:
                {
                    return true;
                }
            case FilterType.SPECIFIC_PARENT:
                {
                    return (option.ParentOptionID == m_SpecificParent);
                }
            default:
                {
                    return true;
                }
        }
    }

    /// <summary>
    /// change the filter and refresh the list
    /// </summary>
    /// <param name="type"> type of filter to use </param>
    private void ChangeFilter(FilterType type)
    {
        // Choosing the filter that is already active does not refresh.
        if (m_Filter != type)
        {
            m_Filter = type;
            ProcessOptions(true);
        }
    }

    /// <summary>
    /// Used to get the priority to use when sorting by category
    /// </summary>
    /// <param name="cat"> category to look up </param>
    /// <returns> the priority </returns>
    private int GetCategoryIndex(string cat)
    {
        for (int i = 0; i < m_Categories.Length; ++i)
        {
            // A case-insensitive match where the first match wins. The position in m_Categories is
            // the CATEGORY_INDEX sort priority.
            if (string.Compare(m_Categories[i], cat, true) == 0)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Choose the all store items filter. used for a UI event delegate
    /// </summary>
    private void FilterAll()
    {
        ChangeFilter(FilterType.ALL);
    }

    /// <summary>
    /// Choose the your store items filter. used for a UI event delegate
    /// </summary>
    private void FilterMine()
    {
        // "Mine" means the parent is unlocked, not the option itself.
        ChangeFilter(FilterType.PARENT_OWNED);
    }

    /// <summary>
    /// Choose the NEW store items filter. used for a UI event delegate
    /// </summary>
    private void FilterNew()
    {
        ChangeFilter(FilterType.NEW);
    }

    /// <summary>
    /// Choose the POPULAR  store items filter. used for a UI event delegate
    /// </summary>
    private void FilterPopular()
    {
        ChangeFilter(FilterType.POPULAR);
    }
}
