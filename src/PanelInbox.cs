/*
 * Shows social requests in a scroll list, grouped under one header per request type. Start clears
 * the list and polls JavaScriptCommunicator for the inbox at once and then every 120 seconds. Each
 * reply is merged by request ID into m_InboxRequests without removing anything, and RefreshInbox
 * then reconciles the scroll list with that dictionary. Entries leave the dictionary only when
 * their row's button is pressed, which refreshes again and closes the inbox once it is empty.
 * Callers asking for the size before the first reply are queued and answered on the next refresh.
 */
using QuavaVo.Localization;
using System.Collections.Generic;
using UnityEngine;

public class PanelInbox : PanelUtility
{
	public UIScrollList m_InboxScrollList;

	public GameObject m_ItemHeader;

	public InboxItemThumbnail m_ItemEmpty;

	public InboxItemThumbnail m_ItemGeneric;

	public InboxItemThumbnail m_ItemOrderGiftWarMark;

	/// <summary>
	/// Option ID used to build a placeholder ask request stored under the key "askfriend"; zero or
	/// below turns the placeholder off.
	/// </summary>
	public int m_AskRequestOptionID = 189;

	protected int m_InboxItemCount;

	/// <summary>
	/// Insertion cursor shared by the PopulateRequests calls of one refresh, so each type's header
	/// and rows land after the previous type's.
	/// </summary>
	protected int m_RefreshIdx;

	protected JavaScriptCommunicator.SocialInbox m_InboxRequests = new JavaScriptCommunicator.SocialInbox();

	/// <summary>
	/// One header instance per request type, created lazily from m_ItemHeader and reused across
	/// refreshes so it can be found in the list by reference.
	/// </summary>
	protected Dictionary<Constants.SocialRequestType, GameObject> m_Headers = new Dictionary<Constants.SocialRequestType, GameObject>();

	protected bool m_InboxFetched;

	/// <summary>
	/// Multicast delegate holding every caller that asked for the size before the first fetch.
	/// </summary>
	protected InboxSizeDelegate m_SizeCallbacks;

	public delegate void InboxSizeDelegate(int size);

	public override void OnEnable()
	{
		base.OnEnable();
		Messenger<JavaScriptCommunicator.SocialInbox>.AddListener(base.gameObject, MsgKeys.SocialInbox, OnSocialInbox);
		Messenger<InboxSizeDelegate>.AddListener(base.gameObject, "GetInboxSize", OnGetInboxSize);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		Messenger<JavaScriptCommunicator.SocialInbox>.RemoveListener(base.gameObject, MsgKeys.SocialInbox, OnSocialInbox);
		Messenger<InboxSizeDelegate>.RemoveListener(base.gameObject, "GetInboxSize", OnGetInboxSize);
	}

	public override void Start()
	{
		if ((bool)m_InboxScrollList)
		{
			m_InboxScrollList.ClearList(true);
		}
		base.Start();
		// The first request runs immediately.
		StartRepeatingRequest();
	}

	private void OnSocialInbox(ref JavaScriptCommunicator.SocialInbox socialInbox)
	{
		m_InboxFetched = true;
		foreach (KeyValuePair<string, JavaScriptCommunicator.SocialRequest> item in socialInbox)
		{
			// A known ID keeps its stored request; newer data for the same ID is ignored.
			if (!m_InboxRequests.ContainsKey(item.Key))
			{
				m_InboxRequests.Add(item.Key, item.Value);
			}
		}
		RefreshInbox();
	}

	private void OnGetInboxSize(ref InboxSizeDelegate callback)
	{
		if (callback != null)
		{
			if (m_InboxFetched)
			{
				callback(m_InboxItemCount);
			}
			else
			{
				m_SizeCallbacks += callback;
			}
		}
	}

	private void RefreshInbox()
	{
		if (!m_InboxScrollList || m_InboxRequests == null)
		{
			return;
		}
		// The placeholder ask request is left out of the count, so that placeholder never adds to
		// the reported size or the InboxCount broadcast.
		m_InboxItemCount = m_InboxRequests.Count - (m_InboxRequests.ContainsKey("askfriend") ? 1 : 0);
		// The placeholder is added after the count is taken, and only when the dictionary is empty
		// and the panel is not visible.
		if (m_InboxRequests.Count == 0 && !m_IsVisible)
		{
			AddAskRequest();
		}
		// Queued callers are answered once and the queue cleared; later askers get the count at
		// once because m_InboxFetched is set.
		if (m_SizeCallbacks != null)
		{
			m_SizeCallbacks(m_InboxItemCount);
			m_SizeCallbacks = null;
		}
		// Walks backwards so removing a row does not shift rows still to be visited; rows whose
		// request ID is gone are removed, and headers, which have no InboxItemThumbnail, are
		// skipped.
		for (int num = m_InboxScrollList.Count - 1; num >= 0; num--)
		{
			IUIListObject item = m_InboxScrollList.GetItem(num);
			if (item != null)
			{
				InboxItemThumbnail component = ((IUIObject)item).gameObject.GetComponent<InboxItemThumbnail>();
				if ((bool)component && !m_InboxRequests.ContainsKey(component.GetRequestID()))
				{
					m_InboxScrollList.RemoveItem(num, true);
				}
			}
		}
		m_RefreshIdx = 0;
		// The call order fixes the on-screen group order: ask, gift, help, invite, other.
		PopulateRequests(Constants.SocialRequestType.ask, "UImainmenuassets_InboxAskFriends");
		PopulateRequests(Constants.SocialRequestType.gift, "UImainmenuassets_InboxGifts");
		PopulateRequests(Constants.SocialRequestType.help, "UImainmenuassets_InboxHelpRequest");
		PopulateRequests(Constants.SocialRequestType.invite, "UImainmenuassets_InboxInvitation");
		PopulateRequests(Constants.SocialRequestType.other, "UImainmenuassets_InboxOther");
		Messenger<int>.BroadcastToAllListeners(MsgKeys.InboxCount, ref m_InboxItemCount);
	}

