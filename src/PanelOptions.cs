/*
 * Drives the options panel: toggle buttons mirror GlobalSettings and Screen values, and their
 * handlers flip a setting and then redraw. ToggleOptions and HideOptions messages show or dismiss
 * the UIPanel. The transition-end delegates track visibility, save the settings, and on an
 * adventure map pause time while the panel is shown. RefreshControls also decides whether the quit
 * and concede buttons appear and are usable, and it schedules itself to run again every two
 * seconds.
 */
using uLink;
using MonoBehaviour = UnityEngine.MonoBehaviour;
using UnityEngine;

public class PanelOptions : MonoBehaviour 
{
	public UIStateToggleBtn m_ButtonMuteAudio	 		= null;
	public UIStateToggleBtn m_ButtonMuteMusic	 		= null;
	public UIStateToggleBtn m_ButtonFullScreen	 		= null;
	public UIStateToggleBtn m_ButtonFullScreenStandalone= null;
	public SpriteText	    m_TextMuteMusic          	= null;
	public UIStateToggleBtn m_ButtonRightClickThrusts	= null;
	public UIStateToggleBtn m_ButtonVSync        		= null;
	public UIStateToggleBtn m_ButtonVSync2       		= null;
	public UIStateToggleBtn m_ButtonTutorialTipsEnabled	= null;
	public UIStateToggleBtn m_ButtonMobileJoystick		= null;
	public UIStateToggleBtn m_ButtonMobileAutoFire		= null;
	public UIStateToggleBtn m_ButtonUseLegacyControls	= null;
	public UIButton         m_ButtonConcede 			= null;
	public UIButton		    m_ButtonQuit    			= null;
	public UIPanel          m_QuitPanel     			= null;
	public UIButton		    m_ButtonDisconnect 			= null;
	public SpriteText       m_TextUID       			= null;
	public UITextField      m_PromoCodeField			= null;
	public UIButton			m_KeyBindButton				= null;
	public UIPanel			m_PanelRebindControls		= null;
	
	/// <summary>
	/// Time scale saved when the panel pauses the game, restored on dismiss.
	/// </summary>
	private float m_PrePausedTimeScale = 1.0f;
	/// <summary>
	/// Set only when a transition ends, so it lags a BringIn or Dismiss that is still running.
	/// </summary>
	private	bool  m_IsVisible	       = false;
	private UIPanel m_MyUIPanel        = null;

    public void Start()
    {
		m_MyUIPanel = GetComponent<UIPanel>();
		if( null != m_MyUIPanel )
		{
			// Visibility is recorded when the transitions end, not when they start; a missing
			// transition registers no delegate.
			m_MyUIPanel.GetTransition( UIPanelManager.SHOW_MODE.BringInForward )?.AddTransitionEndDelegate( OnBringInComplete );
			m_MyUIPanel.GetTransition( UIPanelManager.SHOW_MODE.DismissForward )?.AddTransitionEndDelegate( OnDismissComplete );
		}
		if( null != m_TextUID )
		{
			QuavaVoAPIModels.UserRecord user = EndGamesAPIUtilities.GetCurrentUser();
			// Falls back to "<unknown>" when no current user is available.
			m_TextUID.Text = "UID: "+(user==null? "<unknown>" : user.EndAccountID.ToString());
		}
		
		RefreshControls();
    }
	
	public virtual void OnEnable()
	{
		Messenger.AddListener( gameObject, MsgKeys.ToggleOptions, OnToggleOptionsPanel );
		Messenger.AddListener( gameObject, MsgKeys.HideOptions, OnHideOptionsPanel );
	}
	
	public virtual void OnDisable()
	{
		Messenger.RemoveListener( gameObject, MsgKeys.ToggleOptions, OnToggleOptionsPanel );
		Messenger.RemoveListener( gameObject, MsgKeys.HideOptions, OnHideOptionsPanel );
	}
	
	public void OnToggleOptionsPanel()
	{
		if( null != m_MyUIPanel )
		{
			if( true == m_IsVisible )
			{
	            m_MyUIPanel.Dismiss();
				// Settings are saved on the dismiss request here and saved again in
				// OnDismissComplete.
				GlobalSettings.Save();
			}
			else
			{
				m_MyUIPanel.BringIn();
			}
		}
	}
	
	public void OnHideOptionsPanel()
	{
		// Only dismisses; it never opens a hidden panel.
		if( true == m_IsVisible )
		{
			OnToggleOptionsPanel();
		}
	}
	
	public void OnBringInComplete( EZTransition EZTFinished )
	{
		m_IsVisible = true;
		RefreshControls();
		
		// Time is frozen only when an adventure map name is set, and the scale in effect is kept
		// for OnDismissComplete.
		if (!string.IsNullOrEmpty (GlobalSettings.sAdventureMapName))
		{
			m_PrePausedTimeScale = Time.timeScale;
			Time.timeScale = 0;
		}
	}
	
