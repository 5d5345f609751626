using UnityEngine;
using static QuavaVoAPIModels;

using System.Collections;
using System.Collections.Generic;
public class StoreItemListGenerator : MonoBehaviour
{
	[System.Serializable]
	public class Icon
	{
		// An icon will be made/enabled for the item with this.optionId:
		public GameObject prefab;
		// The option-id, just for keeping track of which icon is what:
		public int optionID;
	}
	
	public class Item
	{
		public int index;
		public int optionID;
		public Transform iconHolder;
		public DraroVikStoreItem goody;
		public GameObject icon;
	}
	
	public GameObject _listEntryPrefab;
	public string _prefabItemIconHolder = "Item-Icon-Holder";
	
	private UIScrollList _scrollList;
	private int _itemCount;
	private bool _initialized;
	private bool _building;
	private int _lastRef = 0;
	
	private Dictionary<IUIListObject, Item> _items = new Dictionary<IUIListObject, Item>();
	
	public Icon[] _icons;
	
	// Category limits on what options will be used to generate the list.
	public string[] _categories;
	
	void Awake()
	{
		_scrollList = GetComponent<UIScrollList>();
	}

	private void OnEnable()
	{
		// Before the first non-empty load, or while a started build has not finished, each enable
		// attempts a build. After it, enabling only recomputes the clipping rect and keeps the existing entries.
		if (!_initialized || _building)
			// give api a second to init
			Invoke("OnOptionsLoaded",0.001f);
		else
			Invoke("UpdateClipping",0.001f);
		
			
		// Added on every enable and removed on disable, so only an active list rebuilds on a load.
		Messenger.AddListener(gameObject, "DrameLor:LoadOptionsComplete", OnOptionsLoaded);
	}
	
