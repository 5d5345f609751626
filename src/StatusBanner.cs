/*
 * Shows or hides one status text line in response to messages, listening only while enabled.
 */
using UnityEngine;

public class StatusBanner : MonoBehaviour 
{
	[SerializeField]
	private SpriteText m_StatusText = null;
	
	public virtual void OnEnable()
	{
		Messenger<string>.AddListener(this.gameObject, MsgKeys.ShowStatusBannerMessage, OnShowStatusBannerMessage);
		Messenger.AddListener(this.gameObject, MsgKeys.HideStatusBannerMessage, OnHideStatusBannerMessage);
	}

	public virtual void OnDisable()
	{
		Messenger<string>.RemoveListener(this.gameObject, MsgKeys.ShowStatusBannerMessage, OnShowStatusBannerMessage);
		Messenger.RemoveListener(this.gameObject, MsgKeys.HideStatusBannerMessage, OnHideStatusBannerMessage);
	}

	/// <summary>
	/// Replaces the text and unhides it; with no text object assigned, both messages are ignored.
	/// </summary>
	private void OnShowStatusBannerMessage( ref string msg )
	{
		if( null != m_StatusText )
		{		
			m_StatusText.Text = msg;
			m_StatusText.Hide( false );
		}
	}
	
	private void OnHideStatusBannerMessage()
	{
		if( null != m_StatusText )
		{
			m_StatusText.Hide( true );
		}
	}
}
