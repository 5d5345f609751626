/*
 * Shows a single instance of a notification prefab while the forge requires a visit, meaning while
 * the requires-visit list is non-empty. Start reads the list from its current holder, and later
 * changes arrive through SetForgeRequiresVisitList. Opening the forge menu or joining a lobby room
 * can each hide the notification, depending on the two hide flags.
 */
using UnityEngine;

public class ForgeUpdateNotification : MonoBehaviour
{
	public GameObject m_UpdateNotificationPrefab;
	public GameObject m_NotificationHolderObj;
	public bool m_HideOnForgeOpen = true;
	public bool m_HideInLobby = true;
	protected GameObject m_UpdateNotificationInstance;
	/// <summary>
	/// Set by ForgeMenuOpened and never cleared in this class, so with m_HideOnForgeOpen set the
	/// notification stays hidden for this component's lifetime.
	/// </summary>
	protected bool m_ForgeOpened;
	protected bool m_ForgeRequiresVisit;
	protected bool m_IsInLobby;
	
	public void OnEnable()
	{
		Messenger<int[]>.AddListener(gameObject, "SetForgeRequiresVisitList", OnSetForgeRequiresVisitList);
		Messenger.AddListener(gameObject, "ForgeMenuOpened", OnForgeMenuOpened);
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
	}
	
	public void OnDisable()
	{
		Messenger<int[]>.RemoveListener(gameObject, "SetForgeRequiresVisitList", OnSetForgeRequiresVisitList);
		Messenger.RemoveListener(gameObject, "ForgeMenuOpened", OnForgeMenuOpened);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
	}
	
	public void Start()
	{
		int[] notificationList = null;
		Messenger<int[]>.BroadcastToAllListeners("GetForgeRequiresVisitList", ref notificationList);
		m_ForgeRequiresVisit = null != notificationList && notificationList.Length > 0;
		UpdateVisibility();
	}
	
	protected void OnSetForgeRequiresVisitList(ref int[] requiresVisitList)
	{
		m_ForgeRequiresVisit = null != requiresVisitList && requiresVisitList.Length > 0;
		UpdateVisibility();
	}
	
	protected void OnForgeMenuOpened()
	{
		m_ForgeOpened = true;
		UpdateVisibility();
	}
	
	protected void OnJoinedLobbyRoom(ref bool isInLobby)
	{
		m_IsInLobby = isInLobby;
		UpdateVisibility();
	}
	
	protected void UpdateVisibility()
	{
		// For example, a required visit with the menu opened and m_HideOnForgeOpen true gives
		// false, so any existing instance is destroyed.
		SetNotificationVisible(m_ForgeRequiresVisit && (!m_ForgeOpened || !m_HideOnForgeOpen) && (!m_IsInLobby || !m_HideInLobby));
	}
	
	private void SetNotificationVisible(bool visible)
	{
		if (visible)
		{
			if (null == m_UpdateNotificationInstance)
			{
				var parentTransform = null == m_NotificationHolderObj ? transform : m_NotificationHolderObj.transform;
				// Placed at the parent's position offset by the prefab's own position, with the
				// prefab's rotation, then parented to it. Later calls with true reuse this
				// instance.
				m_UpdateNotificationInstance = Instantiate(m_UpdateNotificationPrefab,
						parentTransform.position + m_UpdateNotificationPrefab.transform.position,
						m_UpdateNotificationPrefab.transform.rotation) as GameObject;
				m_UpdateNotificationInstance.transform.parent = parentTransform;
			}
		}
		else
		{
			if (null != m_UpdateNotificationInstance)
			{
				Destroy(m_UpdateNotificationInstance);
				m_UpdateNotificationInstance = null;
			}
		}
	}
}