	private void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "DrameLor:LoadOptionsComplete", OnOptionsLoaded);
	}
	
	private void UpdateClipping()
	{
		_scrollList.CalcClippingRect();
	}
	
	private void OnOptionsLoaded()
	{
		_items.Clear();
		_itemCount = 0;
		
		_scrollList.ClearList(true);
		
		Dictionary<int, Option> availableOptions = null;
		
		Messenger<Dictionary<int, Option>>.BroadcastToAllListeners("DrameLor:GetAllOptions", ref availableOptions);
		// The list is already cleared here, so with no provider answering the screen stays empty.
		if (null == availableOptions)
		{	
			return;
		}
		
		// Set only on a non-empty result, so an empty load makes the next enable try again.
		if (availableOptions.Count > 0)
			_initialized = true;

		Dictionary<int, Option> options = new Dictionary<int, Option>();
		
		// First pick up all options with icons ordered by their order in _icons
		for (int i=0;i<_icons.Length;i++)
		{
			Option foundOption;
			// Icon options go in first, in _icons order. A duplicate optionID in _icons makes
			// Dictionary.Add throw and ends the rebuild.
			if(availableOptions.TryGetValue(_icons[i].optionID, out foundOption))
			{
				options.Add(foundOption.OptionID, foundOption);
			}
			else
			{
				Debug.LogWarning("Have icon for option ("+_icons[i].optionID+") but no such option exists!");
			}
		}
		
		
		// now add all options by categories
		foreach(string category in _categories)
		{
			string type = category;
			availableOptions = null;
			Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref type, ref availableOptions);
			
			if (null == availableOptions)
			{
				continue;
			}
			
			// Move each found option over to the options-dictionary:
			foreach (KeyValuePair<int, Option> pairOption in availableOptions)
			{
				// IDs already taken from _icons or an earlier category are skipped, so an option
				// shows once.
				if(!options.ContainsKey(pairOption.Value.OptionID))				
				{
					options.Add(pairOption.Value.OptionID, pairOption.Value);
				}
			}
		}
		
		if(options.Count>0)
		{
			StartCoroutine(AddNewOptions(options));
		}		
	}
	
	private IEnumerator AddNewOptions(Dictionary<int, Option> optionIDs)
	{
		// Generation token. Each rebuild bumps _lastRef, and an older coroutine sees the mismatch
		// after its yield, destroys its unplaced entry and stops, so two rebuilds never interleave
		// entries.
		int curRef = ++_lastRef;
		_building = true;
		
		List<Option> sortedOptions = new List<Option>();
		
		// Owned options (UserValues non-empty) are inserted at index 0, so they come out in
		// reverse iteration order. Owned A then B gives [B, A, ...]; unowned ones keep iteration
		// order.
		foreach (KeyValuePair<int, Option> pairOption in optionIDs)
		{
			// Owned items first:
			if (pairOption.Value.UserValues.Count > 0)
				sortedOptions.Insert(0,pairOption.Value);
			else
				sortedOptions.Add(pairOption.Value);
		}
		
		// Spawned far off-screen so the entry is not seen before it joins the list.
		Vector3 pos = new Vector3(-9999, -9999, -9999);
		foreach (Option option in sortedOptions)
		{
			int optionID = option.OptionID;
			
			GameObject go = (GameObject)Instantiate(_listEntryPrefab, pos, Quaternion.identity);
			IUIListObject newObj = (IUIListObject)go.GetComponent(typeof(IUIListObject));					// old version the item etself had the UIListObject-attachment - this is the new way.
			if (null == newObj)
				newObj = go.AddComponent<UIListItemContainer>();											// the new way to have these within their own container
			
			// Set up item:
			Item newItem = new Item();
			
			// General:
			newItem.index = _itemCount;
			newItem.optionID = optionID;
			
			// UI:
			newItem.iconHolder = GameObjectHelpers.GetComponentInSpecificChild<Transform>(newObj.gameObject, _prefabItemIconHolder);
			
			// QuavaVo related:
			newItem.goody = newObj.gameObject.GetComponent<DraroVikStoreItem>(); 	// If this item is a DraroVikStoreItem, set its id, store the reference:
			newItem.icon = null;
			
			
			if (null != newItem.goody)
				newItem.goody.m_OptionID = optionID;
			
			int parentOptionID = 0;
				
			// Tell the other listners to get set up with informations about the item (scriptable item list entries):
			Messenger<int,int>.BroadcastToAllListeners("UpdateOptionStoreItem", ref optionID, ref parentOptionID);
			
			// One entry per frame. The UpdateOptionStoreItem listeners have already set the entry
			// up, and the yield is the point where a newer rebuild can cancel this one.
			yield return null;
			
			if (curRef != _lastRef)
			{
				Debug.Log("New list ready, aborting update:"+gameObject.name);
				Destroy(go);
				yield break;
			}
			
			// Always appended at the end, so list order follows sortedOptions.
			_scrollList.InsertItem(newObj, _scrollList.Count, null, false);										// adding it to the list:
			
			// If this item has a holder for a icon instantiate the icon:
			if (null != newItem.iconHolder)
			{
				GameObject iconPrefab = null;
				
				// Find a prefab with this optionID:
				for (int i=0;i<_icons.Length;i++)
				{
					// The first matching _icons entry wins.
					if(_icons[i].optionID == optionID)
					{
						iconPrefab = _icons[i].prefab;
						break;
					}
				}
				
				if (null != iconPrefab)
				{
					newItem.icon = Instantiate(iconPrefab, newItem.iconHolder.position, newItem.iconHolder.rotation) as GameObject;
					newItem.icon.transform.parent = newItem.iconHolder;
				}
				
				iconPrefab = null;	// cleanup..
			}		
			
			
			UIListItemContainer container = newObj.gameObject.GetComponent<UIListItemContainer>();
			if (null != container)
				container.ScanChildren();
			
			_items.Add(newObj, newItem);
			_itemCount++;
		}
		
		// Scan the scrolllist container for new children:
		Utilities.ScanChildrenUpward(_scrollList.transform);
		_building = false;
	}
}
