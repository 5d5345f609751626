/*
 * Asks the user to confirm adding another player as a friend, then sends both platform IDs and
 * disables the button. SetAccountInfo must run before a press: it records the pressing user's ID,
 * taken from the user record a listener returns, and the target's ID. OnPressed opens a yes/no
 * message box that names this component and AcceptNeighbor as the method to call back.
 */
using UnityEngine;

public class ButtonFriendNeighbor : MonoBehaviour
{
	protected string m_PlatformIDOfButton = "";
	protected string m_PlatformIDOfPresser = "";

	//------------------------------------------------------------------------
	public void SetAccountInfo( string PlatformID )
	{
		QuavaVoAPIModels.UserRecord userRecord = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners( "DrameLor:GetUserInfo", ref userRecord );
		m_PlatformIDOfPresser = userRecord.PlatformUserID;
		
		m_PlatformIDOfButton = PlatformID;
	}

	//-------------------------------------------------------------------------
	public void OnPressed()
	{
		MonoBehaviour componentToNotify = this;
		string method = "AcceptNeighbor";
		string methodArg = string.Empty;
		string messageBoxType = "MessageBox_YesNo";
		string reason = "Add this player as a Dragons and Titans Friend?";
		string overrideButtonText = "Yes|No";
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners( "MessageBoxCustom", ref messageBoxType, ref componentToNotify, ref method, ref methodArg, ref reason, ref overrideButtonText );
	}


	//-------------------------------------------------------------------------
	private void AcceptNeighbor()
	{
		Messenger<string, string>.BroadcastToAllListeners( "DrameLor:AddNeighborPlayer", ref m_PlatformIDOfButton, ref m_PlatformIDOfPresser );

		UIButton uiButton = GetComponent<UIButton>();
		// Dimming and disabling the button after the request keeps the same player from being
		// added again from it.
		Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText( uiButton.gameObject, 0.4f );
		uiButton.controlIsEnabled = false;
	}
}
