using UnityEngine;

public class InboxMessageIndicator : MonoBehaviour {

	//==========================================================
	//==========================================================
	public GameObject 	m_NewMessagesIndicator;
	public SpriteText 	m_NewMessagesCount;
	
	protected int m_InboxItemCount = 0;
	
	//==========================================================
	//==========================================================
	void OnEnable()
	{
		Messenger<JavaScriptCommunicator.SocialInbox>.AddListener(gameObject, MsgKeys.SocialInbox, OnSocialInbox);
		Messenger<int>.AddListener(gameObject, MsgKeys.InboxCount, OnInboxCount);
	}
    void OnDisable()
	{
		Messenger<JavaScriptCommunicator.SocialInbox>.RemoveListener(gameObject, MsgKeys.SocialInbox, OnSocialInbox);
		Messenger<int>.RemoveListener(gameObject, MsgKeys.InboxCount, OnInboxCount);
	}

	//==========================================================
	void Start() 
	{
		UpdateMessageIndicators();
		
		JavaScriptCommunicator.GetSocialInbox();
	}
	
	//==========================================================
	void UpdateMessageIndicators()
	{
		if (null != m_NewMessagesIndicator)
			Utilities.HideAllRecursively(m_NewMessagesIndicator.gameObject, (m_InboxItemCount <= 0));
		
		if (null != m_NewMessagesCount)
			m_NewMessagesCount.Text = m_InboxItemCount.ToString();
	}

	//==========================================================
	void OnSocialInbox(ref JavaScriptCommunicator.SocialInbox socialInbox)
	{
		m_InboxItemCount = socialInbox.Count;
		UpdateMessageIndicators();
	}
	
	void OnInboxCount(ref int count)
	{
		m_InboxItemCount = count;
		UpdateMessageIndicators();
	}
}
