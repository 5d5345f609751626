/*
 * Shows a panel of newly gained items, fed by three sources: the ShowItemsUnlocked message,
 * successful purchase responses routed through the same handler, and user option updates. Each
 * source drops hideUnlock options, and bundles when m_HideBundleOptions is set, then picks a
 * prefab and builds ToAdd entries. RefreshList starts a coroutine per entry that creates or reuses
 * a row keyed by option and parent ID. It also gathers names for a feed post, sets the share
 * toggle and brings the panel in unless a random pack reveal reports a non-default state.
 * Dismissing can post the gathered names to a feed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using static QuavaVoAPIModels;
using ENDGames.Localization;

public class NewItemList : PanelUtility
{
	[System.Serializable]
	public class Icon
	{
		public GameObject prefab;
		public int optionID;
	}
	[System.Serializable]
	public class SCategory
	{
		public string key;
		public GameObject prefab;
	}
	private UIScrollList _scrollList;
	
	public UIStateToggleBtn m_SendToFacebookCheck;
	public int m_FacebookFeedOptionID = 0;
	public bool m_IgnoreOptionUpdate = false;
	public Icon[] _icons;
	public SCategory[] _categories;
	public GameObject _defaultPrefab;
	public bool m_HideBundleOptions = true;
	/// <summary>
	/// Joined with ", " for the feed post and cleared together with the list whenever a batch
	/// arrives while the panel is hidden.
	/// </summary>
	private List<string> _ItemTitles = new List<string>();
	
	public class Item
	{
		public IUIListObject ListItem;
		public DraroVikStoreItem StoreItem;	//possibly null
	}
	/// <summary>
	/// Keyed by "optionID:parentOptionID", e.g. option 12 with no parent gives "12:0".
	/// </summary>
	private Dictionary<string, Item> _items = new Dictionary<string, Item>();
	
	protected	class ToAdd
	{
		public GameObject prefab;
		public int optionID;
		/// <summary>
		/// Zero means the entry has no parent option.
		/// </summary>
		public int parentOptionID;
		public string name;
		public int count;
	}
	
	public override void Awake()
	{
		base.Awake();
		
		_scrollList = GetComponentInChildren<UIScrollList>();
		StartCoroutine(RenomeiaShareAposInicio());
	}

	System.Collections.IEnumerator RenomeiaShareAposInicio()
	{
		yield return null;		// Para dar tempo de preencher o resto do codigo antes
		RotulaBotaoShareComoOK();
	}

	/// <summary>
	/// Acts only on objects whose name contains NewItemList. It replaces a trailing "Share" with
	/// "OK" in every button state label and SpriteText, inactive ones included, e.g. "Tap to Share"
	/// becomes "Tap to OK".
	/// </summary>
	void RotulaBotaoShareComoOK ()
	{
		if (!gameObject.name.Contains("NewItemList"))
		{
			return;
		}

		UIButton[] buttons = GetComponentsInChildren<UIButton>(true);
		foreach (UIButton btn in buttons)
		{
			if (btn == null || btn.stateLabels == null)
			{
				continue;
			}
			for (int idx=0; idx < btn.stateLabels.Length; idx++)
			{
				string lbl = btn.stateLabels[idx];
				if (lbl is string && lbl.EndsWith("Share"))
				{
					btn.SetStateLabel(idx, lbl.Substring(0, lbl.Length - "Share".Length) + "OK");
				}
			}
		}

		SpriteText[] labels = GetComponentsInChildren<SpriteText>(true);
		foreach (SpriteText lbl in labels)
		{
			if (lbl == null || lbl.Text == null)
			{
				continue;
			}
			if (lbl.Text.EndsWith("Share"))
			{
				lbl.Text = lbl.Text.Substring(0, lbl.Text.Length - "Share".Length) + "OK";
			}
		}
	}
	
	public override void  OnEnable ()
	{
		base.OnEnable ();
		
		Messenger<UserOptionUpdateList>.AddListener(gameObject, "DrameLor:UserOptionsUpdated", OnOptionUpdate);
		Messenger<int, EndGamesAPI.PurchaseResponse, string, TransactionResult>.AddListener(gameObject, "DrameLor:PurchaseResponse", OnPurchaseResponse);
		
		Messenger<Dictionary<string, int>>.AddListener(gameObject, "ShowItemsUnlocked", OnItemsUnlocked);
	}
	
	public override void  OnDisable ()
	{
		base.OnDisable ();
		
		Messenger<UserOptionUpdateList>.RemoveListener(gameObject, "DrameLor:UserOptionsUpdated", OnOptionUpdate);
		Messenger<int, EndGamesAPI.PurchaseResponse, string, TransactionResult>.RemoveListener(gameObject, "DrameLor:PurchaseResponse", OnPurchaseResponse);
		
		Messenger<Dictionary<string, int>>.RemoveListener(gameObject, "ShowItemsUnlocked", OnItemsUnlocked);
	}
	
	private void UpdateClipping()
	{
		_scrollList.CalcClippingRect();
	}
	
	/// <summary>
	/// StateNum 0 counts as checked. A post needs a nonzero feed option ID, and the panel is
	/// dismissed in every case.
	/// </summary>
	private void OnDismiss()
	{
		if (m_SendToFacebookCheck != null)
		{
			if (m_SendToFacebookCheck.StateNum == 0)	// checked
			{
				if (m_FacebookFeedOptionID != 0)
				{
					Hashtable newFeedData = new Hashtable();
					newFeedData.Add("item", string.Join(", ", _ItemTitles.ToArray()));
					JavaScriptCommunicator.PostToFeed(m_FacebookFeedOptionID, newFeedData);
				}
			}
		}
		Dismiss();
	}
	
	/// <summary>
	/// Keys are either "optionID:parentOptionID" (or with '#') or a bare option ID, and entries
	/// with a count of zero or less are skipped. For "45:12", option 12 must exist and supplies the
	/// type, name and hideUnlock check, while 45 only gets the bundle check; for "45:0", option 45
	/// is used for all of them.
	/// </summary>
	private void OnItemsUnlocked(ref Dictionary<string, int> items)
	{
		List<ToAdd> itemsToAdd = new List<ToAdd>();
		
		foreach (var pair in items)
		{
			if (pair.Value <= 0)
        	    continue;
        	
			Option option = null;
			int optionID = 0;
			int parentOptionID = 0;
			
			// A colon wins over '#'. A key with neither splits to one element and falls through to
			// the bare-ID branch.
			char[] separators = pair.Key.Contains(":") ? new char[]{':'} : new char[]{'#'};
			string[] keyArr = pair.Key.Split(separators);
			if (keyArr.Length >= 2)
			{
				// int.Parse throws if either part is not a number.
				optionID = int.Parse(keyArr[0]);
				parentOptionID = int.Parse(keyArr[1]);
				int getOptionID = parentOptionID != 0 ? parentOptionID : optionID;
				
				Option parentOpt = null;
				
				//Here we use GetOption so that we have a valid option, and won't have it unless it is in game or
				//already downloaded.
				if (!EndGamesAPIUtilities.GetOption(getOptionID, out parentOpt, Locale.xx))
					continue;

				Option currOpt = parentOpt;
				EndGamesAPIUtilities.GetOption(optionID, out currOpt, Locale.xx);
				if (m_HideBundleOptions && currOpt.HasExtra("bundle"))
					continue;

				if (parentOpt.HasExtra("hideUnlock"))
					continue;
				
				// GetPrefab falls back to _defaultPrefab, so this is null only when that field is
				// unset.
				GameObject prefab = GetPrefab(parentOpt.Type);
				if (null == prefab)
					continue;

				itemsToAdd.Add(new ToAdd{
					optionID = optionID,
					parentOptionID = parentOptionID,
					prefab = prefab,
					name = parentOpt.Name,
					count = pair.Value
				});
			}
			else if (int.TryParse(pair.Key, out optionID) && EndGamesAPIUtilities.GetOption(optionID, out option, Locale.xx))
			{
				if (m_HideBundleOptions && option.HasExtra("bundle"))
					continue;
				
				if (option.HasExtra("hideUnlock"))
					continue;

				GameObject prefab = GetPrefab(option.Type);
				if (null == prefab)
					continue;
				
				itemsToAdd.Add(new ToAdd{
					optionID = option.OptionID,
					prefab = prefab,
					name = option.Name,
					count = pair.Value
				});
			}
        }
        
		RefreshList(itemsToAdd);
	}
	
	private void OnPurchaseResponse(ref int optionID, ref EndGamesAPI.PurchaseResponse response, ref string message, ref TransactionResult result)
	{
		// Only a success with at least one entry in Unlocks is shown, and its Unlocked map goes
		// through OnItemsUnlocked.
		if (EndGamesAPI.PurchaseResponse.SUCCESS != response || result == null || result.Unlocks == null || result.Unlocks.Count == 0)
			return;
		
		OnItemsUnlocked(ref result.Unlocked);
	}
	
	private void OnOptionUpdate(ref UserOptionUpdateList newOptions)		// Cuidar sempre com essa coisa aqui...
	{
		if (m_IgnoreOptionUpdate)
		{
			return;
		}
		bool anyNewItems = false;
		Debug.Log("Found new items:"+ newOptions.Updates.Count);
		
		//We only show options for the current games, so use GetAllOptions to get them.
		Dictionary<int, Option> options = null;
		// Listeners fill the dictionary by reference; it stays null if none answer, and the update
		// is dropped.
		Messenger<Dictionary<int, Option>>.BroadcastToAllListeners("DrameLor:GetAllOptions", ref options);
		
		if (null == options)
			return;
		
		List<ToAdd> itemsToAdd = new List<ToAdd>();
		
		foreach(UserOptionUpdate update in newOptions.Updates)
		{
			if (update.CountDelta <= 0)
				continue;
			
			UserOption option = update.UserOption;
			bool iconFound = false;
			Option item = null;
			
			// The first icon whose option ID matches, exists and lacks hideUnlock wins. Its name
			// is left empty, so it adds no feed title.
			for (int i=0; i<_icons.Length; i++)
			{
				if (_icons[i].optionID != option.OptionID)
					continue;
				
				if (options.TryGetValue(_icons[i].optionID, out item))
				{
					//System, support, other non-public options do have a hideUnlock option.
					if (item.HasExtra("hideUnlock"))
						continue;

					iconFound = true;
					
					ToAdd toAdd = new ToAdd();
					toAdd.optionID = item.OptionID;
					toAdd.prefab = _icons[i].prefab;
					toAdd.name = string.Empty;
					toAdd.count = update.CountDelta;
					
					itemsToAdd.Add(toAdd);
					break;
				}
				else
				{
					Debug.LogWarning("Have icon for option (" + _icons[i].optionID + ") but no such option exists!");
				}
			}
			
			// Category fallback: Type must equal the key exactly. Bundles are filtered here,
			// though not in the icon path.
			if (!iconFound && options.TryGetValue(option.OptionID, out item) && !(m_HideBundleOptions && item.HasExtra("bundle")) )
			{
				foreach (SCategory cat in _categories)
				{
					string key = cat.key;
					
					if (item.Type != key)
						continue;
					
					if (item.HasExtra("hideUnlock"))
						continue;
					
					iconFound = true;

					ToAdd toAdd = new ToAdd();
					toAdd.optionID = option.OptionID;
					toAdd.prefab = cat.prefab;
					toAdd.name = item.Name;
					toAdd.count = update.CountDelta;

					itemsToAdd.Add(toAdd);
					break;
				}
			}
			
			if (iconFound)
			{
				anyNewItems = true;
			}
		}
		
		if (anyNewItems)
		{
			RefreshList(itemsToAdd);
		}
	}
	
	private GameObject GetPrefab(string key)
	{
		if (null != _categories)
		{
			for (int i = 0, count = _categories.Length; i < count; i++)
			{
				if (_categories[i].key == key.ToLower())
				{
					return _categories[i].prefab;
				}
			}
		}
		return _defaultPrefab;
	}
	
	/// <summary>
	/// A batch arriving while hidden replaces the old rows; while visible it merges into existing
	/// rows.
	/// </summary>
	private void RefreshList(List<ToAdd> itemsToAdd)
	{
		if (null == itemsToAdd || itemsToAdd.Count == 0)
			return;
		if (!m_IsVisible)
		{
			_items.Clear();
			_scrollList.ClearList(true);
			_ItemTitles.Clear();
		}
		foreach(ToAdd add in itemsToAdd)
		{
			StartCoroutine(UpdateListItem(add.optionID, add.parentOptionID, add.count, add.prefab));
			if (!string.IsNullOrEmpty(add.name))
			{
				_ItemTitles.Add(add.name);
			}
		}
		
        SetShareState();
		
		if (!m_IsVisible)
		{
			RandomPackReveal.RandomPackState rpstate = RandomPackReveal.RandomPackState.DEFAULT;
			Messenger<RandomPackReveal.RandomPackState>.BroadcastToAllListeners("GetRandomPackState", ref rpstate);
			// The reply stays DEFAULT when no listener changes it, so the panel then comes in.
			if (rpstate == RandomPackReveal.RandomPackState.DEFAULT)
				BringIn();
		}
	}

	/// <summary>
	/// When posting is not allowed the toggle is hidden and set to 1. Otherwise it is shown and set
	/// to 0 (checked, per OnDismiss) only in the web player.
	/// </summary>
	void SetShareState()
	{
		if (null != m_SendToFacebookCheck)
		{
			int state = 0;
			if (!EndGamesAPIUtilities.GetCanPostStream(-1, m_FacebookFeedOptionID))
			{
				state = 1;
				Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, true);
			}
			else
			{
				state = Application.isWebPlayer ? 0 : 1;
				Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, false);
			}
			
			m_SendToFacebookCheck.SetToggleState(state);
		}
	}
	
	/// <summary>
	/// Code before the yield runs inside StartCoroutine, so a new row is in _items before the next
	/// entry starts, and a repeated key in one batch reuses that row. The count override only
	/// rises, e.g. 3 followed by 2 stays 3.
	/// </summary>
	private IEnumerator UpdateListItem(int optionID, int parentOptionID, int count, GameObject prefab)
	{
		bool newItem = false;
		string itemKey = string.Format("{0}:{1}", optionID, parentOptionID);
		Item thisItem = null;
		
		if (_items.ContainsKey(itemKey))
		{
			thisItem = _items[itemKey];
		}
		else
		{
			GameObject go = (GameObject)Instantiate(prefab);
			thisItem = new Item();

			thisItem.ListItem = (IUIListObject)go.GetComponent(typeof(IUIListObject));
			if (null == thisItem.ListItem)
			{
				// Prefabs with no IUIListObject get a UIListItemContainer so they can go into the
				// scroll list.
				thisItem.ListItem = go.AddComponent<UIListItemContainer>();
			}
			
			thisItem.StoreItem = ((IUIObject)thisItem.ListItem).gameObject.GetComponent<DraroVikStoreItem>();
			newItem = true;
		}
		
		if (null != thisItem.StoreItem)
		{
			thisItem.StoreItem.m_OptionID = optionID;
			thisItem.StoreItem.m_ParentOptionID = parentOptionID;
			if (thisItem.StoreItem.m_CountOverride < count)
				thisItem.StoreItem.m_CountOverride = count;
		}
		
		// Sent to the row's own object, so only that row's listeners update.
		Messenger<int, int>.Broadcast(thisItem.ListItem.gameObject, "UpdateOptionStoreItem", ref optionID, ref parentOptionID);
		
		if (newItem)
		{
			_scrollList.InsertItem((IUIListObject)thisItem.ListItem, _scrollList.Count, null, false);
			_items.Add(itemKey, thisItem);
		}
		
		// Waits a frame after insertion before ScanChildrenUpward runs on the scroll list.
		yield return null;
		
		Utilities.ScanChildrenUpward(_scrollList.transform);
	}
}
