/*
 * Drives a tech-page panel. It tracks which saved loadout page is shown, how many pages the user
 * owns, and a three-slot combiner, reacting to Messenger broadcasts that are registered in
 * OnEnable and removed in OnDisable. User-info and option loads feed UpdateMaxPageCount, which
 * rebuilds the dropdown of page entries, and OnLoadUserInfo_Delayed picks the last-used page
 * through GlobalSettings. Selecting a page loads its serialized TechLoadout from GlobalSettings.
 * Socketing or swapping edits m_CurrentTechLoadout, saves it and, while in a lobby or pre-room and
 * not locked by the countdown, rebroadcasts it. Combiner state is read from user appointments each
 * time UpdateTechCombiner runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuavaVo.Localization;

public class PanelTech : PanelUtility
{
	public string m_PageDefaultNamePrefix = "Tech Page ";
	public int m_AdditionalOption = 331; // additional TECH page option

	/// <summary>
	/// Pages can be offered for purchase only while _maxPages is below this cap; OnNextPage also
	/// uses it as its wrap point.
	/// </summary>
	public int _maxPagesAllowed = 7;
	public bool _canBuyNewPages = true;


	private const int _freePages = 1;

	public TechProgression m_TechProgressionPrefab;
	public TechIconList m_TechIconList;

	public GameObject m_LockedTechIcon;

	public UITextField m_PageNumber;
	public SpriteText m_PageNumberTextOnly;

	/// <summary>
	/// Option ID whose IgcCost is shown in m_ThreePackCostText and which PurchaseThreePack sends to
	/// the purchase dialog.
	/// </summary>
	public int m_ThreePackOption;
	public SpriteText m_ThreePackCostText;

	public UIPanel _purchasePanel;

	public PanelTechDropdownEntry m_DropdownEntryPrefab;
	public GameObject m_DropdownParent;
	public Vector3 m_DropdownInitialOffset = Vector3.zero;
	public Vector3 m_DropdownEntrySpacing = Vector3.zero;
	public UIPanelManager m_DropdownPanelManager;

	public UIScrollList m_TechScrollList;

	public UIButton[] m_CombinerSlots;
	public UIButton m_BtnStartCombine;
	public UIButton m_BtnFinishCombine;
	public CurrencyListener m_CombineTime;
	public SpriteText m_FinishCost;
	public GameObject m_PreCombineObjects;
	public GameObject m_MidCombineObjects;
	
	/// <summary>
	/// Loadout of the page currently shown; FetchInitialLoadout refills it from GlobalSettings and
	/// StoreTechLoadout serializes it back.
	/// </summary>
	protected TechLoadout m_CurrentTechLoadout = new TechLoadout();
	/// <summary>
	/// -1 means no page chosen yet, so the first page read in OnLoadUserInfo_Delayed counts as a
	/// change and loads that page.
	/// </summary>
	private int _currentPage = -1;
	/// <summary>
	/// Together with _techSlotSelected this holds a two-step equip choice; -1 and int.MaxValue mean
	/// nothing picked yet.
	/// </summary>
	private int _techOptionID = -1;
	private int _techSlotSelected = int.MaxValue;
	/// <summary>
	/// Owned page count: one plus the purchased count of m_AdditionalOption. Only
	/// UpdateMaxPageCount sets it, and it starts at 0.
	/// </summary>
	private int _maxPages;

	/// <summary>
	/// Guards OnEnable and OnDisable so listeners are added and removed once each, even if either
	/// is called twice in a row.
	/// </summary>
	bool objIsEnabled = false;

	public UIPanelManager m_AvailableRunesPanel;

	public override void Awake()
	{
		base.Awake();
		
		if (m_BtnStartCombine != null)
		{
			// The buttons call back by method name, so these strings must match the private
			// handler names below.
			m_BtnStartCombine.methodToInvoke = "OnBtnStartCombine";
			m_BtnStartCombine.scriptWithMethodToInvoke = this;
		}

		if (m_BtnFinishCombine != null)
		{
			m_BtnFinishCombine.methodToInvoke = "OnBtnFinishCombine";
			m_BtnFinishCombine.scriptWithMethodToInvoke = this;
		}
	}

	// Use this for initialization
	override public void Start()
	{
		base.Start();

		// make sure the page edit box is not editable and does not have focus
		EnablePageEdit(false);
		
		// Starts with the pre-combine objects shown and the mid-combine ones hidden;
		// UpdateTechCombiner flips them when a matching appointment is found.
		Utilities.HideAllRecursively(m_PreCombineObjects, false);
		Utilities.HideAllRecursively(m_MidCombineObjects, true);

		bool loaded = false;
		// Listeners fill the ref flag. If user data finished loading before this panel started,
		// the load-complete message was missed, so the delayed loader runs here instead.
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref loaded);
		if (loaded)
		{
			OnLoadUserInfo_Delayed();
		}
		bool isInLobby = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);
		if (isInLobby)
		{
			OnJoinedLobbyRoom(ref isInLobby);
		}
	}

	public override void OnEnable()
	{
		if (!objIsEnabled)
		{
			objIsEnabled = true;

			base.OnEnable();

			// Every listener added here has a matching removal in OnDisable; a new subscription
			// needs its removal added there too.
			Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
			Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom);
			Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo);
			Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfo);

			Messenger.AddListener(gameObject, "DrameLor:LoadUserOptionsComplete", OnLoadUserOptions);
			Messenger.AddListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadUserOptions);
			
			Messenger<int>.AddListener(gameObject, "TechPageSelected", OnTechPageSelected);
			Messenger<int, int>.AddListener(gameObject, "GetUsedTechCount", OnGetUsedTechCount);
			Messenger<int, int>.AddListener(gameObject, "AttemptToSocketTech", OnAttemptToSocketTech);
			Messenger<int, int>.AddListener(gameObject, "AttemptToSwapTech", OnAttemptToSwapTech);
			Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "DrameLor:UserOptionsUpdated", OnOptionUpdate);
			Messenger<int[]>.AddListener(gameObject, "DrameLor:RequestCombineTech", OnRequestCombineTech);
			Messenger<int>.AddListener(gameObject, "AutoPopulateRuneCombiner", OnAutoPopulateRuneCombiner);
			Messenger<bool>.AddListener(gameObject, "GetActiveCombineInProgress", OnGetActiveCombineInProgress);
			Messenger<int>.AddListener(gameObject, "SelectedTechForEquip", OnSelectedTechForEquip);
			Messenger<int>.AddListener(gameObject, "SelectedSlotToEquip", OnSelectedSlotForEquip);
		}
	}

	public override void OnDisable()
	{
		if (objIsEnabled)
		{
			objIsEnabled = false;

			base.OnDisable();

			Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
			Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom);
			Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo);
			Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfo);
			Messenger.RemoveListener(gameObject, "DrameLor:LoadUserOptionsComplete", OnLoadUserOptions);
			Messenger.RemoveListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadUserOptions);

			Messenger<int>.RemoveListener(gameObject, "TechPageSelected", OnTechPageSelected);
			Messenger<int, int>.RemoveListener(gameObject, "GetUsedTechCount", OnGetUsedTechCount);
			Messenger<int, int>.RemoveListener(gameObject, "AttemptToSocketTech", OnAttemptToSocketTech);
			Messenger<int, int>.RemoveListener(gameObject, "AttemptToSwapTech", OnAttemptToSwapTech);
			Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "DrameLor:UserOptionsUpdated", OnOptionUpdate);
			Messenger<int[]>.RemoveListener(gameObject, "DrameLor:RequestCombineTech", OnRequestCombineTech);
			Messenger<int>.RemoveListener(gameObject, "AutoPopulateRuneCombiner", OnAutoPopulateRuneCombiner);
			Messenger<bool>.RemoveListener(gameObject, "GetActiveCombineInProgress", OnGetActiveCombineInProgress);
			Messenger<int>.RemoveListener(gameObject, "SelectedTechForEquip", OnSelectedTechForEquip);
			Messenger<int>.RemoveListener(gameObject, "SelectedSlotToEquip", OnSelectedSlotForEquip);
		}
	}

	/// <summary>
	/// Only the first update for m_AdditionalOption counts; if none is in the list, the page count
	/// is left as it is.
	/// </summary>
	void OnOptionUpdate(ref QuavaVoAPIModels.UserOptionUpdateList optionList)
	{
		for (int i = 0; i < optionList.Updates.Count; ++i)
		{
			QuavaVoAPIModels.UserOption userOption = optionList.Updates[i].UserOption;
			if (userOption.OptionID == m_AdditionalOption)
			{
				UpdateMaxPageCount(userOption.Count);
				break;
			}
		}
	}

	/// <summary>
	/// Also receives the request that OnBtnStartCombine broadcasts, so the combiner slots are
	/// emptied once a combine is sent; the array itself is not read.
	/// </summary>
	void OnRequestCombineTech(ref int[] techToCombine)
	{
		m_CurrentTechLoadout.ClearCombinerTech();
	}

	private void FixedUpdate()
	{
	}

	void LateUpdate()
	{
	}

	void OnJoinedLobbyRoom(ref bool entered)
	{
		OnJoinedPreRoom(ref entered);
	}

	bool isInLobbyRoom = false;
	bool isLocked = false;
	/// <summary>
	/// Joining or leaving resets the countdown lock. Only joining pushes the loadout; after
	/// leaving, BroadcastLobbyTechLoadoutUpdate sends nothing.
	/// </summary>
	void OnJoinedPreRoom(ref bool entered)
	{
		isInLobbyRoom = entered;
		isLocked = false;
		if (entered == true)
		{
			// broadcast tech update
			BroadcastLobbyTechLoadoutUpdate();
		}
	}

	public void OnLobbyCountdownTimer(ref bool ImminentLaunch, ref bool Active, ref float TimeRemaining)
	{
		// isLocked follows Active only while ImminentLaunch is true; otherwise the lock keeps its
		// value.
		if (ImminentLaunch == true && isLocked != Active)
		{
			isLocked = Active;
		}
	}

	void OnNextPage()
	{
		// The next index is _currentPage + 1 until _currentPage reaches _maxPagesAllowed, then 0;
		// OnTechPageSelected decides whether that index is owned.
		int page = _currentPage < _maxPagesAllowed ? _currentPage + 1 : 0;
		OnTechPageSelected(ref page);
	}

	void OnPreviousPage()
	{
		// Going back from page 0 or -1 wraps to the last owned page; e.g. with _maxPages 3, page 0
		// goes to page 2.
		int page = (_currentPage <= 0) ? (_maxPages - 1) : (_currentPage - 1);
		OnTechPageSelected(ref page);
	}

	/// <summary>
	/// Callers set _currentPage first; this refreshes the title, then reloads that page's loadout.
	/// </summary>
	void UpdatePage()
	{
		UpdatePageText();

		FetchInitialLoadout(_currentPage);
	}

	void UpdatePageText()
	{
		// Cancelling first keeps at most one retry queued. While localization is not ready, the
		// method requeues itself with zero delay and tries again later.
		CancelInvoke("UpdatePageText");

		if (!LocalizationManager.IsReady) // restart if not ready
		{
			Invoke("UpdatePageText", 0);
		}
		else
		{
			string desired = GetFinalPageName(_currentPage);

			if (m_PageNumber != null && m_PageNumber.Text != desired)
			{
				m_PageNumber.Text = desired;
			}

			if (m_PageNumberTextOnly != null && m_PageNumberTextOnly.Text != desired)
			{
				m_PageNumberTextOnly.Text = desired;
			}
		}
	}

	void OnGetUsedTechCount(ref int optionID, ref int usedCount)
	{
		usedCount = m_CurrentTechLoadout.GetUsedTechCount(optionID);
	}

	/// <summary>
	/// An optionID of 0 means an empty socket and is always accepted. Any other option needs more
	/// owned copies (UserValues.Count) than the loadout already uses: 2 owned and 2 used rejects a
	/// third, and a missing option counts as 0 owned.
	/// </summary>
	void OnAttemptToSocketTech(ref int optionID, ref int slotIndex)
	{
		// can't change loadout if we are about to go into a game
		if (isLocked)
		{
			return;
		}

		bool isValidTech = false;
		if (optionID == 0)
		{
			isValidTech = true;
		}
		else
		{
			QuavaVoAPIModels.Option option = null;
			EndGamesAPIUtilities.GetHasOption(optionID, out option);
			int purchased = option != null && option.UserValues != null ? option.UserValues.Count : 0;
			int used = m_CurrentTechLoadout.GetUsedTechCount(optionID);
			isValidTech = purchased > used;
		}

		if (isValidTech)
		{
			// The replaced option is read before it is overwritten so that its store item can be
			// refreshed as well.
			int oldTechOption = m_CurrentTechLoadout.GetSocketedTech(slotIndex);
			m_CurrentTechLoadout.SetSocketedTech(optionID, slotIndex);
			// count stays 0; it only fills the second ref argument of the UpdateOptionStoreItem
			// broadcasts.
			int count = 0;
			Messenger<int, int>.BroadcastToAllListeners("SocketTechSuccessful", ref optionID, ref slotIndex);

			if (optionID != 0)
			{
				Messenger<int, int>.BroadcastToAllListeners("UpdateOptionStoreItem", ref optionID, ref count);
			}

			if (oldTechOption != 0)
			{
				Messenger<int, int>.BroadcastToAllListeners("UpdateOptionStoreItem", ref oldTechOption, ref count);
			}

			// store the loadout, only if we are not actually asking for the combiner slot
			if (slotIndex >= 0)
			{
				BroadcastLobbyTechLoadoutUpdate();
				StoreTechLoadout(_currentPage);
			}
		}
	}

	void OnAttemptToSwapTech(ref int slotIndex1, ref int slotIndex2)
	{
		// No ownership check is made, because the same options stay placed. Both slots are
		// reported, then the page is broadcast and saved.
		int techOption1 = m_CurrentTechLoadout.GetSocketedTech(slotIndex1);
		int techOption2 = m_CurrentTechLoadout.GetSocketedTech(slotIndex2);
		m_CurrentTechLoadout.SetSocketedTech(techOption2, slotIndex1);
		m_CurrentTechLoadout.SetSocketedTech(techOption1, slotIndex2);

		Messenger<int, int>.BroadcastToAllListeners("SocketTechSuccessful", ref techOption2, ref slotIndex1);
		Messenger<int, int>.BroadcastToAllListeners("SocketTechSuccessful", ref techOption1, ref slotIndex2);

		BroadcastLobbyTechLoadoutUpdate();
		StoreTechLoadout(_currentPage);
	}

	void OnLoadUserInfo()
	{
		// Defers the reload by a zero-delay Invoke rather than running it inside the broadcast.
		Invoke("OnLoadUserInfo_Delayed", 0);
	}

	void OnLoadUserInfo_Delayed()
	{
		// Only a page change triggers UpdatePage; option counts and the combiner are refreshed
		// every time.
		int oldPage = _currentPage;
		_currentPage = GlobalSettings.GetLastTechPage();

		if (_currentPage != oldPage)
		{
			UpdatePage();
		}

		OnLoadUserOptions();
		Invoke("UpdateTechCombiner", 0);

		// make sure we update the clipping area
		if (m_TechScrollList != null)
		{
			m_TechScrollList.CalcClippingRect();
		}
	}

	void OnLoadUserOptions()
	{
		QuavaVoAPIModels.Option customRune = null;
		// The number of extra pages owned is the UserValues count of m_AdditionalOption.
		EndGamesAPIUtilities.GetOption(m_AdditionalOption, out customRune, Locale.xx);
		if (customRune != null)
		{
			UpdateMaxPageCount(customRune.UserValues.Count);
		}

		// the price should be dynamic
		if (m_ThreePackCostText == null)
		{
			return;
		}
		// customRune is reused for the three-pack option. N0 adds group separators with no
		// decimals, e.g. 1500 becomes "1,500" in an en-US culture.
		EndGamesAPIUtilities.GetOption(m_ThreePackOption, out customRune, Locale.xx);
		if (customRune != null)
		{
			string desiredText = customRune.IgcCost.ToString("N0");
			if (m_ThreePackCostText.Text != desiredText)
			{
				m_ThreePackCostText.Text = desiredText;
			}
		}
	}

	void OnAutoPopulateRuneCombiner(ref int combinableRuneOptionID)
	{
		// Fills the combiner from the given option, then tries to start right away, so the same
		// three-slot check applies.
		m_CurrentTechLoadout.AutoPopulateCombiner(combinableRuneOptionID);
		OnBtnStartCombine();
	}

	void UpdateTechCombiner()
	{
		// Reads appointments through a Messenger query. The first with AppointmentID 5, 6 or 7
		// counts as an active combine: it switches to the mid-combine objects and stores its
		// UserAppointmentID for OnBtnFinishCombine.
		bool showPreCombine = true;

		int accountID = 0;
		List<QuavaVoAPIModels.UserAppointment> appointments = null;
		Messenger<List<QuavaVoAPIModels.UserAppointment>, int>.BroadcastToAllListeners("DrameLor:GetUserAppointments", ref appointments, ref accountID);
		if (appointments != null && appointments.Count > 0)
		{
			// just grab the first one of the right type
			foreach (QuavaVoAPIModels.UserAppointment appt in appointments)
			{
				if (appt.AppointmentID != 5 &&
					appt.AppointmentID != 6 &&
					appt.AppointmentID != 7)
				{
					continue;
				}

				showPreCombine = false;
				_activeCombineAppointmentID = appt.UserAppointmentID;

				System.DateTime now = System.DateTime.UtcNow;
				// Schedules a reload one second after FinishTime, e.g. 90 s left schedules it at
				// 91 s; a FinishTime already past schedules nothing.
				if (now <= appt.FinishTime)
				{
					Invoke("RefreshAppointments", (float)(appt.FinishTime - now).TotalSeconds + 1.0f);
				}
				if (m_CombineTime != null)
				{
					m_CombineTime.m_OptionValue = appt.AppointmentID;
				}
				if (m_FinishCost != null)
				{
					// Shows AppointmentID minus 5, plus 1: ID 5 shows 1, ID 6 shows 2, ID 7 shows
					// 3.
					m_FinishCost.Text = (appt.AppointmentID - 5 + 1).ToString();
				}

				break;
			}
		}

		// With no matching appointment, showPreCombine stays true and the pre-combine view is
		// restored.
		Utilities.HideAllRecursively(m_PreCombineObjects, !showPreCombine);
		Utilities.HideAllRecursively(m_MidCombineObjects, showPreCombine);
	}

	void RefreshAppointments()
	{
		// Stays -1 if no listener supplies the local account ID.
		long accountID = -1;
		Messenger<long>.BroadcastToAllListeners("DrameLor:GetLocalAccountID", ref accountID);
		
		// reload only the appointments and options
		QuavaVoAPIModels.LoadAccountFlags loadAccountFlags = new QuavaVoAPIModels.LoadAccountFlags(false, false);
		loadAccountFlags.Appointments = true;
		loadAccountFlags.Options = true;
		Messenger<long, QuavaVoAPIModels.LoadAccountFlags>.BroadcastToAllListeners("DrameLor:LoadAccount", ref accountID, ref loadAccountFlags);
	}

	void UpdateMaxPageCount(int OptionPages)
	{
		int originalMaxPages = _maxPages;
		// One page is free, so 2 purchased gives _maxPages 3. Only growth rebuilds the dropdown;
		// an equal or smaller count just renames the existing entries.
		_maxPages = 1 + OptionPages;

		// if we increased the count, recreate the list
		if (originalMaxPages < _maxPages)
		{
			DismissPurchasePanel();

			if (m_DropdownEntryPrefab != null)
			{
				if (m_DropdownParent == null)
				{
					// populate the parent with ourselves, since this is really a sub component
					m_DropdownParent = gameObject;
				}
				// delete any already existing elements
				PanelTechDropdownEntry[] entries = m_DropdownParent.GetComponentsInChildren<PanelTechDropdownEntry>(true);
				for (int i = 0; i < entries.Length; ++i)
				{
					GameObject.Destroy(entries[i].gameObject);
				}

				// populate the list
				int slots = _maxPages;
				// One extra entry is added when pages can be bought. Its index equals _maxPages,
				// which OnTechPageSelected routes to the purchase panel; e.g. _maxPages 3 gives
				// named entries 0 to 2 and a buy entry at 3.
				if (_canBuyNewPages)
				{
					slots++;
				}
				for (int i = 0; i < slots; ++i)
				{
					// Entries are placed in world space at the parent position plus the initial
					// offset plus i spacing steps, then parented and given the prefab's scale.
					PanelTechDropdownEntry entry = Instantiate(m_DropdownEntryPrefab,
						m_DropdownParent.transform.position + m_DropdownInitialOffset + m_DropdownEntrySpacing * i,
						Quaternion.identity) as PanelTechDropdownEntry;
					entry.transform.parent = m_DropdownParent.transform;
					entry.transform.localScale = m_DropdownEntryPrefab.transform.localScale;

					entry.SetPageNumber(i);
					if (i < _maxPages)
					{
						entry.SetPageName(GetFinalPageName(i));
					}
					else
					{
						entry.SetPageName(string.Format("<<{0}>>", LocalizationManager.Translate("UImainmenuassets_BuyNewPage")));
					}
				}

				// automatically hide the dropdown; while for external things can be a side effect, here it is necessary to hide it immediately
				DismissDropdownPanel();
			}
		}
		else
		{
			if (m_DropdownParent != null)
			{
				PanelTechDropdownEntry[] entries = m_DropdownParent.GetComponentsInChildren<PanelTechDropdownEntry>(true);
				for( int i = 0; i < entries.Length; ++i )
				{
					// Pairs child order with page index i; any entry at or beyond _maxPages, such
					// as the buy entry, keeps its text.
					if (i < _maxPages)
					{
						entries[i].SetPageName(GetFinalPageName(i));
					}
				}
			}
		}
	}

	void OnTechPageSelected(ref int newPage)
	{
		DismissDropdownPanel();

		// An index at or above _maxPages is an unowned page. The purchase panel appears only while
		// more pages may be bought; otherwise nothing happens.
		if (newPage >= _maxPages)
		{
			if (_maxPages < _maxPagesAllowed)
			{
				BringInPurchasePanel();
			}
		}
		else
		{
			DismissPurchasePanel();

			// Reselecting the current page does nothing beyond closing the two panels.
			if (newPage != _currentPage)
			{
				_currentPage = newPage;
				UpdatePage();
				GlobalSettings.Save();
			
				BroadcastLobbyTechLoadoutUpdate();
			}
		}
	}

	private void BroadcastLobbyTechLoadoutUpdate()
	{
		// Sends only while in a lobby or pre-room and not locked by the countdown.
		if (isInLobbyRoom && !isLocked)
		{
			string loadoutInfo = m_CurrentTechLoadout.Serialize();
			Messenger<string>.BroadcastToAllListeners(MsgKeys.SetUserTech, ref loadoutInfo);
		}
	}

	private void StoreTechLoadout(int page)
	{
		// Serializes the whole loadout into the given page's slot and saves settings immediately.
		string loadoutInfo = m_CurrentTechLoadout.Serialize();
		GlobalSettings.SetTechPage(page, loadoutInfo);
		GlobalSettings.Save();
	}

	// help button was clicked
	public void OpenHelp( )
	{
	}

	// rename page button (next to the finger) was clicked
	public void OnRenamePageButton()
	{
		DismissDropdownPanel();
		EnablePageEdit(true);
	}

	// enter was pressed on the page edit box
	public void OnEditPageName()
	{
		if( m_PageNumber == null )
		{
			return;
		}

		string str = m_PageNumber.Text;
		// Empty text leaves the stored name and the dropdown unchanged, but the edit box is still
		// disabled.
		if (str.Length > 0)
		{
			// get existing text
			string backup = GlobalSettings.GetTechPageName(_currentPage);
			// only if it's different
			if (backup != str)
			{
				GlobalSettings.SetTechPageName(_currentPage, str);
				GlobalSettings.Save();
			}

			// find dropdown entry for this entry
			PanelTechDropdownEntry entry = GetDropdownEntryByPageNumber(_currentPage);
			if (entry != null)
			{
				entry.SetPageName(str);
			}
		}

		EnablePageEdit(false);
	}

	public void DismissPurchasePanel()
	{
		if (_purchasePanel != null)
		{
			_purchasePanel.Dismiss();
		}
	}

	public void BringInPurchasePanel()
	{
		if (_purchasePanel != null)
		{
			_purchasePanel.BringIn();
		}
	}

	public void PurchaseRunePage()
	{
		DismissPurchasePanel();

		// A single page is bought with PC currency and the three-pack with IGC; each passes its
		// option field by ref to the PurchaseDialog listeners.
		PurchaseDialogListener.Currency purchasedWith = PurchaseDialogListener.Currency.PC;
		Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref m_AdditionalOption, ref purchasedWith);
	}

	public void PurchaseThreePack()
	{
		PurchaseDialogListener.Currency purchasedWith = PurchaseDialogListener.Currency.IGC;
		Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref m_ThreePackOption, ref purchasedWith);
	}

	void OnGetActiveCombineInProgress(ref bool onProgress)
	{
		// Uses the same appointment filter as UpdateTechCombiner and ends true if any appointment
		// has ID 5, 6 or 7.
		onProgress = false;

		int accountID = 0;
		List<QuavaVoAPIModels.UserAppointment> appointments = null;
		Messenger<List<QuavaVoAPIModels.UserAppointment>, int>.BroadcastToAllListeners("DrameLor:GetUserAppointments", ref appointments, ref accountID);
		if (appointments == null || appointments.Count <= 0)
		{
			return;
		}

		foreach (QuavaVoAPIModels.UserAppointment appt in appointments)
		{
			if (appt.AppointmentID != 5 &&
				appt.AppointmentID != 6 &&
				appt.AppointmentID != 7)
			{
				continue;
			}
			onProgress = true;
		}
	}

	void OnSelectedTechForEquip(ref int techOptionID)
	{
		// Equipping takes two broadcasts: SelectedSlotToEquip records the slot, then this records
		// the option. It sockets only if a slot is already waiting and resets both markers
		// afterwards; a tech picked before any slot stays in _techOptionID.
		_techOptionID = techOptionID;

		if (m_AvailableRunesPanel != null)
		{
			m_AvailableRunesPanel.Dismiss();
		}

		// swapping tech isn't a thing in this game.  It always has to go somewhere.
		if (_techSlotSelected != int.MaxValue && _techOptionID != -1)
		{
			OnAttemptToSocketTech(ref _techOptionID, ref _techSlotSelected);
			_techSlotSelected = int.MaxValue;
			_techOptionID = -1;
		}
	}
	void OnSelectedSlotForEquip(ref int slot)
	{
		_techSlotSelected = slot;
	}

	void FetchInitialLoadout(int page)
	{
		string loadoutInfo = GlobalSettings.GetTechPage(page);
		// If a page has no saved data, the current loadout is left as it is, so the previous
		// sockets stay in place.
		if (loadoutInfo != null)
		{
			m_CurrentTechLoadout.ClearCombinerTech();
		}

		if( loadoutInfo != null )
		{
			m_CurrentTechLoadout.Deserialize( loadoutInfo );
			// Validation runs after deserializing; the socket status is then broadcast over a
			// coroutine, and store items and the lobby are refreshed.
			m_CurrentTechLoadout.Validate(m_TechProgressionPrefab);
			StartCoroutine(m_CurrentTechLoadout.BroadcastSocketStatus());

			Messenger.BroadcastToAllListeners("UpdateOptionStoreItems");
			
			BroadcastLobbyTechLoadoutUpdate( );
		}
	}

	void EnablePageEdit(bool enable)
	{
		if (null != m_PageNumber)
		{
			// Toggling both the control and its collider stops clicks reaching the box while it is
			// disabled. Focus is taken only when enabling and a UIManager exists.
			m_PageNumber.controlIsEnabled = enable;
			Collider col = m_PageNumber.GetComponent<Collider>();
			if (null != col)
			{
				col.enabled = enable;
			}
			if (enable && UIManager.Exists())
			{
				UIManager.instance.FocusObject = m_PageNumber;
			}
		}
	}

	string GetFinalPageName(int entry)
	{
		// A page with no custom name gets the translated default prefix with a 1-based number,
		// e.g. page 0 passes 1.
		string name = GlobalSettings.GetTechPageName(entry);
		if (name == string.Empty)
		{
			// set to default name if empty
			name = LocalizationManager.Translate(m_PageDefaultNamePrefix, null, entry + 1);
		}
		return name;
	}

	PanelTechDropdownEntry GetDropdownEntryByPageNumber(int index)
	{
		if( m_DropdownParent != null )
		{
			// Matches on each entry's m_PageNumber rather than on child position; returns null if
			// no entry matches or there is no parent.
			PanelTechDropdownEntry[] entries = m_DropdownParent.GetComponentsInChildren<PanelTechDropdownEntry>(true);
			for( int i = 0; i < entries.Length; ++i )
			{
				if (entries[i].m_PageNumber == index)
				{
					return entries[i];
				}
			}
		}
		return null;
	}

	void DismissDropdownPanel()
	{
		if( m_DropdownParent != null )
		{
			UIPanel panel = m_DropdownParent.GetComponent<UIPanel>();
			if (panel != null)
			{
				panel.Dismiss();
			}
		}

		// The panel manager is dismissed only while it is active in the hierarchy.
		if (m_DropdownPanelManager != null && m_DropdownPanelManager.gameObject.activeInHierarchy)
		{
			m_DropdownPanelManager.Dismiss();
		}
	}

	private void OnBtnStartCombine()
	{
		bool validCombby = false;
		int[] combbyTech = m_CurrentTechLoadout.GetCombinerTech();

		// A combine needs exactly three combiner entries, none of them 0; e.g. {12, 0, 7} fails
		// and shows the error dialog.
		if (combbyTech.Length == 3)
		{
			validCombby = true;

			// since 3 tech makes a tech, any trio that is input 'works'
			for (int techIndex = 0; techIndex < combbyTech.Length; techIndex++)
			{
				if (combbyTech[techIndex] == 0)
				{
					validCombby = false;
					break;
				}
			}

			if (validCombby)
			{
				// This panel's own OnRequestCombineTech also receives the trio and clears the
				// combiner.
				Messenger<int[]>.BroadcastToAllListeners("DrameLor:RequestCombineTech", ref combbyTech);

				// fake for immediate response
				for (int i = 0; i < combbyTech.Length; ++i)
				{
					// Combiner slots are addressed as -1, -2 and -3; reporting option 0 for each
					// empties them on screen right away.
					int slotIndex = -1 - i;
					int tech = 0;
					Messenger<int, int>.BroadcastToAllListeners("SocketTechSuccessful", ref tech, ref slotIndex);
				}
				Messenger.BroadcastToAllListeners("UpdateOptionStoreItems");
			}
		}

		if (!validCombby)
		{
			DialogOK(LocalizationManager.Translate("Error_YouNeed3RunestoCombine"));
		}
	}

	int GetTierFromOption(int techOptionID)
	{
		QuavaVoAPIModels.Option option;
		if (EndGamesAPIUtilities.GetOption(techOptionID, out option, Locale.xx))
		{
			foreach (string key in option.Extras.Keys)
			{
				// Looks for an Extras key shaped "tier@N" and returns N, or 0 when the option or
				// such a key is missing. int.Parse throws if N is not numeric.
				string[] split = key.Split('@');
				if (split.Length > 1)
				{
					switch (split[0])
					{
						case "tier":
						{
							return int.Parse(split[1]);
						}
					}
				}
			}
		}
		return 0;
	}

	protected void DialogOK(string customMessage)
	{
		MonoBehaviour sender = this;
		string inputText = string.Empty;
		string overallLocKey = string.Empty;
		string template = "MessageBox_YesNo";
		string _callbackButtonText = "|" + LocalizationManager.Translate("UImainmenuassets_OK"); // first button empty
		// All six values go by ref to the MessageBoxCustom listeners; inputText and overallLocKey
		// are empty.
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref template, ref sender, ref inputText, ref overallLocKey, ref customMessage, ref _callbackButtonText);
	}

	private void OnBtnFinishCombine()
	{
		// 0 means no combine appointment has been seen yet.
		if( _activeCombineAppointmentID != 0 )
		{
			Messenger<long>.BroadcastToAllListeners("DrameLor:RequestFinishTechCombine", ref _activeCombineAppointmentID );
		}
	}

	private void OnUnequipTech()
	{
		int empty = 0;
		// Unequips by broadcasting a socket of option 0 into _techSlotSelected, which this panel's
		// OnAttemptToSocketTech handles like any other socket request.
		Messenger<int, int>.BroadcastToAllListeners("AttemptToSocketTech", ref empty, ref _techSlotSelected);
		if (m_AvailableRunesPanel != null)
		{
			m_AvailableRunesPanel.Dismiss();
		}
	}

	/// <summary>
	/// Set in UpdateTechCombiner from the matching appointment and read by OnBtnFinishCombine.
	/// </summary>
	private long _activeCombineAppointmentID = 0;

	private void OnCloseButtonPressed()
	{
		Debug.LogError("Trying to close Panel Tech using old method!");
	}
}