	private void AddAskRequest()
	{
		// The placeholder is added only when no ask request exists.
		if (m_AskRequestOptionID > 0 && m_InboxRequests.GetRequestsByType(Constants.SocialRequestType.ask).Count == 0)
		{
			JavaScriptCommunicator.SocialRequest socialRequest = JavaScriptCommunicator.GetSocialRequest(m_AskRequestOptionID, null, Locale.xx);
			if (socialRequest != null)
			{
				m_InboxRequests.Add("askfriend", socialRequest);
			}
		}
	}

	private void PopulateRequests(Constants.SocialRequestType type, string titleFormat)
	{
		Dictionary<string, JavaScriptCommunicator.SocialRequest> requestsByType = m_InboxRequests.GetRequestsByType(type);
		if ((bool)m_ItemHeader)
		{
			GameObject value;
			if (m_Headers.ContainsKey(type))
			{
				value = m_Headers[type];
			}
			else
			{
				value = UnityEngine.Object.Instantiate(m_ItemHeader);
				m_Headers.Add(type, value);
			}
			UIListItemContainer component = value.GetComponent<UIListItemContainer>();
			int headerItemIndex = GetHeaderItemIndex(component);
			// A missing header is inserted at the cursor when its type has requests; a listed
			// header of an empty type is removed and the cursor takes its index; otherwise the
			// cursor moves just past it. Example: gift header at 3 with two gifts sets the cursor
			// to 4, and the gift rows then move it to 6.
			if (requestsByType.Count > 0 && headerItemIndex < 0)
			{
				m_InboxScrollList.InsertItem(component, m_RefreshIdx);
				m_RefreshIdx++;
			}
			else if (headerItemIndex > -1 && requestsByType.Count == 0)
			{
				m_InboxScrollList.RemoveItem(headerItemIndex, false);
				m_RefreshIdx = headerItemIndex;
			}
			else if (headerItemIndex > -1)
			{
				m_RefreshIdx = headerItemIndex + 1;
			}
			SpriteText componentInChildren = value.GetComponentInChildren<SpriteText>();
			if ((bool)componentInChildren)
			{
				// The title is translated with the type's request count as argument, even for a
				// header that was just removed.
				componentInChildren.Text = LocalizationManager.Translate(titleFormat, null, requestsByType.Count);
			}
		}
		foreach (KeyValuePair<string, JavaScriptCommunicator.SocialRequest> item in requestsByType)
		{
			// Without a row template or scroll list no rows are created.
			if (!m_ItemGeneric || !m_InboxScrollList)
			{
				continue;
			}
			int requestItemIndex = GetRequestItemIndex(item.Key);
			// A new request gets a row at the cursor; an existing row only moves the cursor past
			// itself, so rows are never reordered.
			if (requestItemIndex < 0)
			{
				InboxItemThumbnail inboxItemThumbnail = UnityEngine.Object.Instantiate(m_ItemGeneric);
				inboxItemThumbnail.SetFromSocialRequest(item.Key, item.Value);
				inboxItemThumbnail.SetButtonDelegate(ItemButtonPressDelegate);
				m_InboxScrollList.InsertItem(inboxItemThumbnail.GetComponent<UIListItemContainer>(), m_RefreshIdx);
				m_RefreshIdx++;
			}
			else
			{
				m_RefreshIdx = requestItemIndex + 1;
			}
		}
	}

	private void StartRepeatingRequest()
	{
		CancelInvoke("RequestUpdate");
		// Cancelling first keeps repeated calls from stacking a second repeating invoke.
		InvokeRepeating("RequestUpdate", 0f, 120f);
	}

	private void RequestUpdate()
	{
		JavaScriptCommunicator.GetSocialInbox();
	}

	private void ItemButtonPressDelegate(string requestID)
	{
		if (m_InboxRequests != null && !(null == m_InboxScrollList))
		{
			// Removing the request and refreshing deletes its row and, if its type is now empty,
			// that type's header.
			m_InboxRequests.Remove(requestID);
			RefreshInbox();
			// The count includes the placeholder, so the inbox closes only when nothing at all is
			// left.
			if (m_InboxRequests.Count == 0)
			{
				Messenger.BroadcastToAllListeners(MsgKeys.CloseInbox);
			}
		}
	}

	private int GetHeaderItemIndex(UIListItemContainer header)
	{
		if (null == m_InboxScrollList)
		{
			return -1;
		}
		int i = 0;
		int count = m_InboxScrollList.Count;
		for (; i < count; i++)
		{
			IUIListObject item = m_InboxScrollList.GetItem(i);
			if (item != null)
			{
				UIListItemContainer component = ((IUIObject)item).gameObject.GetComponent<UIListItemContainer>();
				// Compared by reference, which finds the cached header instance.
				if ((bool)component && component == header)
				{
					return i;
				}
			}
		}
		return -1;
	}

	private int GetRequestItemIndex(string requestID)
	{
		if (null == m_InboxScrollList)
		{
			return -1;
		}
		int i = 0;
		int count = m_InboxScrollList.Count;
		for (; i < count; i++)
		{
			IUIListObject item = m_InboxScrollList.GetItem(i);
			if (item != null)
			{
				InboxItemThumbnail component = ((IUIObject)item).gameObject.GetComponent<InboxItemThumbnail>();
				if ((bool)component && component.GetRequestID() == requestID)
				{
					return i;
				}
			}
		}
		return -1;
	}
}
