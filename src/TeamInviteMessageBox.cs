/*
 * Popup for acting on a player picked from chat. A chat-options message stores the target's name,
 * account id, platform id and platform, and shows the panel when its AdminOnly flag matches the
 * viewer's role. The button handlers then broadcast requests about that stored target and dismiss
 * the panel: party invite, neighbor add, ignore, kick, or a ban or mute whose duration and reason
 * come from the radio buttons and text field. The target fields keep their values until the next
 * chat-options message, so each handler acts on the last player shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static QuavaVoAPIModels;

public class TeamInviteMessageBox : MonoBehaviour
{
	public SpriteText m_PlayerToInvite;

	public bool AdminOnly;
	
	public UIRadioBtn m_BtnDuration_15min;
	public UIRadioBtn m_BtnDuration_1hr;
	public UIRadioBtn m_BtnDuration_4hr;
	public UIRadioBtn m_BtnDuration_12hr;
	public UIRadioBtn m_BtnDuration_1day;
	public UIRadioBtn m_BtnDuration_2day;
	public UIRadioBtn m_BtnDuration_3day;
	public UIRadioBtn m_BtnDuration_Indefinite;
	
	public UITextField m_TextFieldReason;
	/// <summary>
	/// Text the reason field holds at Awake; GetBanMessage treats a field still equal to it as no
	/// reason given.
	/// </summary>
	protected string m_OriginalReasonMessage;
	
	public UIButton m_BtnKick;
	public UIButton m_BtnBan;
	
	
	
	/// <summary>
	/// Target data copied from the latest OnShowChatOptions message; -1, empty and UNKNOWN until
	/// one arrives.
	/// </summary>
	private long endIDOfTarget = -1;
	private string platformIDOfTarget = string.Empty;
	private PlatformExtraInfo.Platform platformOfTarget = PlatformExtraInfo.Platform.UNKNOWN;

	public void Awake()
	{
		if( null != m_TextFieldReason )
		{
			m_OriginalReasonMessage = m_TextFieldReason.Text;
		}
	}
	
	public void OnEnable()
	{
		Messenger< long, bool, string, string, PlatformExtraInfo.Platform >.AddListener( gameObject, "OnShowChatOptions", this.ShowChatOptionsMenu );
	}
	
	public void OnDisable()
	{
		Messenger< long, bool, string, string, PlatformExtraInfo.Platform >.RemoveListener( gameObject, "OnShowChatOptions", this.ShowChatOptionsMenu );		
	}

	private void DismissSelf()
	{
		UIPanel panel = GetComponent< UIPanel >();
		if( panel )
		{
			panel.Dismiss();
		}
	}
	
	/// <summary>
	/// Each listening box records the target, but only the one whose AdminOnly equals the viewer's
	/// admin/developer flag brings its panel in. For example, a viewer without that flag sees only
	/// a box with AdminOnly false. RefreshControls runs either way.
	/// </summary>
	private void ShowChatOptionsMenu( ref long endID, ref bool isAdminOrDeveloper, ref string nameToInvite, ref string platformID, ref PlatformExtraInfo.Platform platform )
	{
		UIPanel panel = GetComponent< UIPanel >();
		m_PlayerToInvite.Text = nameToInvite;
		endIDOfTarget = endID;
		platformIDOfTarget = platformID;
		platformOfTarget = platform;
		
		if(false == isAdminOrDeveloper)
		{
			// -- Show all of the non-admin options if the player is not an admon or developer.
			if(false == AdminOnly && null != panel )
			{
				panel.BringIn();
			}
		}
		else
		{
			// If the player is an admin, we only WANT to show the admin panel.
			if(AdminOnly && null != panel )
			{
				panel.BringIn();
			}
		}
		
		RefreshControls();
	}
	
	
	private void RefreshControls()
	{
		// Making sure these controls are returned to their default state.

		if(null != m_BtnDuration_Indefinite)
		{
			// Only in the editor/if its a developer
			Utilities.HideAllRecursively( m_BtnDuration_Indefinite.gameObject, !GlobalSettings.IsDev );
		}
		if (null != m_BtnKick)
		{
			// Only in the editor/if its a developer
			Utilities.HideAllRecursively( m_BtnKick.gameObject, !GlobalSettings.IsDev );
		}

		if (null != m_BtnBan)
		{
			// Only in the editor/if its a developer
			Utilities.HideAllRecursively( m_BtnBan.gameObject, !GlobalSettings.IsDev );
		}
	}

	public void TeamButtonPressed()
	{
		Messenger< long >.BroadcastToAllListeners( "RequestInviteToParty", ref endIDOfTarget );
		DismissSelf();
	}

	public void TeamCancelPressed()
	{
		DismissSelf();
	}
	
	public void NeighborButtonPressed()
	{
		string myPlatformID = string.Empty;
		
		UserRecord userData = null;
		// User info arrives when a listener fills the ref parameter; the platform id read from it
		// is sent with the target's as the neighbor pair.
		Messenger<UserRecord>.BroadcastToAllListeners( "DrameLor:GetUserInfo", ref userData );
		myPlatformID = userData.PlatformUserID;	
		
		Messenger< string, string >.BroadcastToAllListeners( "DrameLor:AddNeighborPlayer", ref platformIDOfTarget, ref myPlatformID );
		DismissSelf();
		// Invoke finds the method by its name string, so renaming RequestFriendsRefresh breaks
		// this call made four seconds later.
		Invoke( "RequestFriendsRefresh", 4.0f );
	}

	public void IgnoreButtonPressed()
	{
		Messenger< long >.BroadcastToAllListeners( "IgnorePlayer", ref endIDOfTarget );
		DismissSelf();
	}

	public void IgnoreCancelButtonPressed()
	{
		DismissSelf();
	}
	
	private void RequestFriendsRefresh()
	{
		Messenger.BroadcastToAllListeners( "RequestFriendRefresh" );
	}

	public void BanButtonPressed()
	{
		int banMinutes = GetBanMinutes();

		// Ban and mute send the same message and differ only in this type value: 2 here, 3 in
		// MuteButtonPressed.
		int banType = 2;
		string banMessage = GetBanMessage();
		Messenger< long, int, int, string, PlatformExtraInfo.Platform >.BroadcastToAllListeners( "DrameLor:BanPlayer", ref endIDOfTarget, ref banMinutes, ref banType, ref banMessage, ref platformOfTarget );

		DismissSelf();
		// The target id is passed by value, so the kick two seconds later still hits this player
		// even if the box is shown for someone else in the meantime.
		StartCoroutine( KickAfterDelay( endIDOfTarget ) );
	}
	
	public void MuteButtonPressed()
	{
		int banMinutes = GetBanMinutes();
		
		int banType = 3;
		string banMessage = GetBanMessage();
		Messenger< long, int, int, string, PlatformExtraInfo.Platform >.BroadcastToAllListeners( "DrameLor:BanPlayer", ref endIDOfTarget, ref banMinutes, ref banType, ref banMessage, ref platformOfTarget );
		
		
		DismissSelf();
		StartCoroutine( KickAfterDelay( endIDOfTarget ) );
	}	
	
	private IEnumerator KickAfterDelay( long accountID )
	{
		yield return new WaitForSeconds( 2.0f );
		Messenger< long >.BroadcastToAllListeners( "KickPlayer", ref accountID );
	}
	
	public void KickButtonPressed()
	{
		Messenger< long >.BroadcastToAllListeners( "KickPlayer", ref endIDOfTarget );
		DismissSelf();
	}
	
	/// <summary>
	/// Checks the radio buttons from shortest to longest and returns the first one set, in minutes.
	/// For example, 12hr gives 12*60 = 720 and 3day gives 4320. Missing buttons are skipped.
	/// </summary>
	public int GetBanMinutes()
	{
		if(null != m_BtnDuration_15min && 
			m_BtnDuration_15min.Value)
		{
			return 15;
		}
		else if(null != m_BtnDuration_1hr && 
			m_BtnDuration_1hr.Value)
		{
			return 60;
		}
		else if(null != m_BtnDuration_4hr && 
			m_BtnDuration_4hr.Value)
		{
			return 4 * 60;
		}
		else if(null != m_BtnDuration_12hr && 
			m_BtnDuration_12hr.Value)
		{
			return 12 * 60;
		}
		else if(null != m_BtnDuration_1day && 
			m_BtnDuration_1day.Value)
		{
			return 24 * 60;
		}
		else if(null != m_BtnDuration_2day && 
			m_BtnDuration_2day.Value)
		{
			return 2 * 24 * 60;
		}
		else if(null != m_BtnDuration_3day && 
			m_BtnDuration_3day.Value)
		{
			return 3 * 24 * 60;
		}
				
		// Reached when none of the seven timed buttons is set, which covers both the Indefinite
		// choice and no selection at all.
		return 100000000; // If its checked for indefinite, the backend will detect
		// long enough for indefinite.
	}
	
	/// <summary>
	/// Returns the typed reason, or an empty string when the field is missing or still holds its
	/// initial text.
	/// </summary>
	public string GetBanMessage()
	{
		if(null != m_TextFieldReason && 
			m_TextFieldReason.Text != m_OriginalReasonMessage )
		{
			return m_TextFieldReason.Text;
		}
		
		return string.Empty;
	}

}
