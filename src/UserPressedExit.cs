/*
 * Handles leaving a match. Offline, the exit button disables itself and loads the startup scene
 * after a delay; online, it shows a leaver menu and hides the options. The menu's answer arrives
 * as the leaver-hide message: true also loads the startup scene, and either answer dismisses the
 * menu. LoadScene tells the server a connected client is leaving, then loads the client start zone
 * or the requested scene.
 */
using UnityEngine;

public class UserPressedExit : MonoBehaviour 
{
	/// <summary>
	/// This scene is used only when no client start zone name is available.
	/// </summary>
	public string m_StartupScene = "Zone-Startup";
	public float m_Delay;
	public UIPanel m_LeaverMenu;
	
	public void OnEnable()
	{
		Messenger<bool>.AddListener( gameObject, "OnLeaverHide", HideLeaverMenu );
		Messenger.AddListener( gameObject, "OnLeaverShow", ShowLeaverMenu);
	}	
	
	public void OnDisable()
	{
		Messenger<bool>.RemoveListener( gameObject, "OnLeaverHide", HideLeaverMenu );
		Messenger.RemoveListener( gameObject, "OnLeaverShow", ShowLeaverMenu);
	}
	
	private void UserClickedExit()
	{
		if( OfflineManager.IsOfflineMode() )
		{
			UIButton UIButton = GetComponent<UIButton>();
			if(null != UIButton)
			{
				UIButton.controlIsEnabled = false;
			}

			// Invoke runs on scaled time, so a time scale of zero would stop the delayed load from
			// ever firing.
			Time.timeScale = 1.0f;
			Invoke("LoadStartupScene", m_Delay);
		}
		else
		{
			Messenger.BroadcastToAllListeners("OnLeaverShow");
			Messenger.BroadcastToAllListeners(MsgKeys.HideOptions);			
		}
	}

	private void UserClickedExitGame()
	{
		Application.Quit();
	}
	
	private void LoadStartupScene()
	{
		LoadScene( m_StartupScene );
	}
	
	public static void LoadScene( string sceneName )
	{
		PlayerNode offlinePlayerNode = null;
		Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref offlinePlayerNode);
		
		bool wasGameOver = false;
		Messenger<bool>.BroadcastToAllListeners("IsGameOver", ref wasGameOver);
		
		if(offlinePlayerNode != null && !wasGameOver)
		{
			float gameTimeElapsed = 0.0f;
			Messenger<float>.BroadcastToAllListeners("GetGameTimeElapsed", ref gameTimeElapsed);
		}
		
		// tell server we're leaving the match
		bool bOk = true;
		if ( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected )
		{
			Messenger.BroadcastToAllListeners("LeaveMatch");

			// If the match is already over, the scene loads at once even while connected.
			if (!wasGameOver)
			{
				// don't load the next scene right away - wait for the server to confirm
				bOk = false;
			}
		}
		
		if (bOk)
		{
			// load the scene we're exiting the match to
			string clientStartZone = NetworkObject.GetClientStartZone();

			if ((clientStartZone != null) && (clientStartZone.Length > 0))		// need a valid zone name
			{
				// A non-empty client start zone takes precedence over the scene passed in.
				SceneLoader.GetInstance().LoadScene(clientStartZone, true, true, true, true);
			}
			else
			{
				SceneLoader.GetInstance().LoadScene(sceneName, true, true, true, true);
			}
		}
	}
	
	/// <summary>
	/// True disables the button to block repeat presses and loads the startup scene after m_Delay.
	/// False only dismisses the menu.
	/// </summary>
	private void HideLeaverMenu( ref bool didPressBanMe )
	{
		if( didPressBanMe )
		{
			UIButton UIButton = GetComponent<UIButton>();
			if(null != UIButton)
			{
				UIButton.controlIsEnabled = false;
			}
			
			Invoke( "LoadStartupScene", m_Delay );
		}
		
		if( null != m_LeaverMenu )
		{
			m_LeaverMenu.Dismiss();
		}
	}
	
	private void ShowLeaverMenu()
	{
		if( null != m_LeaverMenu )
		{
			m_LeaverMenu.BringIn();
		}
	}
}
