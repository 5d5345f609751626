/*
 * Shows a purchasable pack's web thumbnail, looked up by m_OptionID, and routes its button's press
 * to OnBuyPackPressed. The press broadcasts "PackThumbnailClicked" with the pack type.
 */
using QuavaVo.Localization;
using UnityEngine;

public class PanelPackThumbnail : MonoBehaviour
{
	public enum PackType
	{
		WEAPON,
		SHIP,
	};

	public int m_OptionID = -1;
	public UIButton m_ButtonShip;
	public PackType m_Type;

	public WebUIImage m_WebThumbnail;

	void Start()
	{
		// -1 means no option is assigned, so no image loads and presses are ignored.
		if( m_OptionID != -1 )
		{
			QuavaVoAPIModels.Option option = null;
			if( EndGamesAPIUtilities.GetOption( m_OptionID, out option, Locale.xx ) )
			{
				if( null != option 	&&	m_WebThumbnail )
				{
					m_WebThumbnail.LoadImage( option.ThumbnailUrl );
				}
			}
		}
		
		if( m_ButtonShip != null )
		{
			// The button calls the method by name, so renaming OnBuyPackPressed breaks the click.
			m_ButtonShip.scriptWithMethodToInvoke = this;
			m_ButtonShip.methodToInvoke = "OnBuyPackPressed";
		}
	}

	private void OnBuyPackPressed ()
	{
		if( m_OptionID == -1 )
		{
			return;
		}
		
		Messenger<PackType>.BroadcastToAllListeners( "PackThumbnailClicked", ref m_Type );
	}
}
