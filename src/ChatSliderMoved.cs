using UnityEngine;

public class ChatSliderMoved : MonoBehaviour 
{
	// We need to get the message manager so we can un-fade the items when moving the slider.

	private MessageManager m_MessageManager;
	// Use this for initialization
	void Start () 
	{
		// The lookup is by exact object name. A missing object or component is only logged, and
		// m_MessageManager stays null.
		GameObject messageManager = GameObject.Find( "Message_Manager" );
		if( null != messageManager)
		{
			m_MessageManager = messageManager. GetComponent<MessageManager>();
			if(null == m_MessageManager )
			{
				Debug.LogError("Failed to get MessageManager component from Message_Manager object");
			}
		}
		else
		{
			Debug.LogError("Failed to get Message_Manager");
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
	}

	void SliderMoved()
	{
		// Un-fade the items.
		m_MessageManager.UnFadeAllMessages("ChatListItem");
	}
}
