/*
 * Builds the chat language filter list and handles requests to dismiss the chat filter UI. At
 * Start it creates one prefab button for each supported chat language, and adds to the scroll list
 * each button that carries a ChatItemButton. While enabled, it listens on its own game object for
 * OnDismissRequested. It then dismisses through a UIPanelManager on the same object if one exists,
 * or otherwise through the filter panel.
 */
using UnityEngine;
using System.Collections.Generic;
using QuavaVo.Localization;

public class ChatOptionsManager : MonoBehaviour
{
	private bool m_IsPanelShowing;
	public UIScrollList m_LanguageFilterList;
	public GameObject m_LanguageFilterButtonPrefab;
	public UIPanel m_ChatFilterPanel;
	public UIBtnChangePanel m_OptionsButton;

	void OnEnable()
	{
		Messenger.AddListener( gameObject, "OnDismissRequested", new Callback( OnDismissPanelRequested ) );
	}

	void OnDisable()
	{
		// Removing this listener matches the one added in OnEnable, so a disabled object stops
		// reacting to dismiss requests.
		Messenger.RemoveListener( gameObject, "OnDismissRequested", new Callback( OnDismissPanelRequested ) );
	}

	// Use this for initialization
	void Start()
	{
		Dictionary<Locale, string> supportedLanguages = LocalizationManager.SupportedChatLanguages;
		foreach( KeyValuePair<Locale, string> language in supportedLanguages )
		{
			GameObject languageButton = Instantiate<GameObject>( m_LanguageFilterButtonPrefab );
			// A button whose prefab has no ChatItemButton is still instantiated but is never added
			// to the list.
			ChatItemButton chatItemButton = languageButton.GetComponent( "ChatItemButton" ) as ChatItemButton;
			if( chatItemButton )
			{
				chatItemButton.LanguageText.Text = language.Value;
				chatItemButton.LanguageCode = language.Key;
				m_LanguageFilterList.AddItem( languageButton );
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
	}

	void OptionsButtonPressed()
	{
		m_IsPanelShowing = !m_IsPanelShowing;
	}

	void OnDismissPanelRequested()
	{
		UIPanelManager panelManager = GetComponent<UIPanelManager>();
		if( null != panelManager )
		{
			panelManager.Dismiss();
		}
		else
		{
			((UIPanelBase)m_ChatFilterPanel).Dismiss();
		}
	}
}
