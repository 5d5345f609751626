/*
 * Shows a button only while the player is outside the lobby room and, when it is pressed,
 * broadcasts one of four offers. Start asks for the current lobby state through a ref broadcast,
 * and OnJoinedLobbyRoom, registered only while enabled, keeps it current; both paths end in
 * UpdateLobbyVisibility.
 */
using UnityEngine;

public class ButtonShowComboSplash : MonoBehaviour {
	
	protected bool m_InLobbyRoom;
	
	void Start() {
		// Listeners write the answer into m_InLobbyRoom; if no listener answers, it stays false
		// and the button shows.
		Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref m_InLobbyRoom);
		UpdateLobbyVisibility();
	}
	
	public void OnEnable() {
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
	}
	
	public void OnDisable(){
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
	}
	
	void ShowButton() {
		Utilities.HideAllRecursively(gameObject, false);
	}
	
	void HideButton() {
		Utilities.HideAllRecursively(gameObject, true);
	}
	
	void ButtonPressed() {
		QuavaVoAPIModels.UserRecord userRecord = null;
		// A listener fills userRecord; if none answers, it stays null and, unless videos are
		// available, the checks below fall through to the splash request.
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref userRecord);
		if (JavaScriptCommunicator.VideosAvailable()){
			JavaScriptCommunicator.ShowVideo();
		}
		else if (userRecord != null && userRecord.PremiumUser && EndGamesAPIUtilities.GetHasOption(SurfaceItems.s_BetaSeasonComboPack)){
			Messenger.BroadcastToAllListeners("ShowBundlesShopPage");
		}
		else if (userRecord != null && userRecord.PremiumUser && !EndGamesAPIUtilities.GetHasOption(SurfaceItems.s_BetaSeasonComboPack)){
			Messenger.BroadcastToAllListeners("RequestShowBetaSeasonComboPack");
		}
		else{
			Messenger.BroadcastToAllListeners("RequestShowSplashForComboPack");
		}
	}
	
	void OnJoinedLobbyRoom(ref bool joinedLobby) {
		if(m_InLobbyRoom != joinedLobby) {
			m_InLobbyRoom = joinedLobby;
			UpdateLobbyVisibility();
		}
	}
	
	void UpdateLobbyVisibility() {
		if (!m_InLobbyRoom) {
			ShowButton();
		} else {
			HideButton();
		}
	}
}
