/*
 * Drives the main menu scene in Unity. Each Menu enum value indexes a PanelEntry whose panel is
 * created from a prefab the first time it is asked for. Messenger events registered in OnEnable
 * are routed to handlers that show, hide or feed those panels. OnDisplayMenu is the central
 * dispatcher: it dismisses the mission dialog, toggles map controls, runs the per-menu routine,
 * then records the panel either as the single open main panel or on the popup stack, which
 * HideMenu and ShowMainMenu later unwind. Questions to other systems go out as broadcasts with ref
 * arguments that listeners fill in, and static fields carry tutorial, level and first-visit state
 * across instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuavaVo.Localization;
using static QuavaVoAPIModels;
using UnityEngine;

public class MainMenuManager : MonoBehaviour
{
	/// <summary>
	/// One Inspector-configured slot of m_UIPanels. A slot can hold a panel already in the scene or
	/// a prefab to be created on demand. The Type value decides how OnDisplayMenu tracks the panel
	/// once it is shown.
	/// </summary>
	[Serializable]
	public class PanelEntry
	{
		/// <summary>
		/// MAIN_PANEL entries replace m_OpenedMainPanel, dismissing the previous one. POPUP
		/// entries, the default, are pushed onto m_OpenedPopups.
		/// </summary>
		public enum Type
		{
			MAIN_PANEL,
			POPUP
		}
		
		/// <summary>
		/// Matched by PanelIndexByName along with the scene and prefab object names, so a message
		/// box ID can resolve to this slot by label alone.
		/// </summary>
		public string label;
		[SerializeField]
		public UIPanel scenePanel = null;
		public UIPanel prefabPanel = null;	// This is what should be getting instantiated
		public Transform parentInScene = null;
		/// <summary>
		/// Reading this property can create an object. When only scenePanel is null and prefabPanel
		/// is set, the prefab is instantiated, optionally parented, and cached in scenePanel, so
		/// later reads return that same instance. With both null it returns null. Code that only
		/// wants to test for existence reads the scenePanel field instead, as SpecificPanel does
		/// when allocateIfEmpty is false.
		/// </summary>
		public UIPanel ScenePanel
		{
			get
			{
				if (null == scenePanel && null != prefabPanel)
				{
					scenePanel = (UIPanel)Instantiate(prefabPanel);
					if (null != parentInScene)
					{
						// Assigning transform.parent keeps the instance's world position rather
						// than its local offset.
						scenePanel.transform.parent = parentInScene;
					}
				}
				return scenePanel;
			}
			set { scenePanel = value; }
		}
		public Type type = Type.POPUP; 
	}

	// REMEMBER TO UPDATE ToArray() if adding another tab!
	[Serializable]
	public class MenuTabPointers
	{
		public UIPanelTab m_PlayMenuTab;
		public UIPanelTab m_TechMenuTab;
		public UIPanelTab m_LordMenuTab;
		public UIPanelTab m_ShopMenuTab;
		public UIPanelTab m_DailyMenuTab;
		public UIPanelTab m_ForgeMenuTab;
		public UIPanelTab m_StatsMenuTab;
		public UIPanelTab m_InboxMenuTab;
		public UIPanelTab m_TeamMenuTab;
		public UIPanelTab m_ChatMenuTab;

		/// <summary>
		/// Builds a fresh ten-element array in declaration order, with null for any tab not
		/// assigned in the Inspector. Awake caches it once, and SetTabActive and ClearTabs act only
		/// on the tabs listed here, skipping the null slots.
		/// </summary>
		public UIPanelTab[] ToArray()
		{
			return new UIPanelTab[]{ m_PlayMenuTab, m_TechMenuTab, m_LordMenuTab, m_ShopMenuTab, m_DailyMenuTab, m_ForgeMenuTab, m_StatsMenuTab, m_InboxMenuTab, m_TeamMenuTab, m_ChatMenuTab };
		}
	}
	public MenuTabPointers m_MenuTabs = new MenuTabPointers();

	/// <summary>
	/// These three fields are refreshed by UpdateTextFields, which skips any of them left null.
	/// </summary>
	public SpriteText m_PlayerNameField = null;
	public SpriteText m_CurrentBangField = null;
	public SpriteText m_FirstWinField = null;

	/// <summary>
	/// Tabbed menus are shown through this manager with BACKWARD direction, while popups call
	/// BringIn on their own panel. When it is null, ShowGenericMenu falls back to bringing the
	/// panel in directly.
	/// </summary>
	public UIPanelManager m_PanelManagerMainMenu = null;
	/// <summary>
	/// Shown by Start only on the first visit of the session; Menu.None skips it.
	/// </summary>
	public MainMenuManager.Menu m_InitialMenu = MainMenuManager.Menu.None;
	/// <summary>
	/// Shown by Start on every later arrival at this scene, when m_FirstTimeThisSession is already
	/// false.
	/// </summary>
	public MainMenuManager.Menu m_ReturnFromGameMenu;
	public GameObject m_OptionsButton = null;
	/// <summary>
	/// Taken from the same GameObject in Awake and read by CheckActiveMenu to see whether any panel
	/// is current.
	/// </summary>
	protected UIPanelManager m_PanelManager = null;
	protected bool m_QueueReturnFromMatch = false;
	protected bool m_ShowMasteryOfferAtLevelUp = false;
	/// <summary>
	/// Passed to the popup director as newRotationOffer. Start clears it on return visits, and on
	/// first visits whenever no controls change was shown.
	/// </summary>
	protected bool m_AllowNewRotationOffer = true;

	/// <summary>
	/// Set true in OnUserRecordLoaded right after daily-game availability has been computed for the
	/// director parameters.
	/// </summary>
	protected bool m_CheckedDailyGame = false;

	/// <summary>
	/// OnDisplayMenu pushes each POPUP panel once (it checks Contains first). HideMenu pops only
	/// the top panel, and ShowMainMenu pops and dismisses all of them.
	/// </summary>
	public Stack<UIPanel> m_OpenedPopups = new Stack<UIPanel>();
	/// <summary>
	/// Indexed by (int)Menu. Because the field is serialized, the Inspector's array replaces this
	/// initial size, so every lookup checks the index against Length and treats a short array as a
	/// missing entry.
	/// </summary>
	public PanelEntry[] m_UIPanels = new PanelEntry[Enum.GetValues(typeof(Menu)).Length];

	/// <summary>
	/// Cached from m_MenuTabs.ToArray() in Awake; tab selection depends on Awake having run.
	/// </summary>
	protected UIPanelTab[] m_MenuTabArray = null;

	/// <summary>
	/// m_ShowingNews and m_ShowingInbox are set even when the panel lookup returns null.
	/// ShowSplashForNonPremium reads them to decide what to hide.
	/// </summary>
	protected bool m_ShowingInbox = false;
	protected bool m_ShowingNews = false;
	/// <summary>
	/// The one MAIN_PANEL currently shown. It is replaced in OnDisplayMenu, and cleared by HideMenu
	/// when no popup is open and by ShowMainMenu.
	/// </summary>
	protected UIPanel m_OpenedMainPanel = null;

	/// <summary>
	/// The menu OnBasicTutorialComplete displays; it defaults to Play.
	/// </summary>
	public Menu m_BasicTutorialCompleteMenu = Menu.Play;

	/// <summary>
	/// Returns null when the index lies past the array or the slot is empty. With allocateIfEmpty
	/// true it goes through ScenePanel and may instantiate the prefab; with false it returns only
	/// an existing scene panel. Many handlers below first call with false and, only when that is
	/// null, allocate and forward their message to the new panel. A panel that already exists
	/// therefore gets nothing from those handlers.
	/// </summary>
	public UIPanel SpecificPanel(Menu index, bool allocateIfEmpty = true)
	{
		UIPanel uiPanel = (((int)index >= m_UIPanels.Length || m_UIPanels[(int)index] == null) ? null : ((!allocateIfEmpty) ? m_UIPanels[(int)index].scenePanel : m_UIPanels[(int)index].ScenePanel));
		return uiPanel;
	}

	/// <summary>
	/// Stays true until the first OnUserRecordLoaded that obtains a record. Start uses it to choose
	/// between m_InitialMenu with startup popups and m_ReturnFromGameMenu.
	/// </summary>
	public static bool m_FirstTimeThisSession = true;
	/// <summary>
	/// -1 means no level is known yet. UpdateCommanderLevel reports a level-up only when this is
	/// above zero, so the first recorded level never counts as one.
	/// </summary>
	private static short m_LastLevel = -1;
	/// <summary>
	/// These two statics hold the tutorial states from the previous record load. The director
	/// receives them next to the current states; both start true, so the first load of a session
	/// reads as previously completed.
	/// </summary>
	public  static bool m_HadPlayedBasicTutorial = true;
	public  static bool m_HadPassedAdvTutorial = true;

	/// <summary>
	/// When true, OnApplicationPause re-runs the news and daily checks on resume.
	/// </summary>
	public  bool m_ShowMenusOnUnpause = false;
	/// <summary>
	/// The option ID handed to PanelDailyCalendar.CanClaimDaily when the daily setting is IF_NEW.
	/// </summary>
	public  int m_DailyRewardOptionID = 0;

	/// <summary>
	/// Stays null until OnUserRecordLoaded obtains a record from the "DrameLor:GetUserInfo"
	/// broadcast. Its nullness before that call marks the initial load.
	/// </summary>
	private QuavaVoAPIModels.UserRecord m_CurrentUserRecord = null;

	public int m_StartUpsellsAfterMission = 4555;
	/// <summary>
	/// ShowInboxMenu does nothing at all when the current platform appears here. A null array means
	/// no platform is excluded.
	/// </summary>
	public PlatformExtraInfo.Platform[] m_ExcludeInboxFor;
	/// <summary>
	/// A negative value means no prerequisite. Otherwise both the automatic news and the automatic
	/// daily popups wait until MissionManager reports this mission complete.
	/// </summary>
	public int m_NewsMissionPrereq = -1;
	/// <summary>
	/// How each startup popup is chosen: NEVER skips it, ALWAYS shows it, and IF_NEW uses a
	/// per-popup test (newest news ID changed, inbox not empty, daily claimable).
	/// </summary>
	public ShowAtStart m_ShowNewsAtStart = ShowAtStart.IF_NEW;
	public ShowAtStart m_ShowInboxAtStart = ShowAtStart.IF_NEW;
	public ShowAtStart m_ShowDailyAtStart = ShowAtStart.IF_NEW;

	/// <summary>
	/// Static and only ever set to true, in Start, when the current platform appears in
	/// m_SpecialOfferPlatforms. It is forwarded to the popup director as specialsAllowed.
	/// </summary>
	public static bool m_SpecialOffersAllowed = false;
	public PlatformExtraInfo.Platform[] m_SpecialOfferPlatforms;

	//---------------------------------------------------------------------------------------------
	public void Awake()
	{
		// Both lookups must be done before Start or any message handler runs, because
		// SetTabActive, ClearTabs and CheckActiveMenu read these fields without re-fetching them.
		m_PanelManager = GetComponent<UIPanelManager>();
		m_MenuTabArray = m_MenuTabs.ToArray();
	}

	//---------------------------------------------------------------------------------------------
	public void Start()
	{
		bool userLoaded = false;
		// Query broadcast: userLoaded stays false unless a listener writes true into the ref
		// argument; the same holds for awaitingRefresh below.
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref userLoaded);
		bool awaitingRefresh = false;
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsAwaitingSceneChangeRefresh", ref awaitingRefresh);
		// With a user already loaded and no pending refresh, OnUserRecordLoaded is deferred by
		// 0.001 seconds through Invoke instead of being called inline. Otherwise the text fields
		// are filled now from the record held, which is null on a fresh component, so they show
		// empty strings until a load event arrives.
		if ( userLoaded && !awaitingRefresh )
		{
//			This may or may not be needed, but god forbid some of these Messages start referencing user record before it is in a valid state if they do happen.
			Invoke("OnUserRecordLoaded", 0.001f);	// On load when there is no load information we are handling it in the tween callback for main menu panel
		}
		else
		{
			UpdateTextFields();
		}

		PlatformExtraInfo.Platform currentPlatform = PlatformExtraInfo.GetPlatform(true);
		// The first match sets the static flag and stops; no match leaves it at whatever value it
		// already held.
		foreach (PlatformExtraInfo.Platform platform in m_SpecialOfferPlatforms)
		{
			if (platform == currentPlatform)
			{
				m_SpecialOffersAllowed = true;
				break;
			}
		}

		// only show the intial menu the first time through
		if (!m_FirstTimeThisSession)
		{
			// Copied to a local because OnDisplayMenu takes its argument by ref, so the Inspector
			// field is left untouched.
			MainMenuManager.Menu ReturnFromGameMenu = m_ReturnFromGameMenu;
			OnDisplayMenu(ref ReturnFromGameMenu);

			m_QueueReturnFromMatch = true;
			m_ShowMasteryOfferAtLevelUp = true;
			m_AllowNewRotationOffer = false;
		}
		else
		{
			// CheckControlsChange returns false, so in practice bUpdatedControls is false and
			// m_AllowNewRotationOffer becomes false. That makes the branch below run the news,
			// inbox and daily checks rather than ShowControlsChange.
			bool bUpdatedControls = CheckControlsChange();
			if (!bUpdatedControls)
			{
				m_AllowNewRotationOffer = false;
			}

			m_ShowMasteryOfferAtLevelUp = false;

			if (m_InitialMenu != Menu.None)
			{
				// Passed by ref directly, unlike the return-visit branch.
				OnDisplayMenu(ref m_InitialMenu);
			}

			if (bUpdatedControls)
			{
				ShowControlsChange();
			}
			else if (!m_AllowNewRotationOffer)
			{
				// Order matters: news is requested first, then inbox, then daily. The news and
				// daily auto-display methods retry later whenever another menu state is active, so
				// they do not pile on top of each other.
				ShowNewsMenuIfNeeded();
				if (m_ShowInboxAtStart == ShowAtStart.ALWAYS)
				{
					ShowInboxMenu();
				}
				else if (m_ShowInboxAtStart == ShowAtStart.IF_NEW)
				{
					ShowInboxMenuIfNotEmpty();
				}

				ShowDailyMenuIfNeeded();
			}
		}

		Messenger.BroadcastToAllListeners("StartMusic");
		Steamworks.MenuLoaded();
	}

	/// <summary>
	/// Registers every message handler while enabled. Each AddListener has a RemoveListener in
	/// OnDisable with the same key, overload and handler, and the pairs must be kept in step when
	/// one is added. Three registrations (bundles, runes, avatar select) use the overload without
	/// gameObject, and their removals match.
	/// </summary>
	public void OnEnable()
	{
		// Both the refresh and the completed-load events funnel into OnUserRecordLoaded, which
		// tells the first load apart from later ones by whether a record was already held.
		Messenger.AddListener( gameObject, "DrameLor:UserInfoRefreshed", OnUserRecordLoaded);
		Messenger.AddListener( gameObject, "DrameLor:LoadUserInfoComplete", OnUserRecordLoaded);
		Messenger<bool>.AddListener( gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom );

		Messenger.AddListener(gameObject, "DismissAllMessageBoxes", OnDismissAllMessageBoxesHandler);

		// MsgKeys.DisplayMenu is the main external entry into OnDisplayMenu, and CreateMenu only
		// pre-creates a panel without showing it.
		Messenger<MainMenuManager.Menu>.AddListener( gameObject, MsgKeys.DisplayMenu, OnDisplayMenu );
		Messenger<MainMenuManager.Menu>.AddListener( gameObject, MsgKeys.CreateMenu, OnCreateMenu );
		Messenger.AddListener(gameObject, "DisplayEndorsementRequest", OnDisplayEndorsementRequest);
		Messenger.AddListener(gameObject, "DisplayIgcRequest", OnDisplayIgcRequest);
		Messenger.AddListener(gameObject, "DisplayFriendInvite", OnDisplayFriendInvite);
		Messenger<string>.AddListener(gameObject, "RequestFriendGift", OnRequestFriendGift);
		Messenger<string>.AddListener(gameObject, "RequestFriendEndorsement", OnRequestFriendEndorsement);
		// Inbox opening is reachable through two keys each, MsgKeys.OpenInbox and "InboxPressed";
		// closing likewise has two.
		Messenger.AddListener( gameObject, MsgKeys.OpenInbox, ShowInboxMenu );
		Messenger.AddListener( gameObject, MsgKeys.CloseInbox, HideInboxMenu );
		Messenger<int>.AddListener( gameObject, MsgKeys.OpenSendRequestMenu, OnOpenSendRequestMenu );

		Messenger.AddListener( gameObject, "OnLeaverShow", ShowLeaverMenu );
		Messenger<bool>.AddListener( gameObject, "OnLeaverHide", HideLeaverMenu );

		Messenger.AddListener(gameObject, "ShowComboPackSplash", ShowSplashForNonPremium);
		Messenger.AddListener(gameObject, "HideComboPackSplash", HideSplashForNonPremium);

		Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener( gameObject, QuavaVoAPIMsgKeys.PurchaseResponse, OnMadePurchase );
		Messenger.AddListener("ShowBundlesShopPage", ShowBundlesShopPage);
		Messenger.AddListener("ShowRunesPage", OnShowRunesPage);
		Messenger.AddListener("ShowAvatarSelect", OnShowAvatarSelect);
		Messenger<UserOptionUpdateList>.AddListener( gameObject, QuavaVoAPIMsgKeys.UserOptionsUpdated, OnOptionUpdate);

		Messenger<bool>.AddListener(gameObject, "IsDialogOpen", OnIsDialogOpen);
        Messenger<bool>.AddListener(gameObject, "IsMPSelectMenuOpen", OnIsMPSelectMenuOpen);
		Messenger<Menu, UIPanel>.AddListener(gameObject, "GetPanelFromMainMenu", OnGetPanelFromMainMenu);

		// Menu stuff
		Messenger.AddListener(gameObject, "LobbyReadyPressed", OnReady);
		Messenger.AddListener(gameObject, "LeaveGamePressed", OnLeaveGame);

		Messenger.AddListener(gameObject, "MPModeCancelPressed", SoloOrTeamBox_Cancel);
		Messenger.AddListener(gameObject, "MPModePVPConfirmed", SoloOrTeamBox_JoinPvp);
		Messenger.AddListener(gameObject, "MPModeCOOPConfirmed", ConfirmedTeamWithAICoop);
		Messenger.AddListener(gameObject, "MPModeCOOPTeamOnlyConfirmed", ConfirmedTeamOnlyCoop);
		Messenger.AddListener(gameObject, "CancelJoinGame", OnCancelJoinAGame);
		Messenger.AddListener(gameObject, "CancelPreRoom", OnCancelPreRoom);

		Messenger.AddListener(gameObject, "InboxPressed", ShowInboxMenu);
		Messenger.AddListener(gameObject, "CloseInboxPressed", HideInboxMenu);

		Messenger<int>.AddListener(gameObject, "BringInActPanel", OnBringInActPanel);
		Messenger<int>.AddListener(gameObject, "BringInActDetailsPanel", OnBringInActDetailsPanel);
        Messenger<int>.AddListener(gameObject, "BringInActIntroPanel", OnBringInActIntroPanel);
		Messenger<int, PanelShipThumbnail.Type>.AddListener( gameObject, "MouseOverShip", OnMouseOverShip );

		Messenger<int, int, long>.AddListener(gameObject, "ShowRewardReclaimConfirm", OnShowRewardReclaimConfirm);
		Messenger<int, int>.AddListener(gameObject, "ShowRewardReclaimResult", OnShowRewardReclaimResult);

		Messenger<long, bool, string, string, PlatformExtraInfo.Platform>.AddListener( gameObject, "OnShowChatOptions", OnShowChatOptionsMenu );

		Messenger<int, PurchaseDialogListener.Currency>.AddListener(gameObject, "PurchaseDialog", OnPurchaseDialog);

		Messenger<string, MonoBehaviour, string, string>.AddListener(gameObject, "MessageBox", OnMessageBox);
		Messenger<string, MonoBehaviour, string, string, string, string>.AddListener(gameObject, "MessageBoxCustom", OnMessageBoxCustom);

		Messenger.AddListener( gameObject, "SpecialsButtonPressed", OnSpecialsButtonPressed );

		Messenger<List<long>, UserRecord, int, int>.AddListener( gameObject, "ShowCollectUnclaimed", OnShowCollectUnclaimed);

		Messenger<int>.AddListener(gameObject, "LoadDragonBucksHalfOffOffer", OnLoadDragonBucksHalfOffOffer);

		Messenger<int, bool, int, MainMenuManager.Menu>.AddListener(gameObject, "DisplayMasteryOffer", OnDisplayMasteryOffer);
	}

	/// <summary>
	/// Mirror of OnEnable, so a disabled menu stops reacting to broadcasts and does not keep
	/// handlers registered.
	/// </summary>
	public void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", OnUserRecordLoaded);
		Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnUserRecordLoaded);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom );

		Messenger.RemoveListener(gameObject, "DismissAllMessageBoxes", OnDismissAllMessageBoxesHandler);

		Messenger<MainMenuManager.Menu>.RemoveListener(gameObject, MsgKeys.DisplayMenu, OnDisplayMenu );
		Messenger<MainMenuManager.Menu>.RemoveListener(gameObject, MsgKeys.CreateMenu, OnCreateMenu );
		Messenger.RemoveListener(gameObject, "DisplayEndorsementRequest", OnDisplayEndorsementRequest);
		Messenger.RemoveListener(gameObject, "DisplayIgcRequest", OnDisplayIgcRequest);
		Messenger.RemoveListener(gameObject, "DisplayFriendInvite", OnDisplayFriendInvite);
		Messenger<string>.RemoveListener(gameObject, "RequestFriendGift", OnRequestFriendGift);
		Messenger<string>.RemoveListener(gameObject, "RequestFriendEndorsement", OnRequestFriendEndorsement);
		Messenger.RemoveListener( gameObject, MsgKeys.OpenInbox, ShowInboxMenu );
		Messenger.RemoveListener( gameObject, MsgKeys.CloseInbox, HideInboxMenu );
		Messenger<int>.RemoveListener( gameObject, MsgKeys.OpenSendRequestMenu, OnOpenSendRequestMenu );

		Messenger.RemoveListener( gameObject, "OnLeaverShow", ShowLeaverMenu );
		Messenger<bool>.RemoveListener( gameObject, "OnLeaverHide", HideLeaverMenu );

		Messenger.RemoveListener(gameObject, "ShowComboPackSplash", ShowSplashForNonPremium);
		Messenger.RemoveListener(gameObject, "HideComboPackSplash", HideSplashForNonPremium);

		Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener( gameObject, QuavaVoAPIMsgKeys.PurchaseResponse, OnMadePurchase );
		Messenger.RemoveListener("ShowBundlesShopPage", ShowBundlesShopPage);
		Messenger.RemoveListener("ShowRunesPage", OnShowRunesPage);
		Messenger.RemoveListener("ShowAvatarSelect", OnShowAvatarSelect);
		Messenger<UserOptionUpdateList>.RemoveListener( gameObject, QuavaVoAPIMsgKeys.UserOptionsUpdated, OnOptionUpdate);

		Messenger<bool>.RemoveListener(gameObject, "IsDialogOpen", OnIsDialogOpen);
        Messenger<bool>.RemoveListener(gameObject, "IsMPSelectMenuOpen", OnIsMPSelectMenuOpen);
		Messenger<Menu, UIPanel>.RemoveListener(gameObject, "GetPanelFromMainMenu", OnGetPanelFromMainMenu);

		// Menu stuff
		Messenger.RemoveListener(gameObject, "LobbyReadyPressed", OnReady);
		Messenger.RemoveListener(gameObject, "LeaveGamePressed", OnLeaveGame);

		Messenger.RemoveListener(gameObject, "MPModeCancelPressed", SoloOrTeamBox_Cancel);
		Messenger.RemoveListener(gameObject, "MPModePVPConfirmed", SoloOrTeamBox_JoinPvp);
		Messenger.RemoveListener(gameObject, "MPModeCOOPConfirmed", ConfirmedTeamWithAICoop);
		Messenger.RemoveListener(gameObject, "MPModeCOOPTeamOnlyConfirmed", ConfirmedTeamOnlyCoop);
		Messenger.RemoveListener(gameObject, "CancelJoinGame", OnCancelJoinAGame);
		Messenger.RemoveListener(gameObject, "CancelPreRoom", OnCancelPreRoom);

		Messenger.RemoveListener(gameObject, "InboxPressed", ShowInboxMenu);
		Messenger.RemoveListener(gameObject, "CloseInboxPressed", HideInboxMenu);

		Messenger<int>.RemoveListener(gameObject, "BringInActPanel", OnBringInActPanel);
		Messenger<int>.RemoveListener(gameObject, "BringInActDetailsPanel", OnBringInActDetailsPanel);
        Messenger<int>.RemoveListener(gameObject, "BringInActIntroPanel", OnBringInActIntroPanel);
		Messenger<int, PanelShipThumbnail.Type>.RemoveListener( gameObject, "MouseOverShip", OnMouseOverShip );

		Messenger<int, int, long>.RemoveListener(gameObject, "ShowRewardReclaimConfirm", OnShowRewardReclaimConfirm);
		Messenger<int, int>.RemoveListener(gameObject, "ShowRewardReclaimResult", OnShowRewardReclaimResult);

		Messenger<long, bool, string, string, PlatformExtraInfo.Platform>.RemoveListener( gameObject, "OnShowChatOptions", OnShowChatOptionsMenu );

		Messenger<int, PurchaseDialogListener.Currency>.RemoveListener(gameObject, "PurchaseDialog", OnPurchaseDialog);

		Messenger<string, MonoBehaviour, string, string>.RemoveListener(gameObject, "MessageBox", OnMessageBox);
		Messenger<string, MonoBehaviour, string, string, string, string>.RemoveListener(gameObject, "MessageBoxCustom", OnMessageBoxCustom);

		Messenger.RemoveListener(gameObject, "SpecialsButtonPressed", OnSpecialsButtonPressed);

		Messenger<List<long>, UserRecord, int, int>.RemoveListener( gameObject, "ShowCollectUnclaimed", OnShowCollectUnclaimed);

		Messenger<int>.RemoveListener(gameObject, "LoadDragonBucksHalfOffOffer", OnLoadDragonBucksHalfOffOffer);

		Messenger<int, bool, int, MainMenuManager.Menu>.RemoveListener(gameObject, "DisplayMasteryOffer", OnDisplayMasteryOffer);
	}

	//---------------------------------------------------------------------------------------------
	void OnApplicationPause(bool paused)
	{
		// Runs only on resume (paused false) and only when the Inspector flag asks for it. The
		// inbox check is not repeated here.
		if (!paused && m_ShowMenusOnUnpause)
		{
			ShowNewsMenuIfNeeded();
			ShowDailyMenuIfNeeded();
		}
	}

	//---------------------------------------------------------------------------------------------
	void OnUserRecordLoaded()
	{
		// Captured before the broadcast overwrites the record: true only when no record was held
		// before this call.
		bool initialLoad = ( m_CurrentUserRecord == null );	// Initial load is when we don't have any current info
		// Listeners fill m_CurrentUserRecord through the ref argument. If none answers, the field
		// keeps its previous value, which may still be null.
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners( "DrameLor:GetUserInfo", ref m_CurrentUserRecord );
		if ( m_CurrentUserRecord == null )
		{
			Debug.LogWarning( "User record not found" );
		}
		// Runs even with a null record, so the name and currency fields are blanked rather than
		// left stale.
		UpdateTextFields();

		// Additional Post-Logon Steps:
		if ( m_CurrentUserRecord != null && initialLoad )
		{
			// Post-logon step, done once per component when the first record arrives. Each had*
			// value and m_FirstTimeThisSession are copied into parms before the statics are
			// overwritten further down, so the director sees both the previous and the current
			// tutorial state.
			PopupDirector.DirectorParameters parms = new PopupDirector.DirectorParameters();
			bool isBasicCompleted = PlayerHasPlayedBasicTutorial();
			bool isAdvCompleted = PlayerHasPassedAdvTutorial();
			bool isDailyAvailable = EndGamesAPIUtilities.CanUserPlayDailyMinigame( m_CurrentUserRecord );
			parms.firstTimeThisSession = MainMenuManager.m_FirstTimeThisSession;
			parms.hasPlayedBasicTutorial = isBasicCompleted;
			parms.hadPlayedBasicTutorial = MainMenuManager.m_HadPlayedBasicTutorial;
			parms.hasPassedAdvTutorial = isAdvCompleted;
			parms.hadPassedAdvTutorial = MainMenuManager.m_HadPassedAdvTutorial;
			parms.dailyOfferAvailable = isDailyAvailable;
			m_CheckedDailyGame = true;
			// Also stores the new level in m_LastLevel, so only the first load of this component
			// can report a level-up here.
			parms.leveledUp = UpdateCommanderLevel();
			parms.newRotationOffer = m_AllowNewRotationOffer;
			parms.specialsAllowed = MainMenuManager.m_SpecialOffersAllowed;
			
			parms.userRecord = m_CurrentUserRecord;
			
			MainMenuManager.m_HadPlayedBasicTutorial = isBasicCompleted;
			MainMenuManager.m_HadPassedAdvTutorial = isAdvCompleted;
			MainMenuManager.m_FirstTimeThisSession = false;

			// The popup director receives every flag at once and decides which popups to show on
			// return to the main menu.
			Messenger<PopupDirector.DirectorParameters>.BroadcastToAllListeners( "OnReturnToMainMenu", ref parms );
		}

		if ( m_CurrentUserRecord != null )
		{
			// Runs on every load with a record, not just the initial one.
			DisplayLevelPrefab.SetLastKnownPlayerLevel(m_CurrentUserRecord.Lvl);
		}
	}

	//---------------------------------------------------------------------------------------------
	private void BringInEndorsementRequestPanel()
	{
		// The same route a DisplayMenu message would take, so bookkeeping and mission tracking
		// still apply.
		MainMenuManager.Menu menu = MainMenuManager.Menu.RequestEndorsement;
		OnDisplayMenu( ref menu );
	}

	//---------------------------------------------------------------------------------------------
	private void RequestEndorsement()
	{
		// These four wrappers differ only in the Constants.Requests value handed to
		// OpenSendRequestMenu.
		OpenSendRequestMenu( (int)Constants.Requests.EndorsementRequest );
	}
	//---------------------------------------------------------------------------------------------
	private void RequestIgc()
	{
		OpenSendRequestMenu( (int)Constants.Requests.IgcRequest );
	}
	//---------------------------------------------------------------------------------------------
	private void RequestForgeElement()
	{
		OpenSendRequestMenu( (int)Constants.Requests.ForgeElementReqeust );
	}

	//---------------------------------------------------------------------------------------------
	private void RequestFriend()
	{
		OpenSendRequestMenu( (int)Constants.Requests.FriendInvite );
	}

	//---------------------------------------------------------------------------------------------
	private void OnDisplayEndorsementRequest()
	{
		RequestEndorsement();
	}

	//---------------------------------------------------------------------------------------------
	private void OnDisplayIgcRequest()
	{
		RequestIgc();
	}

	//---------------------------------------------------------------------------------------------
	private void OnDisplayFriendInvite()
	{
		// On the two platforms named in the check the invite goes through JavaScriptCommunicator;
		// every other platform uses the send-request panel.
		if (PlatformExtraInfo.IsPlatform(true, PlatformExtraInfo.Platform.VK, PlatformExtraInfo.Platform.KONGREGATE))
		{
			JavaScriptCommunicator.InviteFriends();
		}
		else
		{
			RequestFriend();
		}
	}

	//---------------------------------------------------------------------------------------------
	private void OnRequestFriendGift(ref string friendID)
	{
		// The menu is opened before the target is broadcast so the request panel can exist to
		// receive it. On platforms where OpenSendRequestMenu does nothing, the target broadcast
		// still goes out.
		OpenSendRequestMenu( (int)Constants.Requests.IgcGift ); // Used to be request platinum.
		Messenger<string>.BroadcastToAllListeners( "SetSendRequestTarget", ref friendID );		// Have your way with the request panel
	}

	//---------------------------------------------------------------------------------------------
	private void OnRequestFriendEndorsement(ref string friendID)
	{
		OpenSendRequestMenu( (int)Constants.Requests.EndorsementRequest );
		Messenger<string>.BroadcastToAllListeners( "SetSendRequestTarget", ref friendID );		// Have your way with the request panel
	}

	//---------------------------------------------------------------------------------------------
	private void OnOpenSendRequestMenu(ref int requestType)
	{
		OpenSendRequestMenu( requestType );
	}

	//---------------------------------------------------------------------------------------------
	private void OnPartyCreate(ref bool partyJoined, ref bool teamLeader)
	{
		// menu stays Menu.None for every combination of the two flags, so the broadcast asks
		// OnDisplayMenu for None, which runs HideMenu.
		MainMenuManager.Menu menu = MainMenuManager.Menu.None;
		if ( teamLeader && partyJoined )
		{
			menu = MainMenuManager.Menu.None;
		}
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners( MsgKeys.DisplayMenu, ref menu );
	}

	//---------------------------------------------------------------------------------------------
	private void OpenSendRequestMenu( int requestType )
	{
		// Does nothing on the standalone client or on the platform named in the check. Otherwise
		// the SendRequest menu is displayed through OnDisplayMenu, which creates its panel if
		// needed, and the request type is broadcast afterwards.
		if (!PlatformExtraInfo.IsStandaloneClient() && !PlatformExtraInfo.IsPlatform(true, PlatformExtraInfo.Platform.KONGREGATE))
		{
			// we have to set the request type before we bring the menu in so it will have text
			MainMenuManager.Menu menu = MainMenuManager.Menu.SendRequest;
			OnDisplayMenu( ref menu );
			Messenger<int>.BroadcastToAllListeners( "SetSendRequestType", ref requestType );		// Have your way with the request panel
		}
	}

	//---------------------------------------------------------------------------------------------
	private void OnReturningFromMatch()
	{
		OpenSendRequestMenu( (int)Constants.Requests.IgcGift ); // Used to be request platinum.
		// The record is passed by ref so the popup director works on the same record this manager
		// holds.
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners( "OnReturningFromMatch", ref m_CurrentUserRecord );	// Pop-up Director!
	}

	//---------------------------------------------------------------------------------------------
	private void OnDisplayMenu( ref MainMenuManager.Menu menu )
	{
		// RuneStore is diverted while DntOffline.Enabled: DntOffline.CompraRunaAleatoria runs and
		// the method returns, skipping panel bookkeeping and MissionManager.MenuVisit.
		if (menu == Menu.RuneStore && DntOffline.Enabled)
		{
			DntOffline.CompraRunaAleatoria();
			return;
		}

		PanelEntry panel = null;
		// Out-of-range or unconfigured menus leave panel null. The switch still runs, but no popup
		// or main-panel tracking happens.
		if ( (int)menu < m_UIPanels.Length && m_UIPanels[(int)menu] != null )
		{
			panel = m_UIPanels[(int)menu];
		}

		// Every menu change dismisses the mission dialog. OnDismissAllMessageBoxes ignores its
		// argument and calls HideMissionMenu.
		OnDismissAllMessageBoxes(panel);

		// Map controls are enabled only when the request is Menu.None and disabled for every other
		// menu.
		UpdateMapControls(menu);
		
		switch (menu)
		{
			case Menu.None:
				HideMenu();
				break;
			case Menu.Main:
				ShowMainMenu();
				break;
			case Menu.Play:
				ShowPlayMenu();
				break;
			case Menu.Multiplayer:
				ShowMultiplayerMenu();
				JoinGameBox_Multiplayer();
				break;
			case Menu.Singleplayer:
				JoinGameBox_SinglePlayer();
				break;
			case Menu.PvP:
				SoloOrTeamBox_JoinPvp();
				break;
			case Menu.Coop:
				SoloOrTeamBox_JoinCoop( NetworkLobbyBase.MatchTypes.COOP_WITH_AI );
				break;
			case Menu.TeamCoop:
				SoloOrTeamBox_JoinTeamOnly();
				break;
			case Menu.Options:
				ShowOptionsMenu();
				break;
			case Menu.Tech:
				ShowTechMenu();
				break;
			case Menu.CharacterSelect:
				ShowCharacterSelectMenu();
				break;
			case Menu.TutorialWelcome:
				JoinGameBox_Tutorial();
				break;
			case Menu.AdvTutorialWelcome:
				JoinGameBox_AdvTutorial();
				break;
			case Menu.BasicTutorialComplete:
				ShowBasicTutorialCompleteMenu();
				break;
			case Menu.Lord:
				ShowLordMenu();
				break;
			case Menu.Shop:
				ShowShopMenu();
				break;
			case Menu.Daily:
				ShowDailyMenu();
				break;
			case Menu.Forge:
				ShowForgeMenu();
				break;
			case Menu.News:
				ShowNewsMenu();
				break;
			case Menu.Inbox:
				ShowInboxMenu();
				break;
			case Menu.AdvTutorialComplete:
				ShowAdvTutorialCompleteMenu();
				break;
			case Menu.Team:
				ShowTeamMenu();
				break;
			case Menu.Chat:
				ShowChatMenu();
				break;
			case Menu.Adventure:
				ShowAdventureMenu();
				break;
			case Menu.Battle:
				ShowBattleMenu();
				break;
			case Menu.MissionDialog:
				ShowMissionsMenu();
				break;
			case Menu.LoadBasicTutorial:
				LoadTutorial();
				break;
			case Menu.LevelUp:
				OnLevelUp();
				break;
			case Menu.NonPremiumSaleSplash:
				OnShowComboPackOffer();
				break;
			case MainMenuManager.Menu.AvatarsMobile:
				OnShowAvatars();
				break;
			// CreateTeam has no routine of its own, but if its slot is configured the tracking
			// below still runs.
			case Menu.CreateTeam:
				break;
			// Menus without a case, such as Bundles from OpenShopMenu_Bundles, simply bring in
			// their slot's panel, creating it if necessary.
			default:

				if (panel != null)
				{
					UIPanel defaultPanel = panel.ScenePanel;
					if ( null != defaultPanel )
					{
						defaultPanel.BringIn();
					}
				}
				break;
		}

		// Tracking runs after the switch for any configured slot. It reads ScenePanel, so it can
		// instantiate a panel that the switch branch never showed. For example, if Shop's slot is
		// MAIN_PANEL and Lord is currently open, Lord's panel is dismissed and Shop's becomes
		// m_OpenedMainPanel.
		if (panel != null)
		{
			if (panel.type == PanelEntry.Type.MAIN_PANEL)
			{
				if (null != m_OpenedMainPanel && panel.ScenePanel != m_OpenedMainPanel)
				{
					m_OpenedMainPanel.Dismiss();
				}

				m_OpenedMainPanel = panel.ScenePanel;
			}
			else if (null != panel.ScenePanel && false == m_OpenedPopups.Contains(panel.ScenePanel))
			{
				// The Contains check keeps one panel from being stacked twice, so a single
				// HideMenu removes it.
				m_OpenedPopups.Push(panel.ScenePanel);
			}
		}

		// Every request that gets past the RuneStore diversion is reported, Menu.None included.
		MissionManager.MenuVisit(menu);
	}

	//-------------------------------------------------------------
	void OnLevelUp()
	{
		// Only a freshly created LevelUp panel receives "LevelUpdated"; an existing one is left as
		// it is.
		UIPanel panel = SpecificPanel(MainMenuManager.Menu.LevelUp, allocateIfEmpty: false);
		if (null == panel)
		{
			panel = SpecificPanel(MainMenuManager.Menu.LevelUp);
			if (null != panel)
			{
				Messenger.Broadcast(panel.gameObject, "LevelUpdated");
			}
		}
	}

	//-------------------------------------------------------------
	void OnShowComboPackOffer()
	{
		// A missing record counts as premium. The non-premium path therefore needs a loaded record
		// with PremiumUser false, and it sends the splash request to the NonPremiumSaleSplash
		// panel. Otherwise the beta-season request goes to the panel in the Menu.None slot, index
		// 0.
		bool isPremium = (null == m_CurrentUserRecord) || m_CurrentUserRecord.PremiumUser;
		
		string messageToSend = string.Empty;

		MainMenuManager.Menu menu = Menu.None;
		
		if (false == isPremium )
		{
			menu = Menu.NonPremiumSaleSplash;
			messageToSend = "RequestShowSplashForComboPack";
		}
		else
		{
			menu = Menu.None;
			messageToSend = "RequestShowBetaSeasonComboPack";
		}

		UIPanel panel = SpecificPanel(menu);
		if (null != panel)
		{
			Messenger.Broadcast(panel.gameObject, messageToSend);
		}
	}

	//-------------------------------------------------------------
	private void OnShowAvatars()
	{
		UIPanel panelAvatars = SpecificPanel(Menu.AvatarsMobile);
		
		// Needs both the avatars panel and m_PanelManagerMainMenu, although only the panel is
		// used. "ShowAvatars" is sent before BringIn so the panel has its content when it appears.
		if( null != panelAvatars && null != m_PanelManagerMainMenu)
		{
			string strAvatarsMethod = "ShowAvatars";
			Messenger.Broadcast( panelAvatars.gameObject, strAvatarsMethod );
			panelAvatars.BringIn();
		}
	}

	//-------------------------------------------------------------
	private void OnCreateMenu( ref MainMenuManager.Menu menu )
	{
		// Pre-creates the panel through the allocating lookup without showing it or touching the
		// tracking fields.
		SpecificPanel(menu);
	}

	//-------------------------------------------------------------
	private void Delayed_OnDisplayMenu(MainMenuManager.Menu menu)
	{
		// Stopping by name before starting ensures at most one delayed display is pending, and the
		// latest request wins. Stopping by name works because the coroutine is started through the
		// string overload.
		const string COROUTINE_NAME = "Delayed_OnDisplayMenu_Coroutine";
		StopCoroutine( COROUTINE_NAME );
		StartCoroutine( COROUTINE_NAME, menu );	// this will freeze if called from a panel's OnBringInComplete
	}

	//-------------------------------------------------------------
	private IEnumerator Delayed_OnDisplayMenu_Coroutine(MainMenuManager.Menu menu)
	{
		// Waiting one frame moves OnDisplayMenu out of the caller's current call chain.
		yield return null;
		OnDisplayMenu( ref menu );
	}


	//-------------------------------------------------------------
	private void HideMenu()
	{
		// Closes one layer: the top popup if the stack's top is non-null, otherwise the main
		// panel. A null top entry is left on the stack and the main panel is closed in its place.
		if ( m_OpenedPopups.Count > 0 && m_OpenedPopups.Peek() != null )
		{
			UIPanel panel = m_OpenedPopups.Pop();
			panel.Dismiss();
		}
		else if ( null != m_OpenedMainPanel )
		{
			m_OpenedMainPanel.Dismiss();
			m_OpenedMainPanel = null;
		}

		// We should also reset if we have any open prereq missions...
		BlurBackground(false);
		if (MissionManager.IsMissionComplete())
		{
			ShowMissionsMenu();
		}
	}

	//-------------------------------------------------------------
	private void ShowPlayMenu()
	{
		// Returns silently while in a lobby or queue. While in a party it shows the team menu
		// instead; that check comes between the lobby and queue checks.
		if ( IsInLobby() )
		{
			return;
		}
		if ( IsOnTeam() )
		{
			ShowTeamMenu();			// Add back to team menu
			return;
		}
		if ( IsInQueue() )
		{
			return;
		}

		// We're not connected to lobby at this point and we're at top level, so no reason to stick around
		Messenger.BroadcastToAllListeners( MsgKeys.RequestDisconnectFromLobby );

		// The PowerHeadsUp panel takes priority over Play, and only the Play branch selects the
		// Play tab. Both lookups allocate, so both panels may be instantiated even though only one
		// is shown. If the PowerHeadsUp slot has neither panel nor prefab, the lookup returns null
		// and Play is shown.
		if ( null != m_PanelManagerMainMenu )
		{
			m_PanelManagerMainMenu.Dismiss(UIPanelManager.MENU_DIRECTION.BACKWARD);
			UIPanel panelHeadsUp = SpecificPanel(Menu.PowerHeadsUp);
			UIPanel panelPlay = SpecificPanel(Menu.Play);
			if ( null != panelHeadsUp )
			{
				m_PanelManagerMainMenu.BringIn( panelHeadsUp, UIPanelManager.MENU_DIRECTION.BACKWARD );
			}
			else if ( null != panelPlay )
			{
				m_PanelManagerMainMenu.BringIn( panelPlay, UIPanelManager.MENU_DIRECTION.BACKWARD );
				SetTabActive( m_MenuTabs.m_PlayMenuTab, true );
			}
		}
	}

	//-------------------------------------------------------------
	private void PowerHeadsUp_Continue()
	{
		// Continues past the PowerHeadsUp panel: the current panel is dismissed, every tab is
		// cleared, then Play is brought in with its tab selected.
		if ( null != m_PanelManagerMainMenu )
		{
			m_PanelManagerMainMenu.Dismiss(UIPanelManager.MENU_DIRECTION.BACKWARD);
			ClearTabs();
			UIPanel panelPlay = SpecificPanel(Menu.Play);
			if ( null != panelPlay )
			{
				m_PanelManagerMainMenu.BringIn( panelPlay, UIPanelManager.MENU_DIRECTION.BACKWARD );
				SetTabActive( m_MenuTabs.m_PlayMenuTab, true );
			}
		}
	}

	//-------------------------------------------------------------
	private void PowerHeadsUp_Supercharge()
	{
		OpenShopMenu();
	}

	//-------------------------------------------------------------
	private void ShowMultiplayerMenu()
	{
		bool connectedToLobby = false;
		// Query broadcast; connectedToLobby stays false when nobody answers, which leads to the
		// error box.
		Messenger<bool>.BroadcastToAllListeners( MsgKeys.IsConnectedToLobby, ref connectedToLobby );
		if ( connectedToLobby )
		{
			UIPanel panelMultiplayer = SpecificPanel(Menu.Multiplayer);
			if ( null != m_PanelManagerMainMenu && null != panelMultiplayer )
			{
				m_PanelManagerMainMenu.BringIn( panelMultiplayer, UIPanelManager.MENU_DIRECTION.BACKWARD );
				SetTabActive( m_MenuTabs.m_PlayMenuTab, true );
			}
		}
		else
		{
			MonoBehaviour thisScript = this;
			string EmptyString = String.Empty;
			string boxType = "MessageBox_YesNo";
			string customMessage = LocalizationManager.Translate("Error_Thereisnoconnectionwiththeserverrightnow");
			// Button labels are joined with '|', as in the Yes|No boxes elsewhere. Here the first
			// label is empty, leaving only the OK label after the separator.
			string customButtonText = "|" + LocalizationManager.Translate("UImainmenuassets_OK");
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref boxType, ref thisScript, ref EmptyString, ref EmptyString, ref customMessage, ref customButtonText );
		}
	}

	//-------------------------------------------------------------
	private void ShowMainMenu()
	{
		// Unwinds to the bare main view: every tracked popup is popped and dismissed, then the
		// main panel is dismissed and forgotten.
		while (m_OpenedPopups.Count > 0)
		{
			UIPanel panel = m_OpenedPopups.Pop();
			panel.Dismiss();
		}
		
		if (null != m_OpenedMainPanel)
		{
			m_OpenedMainPanel.Dismiss();
			m_OpenedMainPanel = null;
		}
	}

	//-------------------------------------------------------------
	private void ShowOptionsMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Options);
		if ( null != panel)
		{
			panel.BringIn();
		}
	}

	//-------------------------------------------------------------
	private void ShowTechMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Tech);
		// The rune combiner auto-population is requested only when ShowGenericMenu reports that a
		// panel was actually brought in.
		if (ShowGenericMenu(panel, m_MenuTabs.m_TechMenuTab, true))
		{
			Messenger.BroadcastToAllListeners("AttemptAutoPopulateRuneCombiner");
		}
	}

	//-------------------------------------------------------------
	private void ShowCharacterSelectMenu()
	{
		UIPanel panel = SpecificPanel(Menu.CharacterSelect);
		// A null tab makes ShowGenericMenu bring the panel in directly rather than through the
		// main-menu panel manager.
		ShowGenericMenu(panel, null, true);
	}

	//-------------------------------------------------------------
	private void ShowTutorialWelcomeMenu()
	{
		UIPanel panel = SpecificPanel(Menu.TutorialWelcome);
		ShowGenericMenu(panel, null, true);
	}

	//-------------------------------------------------------------
	private void ShowBasicTutorialCompleteMenu()
	{
		UIPanel panel = SpecificPanel(Menu.BasicTutorialComplete);
		ShowGenericMenu(panel, null, true);
	}

	//-------------------------------------------------------------
	private void ShowLordMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Lord);
		ShowGenericMenu(panel, m_MenuTabs.m_LordMenuTab, true);
	}

	//-------------------------------------------------------------
	private void ShowShopMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Shop);
		ShowGenericMenu(panel, m_MenuTabs.m_ShopMenuTab, true);
	}

	//-------------------------------------------------------------
	private void ShowDailyMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Daily);
		ShowGenericMenu(panel, m_MenuTabs.m_DailyMenuTab, true);
	}

	//-------------------------------------------------------------
	private void ShowDailyMenuIfNeeded()
	{
		// NEVER falls through both branches and shows nothing.
		if (m_ShowDailyAtStart == ShowAtStart.ALWAYS)
		{
			ShowDailyMenuAuto();
		}
		else if (m_ShowDailyAtStart == ShowAtStart.IF_NEW)
		{
			if (PanelDailyCalendar.CanClaimDaily(m_DailyRewardOptionID))
			{
				ShowDailyMenuAuto();
			}
		}
	}

	//-------------------------------------------------------------
	private void ShowDailyMenuAuto()
	{
		// If another menu state is active, any pending retry is cancelled and a new one is
		// scheduled through Invoke. The method keeps retrying until the state reads None, and
		// there is never more than one pending call.
		MenuState menuState = MenuState.None;
		Messenger<MenuState>.BroadcastToAllListeners("GetMenuState", ref menuState);

		if (menuState != MenuState.None)
		{
			CancelInvoke("ShowDailyMenuAuto");
			Invoke("ShowDailyMenuAuto", 0f);
		}
		else
		{
			// Shares m_NewsMissionPrereq with the news popup, so one mission gates both automatic
			// popups.
			if (m_NewsMissionPrereq < 0 || MissionManager.IsMissionComplete(m_NewsMissionPrereq))
			{
				ShowDailyMenu();
			}
		}
	}

	//-------------------------------------------------------------
	private void ShowForgeMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Forge);
		ShowGenericMenu(panel, m_MenuTabs.m_ForgeMenuTab, true);
		// Broadcast even when the Forge panel could not be shown.
		Messenger.BroadcastToAllListeners( "ForgeMenuOpened" );
	}

	//-------------------------------------------------------------
	private void ShowNewsMenuIfNeeded()
	{
		// Offline mode never shows news automatically, whatever m_ShowNewsAtStart says.
		if (DntOffline.Enabled)
		{
			return;
		}

		if (m_ShowNewsAtStart == ShowAtStart.ALWAYS)
		{
			ShowNewsMenuAuto();
		}
		else if (m_ShowNewsAtStart == ShowAtStart.IF_NEW)
		{
			// All five arguments are locals because the broadcast passes each by ref. The server
			// answer comes back through OnNewsLoaded, which decides whether anything is new.
			int? intNull = 1;
			int? categoryOne = null;
			int intMOne = -1;
			
			string commandString = "unity_featured";
			QuavaVoAPIModels.ResponseDelegate responseMethod = OnNewsLoaded;
			
			Messenger<string, int?, int?, int, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:GetNewsByCategory", ref commandString, ref intNull, ref categoryOne, ref intMOne, ref responseMethod);
		}
	}

	//-------------------------------------------------------------
	private void ShowNewsMenuAuto()
	{
		MenuState menuState = MenuState.None;
		Messenger<MenuState>.BroadcastToAllListeners("GetMenuState", ref menuState);
		
		if (menuState != MenuState.None)
		{
			CancelInvoke("ShowNewsMenuAuto");
			Invoke("ShowNewsMenuAuto", 0f);
		}
		else
		{
			if (m_NewsMissionPrereq < 0 || MissionManager.IsMissionComplete(m_NewsMissionPrereq))
			{
				ShowNewsMenu();
			}
		}
	}

	//-------------------------------------------------------------
	private void ShowNewsMenu()
	{
		// Cancels any pending automatic retry so news does not appear a second time. The panel
		// used is the HomeScreen slot, which Menu.News also reaches through OnDisplayMenu.
		CancelInvoke("ShowNewsMenuAuto");
		
		UIPanel panel = SpecificPanel(Menu.HomeScreen);
		if ( null != panel)
		{
			panel.BringIn();
		}
		
		m_ShowingNews = true;
	}
	
	//-------------------------------------------------------------
	private void HideNewsMenu()
	{
		UIPanel panel = SpecificPanel(Menu.HomeScreen);
		if ( null != panel)
		{
			panel.Dismiss();
		}
		
		m_ShowingNews = false;
	}

	//-------------------------------------------------------------
	private void ShowInboxMenuIfNotEmpty()
	{
		// The inbox size arrives through the delegate: whoever handles "GetInboxSize" calls
		// InboxSizeCallback, which opens the inbox only for a positive size.
		PanelInbox.InboxSizeDelegate isize = InboxSizeCallback;
		Messenger<PanelInbox.InboxSizeDelegate>.BroadcastToAllListeners("GetInboxSize", ref isize);
	}
	//-------------------------------------------------------------
	private void InboxSizeCallback(int size)
	{
		if (size > 0)
		{
			ShowInboxMenu();
		}
	}

	//-------------------------------------------------------------
	private void ShowInboxMenu()
	{
		// The exclusion check comes before any state change, so on an excluded platform
		// m_ShowingInbox and the tab stay as they were.
		if (m_ExcludeInboxFor != null)
		{
			foreach (PlatformExtraInfo.Platform platform in m_ExcludeInboxFor)
			{
				if (platform == PlatformExtraInfo.GetPlatform(true))
				{
					return;
				}
			}
		}
		
		m_ShowingInbox = true;
		
		UIPanel panel = SpecificPanel(Menu.Inbox);
		if ( null != panel)
		{
			panel.BringIn();
		}
		
		if (null != m_MenuTabs.m_InboxMenuTab)
		{
			// The inbox tab's Value is set directly, not through SetTabActive, so other tabs keep
			// their state.
			m_MenuTabs.m_InboxMenuTab.Value = true;
		}
	}
	
	//-------------------------------------------------------------
	private void HideInboxMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Inbox);
		if ( null != panel)
		{
			panel.Dismiss();
		}

		if (null != m_MenuTabs.m_InboxMenuTab)
		{
			m_MenuTabs.m_InboxMenuTab.Value = false;
		}
		
		m_ShowingInbox = false;
	}

	//-------------------------------------------------------------
	private void ShowControlsChange()
	{
		// Uses the same retry-while-busy pattern as the news and daily popups. Once idle, the
		// controls message box receives this component and the names of the accept and cancel
		// methods below.
		MonoBehaviour thisScript = this;
		MenuState menuState = MenuState.None;
		Messenger<MenuState>.BroadcastToAllListeners("GetMenuState", ref menuState);
		
		if (menuState != MenuState.None)
		{
			CancelInvoke("ShowControlsChange");
			Invoke("ShowControlsChange", 0f);
		}
		else
		{
			string methodAccept = "OnControlsChangeNew";
			string methodCancel = "OnControlsChangeLegacy";
			string boxName = "MessageBox_Controls";
			Messenger<string, MonoBehaviour, string, string>.BroadcastToAllListeners("MessageBox", ref boxName, ref thisScript, ref methodAccept, ref methodCancel);
		}
	}

	//-------------------------------------------------------------
	private void OnControlsChangeNew()
	{
		// The accept choice of the controls box: click-to-move is turned on and saved before the
		// confirmation box is shown.
		GlobalSettings.SetClickToMove(true);
		GlobalSettings.Save();
		ShowMessageBox(string.Empty, string.Empty, "You can always change your controls from the options menu", LocalizationManager.Translate("UImainmenuassets_OK"));
	}

	//-------------------------------------------------------------
	private void OnControlsChangeLegacy()
	{
		// The cancel choice: click-to-move is turned off and saved, then the same confirmation is
		// shown.
		GlobalSettings.SetClickToMove(false);
		GlobalSettings.Save();
		ShowMessageBox(string.Empty, string.Empty, "You can always change your controls from the options menu", LocalizationManager.Translate("UImainmenuassets_OK"));
	}

	//-------------------------------------------------------------
	private void OnBringInActPanel(ref int act)
	{
		// Only a panel created by this call receives the act number; an existing Act panel gets
		// nothing from here. The details and intro handlers below follow the same pattern with
		// their own slots.
		MainMenuManager.Menu panelIndex = MainMenuManager.Menu.Act;
		UIPanel panel = SpecificPanel(panelIndex, allocateIfEmpty: false);
		if (null == panel)
		{
			panel = SpecificPanel(panelIndex);
			if (null != panel)
			{
				Messenger<int>.Broadcast( panel.gameObject, "BringInActPanel", ref act );
			}
		}
	}

	//-------------------------------------------------------------
	private void OnBringInActDetailsPanel(ref int act)
	{
		MainMenuManager.Menu panelIndex = MainMenuManager.Menu.ActDetails;
		UIPanel panel = SpecificPanel(panelIndex, allocateIfEmpty: false);
		if (null == panel)
		{
			panel = SpecificPanel(panelIndex);
			if (null != panel)
			{
				Messenger<int>.Broadcast( panel.gameObject, "BringInActDetailsPanel", ref act );
			}
		}
	}
	
    private void OnBringInActIntroPanel(ref int act)
    {
        MainMenuManager.Menu panelIndex = MainMenuManager.Menu.ActIntro;
        UIPanel panel = SpecificPanel(panelIndex, allocateIfEmpty: false);
        if (null == panel)
        {
            panel = SpecificPanel(panelIndex);
            if (null != panel)
            {
                Messenger<int>.Broadcast( panel.gameObject, "BringInActIntroPanel", ref act );
            }
        }
    }

	//-------------------------------------------------------------
	private void ShowAdvTutorialCompleteMenu()
	{
		UIPanel panel = SpecificPanel(Menu.AdvTutorialComplete);
		ShowGenericMenu(panel, null, true);
	}

	//-------------------------------------------------------------
	private void ShowTeamMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Team);
		ShowGenericMenu(panel, m_MenuTabs.m_TeamMenuTab, true);
	}

	//-------------------------------------------------------------
	private void ShowChatMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Chat);
		ShowGenericMenu(panel, m_MenuTabs.m_ChatMenuTab, true);
	}

	//-------------------------------------------------------------
	private void ShowAdventureMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Adventure);
		ShowGenericMenu(panel, null, true);
	}

	//-------------------------------------------------------------
	private void ShowBattleMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Battle);
		ShowGenericMenu(panel, null, true);
	}

	//-------------------------------------------------------------
	private void ShowMissionsMenu()
	{
		// Cancelling first means a direct call drops any pending retry. When busy, a single retry
		// is rescheduled; when idle, the dialog is brought in.
		CancelInvoke("ShowMissionsMenu");
		
		MenuState menuState = MenuState.None;
		Messenger<MenuState>.BroadcastToAllListeners("GetMenuState", ref menuState);

		if (menuState != MenuState.None)
		{
			Invoke("ShowMissionsMenu", 0f);
		}
		else
		{
			UIPanel panel = SpecificPanel(Menu.MissionDialog);

			if ( null != panel)
			{
				panel.BringIn();
			}
		}
	}

	//-------------------------------------------------------------
	private bool ShowGenericMenu(UIPanel menu, UIPanelTab tab, bool blurBackground)
	{
		// Two paths. With both a panel manager and a tab, the panel is brought in through the
		// manager, the tab is selected and the blur set. If the panel is null there, the manager's
		// current panel is dismissed instead. Without a manager or tab, a non-null panel is
		// brought in directly. The return value is true only when a panel was actually brought in.
		if ( null != m_PanelManagerMainMenu && null != tab )
		{
			if ( null != menu )
			{
				m_PanelManagerMainMenu.BringIn( menu, UIPanelManager.MENU_DIRECTION.BACKWARD );
				SetTabActive( tab, true );
				BlurBackground( blurBackground );
				return true;
			}
			m_PanelManagerMainMenu.Dismiss(UIPanelManager.MENU_DIRECTION.BACKWARD);
			SetTabActive( tab, false );
		}
		else if ( null != menu )
		{
			menu.BringIn();
			BlurBackground( blurBackground );
			return true;
		}
		return false;
	}
	//-------------------------------------------------------------
	private void SetTabActive(UIPanelTab tab, bool active)
	{
		if ( null == tab )
		{
			return;
		}
		// Selects one tab exclusively: every non-null tab gets panelShowingAtStart, defaultValue
		// and Value set to whether it is the given tab. Each property is written only when its
		// value differs.
		foreach ( UIPanelTab aTab in m_MenuTabArray )
		{
			if ( null == aTab )
			{
				continue;
			}

			bool valueAdjustment = ( aTab == tab );
			if ( aTab.panelShowingAtStart != valueAdjustment )
			{
				aTab.panelShowingAtStart = valueAdjustment;
			}
			if ( aTab.defaultValue != valueAdjustment )
			{
				aTab.defaultValue = valueAdjustment;
			}
			if ( aTab.Value != valueAdjustment )
			{
				aTab.Value = valueAdjustment;
			}
		}
	}
	//-------------------------------------------------------------
	private void ClearTabs()
	{
		// Turns all three flags off on every configured tab, so no tab appears selected.
		foreach ( UIPanelTab tab in m_MenuTabArray )
		{
			if ( null == tab )
			{
				continue;
			}

			if ( tab.panelShowingAtStart != false )
			{
				tab.panelShowingAtStart = false;
			}
			if ( tab.defaultValue != false )
			{
				tab.defaultValue = false;
			}
			if ( tab.Value != false )
			{
				tab.Value = false;
			}
		}
	}

	//-------------------------------------------------------------
	private bool IsOnTeam()
	{
		// These three queries default to false when no listener writes into the ref argument.
		bool isOnTeam = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInParty", ref isOnTeam);
		return isOnTeam;
	}
	//-------------------------------------------------------------
	private bool IsInLobby()
	{
		bool isInLobby = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);
		return isInLobby;
	}
	//-------------------------------------------------------------
	private bool IsInQueue()
	{
		bool isInQueue = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInQueue", ref isInQueue);
		return isInQueue;
	}

	//-------------------------------------------------------------
	// This is basically a wrapper, you know, just in case we ever change the structure of the player record
	// or want to start querying some remote resource
	private bool PlayerHasPlayedBasicTutorial()
	{
		// Either the basic-tutorial option or the Proven achievement counts as played. Before any
		// record is loaded this returns true through the default.
		return PlayerHasOption( (int)Constants.Options.BasicTutorialComplete, true ) || PlayerHasOption( (int)Constants.Achievements.Proven, true );
	}

	//-------------------------------------------------------------
	private bool PlayerHasPassedBasicTutorial()
	{
		return PlayerHasOption( (int)Constants.Achievements.Proven, true );
	}

	//-------------------------------------------------------------
	private bool PlayerHasPassedAdvTutorial()
	{
		return PlayerHasOption( (int)Constants.Achievements.Advanced, true );
	}

	//-------------------------------------------------------------
	private bool PlayerHasOption( int optionID, bool defaultIfNotLoaded )
	{
		// The option check goes through EndGamesAPIUtilities.GetHasOption, not the record's
		// fields; the record only has to be non-null. All three callers pass true, so every
		// tutorial reads as done until a record loads.
		if ( m_CurrentUserRecord != null )
		{
			return EndGamesAPIUtilities.GetHasOption( optionID );
		}
		return defaultIfNotLoaded;
	}

	//-------------------------------------------------------------
	void OnDismissAllMessageBoxesHandler()
	{
		// Adapts the argument-less "DismissAllMessageBoxes" message to the method below, whose
		// parameter is optional.
		OnDismissAllMessageBoxes();
	}

	//-------------------------------------------------------------
	void OnDismissAllMessageBoxes(MainMenuManager.PanelEntry panelToOpen = null)
	{
		HideMissionMenu();
	}

	//-------------------------------------------------------------
	private void UpdateMapControls(MainMenuManager.Menu menu)
	{
		// Map input is allowed only with no menu requested.
		bool mapControlsEnabled = (menu == MainMenuManager.Menu.None);

		Messenger<bool>.BroadcastToAllListeners("MapControlsEnabled", ref mapControlsEnabled);
	}

	//-------------------------------------------------------------
	// Play
	private void OnTechMenu()
	{
		MainMenuManager.Menu menu = MainMenuManager.Menu.Tech;
		OnDisplayMenu( ref menu );
	}

	//-------------------------------------------------------------
	private void OnJoinAGame()
	{
		MainMenuManager.Menu menu = MainMenuManager.Menu.Play;
		OnDisplayMenu( ref menu );
	}

	//-------------------------------------------------------------
	private void SelectFavoritesInPVPMenu()
	{
		// -1 means no favorite. Each favorite ID is converted to a lobby index through a query
		// broadcast, and the index stays -1 if nobody converts it. The ship is set before the
		// weapon.
		int nFavoriteWeaponID = -1;
		int nFavoriteDragonID = -1;
		Messenger<int, int>.BroadcastToAllListeners("DrameLor:GetFavoriteOptions", ref nFavoriteWeaponID, ref nFavoriteDragonID);
		if ( nFavoriteDragonID != -1 )
		{
			int nFavoriteDragonIndex = -1;
			Messenger<int, int>.BroadcastToAllListeners( MsgKeys.GetShipIndexFromID, ref nFavoriteDragonID, ref nFavoriteDragonIndex );
			Messenger<int>.BroadcastToAllListeners("SetLobbyShipType", ref nFavoriteDragonIndex);
		}

		if ( nFavoriteWeaponID != -1 )
		{
			int nFavoriteWeaponIndex = -1;
			Messenger<int, int>.BroadcastToAllListeners( MsgKeys.GetWeaponIndexFromID, ref nFavoriteWeaponID, ref nFavoriteWeaponIndex );
			Messenger<int>.BroadcastToAllListeners("SetLobbyWeaponType", ref nFavoriteWeaponIndex);
		}
	}

	//-------------------------------------------------------------
	private void OnJoinedLobbyRoom( ref bool Joined )
	{
		// On joining, the three lobby panels are brought in. On leaving, tutorial mode and the
		// adventure map globals are cleared, the blur removed, and Main is scheduled one frame
		// later through Delayed_OnDisplayMenu.
		if ( Joined )
		{
			// disable/enable menus
			UIPanel innerPanel = SpecificPanel(Menu.LobbyTeamFriendly);
			if ( innerPanel != null )
			{
				innerPanel.BringIn();
			}
			innerPanel = SpecificPanel(Menu.LobbyTeamEnemy);
			if ( innerPanel != null )
			{
				innerPanel.BringIn();
			}
			innerPanel = SpecificPanel(Menu.LobbyClock);
			if ( innerPanel != null )
			{
				innerPanel.BringIn();
			}
		}
		else
		{
			TutorialManager.SetTutorialActive(false, TutorialManager.Type.NOT_SET);
			GlobalSettings.sAdventureMapName = string.Empty;
			GlobalSettings.sSubMapName = string.Empty;
			GlobalSettings.sAdventureRequiredOptions = null;
			BlurBackground(false);
			Delayed_OnDisplayMenu(Menu.Main);
		}

		// TEMPORARY SHIM
		if ( null != m_OptionsButton )
		{
			// Called with the Joined flag, so the options button's visibility follows the lobby
			// state in both directions.
			Utilities.HideAllRecursively( m_OptionsButton, Joined );
		}
	}
	
	//-------------------------------------------------------------
	private void JoinGameBox_Battle()
	{
		MainMenuManager.Menu menu = MainMenuManager.Menu.Battle;
		OnDisplayMenu( ref menu );
	}

	//-------------------------------------------------------------
	private void JoinGameBox_Multiplayer()
	{	// Invoke this so that the menu gets built up once before recording favorites
		// The one-second delay lets the multiplayer menu build before the favorites are pushed
		// into it.
		Invoke("SelectFavoritesInPVPMenu", 1.0f);
	}

	//-------------------------------------------------------------
	public void JoinGameBox_SinglePlayer()
	{
		// In a party, a Yes/No box asks first, and its accept method
		// JoinGameBox_SinglePlayer_NoParty leaves the party before queuing. Without a party,
		// tutorial mode is cleared and the offline queue is joined at once.
		bool isInParty = false;
		Messenger<bool>.BroadcastToAllListeners( "GetIsInParty", ref isInParty );
		if ( isInParty )
		{
			MonoBehaviour thisScript = this;
			string methodAccept = "JoinGameBox_SinglePlayer_NoParty";
			string EmptyString = String.Empty;
			string boxType = "MessageBox_YesNo";
			string customMessage = LocalizationManager.Translate("Error_IfyoujoinSinglePlayermode");
			string customButtonText = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes"), LocalizationManager.Translate("UImainmenuassets_No"));
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref boxType, ref thisScript, ref methodAccept, ref EmptyString, ref customMessage, ref customButtonText );
		}
		else
		{
			TutorialManager.SetTutorialActive(false, TutorialManager.Type.NOT_SET);
			Messenger.BroadcastToAllListeners( MsgKeys.RequestJoinOfflineQueue );
		}		
	}
	//-------------------------------------------------------------
	private void JoinGameBox_Adventure()
	{
		// t becomes true if any ship option is unlocked, t2 if any weapon is. With t true the
		// missing piece is a weapon; with both false both are missing; with only t2 true a dragon
		// is missing. Each case names its own accept method and message. The box has a single Shop
		// label with no separator.
		bool t = false;
		bool t2 = false;
		String optionType = "ship";
		Dictionary<int, QuavaVoAPIModels.Option> options = null;
		Messenger<String, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref optionType, ref options);
		foreach(QuavaVoAPIModels.Option opt in options.Values)
		{
			if (opt.UserValues != null && opt.UserValues.Unlocked)
			{
				t = true;
				break;
			}			
		}

		optionType = "weapon";
		options = null;
		Messenger<String, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref optionType, ref options);
		foreach(QuavaVoAPIModels.Option opt in options.Values)
		{
			if (opt.UserValues != null && opt.UserValues.Unlocked)
			{
				t2 = true;
				break;
			}			
		}

		if (!t || !t2)
		{

			MonoBehaviour thisScript = this;
			string methodAccept = (t ? "JoinGameBox_Adventure_NeedWeapon" : !t2 ? "JoinGameBox_Adventure_NeedBoth" : "JoinGameBox_Adventure_NeedDragon");
			string EmptyString = String.Empty;
			string boxType = "MessageBox_YesNo";
			string customMessage = LocalizationManager.Translate((t ? "Error_AdventureNeedWeapon" : !t2 ? "Error_AdventureNeedBoth" : "Error_AdventureNeedDragon"));
			string customButtonText = string.Format("{0}", LocalizationManager.Translate("UImainmenuassets_Shop"));
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref boxType, ref thisScript, ref methodAccept, ref EmptyString, ref customMessage, ref customButtonText );

		}
		else
		{
			MainMenuManager.Menu menu = MainMenuManager.Menu.Adventure;
			OnDisplayMenu( ref menu );
		}		
	}

	//-------------------------------------------------------------
	private void JoinGameBox_Adventure_NeedWeapon()
	{
		OpenShopMenu_Weapons();
	}

	//-------------------------------------------------------------
	private void JoinGameBox_Adventure_NeedDragon()
	{		
		OpenShopMenu_Dragons();
	}

	//-------------------------------------------------------------
	private void JoinGameBox_Adventure_NeedBoth()
	{		
		// With both missing, the shop opens on the dragon page.
		OpenShopMenu_Dragons();
	}

	//-------------------------------------------------------------
	private void JoinGameBox_Tutorial()
	{
		LoadTutorial();
	}

	//-------------------------------------------------------------
	private void JoinGameBox_AdvTutorial()
	{
		// Same confirm-or-queue pattern as single player, except tutorial mode is set to ADVANCED.
		bool isInParty = false;
		Messenger<bool>.BroadcastToAllListeners( "GetIsInParty", ref isInParty );
		if ( isInParty )
		{
			MonoBehaviour thisScript = this;
			string methodAccept = "JoinGameBox_AdvTutorial_NoParty";
			string EmptyString = String.Empty;
			string boxType = "MessageBox_YesNo";
			string customMessage = LocalizationManager.Translate("Error_IfyoubegintheAdvancedTraining");
			string customButtonText = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes"), LocalizationManager.Translate("UImainmenuassets_No"));
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref boxType, ref thisScript, ref methodAccept, ref EmptyString, ref customMessage, ref customButtonText );
		}
		else
		{
			TutorialManager.SetTutorialActive(true, TutorialManager.Type.ADVANCED);
			Messenger.BroadcastToAllListeners( MsgKeys.RequestJoinOfflineQueue );
		}		
	}

	//-------------------------------------------------------------
	private void JoinGameBox_Cancel()
	{
	}

	//-------------------------------------------------------------
	private void JoinGameBox_SinglePlayer_NoParty()
	{
		// These two methods run as the accept action of the party warning boxes. The party is left
		// before tutorial mode is set and the queue joined.
		Messenger.BroadcastToAllListeners( "RequestLeaveParty" );
		TutorialManager.SetTutorialActive(false, TutorialManager.Type.NOT_SET);
		Messenger.BroadcastToAllListeners( MsgKeys.RequestJoinOfflineQueue );
	}

	//-------------------------------------------------------------
	private void JoinGameBox_AdvTutorial_NoParty()
	{
		Messenger.BroadcastToAllListeners( "RequestLeaveParty" );
		TutorialManager.SetTutorialActive(true, TutorialManager.Type.ADVANCED);
		Messenger.BroadcastToAllListeners( MsgKeys.RequestJoinOfflineQueue );
	}

	//-------------------------------------------------------------
	private void SoloOrTeamBox_JoinPvp()
	{
		// The queue type is set before the pre-room request so the pre-room starts with PvP
		// selected.
		NetworkLobbyBase.MatchTypes matchType = NetworkLobbyBase.MatchTypes.PVP;
		Messenger<NetworkLobbyBase.MatchTypes>.BroadcastToAllListeners("SetLobbyQueueType", ref matchType);
		Messenger<NetworkLobbyBase.MatchTypes>.BroadcastToAllListeners( MsgKeys.RequestJoinPreRoom, ref matchType );
	}

	//-------------------------------------------------------------
	private void ConfirmedTeamWithAICoop()
	{
		// Co-op with AI takes the same pre-room route as PvP. Menu.Coop in OnDisplayMenu instead
		// calls SoloOrTeamBox_JoinCoop, which joins the queue directly.
		NetworkLobbyBase.MatchTypes matchType = NetworkLobbyBase.MatchTypes.COOP_WITH_AI;
		Messenger<NetworkLobbyBase.MatchTypes>.BroadcastToAllListeners("SetLobbyQueueType", ref matchType);
		Messenger<NetworkLobbyBase.MatchTypes>.BroadcastToAllListeners( MsgKeys.RequestJoinPreRoom, ref matchType );
	}

	//-------------------------------------------------------------
	private void ConfirmedTeamOnlyCoop()
	{
		SoloOrTeamBox_JoinCoop( NetworkLobbyBase.MatchTypes.COOP_TEAM_ONLY );
	}

	//-------------------------------------------------------------
	private void SoloOrTeamBox_JoinCoop( NetworkLobbyBase.MatchTypes typeOfCoop )
	{
		// If the main-menu panel manager's current panel has the same object name as the
		// CharacterSelect panel, it is dismissed and the tabs cleared before the queue request.
		// The lookup allocates, so CharacterSelect may be created just for this comparison.
		UIPanel CharacterSelectPanel = SpecificPanel(Menu.CharacterSelect);
		if ( null != m_PanelManagerMainMenu && null != m_PanelManagerMainMenu.CurrentPanel && null != CharacterSelectPanel && ((UIPanelBase)m_PanelManagerMainMenu.CurrentPanel).name == ((UIPanelBase)CharacterSelectPanel).name )
		{
			m_PanelManagerMainMenu.Dismiss( UIPanelManager.MENU_DIRECTION.BACKWARD );
			ClearTabs();
		}

		Messenger<NetworkLobbyBase.MatchTypes>.BroadcastToAllListeners( MsgKeys.RequestJoinQueue, ref typeOfCoop );
		Messenger.BroadcastToAllListeners("PlayerClosedMPSelectMenu");
	}

	//-------------------------------------------------------------
	private void SoloOrTeamBox_JoinTeamOnly()
	{
		bool isInParty = false;
		Messenger<bool>.BroadcastToAllListeners( "GetIsInParty", ref isInParty );
		// Team-only co-op needs a party. Without one, an OK-only box with empty method names is
		// shown and nothing is queued.
		if ( !isInParty )
		{
			MonoBehaviour thisScript = this;
			string methodAccept = string.Empty;
			string methodCancel = string.Empty;
			string boxType = "MessageBox_YesNo";
			string customMessage = LocalizationManager.Translate("Error_Youneedtocreateateambefore");
			string customButtonText = "|" + LocalizationManager.Translate("UImainmenuassets_OK");
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref boxType, ref thisScript, ref methodAccept, ref methodCancel, ref customMessage, ref customButtonText );
		}
		else
		{
			// This branch compares against the Multiplayer slot's panel before dismissing and
			// queuing.
			UIPanel CharacterSelectPanel = SpecificPanel(Menu.Multiplayer);
			if ( null != m_PanelManagerMainMenu && null != m_PanelManagerMainMenu.CurrentPanel && null != CharacterSelectPanel && ((UIPanelBase)m_PanelManagerMainMenu.CurrentPanel).name == ((UIPanelBase)CharacterSelectPanel).name )
			{
				m_PanelManagerMainMenu.Dismiss( UIPanelManager.MENU_DIRECTION.BACKWARD );
				ClearTabs();
			}
			
			NetworkLobbyBase.MatchTypes matchType = NetworkLobbyBase.MatchTypes.COOP_TEAM_ONLY;
			Messenger<NetworkLobbyBase.MatchTypes>.BroadcastToAllListeners( MsgKeys.RequestJoinQueue, ref matchType );
			Messenger.BroadcastToAllListeners("PlayerClosedMPSelectMenu");
		}
	}

	//-------------------------------------------------------------
	private void SoloOrTeamBox_Cancel()
	{
		// Leaves the party, announces that the mode selection closed, then runs ShowPlayMenu and
		// its lobby, team and queue checks.
		Messenger.BroadcastToAllListeners( "RequestLeaveParty" );
		Messenger.BroadcastToAllListeners("PlayerClosedMPSelectMenu");
		ShowPlayMenu();
	}


	//-------------------------------------------------------------
	private void LoadTutorial()
	{
		// Unlike single player, the party is left without a confirmation box before the tutorial
		// loads.
		bool isInParty = false;
		Messenger<bool>.BroadcastToAllListeners( "GetIsInParty", ref isInParty );
		if ( isInParty )
		{
			Messenger.BroadcastToAllListeners( "RequestLeaveParty" );
		}

		Messenger.BroadcastToAllListeners( "LoadTutorial" );
	}

	//-------------------------------------------------------------
	private void OnBasicTutorialComplete()
	{
		MainMenuManager.Menu returnToParking = m_BasicTutorialCompleteMenu;
		OnDisplayMenu( ref returnToParking );
	}

	//-------------------------------------------------------------
	private void OnAdvTutorialComplete()
	{
		MainMenuManager.Menu returnToShop = MainMenuManager.Menu.Shop;
		OnDisplayMenu( ref returnToShop );
	}

	//-------------------------------------------------------------
	private void OpenShopMenu()
	{
		MainMenuManager.Menu shopMenu = MainMenuManager.Menu.Shop;
		OnDisplayMenu( ref shopMenu );
	}

	//-------------------------------------------------------------
	private void OpenShopMenu_Dragons()
	{
		// OpenShopMenu runs first so the shop is displayed before the category toggle is
		// broadcast. The sibling methods below follow the same order, each with its own button
		// name.
		OpenShopMenu();
		string toggleName = "Button - Dragons";
		Messenger<string>.BroadcastToAllListeners( "ToggleShopPanel", ref toggleName );	// tell the shop to show the premium dragon category
	}

	//-------------------------------------------------------------
	private void OpenShopMenu_Weapons()
	{
		OpenShopMenu();
		string toggleName = "Button - Weapons";
		Messenger<string>.BroadcastToAllListeners( "ToggleShopPanel", ref toggleName );
	}

	//-------------------------------------------------------------
	private void OpenShopMenu_WarMarks()
	{
		OpenShopMenu();
		string toggleName = "Button - War Marks";
		Messenger<string>.BroadcastToAllListeners( "ToggleShopPanel", ref toggleName );
	}

	//-------------------------------------------------------------
	private void OpenShopMenu_DragonBucks()
	{
		OpenShopMenu();
		string toggleName = "Button - Dragonbucks";
		Messenger<string>.BroadcastToAllListeners( "ToggleShopPanel", ref toggleName );
	}

	//-------------------------------------------------------------
	private void OpenShopMenu_Skins()
	{
		// This method does not open the shop first. It only broadcasts the Skins toggle and
		// "FilterMine".
		string toggleName = "Button - Skins";
		Messenger<string>.BroadcastToAllListeners( "ToggleShopPanel", ref toggleName );
		Messenger.BroadcastToAllListeners( "FilterMine");
	}

	//-------------------------------------------------------------
	private void OpenShopMenu_Avatars()
	{
		OpenShopMenu();
		string toggleName = "Button - Avatar";
		Messenger<string>.BroadcastToAllListeners( "ToggleShopPanel", ref toggleName );
	}

	//-------------------------------------------------------------
	private void OpenShopMenu_Bundles()
	{
		// Bundles has no switch case, so OnDisplayMenu's default branch brings in its slot's
		// panel.
		MainMenuManager.Menu bundleMenu = MainMenuManager.Menu.Bundles;
		OnDisplayMenu( ref bundleMenu );
	}

	//-------------------------------------------------------------
	private void OnReady()
	{
		bool ready = true;
		Messenger<bool>.BroadcastToAllListeners( MsgKeys.SetReadyForMatch, ref ready );
	}

	//-------------------------------------------------------------
	private void OnCancelJoinAGame()
	{
		Messenger.BroadcastToAllListeners( MsgKeys.RequestDisconnectFromLobby );
		MainMenuManager.Menu menu = MainMenuManager.Menu.Play;
		OnDisplayMenu( ref menu );
	}

	//-------------------------------------------------------------
	private void OnCancelPreRoom()
	{
		// Leaves the pre-room before disconnecting from the lobby, then returns to Main.
		Messenger.BroadcastToAllListeners( MsgKeys.RequestLeavePreRoom );	// I believe this will disconnect you from the pre room
		Messenger.BroadcastToAllListeners( MsgKeys.RequestDisconnectFromLobby );
		MainMenuManager.Menu menu = MainMenuManager.Menu.Main;
		OnDisplayMenu( ref menu );
	}

	//-------------------------------------------------------------
	private void OnLeaveGame()
	{
		// Online, the leaver panel is requested through "OnLeaverShow", which ShowLeaverMenu
		// handles. Offline, the player is simply disconnected.
		if ( !OfflineManager.IsOfflineMode() )
		{
			Messenger.BroadcastToAllListeners( "OnLeaverShow");	// The Pre-Panel for Ban Panel
		}
		else
		{
			Messenger.BroadcastToAllListeners( MsgKeys.RequestDisconnectFromLobby );
		}
	}

	//-------------------------------------------------------------
	private void ConfirmOnLeaveGame()
	{
		// With a record loaded, a ban request is broadcast for the player's account with the two
		// duration values and the comment, followed by "OnBannedPlayer". The lobby disconnect
		// happens either way.
		if ( m_CurrentUserRecord != null )
		{
			int numMinutes = 2;
			int banDays = 5;
			string comment = "You have been banned for " + banDays.ToString() + " minutes for leaving during team setup.";
			Messenger<long, int, int, string, PlatformExtraInfo.Platform>.BroadcastToAllListeners( "DrameLor:BanPlayer", ref m_CurrentUserRecord.EndAccountID, ref banDays, ref numMinutes, ref comment, ref m_CurrentUserRecord.Platform );
			
			Messenger<long>.BroadcastToAllListeners( "OnBannedPlayer", ref m_CurrentUserRecord.EndAccountID );
		}
		Messenger.BroadcastToAllListeners( MsgKeys.RequestDisconnectFromLobby );
	}

	//-------------------------------------------------------------
	private void ShowLeaverMenu()
	{
		// Without a Leaver panel the leave is confirmed at once; the player gets no chance to back
		// out.
		UIPanel panel = SpecificPanel(Menu.Leaver);
		if ( null != panel )
		{
			panel.BringIn();
		}
		else
		{
			ConfirmOnLeaveGame();
		}
	}

	//-------------------------------------------------------------
	private void HideLeaverMenu( ref bool didPressBan )
	{
		// The ban is applied before the panel is dismissed, and only when the ban choice was
		// pressed.
		if ( didPressBan )
		{
			ConfirmOnLeaveGame();
		}

		UIPanel panel = SpecificPanel(Menu.Leaver);
		if ( null != panel )
		{
			panel.Dismiss();
		}
	}

	//-------------------------------------------------------------
	private void OnMadePurchase(ref int optionID, ref EndGamesAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result)
	{
		// Three known failure codes show a translated or server-supplied message. Every other
		// response counts as success: the Yes/No box is dismissed, then OnPurchaseSuccess runs.
		switch (response)
		{
			case EndGamesAPI.PurchaseResponse.ALREADY_OWNED:
				ShowMessageBox(string.Empty, string.Empty,  LocalizationManager.Translate("Purchasing_Itemisalreadyowned"), LocalizationManager.Translate("UImainmenuassets_OK"));
				break;
			case EndGamesAPI.PurchaseResponse.NOT_ENOUGH_CASH:
				ShowMessageBox(string.Empty, string.Empty, LocalizationManager.Translate("Purchasing_Youdonthaveenoughmoney"), LocalizationManager.Translate("UImainmenuassets_OK"));
				break;
			case EndGamesAPI.PurchaseResponse.FAILED:
			case EndGamesAPI.PurchaseResponse.NOT_FOUND:
				ShowMessageBox(string.Empty, string.Empty, message, LocalizationManager.Translate("UImainmenuassets_OK"));
				break;
			default:
				string messageBoxID = "MessageBox_YesNo";			
				Messenger<string>.BroadcastToAllListeners("DismissMessageBox", ref messageBoxID);
				OnPurchaseSuccess(ref optionID, ref response, ref message, ref result);
				break;
		}
	}

	//-------------------------------------------------------------
	private void OnPurchaseSuccess(ref int optionID, ref EndGamesAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result)
	{
		//booleans would be true if there exists at least one uncolored item in the list
		//cases set to false if the "uncolored item" which was detected was just the base skin
		QuavaVoAPIModels.Option option = null;
		// Runs only for ship options. uc becomes true when another skin of the purchased ship has
		// a visible option. ua becomes true when the player owns an avatar option whose ID is
		// above 1 and not the single ID excluded in the check.
		EndGamesAPIUtilities.GetOption(optionID, out option);
		if (option != null && option.Type== "ship")
		{
			//colors
			bool uc = false; //uncolored


			PlayerShipListUI.SShipInfo shipInfo = null;
			Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromID, ref optionID, ref shipInfo);
			if (shipInfo != null && shipInfo.skinInfo != null)
			{
				PlayerShipListUI.SSkinInfo[] skins = shipInfo.skinInfo;
				foreach (PlayerShipListUI.SSkinInfo skinInfo in skins)
				{
					if (skinInfo.optionID != optionID)
					{
						QuavaVoAPIModels.Option skinOption = null;
						if (EndGamesAPIUtilities.GetOption(skinInfo.optionID, out skinOption) && skinOption.Visible)			
						{
							uc = true;
							break;
						}
					}
				}
			}

			//avatars
			String optionType = "avatar";
			Dictionary<int, QuavaVoAPIModels.Option> avatarOptions = null;
			Messenger<String, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref optionType, ref avatarOptions);
			bool ua = false; //avatars
			foreach (QuavaVoAPIModels.Option avatarOption in avatarOptions.Values)
			{
				if ((EndGamesAPIUtilities.GetHasOption(avatarOption.OptionID)) && (avatarOption.OptionID > 1) && (avatarOption.OptionID != 4341))
				{
					ua = true;
					break;
				}			
			}
		}

	}

	//-------------------------------------------------------------
	private void ShowBundlesShopPage()
	{
		OpenShopMenu_Bundles();
	}

	//-------------------------------------------------------------
	private void OnShowRunesPage()
	{
		ShowTechMenu();
	}

	//-------------------------------------------------------------
	private void OnShowAvatarSelect()
	{
		// The static tab name is set before OnDisplayMenu, so it is already in place when the Lord
		// panel opens.
		PanelLord.m_DisplayTabOnOpen = "avatars";
		MainMenuManager.Menu lordMenu = MainMenuManager.Menu.Lord;
		OnDisplayMenu( ref lordMenu );
	}

	//-------------------------------------------------------------
	private void OnOptionUpdate(ref QuavaVoAPIModels.UserOptionUpdateList optionList)
	{
		bool changedFavorites = false;
		// Only updates with a positive CountDelta for a known option count. Ship and weapon
		// options become the favorites, and when several arrive in one list the last one wins. The
		// change broadcast sends -1 for any favorite without a value.
		foreach ( QuavaVoAPIModels.UserOptionUpdate updated in optionList.Updates )
		{
			QuavaVoAPIModels.Option option = null;
			if ( EndGamesAPIUtilities.GetOption( updated.UserOption.OptionID, out option ) && updated.CountDelta > 0 )
			{
				if(option.Type == "ship")
				{
					changedFavorites = true;
					m_CurrentUserRecord.FavoriteDragonOption = option.OptionID;
				}
				else if (option.Type == "weapon" )
				{
					changedFavorites = true;
					m_CurrentUserRecord.FavoriteWeaponOption = option.OptionID;
				}
			}
		}

		if ( changedFavorites )
		{
			int FavoriteWeapon = m_CurrentUserRecord.FavoriteWeaponOption.HasValue ? m_CurrentUserRecord.FavoriteWeaponOption.Value : -1;
			int FavoriteDragon = m_CurrentUserRecord.FavoriteDragonOption.HasValue ? m_CurrentUserRecord.FavoriteDragonOption.Value : -1;
			Messenger<int,int>.BroadcastToAllListeners( "DrameLor:FavoriteOptionChanged", ref FavoriteWeapon, ref FavoriteDragon );
		}
	}

	//-------------------------------------------------------------
	private void OnIsDialogOpen(ref bool dialogOpen)
	{
		// Any current panel on the main-menu panel manager counts as an open dialog.
		dialogOpen = (null != m_PanelManagerMainMenu && null != m_PanelManagerMainMenu.CurrentPanel);
	}

	//-------------------------------------------------------------
	private void OnIsMPSelectMenuOpen(ref bool menuOpen)
	{
		menuOpen = false;

		if ( null != m_PanelManagerMainMenu && null != m_PanelManagerMainMenu.CurrentPanel )
		{
			// The lookup does not allocate, so answering the query never creates the Multiplayer
			// panel; a missing panel leaves menuOpen false.
			UIPanel menuPanel = SpecificPanel( MainMenuManager.Menu.Multiplayer, allocateIfEmpty: false );
			if ( menuPanel == m_PanelManagerMainMenu.CurrentPanel )
			{
				menuOpen = true;
			}
		}
	}

	//-------------------------------------------------------------
	private void OnGetPanelFromMainMenu(ref MainMenuManager.Menu menuType, ref UIPanel panel)
	{
		// Allocates, so callers always receive a created panel when the slot is configured.
		panel = SpecificPanel(menuType);
	}

	//-------------------------------------------------------------
	private void OnMouseOverShip(ref int optionID, ref PanelShipThumbnail.Type type)
	{
		// Weapon thumbnails use the weapon rollover slot; every other thumbnail type uses the ship
		// rollover.
		MainMenuManager.Menu panelIndex = (type == PanelShipThumbnail.Type.WEAPON) ? Menu.WeaponDetailRollover : Menu.ShipDetailRollover;
		UIPanel panel = SpecificPanel(panelIndex, allocateIfEmpty: false);
		if (null == panel)
		{
			panel = SpecificPanel(panelIndex);
			if (null != panel)
			{
				Messenger<int, PanelShipThumbnail.Type>.Broadcast(panel.gameObject, "MouseOverShip", ref optionID, ref type, true);
			}
		}
	}

	//---------------------------------------------------------------------------------------------
	private void OnShowRewardReclaimConfirm(ref int IgcReward, ref int XpReward, ref long MatchID)
	{
		// Same create-then-forward pattern; only a newly created UseWarmark panel receives the
		// reward values.
		MainMenuManager.Menu panelIndex = MainMenuManager.Menu.UseWarmark;
		UIPanel panel = SpecificPanel(panelIndex, allocateIfEmpty: false);
		if (null == panel)
		{
			panel = SpecificPanel(panelIndex);
			if (null != panel)
			{
				Messenger<int, int, long>.Broadcast(panel.gameObject, "ShowRewardReclaimConfirm", ref IgcReward, ref XpReward, ref MatchID, true);
			}
		}
	}

	//---------------------------------------------------------------------------------------------
	private void OnShowRewardReclaimResult(ref int IgcReward, ref int XpReward)
	{
		MainMenuManager.Menu panelIndex = MainMenuManager.Menu.RewardsClaimed;
		UIPanel panel = SpecificPanel(panelIndex, allocateIfEmpty: false);
		if (null == panel)
		{
			panel = SpecificPanel(panelIndex);
			if (null != panel)
			{
				Messenger<int, int>.Broadcast(panel.gameObject, "ShowRewardReclaimResult", ref IgcReward, ref XpReward, true);
			}
		}
	}

	//---------------------------------------------------------------------------------------------
	private void OnShowChatOptionsMenu(ref long endID, ref bool isAdminOrDeveloper, ref string nameToInvite, ref string platformID, ref PlatformExtraInfo.Platform platform)
	{
		// Admins and developers get a separate options slot; otherwise this follows the usual
		// create-then-forward pattern.
		MainMenuManager.Menu panelIndex = (isAdminOrDeveloper ? MainMenuManager.Menu.ChatOptionsAdmin : MainMenuManager.Menu.ChatOptions);
		UIPanel panel = SpecificPanel(panelIndex, allocateIfEmpty: false);
		if (null == panel)
		{
			panel = SpecificPanel(panelIndex);
			if (null != panel)
			{
				Messenger<long, bool, string, string, PlatformExtraInfo.Platform>.Broadcast(panel.gameObject, "OnShowChatOptions", ref endID, ref isAdminOrDeveloper, ref nameToInvite, ref platformID, ref platform, false);	// we aren't going to send 'instant' right now... this helps panel know not to shift the position since it is already set
			}
		}
	}

	//---------------------------------------------------------------------------------------------
	private void OnPurchaseDialog(ref int optionID, ref PurchaseDialogListener.Currency refCurrency)
	{
		// The purchase details reach the Purchase panel only when this call creates it.
		MainMenuManager.Menu panelIndex = MainMenuManager.Menu.Purchase;
		UIPanel panel = SpecificPanel(panelIndex, allocateIfEmpty: false);
		if (null == panel)
		{
			panel = SpecificPanel(panelIndex);
			if (null != panel)
			{
				Messenger<int, PurchaseDialogListener.Currency>.Broadcast(panel.gameObject, "PurchaseDialog", ref optionID, ref refCurrency);
			}
		}
	}

	//---------------------------------------------------------------------------------------------
	private Menu PanelIndexByName(string name)
	{
		// Linear search for the first slot whose scene panel name, prefab name or label equals
		// name. Index 0 is returned as Menu.None, exactly like no match, so callers then return
		// without showing anything.
		for (int i = 0; i < m_UIPanels.Length; ++i)
		{
			if (m_UIPanels[i] != null && ((m_UIPanels[i].scenePanel != null && m_UIPanels[i].scenePanel.name == name) || (m_UIPanels[i].prefabPanel != null && m_UIPanels[i].prefabPanel.name == name) || m_UIPanels[i].label == name))
			{
				return (Menu)i;
			}
		}
		return Menu.None;
	}

	//---------------------------------------------------------------------------------------------
	private void OnMessageBox(ref string ID, ref MonoBehaviour Invoker, ref string MethodAccept, ref string MethodCancel)
	{
		Menu panelID = PanelIndexByName(ID);
		if (panelID == Menu.None)
		{
			return;
		}

		UIPanel panel = SpecificPanel(panelID, allocateIfEmpty: false);
		if (null == panel)
		{
			panel = SpecificPanel(panelID);
			if (null != panel)
			{
				// Renaming the instance to the requested ID lets later lookups match it through
				// scenePanel.name, even when the slot's label is different.
				panel.name = ID;
				Messenger<string, MonoBehaviour, string, string>.Broadcast(panel.gameObject, "MessageBox", ref ID, ref Invoker, ref MethodAccept, ref MethodCancel, true);
			}
		}
	}

	//---------------------------------------------------------------------------------------------
	private void OnMessageBoxCustom(ref string ID, ref MonoBehaviour Invoker, ref string MethodAccept, ref string MethodCancel, ref string CustomMessage, ref string CustomButtonText)
	{
		// Same flow as OnMessageBox, with the custom text and button labels forwarded as well.
		Menu panelID = PanelIndexByName(ID);
		if (panelID == Menu.None)
		{
			return;
		}

		UIPanel panel = SpecificPanel(panelID, allocateIfEmpty: false);
		if (null == panel)
		{
			panel = SpecificPanel(panelID);
			if (null != panel)
			{
				panel.name = ID;
				Messenger<string, MonoBehaviour, string, string, string, string>.Broadcast(panel.gameObject, "MessageBoxCustom", ref ID, ref Invoker, ref MethodAccept, ref MethodCancel, ref CustomMessage, ref CustomButtonText, true);
			}
		}
	}
	//---------------------------------------------------------------------------------------------
	private void OnSpecialsButtonPressed()
	{
		bool bAvailable = false;
		Messenger<bool>.BroadcastToAllListeners("SpecialAvailable", ref bAvailable);
	}

	//---------------------------------------------------------------------------------------------
	private void OnShowCollectUnclaimed(ref List<long> matchIDs, ref UserRecord currentUserRecord, ref int potentialXP, ref int potentialIGC)
	{
		// Only a newly created panel is sent the data, and under a different message name,
		// "ShowRankUpInfo".
		MainMenuManager.Menu panelIndex = MainMenuManager.Menu.SurfaceCollectUnclaimed;
		UIPanel panel = SpecificPanel(panelIndex, allocateIfEmpty: false);
		if (null == panel)
		{
			panel = SpecificPanel(panelIndex);	// Kick off surface creation
			if (null != panel)
			{
				Messenger<List<long>, UserRecord, int, int>.Broadcast(panel.gameObject, "ShowRankUpInfo", ref matchIDs, ref currentUserRecord, ref potentialXP, ref potentialIGC, false);
			}
		}
	}

	//---------------------------------------------------------------------------------------------
	private void OnLoadDragonBucksHalfOffOffer(ref int optionIdOfOffer)
	{
		MainMenuManager.Menu panelIndex = MainMenuManager.Menu.SurfaceDragonBuckSpecial;
		UIPanel panel = SpecificPanel(panelIndex, allocateIfEmpty: false);
		if (null == panel)
		{
			panel = SpecificPanel(panelIndex);	// Kick off surface creation
			if (null != panel)
			{
				// After creating the panel, the offer goes out to all listeners rather than to the
				// panel's GameObject.
				Messenger<int>.BroadcastToAllListeners("ShowDragonBucksHalfOffOffer", ref optionIdOfOffer);
			}
		}
	}

	
	public void OnDisplayMasteryOffer(ref int optionID, ref bool showSpecialOffer, ref int masteryLevel, ref Menu menuToDisplay)
	{
		// Unlike the other handlers, this forwards the offer whenever a panel exists, whether it
		// was just created or already there.
		UIPanel panel = SpecificPanel(menuToDisplay, allocateIfEmpty: false);
		
		if (panel == null)
		{
			panel = SpecificPanel(menuToDisplay);			
		}

		if (panel != null)
		{
			Messenger<int, bool, int>.Broadcast(panel.gameObject, "RequestShowMasteryOffer", ref optionID, ref showSpecialOffer, ref masteryLevel, false);
		}		
	}

	//-------------------------------------------------------------
	void OnNewsLoaded(System.Object response)
	{
		NewsList result;
		// Needs a successful NewsList with at least one item. The first item's ID is compared with
		// the stored last-seen ID. For example, stored 10 and newest 12 shows news and stores 12;
		// the next load finds 12 equal to 12 and does nothing. The ID is stored even if
		// ShowNewsMenuAuto is still waiting to retry.
		if (response != null && (result = response as NewsList) != null && result.success && result.NewsItems.Count > 0)
		{
			int newsID = result.NewsItems[0].NewsID;
			int lastNewsID = GlobalSettings.GetLastNews();
			
			if (lastNewsID != newsID)
			{
				ShowNewsMenuAuto();
				
				GlobalSettings.SetLastNews(newsID);
			}
		}
	}

	//-------------------------------------------------------------
	private IEnumerator ShowDragonAccessoryUpsell(string acceptFunctionName, string customMessageIn)
	{
		// Waits half a second, then sends a Yes/No box with the given accept method and message
		// and no cancel method.
		yield return new WaitForSeconds(0.5f);
		MonoBehaviour thisScript = this;
		string acceptFunc = acceptFunctionName;
		string cancelFunc = string.Empty;
		string boxName = "MessageBox_YesNo";
		string customButtonText = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes"),  LocalizationManager.Translate("UImainmenuassets_No"));
		string customMessage = customMessageIn;
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref boxName, ref thisScript, ref acceptFunc, ref cancelFunc, ref customMessage, ref customButtonText );
	}


	private void UpdateTextFields()
	{
		if ( null != m_CurrentBangField )
		{
			// The "N0" format rounds to no decimals and adds group separators for the current
			// culture; for example 1234567 becomes "1,234,567" in an English culture.
			m_CurrentBangField.Text = ( m_CurrentUserRecord == null ) ? string.Empty : m_CurrentUserRecord.IgcBalance.ToString("N0");
		}

		if ( null != m_PlayerNameField )
		{
			m_PlayerNameField.Text = ( m_CurrentUserRecord == null ) ? string.Empty : m_CurrentUserRecord.Handle;
		}

		if (null != m_FirstWinField)
		{
			// Hidden first, then shown only when the user option in firstWinOptionID exists and
			// was obtained more than a day ago. For example, obtained 30 hours ago gives TotalDays
			// 1.25 and the field shows; at 20 hours it stays hidden.
			m_FirstWinField.Hide(true);
			int firstWinOptionID = 57;
			QuavaVoAPIModels.UserOption option = null;
			Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetUserOption", ref firstWinOptionID, ref option);
			if (null != option)
			{
				System.TimeSpan remaining = new System.TimeSpan(System.DateTime.UtcNow.Ticks - option.DateObtained.Ticks);
				if (remaining.TotalDays > 1)
				{
					m_FirstWinField.Hide( false );
				}
			}
		}
	}

	//-------------------------------------------------------------
	private bool UpdateCommanderLevel()
	{
		// The caller guarantees a non-null record. From the static starting value of -1, the first
		// call only records the level. With a stored 4 and a record at 6, it returns true, posts
		// the feed message and stores 6.
		bool bLeveledUp = false;

		if ( m_LastLevel > 0 )
		{
			if ( m_CurrentUserRecord.Lvl > m_LastLevel)
			{
				bLeveledUp = true;
				JavaScriptCommunicator.PostToFeed( m_CurrentUserRecord.Handle + " has leveled up to Commander Rank " + m_CurrentUserRecord.Lvl + "!");
			}
		}
		m_LastLevel = m_CurrentUserRecord.Lvl;

		return bLeveledUp;
	}

	//-------------------------------------------------------------
	private void CheckActiveMenu()
	{
		// If there's no panel open, bring in the play menu
		if ( null == m_PanelManager.CurrentPanel && null == m_PanelManagerMainMenu.CurrentPanel && PlayerHasPlayedBasicTutorial() )
		{
			// Opens Play and clears the blur only when neither panel manager shows a panel and the
			// basic tutorial counts as played.
			OnJoinAGame();
			BlurBackground( false );
		}
	}
	//-------------------------------------------------------------
	private void SwitchPanel(UIPanelTab tab)
	{
		// The tab's panel is brought in on the manager immediately, then animated with BringIn.
		// The tab's Value is set true even when there is no manager or panel.
		if ( null != tab )
		{
			if ( null != m_PanelManagerMainMenu && null != tab.panel )
			{
				m_PanelManagerMainMenu.BringInImmediate(tab.panel);
				tab.panel.BringIn();
			}

			tab.Value = true;
		}
	}

	//-------------------------------------------------------------
	private void BlurBackground(bool blur)
	{
		// Blur state is owned elsewhere; this only broadcasts the requested value.
		Messenger<bool>.BroadcastToAllListeners( MsgKeys.BlurMenuBackground, ref blur );
	}

	private void RequestShowSplashForComboPack()
	{
		// On a new day, measured by the day count since the century, the day is stored and the
		// last-shown combo pack value is reset to -1 before the splash is requested.
		int daysSinceCentury = Utilities.GetTimeSinceCentury(DateTime.Now).Days;
		
		if (GlobalSettings.GetLastComboPackDay() != daysSinceCentury)
		{
			GlobalSettings.SetLastComboPackDay(daysSinceCentury);
			GlobalSettings.SetLastShowedComboPack(-1);
		}
		
		MainMenuManager.Menu panelIndex = MainMenuManager.Menu.NonPremiumSaleSplash;
		UIPanel panel = SpecificPanel(panelIndex, allocateIfEmpty: false);
		if (null == panel)
		{
			panel = SpecificPanel(panelIndex);
			if (null != panel)
			{
				Messenger.Broadcast(panel.gameObject, "RequestShowSplashForComboPack");
			}
		}
	}

	//-------------------------------------------------------------
	private void ShowSplashForNonPremium()
	{
		// News and inbox are hidden only when they are showing and their start setting is not
		// NEVER; then the splash is brought in.
		if ( m_ShowingNews && m_ShowNewsAtStart != ShowAtStart.NEVER)
		{
			HideNewsMenu();
		}
		if (m_ShowingInbox && m_ShowInboxAtStart != ShowAtStart.NEVER)
		{
			HideInboxMenu();
		}

		UIPanel panel = SpecificPanel(Menu.NonPremiumSaleSplash);
		if ( null != panel )
		{
			panel.BringIn();
		}
	}

	//-------------------------------------------------------------
	private void HideSplashForNonPremium()
	{
		UIPanel panel = SpecificPanel(Menu.NonPremiumSaleSplash);
		if ( null != panel )
		{
			panel.Dismiss();
		}
	}

	//-------------------------------------------------------------
	private void HideMissionMenu()
	{
		// The lookup allocates, so dismissing can create the mission dialog the first time it
		// runs.
		UIPanel panel = SpecificPanel(Menu.MissionDialog);
		if ( null != panel)
		{
			panel.Dismiss();
		}
	}

	//-------------------------------------------------------------
	private bool CheckIfNewRotationAvailable()
	{
		// Check to see if user billing is loaded.
		bool userLoaded = false;
		// Reports whether the stored login date is at or before the most recent Monday 16:00 UTC.
		// An unloaded user returns false and stores nothing.
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref userLoaded);
		if (!userLoaded)
			return false;

		string storedDate = GlobalSettings.GetLastLoginDate();

		bool isARotation = false;
		
		DateTime utcInfo = DateTime.UtcNow;

		// DayOfWeek counts Sunday as 0, so Sunday gives -1 and becomes 6. Monday before 16:00
		// gives 0 and becomes 7, the previous Monday. Example: Wednesday 10:00 UTC gives 2, so the
		// rotation time is this Monday at 16:00.
		int daysToSubtract = ((int)utcInfo.DayOfWeek) - 1;
		if ((daysToSubtract < 0) || ((daysToSubtract == 0) && (utcInfo.Hour < 16)))
		{	// since we are using day of week being 0 for sunday, we need to adjust this so it is 1 for sunday for our math purposes
			daysToSubtract += 7;
		}

		DateTime rotationTime = utcInfo.Date.AddDays(-((double)daysToSubtract)).AddHours(16);
		DateTime convertedStore;
		// A stored date that parses and is not later than the rotation time counts as a rotation;
		// an unparseable non-null string does not.
		if ( DateTime.TryParse( storedDate, out convertedStore ) )
		{
			if ( rotationTime >= convertedStore )
			{
				isARotation = true;
			}
		}

		if (storedDate == null)
		{
			isARotation = true;
		}

		// Store our last login
		utcInfo = DateTime.UtcNow;
		// The current time is stored on every call after a user has loaded, as a string that the
		// next call parses with TryParse.
		GlobalSettings.SetLastLoginDate(utcInfo.ToString());

		return isARotation;
	}

	//---------------------------------------------------------------------------------------------
	private bool CheckControlsChange()
	{
		// Fixed at false, so Start never takes the ShowControlsChange branch.
		return false;
	}

	//---------------------------------------------------------------------------------------------
	private void ShowMessageBox(string acceptFunc, string cancelFunc, string message, string buttonText)
	{
		// Every call goes to the "MessageBox_YesNo" box through the custom broadcast, with this
		// component as the target for the named accept and cancel methods.
		MonoBehaviour thisScript = this;
		string boxName = "MessageBox_YesNo";
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref boxName, ref thisScript, ref acceptFunc, ref cancelFunc, ref message, ref buttonText );
	}

	/// <summary>
	/// Each value is an index into m_UIPanels, whose Inspector order is positional. Inserting a
	/// member shifts every later index and, with it, the slots configured in the Inspector.
	/// MainPanel and Home are aliases, sharing the slots of Main and HomeScreen.
	/// </summary>
	public enum Menu
	{
		None = 0,
		Main,
		MainPanel = Main,
		Play,
		Multiplayer,
		Singleplayer,
		Tech,
		Options,
		CharacterSelect,
		TutorialWelcome,
		SubMenu,
		Back,
		CreateTeam,
		PvP,
		Coop,
		TeamCoop,
		AdvTutorialComplete,
		Lord,
		Shop,
		Daily,
		Forge,
		News,
		Stats,
		Inbox,
		BasicTutorialComplete,
		Team,
		Chat,
		Adventure,
		Battle,
		SendRequest,
		RequestEndorsement,
		Leaver,
		NonPremiumSaleSplash,
		PowerHeadsUp,
		MissionDialog,
		SurfaceCollectUnclaimed,
		SurfaceCombineRunes,
		SurfaceDragonBuckSpecial,
		SurfaceMasteryBuy,
		SurfaceMasteryBuySkin,
		SurfaceMasteryOneTimeOffer,
		SurfaceNewRotation,
		ShipDetails,
		Currencies,
		BoostSelector,
		UseWarmark,
		Act,
		ActDetails,
		Purchase,
		LevelUp,
		RewardsClaimed,
		Dragons,
		Weapons,
		Alchemist,
		WarkMarks,
		Dragonbucks,
		AdvTutorialWelcome,
		LobbyTeamFriendly,
		LobbyTeamEnemy,
		JenguSpecials,
		LobbyClock,
		Bundles,
		LoadBasicTutorial,
		OpSelect,
		BoostSelect,
		LoadingBattle,
		LoadingAdventure,
		MapVote,
		NewItems,
		ShipDetailRollover,
		WeaponDetailRollover,
		ChatOptions,
		ChatOptionsAdmin,
		MessageBoxYesNo,
		MessageBoxAdminMessage,
		ActIntro,
		CombinePanel,
		PurchaseWeaponPack,
		PurchaseDragonPack,
		MessageBoxSellItem,
		MessageBoxSmeltItem,
		RuneStore,
		AvatarsMobile,
		RebindControls,
		MessageBoxControls,
		TitanPassSurface,
		HomeScreen,
		Home = HomeScreen,
		FacebookPromo
	}

	public enum ShowAtStart
	{
		NEVER,
		ALWAYS,
		IF_NEW
	}
}