	public void OnDismissComplete( EZTransition EZTFinished )
	{
		m_IsVisible = false;
		GlobalSettings.Save();
		
		if (!string.IsNullOrEmpty (GlobalSettings.sAdventureMapName))
		{
			Time.timeScale = m_PrePausedTimeScale;
		}		
	}
	
	public void OnToggleRightClickThrusts()
	{
		GlobalSettings.ToggleRightClickThrusts();
		RefreshControls();
	}
	
	private void OnToggleFullScreen()
	{
		GlobalSettings.ToggleFullScreenInGame();
		RefreshControls();
	}
	
	private void OnToggleFullScreenStandalone()
	{
		// The standalone toggle flips the Unity screen mode directly instead of going through
		// GlobalSettings.
		Screen.fullScreen = !Screen.fullScreen;
		RefreshControls();
	}
	
	private void OnToggleAudioMute()
	{
		GlobalSettings.ToggleAudioMuted();
		RefreshControls();
	}
	
	private void OnToggleMusicMute()
	{
		GlobalSettings.ToggleMusicMuted();
		RefreshControls();
	}
	
	private void OnToggleVSync()
	{
		GlobalSettings.ToggleVSync();
		RefreshControls();
	}
	
	private void OnToggleTutorialPopups()
	{
		GlobalSettings.ToggleTutorialTipsEnabled();
		RefreshControls();
	}
	
	private void OnToggleMobileJoystick()
	{
		GlobalSettings.ToggleMobileJoystick();
		RefreshControls();
	}
	
	private void OnToggleMobileAutoFire()
	{
		GlobalSettings.ToggleMobileAutoFire();
		RefreshControls();
	}
	
	private void OnToggleLegacyControls()
	{
		GlobalSettings.ToggleClickToMove();
		RefreshControls();
		
		bool clickToMove = GlobalSettings.GetClickToMove();
		// Broadcasts the new click-to-move value, so listeners do not need to read GlobalSettings.
		Messenger<bool>.BroadcastToAllListeners("ToggleClickToMove", ref clickToMove);
	}
	
	private void OnConcede()
	{
		Messenger.BroadcastToAllListeners( "InitiateConcede" );
		// Conceding also closes the panel if it is open.
		OnToggleOptionsPanel();
	}
	
	private void OnDisconnect()
	{
		MonoBehaviour obj       = this;
		// The message box gets this object and the callback's name, so a listener can call back
		// OnDisconnectConfirm when the user answers.
		string treatAsFunction  = "OnDisconnectConfirm";
		string treatAsArg1      = string.Empty;
		string treatAsTitle     = "MessageBox_YesNo";
		string treatAsPrompt    = "Are you sure you want to disconnect from Facebook? You will be logged out of the game.";
		string treatAsButtons   = "Yes|No";
		
		Messenger<string,MonoBehaviour,string,string,string,string>
			.BroadcastToAllListeners( "MessageBoxCustom", ref treatAsTitle, ref obj, ref treatAsFunction, ref treatAsArg1, ref treatAsPrompt, ref treatAsButtons );
	}
	
	private void OnDisconnectConfirm()
	{
		// In the editor the page is reloaded instead of revoking the Facebook authorization.
		if (Application.isEditor)
			JavaScriptCommunicator.ReloadPage();
		else
			FacebookInterface.Deauthorize();
	}
	
	public void OnRedeemCode()
	{
		if( null != m_PromoCodeField )
		{
			string promoCode = m_PromoCodeField.Text;
			Messenger<string>.BroadcastToAllListeners("DrameLor:RedeemPromoCode", ref promoCode );
			// The field is cleared straight after the broadcast, whatever the result.
			m_PromoCodeField.Text = string.Empty;
		}
	}

