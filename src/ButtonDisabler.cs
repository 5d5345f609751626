/*
 * Dims this button and its children to m_DisabledAlpha and disables every child sprite control, at
 * Start and again whenever user info finishes loading. With m_OnlyDisableInTutorialMode set, it
 * does so only while the tutorial is active, the user is loaded and neither the tutorial-complete
 * option nor the Proven achievement is held. Nothing here enables the controls again.
 */
using UnityEngine;

public class ButtonDisabler : MonoBehaviour
{
	public bool m_OnlyDisableInTutorialMode;
	public float m_DisabledAlpha = 0.5f;


	//-------------------------------------------------------------------------
	void OnEnable()
	{
		Messenger.AddListener( gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo );
	}


	//-------------------------------------------------------------------------
	void OnDisable()
	{
		Messenger.RemoveListener( gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo );
	}


	//-------------------------------------------------------------------------
	void Start()
	{
		CheckForAndDisableButton();
	}


	//-------------------------------------------------------------------------
	void OnLoadUserInfo()
	{
		CheckForAndDisableButton();
	}


	//-------------------------------------------------------------------------
	void CheckForAndDisableButton()
	{
		if ( m_OnlyDisableInTutorialMode )
		{
			if ( !TutorialManager.IsTutorialActive() )
			{
				return;
			}

			bool isUserLoaded = false;
			// If no listener reports a loaded user, the flag stays false and the button is left
			// alone until the load message triggers another check.
			Messenger<bool>.BroadcastToAllListeners( "DrameLor:IsUserLoaded", ref isUserLoaded );

			if ( isUserLoaded == false || EndGamesAPIUtilities.GetHasOption( (int)Constants.Options.BasicTutorialComplete ) || EndGamesAPIUtilities.GetHasOption( (int)Constants.Achievements.Proven ) )
			{
				return;
			}
		}

		Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText( gameObject, m_DisabledAlpha );

		AutoSpriteControlBase[] controls = GetComponentsInChildren<AutoSpriteControlBase>();
		foreach ( AutoSpriteControlBase control in controls )
		{
			control.controlIsEnabled = false;
		}
	}
}
