/*
 * Drives the forge scene. While enabled, it answers forge queries over Messenger and waits for a
 * lobby connection before asking for the active weapon's loadout. It replays queued element
 * changes one at a time, panning the camera before it pushes each updated loadout. It also keeps
 * per-weapon finish times parsed from loadouts, and holds item unlocks back until the change queue
 * drains. ActiveWeaponID and m_LoadRequestQueued are static, so OnActivateForge can set them
 * before loading the forge scene and the next enabled instance picks up the request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ForgeManager : MonoBehaviour
{
	public class ForgeInProgress
	{
		/// <summary>
		/// Set to the weapon ID by OnGetForgeInProgress; ForgeElementUI.Forge compares this value
		/// against ActiveWeaponID.
		/// </summary>
		public int optionID = -1;
		public System.DateTime[] inProgress = new System.DateTime[0];
		
		public int GetInProgressCount()
		{
			System.DateTime nextCompletion;
			return GetInProgressCount(out nextCompletion);
		}
		
		/// <summary>
		/// Counts only finish times strictly after now and reports the earliest of them, or
		/// DateTime.MaxValue when none remain. For example, now+10s, now+5s and now−1s give a count
		/// of 2 and now+5s.
		/// </summary>
		public int GetInProgressCount(out System.DateTime nextCompletion)
		{
			nextCompletion = System.DateTime.MaxValue;

			int count = 0;
			var curTime = System.DateTime.UtcNow;
			foreach (var expireTime in inProgress)
			{
				if (expireTime > curTime)
				{
					++count;
					if (expireTime < nextCompletion)
					{
						nextCompletion = expireTime;
					}
				}
			}
			
			return count;
		}
	}

	public ForgeDefinition m_ForgeDefinition;
	public bool m_LoadDefaultLoadout = true;
	public int m_DefaultWeaponID = 6;
	public static int ActiveWeaponID = -1;

	public UIButton m_AutoForgeButton;
	public int m_AutoForgeOptionID;
	
	/// <summary>
	/// Guards OnEnable and OnDisable so that listeners are added and removed only once per enable
	/// cycle.
	/// </summary>
	protected bool m_ObjIsEnabled;
	/// <summary>
	/// Set whenever GetActiveLoadout is started or queued to start, so Start and OnConnectedToLobby
	/// don't start a second request.
	/// </summary>
	protected bool m_SentLoadRequest;
	/// <summary>
	/// Static so that it survives the scene load done in OnActivateForge; the next enabled instance
	/// consumes it.
	/// </summary>
	protected static bool m_LoadRequestQueued;
	protected bool m_DisplayedLobbyConnectionError;
	protected ForgeLoadout m_CurrentForgeLoadout;
	protected int[] m_ForgeRequiresVisitList = new int[0];
	
	protected bool m_UpdateForgeElementQueueInProgress;
	/// <summary>
	/// Holds "elementName:value" strings waiting for UpdateForgeElementQueue.
	/// </summary>
	protected Queue<string> m_UpdateQueue = new Queue<string>();
	
	/// <summary>
	/// Item unlocks that wait here until the element queue has finished; null when nothing is
	/// pending.
	/// </summary>
	protected Dictionary<string, int> m_QueuedItemUnlocks;
	
	/// <summary>
	/// Keyed by weapon ID; entries are created on first request and aren't removed in this class.
	/// </summary>
	protected Dictionary<int, ForgeInProgress> m_ForgingInProgress = new Dictionary<int, ForgeInProgress>();
	
	public void Awake()
	{
		// Keeps an ID set earlier by OnActivateForge across scene loads, and falls back to the
		// default only when none was set.
		if (ActiveWeaponID < 0)
		{
			ActiveWeaponID = m_DefaultWeaponID;
		}

		if (null != m_AutoForgeButton)
		{
			// Hidden until a loadout arrives. The button calls OnAutoForge by name, so that method
			// must keep its name.
			m_AutoForgeButton.gameObject.SetActive(false);
			m_AutoForgeButton.scriptWithMethodToInvoke = this;
			m_AutoForgeButton.methodToInvoke = "OnAutoForge";
		}		
	}
	
	public void OnEnable()
	{
		if (!m_ObjIsEnabled)
		{
			m_ObjIsEnabled = true;
			m_CurrentForgeLoadout = null;
			
			Messenger<ForgeDefinition>.AddListener(gameObject, "GetForgeDefinition", OnGetForgeDefinition);
			Messenger<bool, int>.AddListener(gameObject, "ActivateForge", OnActivateForge);
			Messenger.AddListener(gameObject, MsgKeys.ConnectedToLobby, OnConnectedToLobby);
			Messenger<string>.AddListener(gameObject, "QueueForgeElementChange", OnQueueForgeElementChange);
			Messenger<ForgeLoadout>.AddListener(gameObject, "SetCurrentForgeLoadout", OnSetCurrentForgeLoadout);
			Messenger<int[]>.AddListener(gameObject, "SetForgeRequiresVisitList", OnSetForgeRequiresVisitList);
			Messenger<int[]>.AddListener(gameObject, "GetForgeRequiresVisitList", OnGetForgeRequiresVisitList);
			Messenger<long, int, string>.AddListener(gameObject, "DrameLor:UpdateForgeLoadoutLocal", OnUpdateForgeLoadoutLocal);
			Messenger<int, ForgeInProgress>.AddListener(gameObject, "GetForgeInProgress", OnGetForgeInProgress);
			Messenger<List<ForgeInProgress>>.AddListener(gameObject, "GetAllForgeInProgress", OnGetAllForgeInProgress);
			Messenger<Dictionary<string, int>>.AddListener(gameObject, "ShowForgeItemsUnlocked", OnShowForgeItemsUnlocked);
			Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(gameObject, "DrameLor:PurchaseResponse", OnPurchaseResponse);
			
			//queued
			if (m_LoadRequestQueued)
			{
				// A request queued before the scene load is sent now; setting m_SentLoadRequest
				// keeps Start from starting a second one.
				m_LoadRequestQueued = false;
				m_SentLoadRequest = true;
				StartCoroutine("GetActiveLoadout");
			}
		}
	}

	public void OnDisable()
	{
		if (m_ObjIsEnabled)
		{
			m_ObjIsEnabled = false;
			Messenger<ForgeDefinition>.RemoveListener(gameObject, "GetForgeDefinition", OnGetForgeDefinition);
			Messenger<bool, int>.RemoveListener(gameObject, "ActivateForge", OnActivateForge);
			Messenger.RemoveListener(gameObject, MsgKeys.ConnectedToLobby, OnConnectedToLobby);
			Messenger<string>.RemoveListener(gameObject, "QueueForgeElementChange", OnQueueForgeElementChange);
			Messenger<ForgeLoadout>.RemoveListener(gameObject, "SetCurrentForgeLoadout", OnSetCurrentForgeLoadout);
			Messenger<int[]>.RemoveListener(gameObject, "SetForgeRequiresVisitList", OnSetForgeRequiresVisitList);
			Messenger<int[]>.RemoveListener(gameObject, "GetForgeRequiresVisitList", OnGetForgeRequiresVisitList);
			Messenger<long, int, string>.RemoveListener(gameObject, "DrameLor:UpdateForgeLoadoutLocal", OnUpdateForgeLoadoutLocal);
			Messenger<int, ForgeInProgress>.RemoveListener(gameObject, "GetForgeInProgress", OnGetForgeInProgress);
			Messenger<List<ForgeInProgress>>.RemoveListener(gameObject, "GetAllForgeInProgress", OnGetAllForgeInProgress);
			Messenger<Dictionary<string, int>>.RemoveListener(gameObject, "ShowForgeItemsUnlocked", OnShowForgeItemsUnlocked);
			Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(gameObject, "DrameLor:PurchaseResponse", OnPurchaseResponse);
			
			// Resets per-visit state, so a later enable starts with no loadout, an empty queue,
			// and the connection error allowed to show again.
			m_ForgeRequiresVisitList = new int[0];
			m_CurrentForgeLoadout = null;
			m_UpdateQueue.Clear();
			// Clearing the flag lets the next queued change start a new UpdateForgeElementQueue.
			m_UpdateForgeElementQueueInProgress = false;
			m_DisplayedLobbyConnectionError = false;
		}
	}
	
	public void Start()
	{
		if (m_LoadDefaultLoadout && !m_SentLoadRequest)
		{
			m_SentLoadRequest = true;
			// Stopping by name first ensures that only one polling loop runs.
			StopCoroutine("GetActiveLoadout");
			StartCoroutine("GetActiveLoadout");
		}
	}
	
	private IEnumerator GetActiveLoadout()
	{
		// Polls the lobby connection every frame. After 5 seconds without one, it shows the error
		// box once, until OnConnectedToLobby or OnDisable clears the flag.
		float startTime = Time.time;
		bool isConnected = false;
		while (true)
		{
			Messenger<bool>.BroadcastToAllListeners(MsgKeys.IsConnectedToLobby, ref isConnected);
			if (isConnected)
			{
				break;
			}
			
			if (!m_DisplayedLobbyConnectionError && ((Time.time - startTime) > 5f))
			{
				string customMessage = LocalizationManager.Translate("Error_Thereisnoconnectionwiththeserver");
				MonoBehaviour thisScript = this;
				string acceptFunc = string.Empty;
				string cancelFunc = string.Empty;
				string boxName = "MessageBox_YesNo";
				string customButtonText = "|" + LocalizationManager.Translate("UImainmenuassets_OK");
				Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref boxName, ref thisScript, ref acceptFunc, ref cancelFunc, ref customMessage, ref customButtonText);
				m_DisplayedLobbyConnectionError = true;
			}
			
			yield return null;
		}
		
		// One more frame passes after connecting before the loadout request is sent.
		yield return null;
	
		Messenger<int>.BroadcastToAllListeners("RequestCurrentForgeLoadout", ref ActiveWeaponID);
	}
	
	protected void OnGetForgeDefinition(ref ForgeDefinition fDef)
	{
		fDef = m_ForgeDefinition;
	}
	
	protected void OnActivateForge(ref bool Active, ref int weaponID)
	{
		if (Active)
		{
			// Stores the weapon and queues the load request for the ForgeManager in the scene
			// being loaded; a separate scene is chosen on mobile.
			ActiveWeaponID = weaponID;
			m_LoadRequestQueued = true;
			m_SentLoadRequest = false;
			SceneLoader.GetInstance().LoadScene(PlatformExtraInfo.IsMobile(true) ? "Zone-Forge - Mobile" : "Zone-Forge", true);
		}
		else
		{
			UserPressedExit.LoadScene("UI - Main Menu - NEW");
		}
	}
	
	protected void OnConnectedToLobby()
	{
		// A fresh connection allows the error box to show again later, and starts the loadout
		// request if none has been sent yet.
		m_DisplayedLobbyConnectionError = false;
		
		if (m_LoadDefaultLoadout && !m_SentLoadRequest)
		{
			m_SentLoadRequest = true;
			StopCoroutine("GetActiveLoadout");
			StartCoroutine("GetActiveLoadout");
		}
	}
	
	protected void OnQuit()
	{
		UserPressedExit.LoadScene("UI - Main Menu");
	}
	
	protected void OnSetCurrentForgeLoadout(ref ForgeLoadout curLoadout)
	{
		m_CurrentForgeLoadout = curLoadout;
		
		if (null != m_AutoForgeButton)
		{
			// The auto-forge button stays visible only while the definition reports the loadout as
			// not completely forged; m_ForgeDefinition must be set whenever a button is assigned.
			m_AutoForgeButton.gameObject.SetActive(!m_ForgeDefinition.IsCompletelyForged(curLoadout));
		}
	}
	
	protected void OnSetForgeRequiresVisitList(ref int[] requiresVisitList)
	{	
		m_ForgeRequiresVisitList = requiresVisitList;
	}
	
	protected void OnGetForgeRequiresVisitList(ref int[] requiresVisitList)
	{
		requiresVisitList = m_ForgeRequiresVisitList;
	}
	
	protected void OnUpdateForgeLoadoutLocal(ref long endAccount, ref int weaponID, ref string loadout)
	{
		ForgeInProgress forgeInProgress = null;
		// This call creates the entry when it is missing, so the weapon always gets a record here.
		OnGetForgeInProgress(ref weaponID, ref forgeInProgress);
		
		if (forgeInProgress == null)
		{
			return;
		}
		
		var inProgressList = new System.Collections.Generic.List<System.DateTime>();
		var forgeLoadout = new ForgeLoadout(loadout);
		// Collects every "1/"-prefixed value as an absolute DateTime built from its tick count,
		// then replaces the weapon's whole array; other values are ignored.
		foreach (var v in forgeLoadout.Entries.Values)
		{
			//'1/' indicates a IFEIP timestamp
			if (string.IsNullOrEmpty(v) == false && v.Length > 1 && v[0] == '1' && v[1] == '/')
			{
				inProgressList.Add(new System.DateTime(long.Parse(v.Substring(2))));
			}
		}
		
		forgeInProgress.inProgress = inProgressList.ToArray();
	}
	
	protected void OnGetForgeInProgress(ref int weaponID, ref ForgeInProgress inProgress)
	{
		// Creates and stores a record for an unknown weapon, so callers always receive a non-null
		// object.
		if (!m_ForgingInProgress.TryGetValue(weaponID, out inProgress))
		{
			inProgress = new ForgeInProgress();
			inProgress.optionID = weaponID;
			m_ForgingInProgress.Add(weaponID, inProgress);
		}
	}
	
	protected void OnGetAllForgeInProgress(ref List<ForgeInProgress> inProgressList)
	{
		// Returns a new list holding only weapons with at least one finish time still in the
		// future. ForgeElementUI.Forge refuses optimized forging when this list holds more than
		// one weapon or one other than the active weapon.
		inProgressList = new List<ForgeInProgress>();
		foreach (var kvp in m_ForgingInProgress.Values)
		{
			if (kvp.inProgress != null &&
				kvp.inProgress.Length > 0 &&
				kvp.GetInProgressCount() > 0)
			{
				inProgressList.Add(kvp);
			}
		}
	}

	protected void OnQueueForgeElementChange(ref string elementData)
	{
		// Changes that arrive without an active weapon are dropped.
		if (ForgeManager.ActiveWeaponID <= 0)
		{
			return;
		}

		m_UpdateQueue.Enqueue(elementData);
		// Only one processing coroutine runs; changes queued in the meantime are picked up by its
		// loop.
		if (!m_UpdateForgeElementQueueInProgress)
		{
			StartCoroutine("UpdateForgeElementQueue");
		}
	}

	private IEnumerator UpdateForgeElementQueue()
	{
		m_UpdateForgeElementQueueInProgress = true;
		while (m_UpdateQueue.Count > 0)
		{
			// The pan time shrinks as the backlog grows, counting the item about to be dequeued.
			// One queued item gives 0.25 s and five give 0.05 s. Fifty would give 0.005 s, which
			// is clamped to 0.01 s.
			var panTime = Mathf.Min(0.25f, Mathf.Max(0.01f, 0.25f / m_UpdateQueue.Count));
			var currentLoadout = m_UpdateQueue.Dequeue();
			var tokens = currentLoadout.Split(':');
			var elementName = tokens.Length == 0 ? string.Empty : tokens[0];
			// "gem:3" gives the name "gem" and the value "3"; a string without a colon gives an
			// empty value.
			var elementVal = tokens.Length <= 1 ? string.Empty : tokens[1];
			
			ForgeElement current = null;
			Messenger<string, ForgeElement>.BroadcastToAllListeners("GetForgeElementByName", ref elementName, ref current);
			// Elements that no listener returns are skipped without panning or updating the
			// loadout.
			if (null == current)
			{
				continue;
			}
			
			//pan camera
			var poi_x    = current.transform.position.x;
			var poi_y    = current.transform.position.y;
			var smoothtime = 0.0f;
			Messenger<float, float, float, float>.BroadcastToAllListeners("POIPositionNotification", ref poi_x, ref poi_y, ref smoothtime, ref panTime);
			
			//wait for pan completion
			bool cameraDone = true;
			// cameraDone starts true, so if no listener answers, the loop exits at once.
			while (true)
			{
				Messenger<bool>.BroadcastToAllListeners("IsCameraAtDestination", ref cameraDone);
				if (cameraDone)
				{
					break;
				}
				
				yield return null;
			}
			
			//wait a frame to allow the camera to complete
			yield return null;
			
			//update loadout
			if (null != m_CurrentForgeLoadout)
			{
				m_CurrentForgeLoadout.Entries[elementName] = elementVal;
				// Rebroadcasting the same loadout object also reaches this object's
				// OnSetCurrentForgeLoadout, which refreshes the auto-forge button.
				Messenger<ForgeLoadout>.BroadcastToAllListeners("SetCurrentForgeLoadout", ref m_CurrentForgeLoadout);
			}
			
			// Pauses at least 0.05 s between elements, even when the pan time is shorter.
			yield return new WaitForSeconds(Mathf.Max(panTime, 0.05f));
			current = null;
		}
		
		m_UpdateForgeElementQueueInProgress = false;
		// Unlocks that were held back while the queue ran are shown now.
		ShowForgeItemsUnlocked();
	}
	
	private void OnAutoForge()
	{
		// With auto-forge uses left, it requests the auto-forge directly. Otherwise it opens the
		// purchase dialog for that option, defaulting to in-app currency, and OnPurchaseResponse
		// completes the request on success.
		int autoForgeCount = EndGamesAPIUtilities.GetOptionCount(m_AutoForgeOptionID);
		if (autoForgeCount > 0)
		{
			DoAutoForge();
		}
		else
		{
			var defaultToCurrency = PurchaseDialogListener.Currency.IAP;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref m_AutoForgeOptionID, ref defaultToCurrency);
		}
	}
	
	private void DoAutoForge()
	{
		Messenger<int>.BroadcastToAllListeners("RequestAutoForge", ref ForgeManager.ActiveWeaponID);
	}
	
	private void OnShowForgeItemsUnlocked(ref Dictionary<string, int> items)
	{
		if (ForgeManager.ActiveWeaponID <= 0)
		{
			return;
		}
		
		// A newer set replaces any set still waiting; display is deferred while element changes
		// are still playing.
		m_QueuedItemUnlocks = items;
		if (!m_UpdateForgeElementQueueInProgress)
		{
			ShowForgeItemsUnlocked();
		}
	}
	
	private void ShowForgeItemsUnlocked()
	{
		if (null != m_QueuedItemUnlocks)
		{
			Messenger<Dictionary<string, int>>.BroadcastToAllListeners("ShowItemsUnlocked", ref m_QueuedItemUnlocks);
			// Cleared before the reload so the same unlocks can't be shown twice.
			m_QueuedItemUnlocks = null;
			
			//reload account after unlocking.
			ReloadAccount();
		}
	}
	
	private void ReloadAccount()
	{
		long endUID = -1;
		Messenger<long>.BroadcastToAllListeners("DrameLor:GetLocalAccountID", ref endUID);
		// Reloads the local account with the Options flag set; endUID stays −1 if no listener
		// answers.
		var loadFlags = new QuavaVoAPIModels.LoadAccountFlags(false, false);
		loadFlags.Options = true;
		Messenger<long, QuavaVoAPIModels.LoadAccountFlags>.BroadcastToAllListeners("DrameLor:LoadAccount", ref endUID, ref loadFlags);
	}
	
	private void OnPurchaseResponse(ref int optionID, ref EndGamesAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result)
	{
		if (ForgeManager.ActiveWeaponID <= 0)
		{
			return;
		}
		
		// Only a successful purchase of the auto-forge option triggers the request.
		if (response == EndGamesAPI.PurchaseResponse.SUCCESS && optionID == m_AutoForgeOptionID)
		{
			DoAutoForge();
		}
	}
}