	private void RefreshControls()
	{
		if( null != m_ButtonMuteAudio )
		{
			// The audio and music toggles are inverted: muted shows state 0 and unmuted state 1.
			// The legacy-controls toggle below is inverted in the same way.
			m_ButtonMuteAudio.SetToggleState( GlobalSettings.GetIsAudioMuted()? 0 : 1 );
		}
		
		// Music controls are hidden while all audio is muted.
		HideMusicControls( GlobalSettings.GetIsAudioMuted() );
		
		if( null != m_ButtonMuteMusic )
		{
			m_ButtonMuteMusic.SetToggleState( GlobalSettings.GetIsMusicMuted()? 0 : 1 );
		}
		
		if( null != m_ButtonFullScreen )
		{
			m_ButtonFullScreen.SetToggleState( GlobalSettings.GetIsFullScreenInGame()? 1 : 0 );
		}
		
		if( null != m_ButtonFullScreenStandalone )
		{
			m_ButtonFullScreenStandalone.SetToggleState( Screen.fullScreen? 1 : 0 );
		}
		
		if( null != m_ButtonRightClickThrusts )
		{
			m_ButtonRightClickThrusts.SetToggleState( GlobalSettings.GetIsRightClickThrusts()? 1 : 0 );
		}

		if( null != m_ButtonVSync )
		{
			m_ButtonVSync.SetToggleState( GlobalSettings.GetVSyncEnabled() ? 1 : 0 );
		}

		if( null != m_ButtonVSync2 )
		{
			m_ButtonVSync2.SetToggleState( GlobalSettings.GetVSyncEnabled() ? 1 : 0 );
		}

		if( null != m_ButtonTutorialTipsEnabled )
		{
			m_ButtonTutorialTipsEnabled.SetToggleState( GlobalSettings.GetTutorialTipsEnabled() ? 1 : 0 );
		}

		if( null != m_ButtonMobileJoystick )
		{
			m_ButtonMobileJoystick.SetToggleState( GlobalSettings.GetMobileJoystick() ? 1 : 0 );
		}

		if( null != m_ButtonMobileAutoFire )
		{
			m_ButtonMobileAutoFire.SetToggleState( GlobalSettings.GetMobileAutoFire() ? 1 : 0 );
		}

		if( null != m_ButtonUseLegacyControls )
		{
			m_ButtonUseLegacyControls.SetToggleState( GlobalSettings.GetClickToMove()? 0 : 1 );
		}

		//  Hide the Quit/Concede options outside a game and during the tutorial
		if( null != m_QuitPanel )
		{
			bool hideQuitPanel = GetHideQuitPanel();
			if( null != m_ButtonQuit )
			{
				Utilities.HideAllRecursively( m_ButtonQuit.gameObject, hideQuitPanel );
			}

			if( null != m_ButtonConcede )
			{
				Utilities.HideAllRecursively( m_ButtonConcede.gameObject, hideQuitPanel );
			}

			if( !hideQuitPanel )
			{
				if( null != m_ButtonConcede )
				{
					// When this is not a connected uLink client, Concede is dimmed to half alpha
					// and stays usable only in the standalone client.
					if( !uLink.Network.isClient	||	uLink.Network.status != uLink.NetworkStatus.Connected )
					{
						Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(m_ButtonConcede.gameObject, 0.5f);
						Utilities.SetEnabledOnParentAndChildren(m_ButtonConcede.gameObject, PlatformExtraInfo.IsStandaloneClient());
					}
					else
					{
						Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(m_ButtonConcede.gameObject, 1.0f);
						Utilities.SetEnabledOnParentAndChildren(m_ButtonConcede.gameObject, true);
					}
				}
			}
		}
		
		// Each call schedules another in two seconds, so the buttons also follow changes made
		// elsewhere, such as the network status.
		Invoke("RefreshControls", 2.0f);
	}
        
	private void HideMusicControls( bool DoHide )
	{
		if( null != m_ButtonMuteMusic )
		{
			m_ButtonMuteMusic.Hide( DoHide );
		}
		
		if( null != m_TextMuteMusic )
		{
			m_TextMuteMusic.Hide( DoHide );
		}
	}

	/// <summary>
	/// Returns the position of name in QualitySettings.names, or -1 if there is no exact match.
	/// </summary>
	private static int GetQualityLevelByName(string name)
	{
		string[] qualityNames = QualitySettings.names;
		for( int i = 0; i < qualityNames.Length; ++i )
		{
			if( qualityNames[i] == name )
			{
				return i;
			}
		}

		return -1;
	}

	private static bool GetHideQuitPanel()
	{
		// Quit and Concede are always hidden outside a game.
		if( JavaScriptCommunicator.m_InGame == false )
		{
			return true;
		}

		//  Check for standalone client
		if( TutorialManager.IsTutorialActive() && !PlatformExtraInfo.IsStandaloneClient() )
		{
			bool isUserLoaded = false;
			Messenger<bool>.BroadcastToAllListeners( "DrameLor:IsUserLoaded", ref isUserLoaded );
			
			// During the tutorial on a non-standalone client, they are hidden only for a loaded
			// user who has none of the three listed options. Any one of them shows them again.
			if( isUserLoaded &&
              !EndGamesAPIUtilities.GetHasOption( (int)Constants.Options.BasicTutorialComplete ) &&
              !EndGamesAPIUtilities.GetHasOption( (int)Constants.Achievements.Proven ) &&
              !EndGamesAPIUtilities.GetHasOption( (int)Constants.Missions.Act01 ) )
			{
				return true;
			}
		}
		
		return false;
	}

	private void BringInControlsPanel()
	{
		if (m_PanelRebindControls != null)
		{
			m_PanelRebindControls.BringIn();
		}
	}
}
