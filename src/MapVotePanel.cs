/*
 * Shows or hides the map preference panel when a "ShowMapVotePanel" message arrives. It adapts the
 * OK button and instructions to offline or online play. It remembers a message name to broadcast
 * when OK is pressed. A "SinglePlayerMapSelected" message just dismisses the panel.
 */
using UnityEngine;

public class MapVotePanel : MonoBehaviour 
{
	public UIBtnChangePanel m_OKButton;
	public SpriteText m_InstructionsLabel;
	protected string m_MessageToSendOnDismiss = string.Empty;
	protected UIPanel m_MyPanel;

	void Start()
	{
		m_MyPanel = GetComponent<UIPanel>();
	}

	void OnEnable()
	{
		Messenger<bool, string>.AddListener(gameObject, "ShowMapVotePanel", OnShowMapVotePanel);
		Messenger<int>.AddListener(gameObject, "SinglePlayerMapSelected", OnMapSelected);
	}
	
	void OnDisable()
	{
		Messenger<bool, string>.RemoveListener(gameObject, "ShowMapVotePanel", OnShowMapVotePanel);
		Messenger<int>.RemoveListener(gameObject, "SinglePlayerMapSelected", OnMapSelected);
	}
	
	void OnShowMapVotePanel(ref bool doShow, ref string messageToSend)
	{
		// Listeners are added in OnEnable, which runs before Start, so the message can arrive
		// before Start has cached the panel.
		if (null == m_MyPanel)
		{
			m_MyPanel = GetComponent<UIPanel>();
		}

		if (m_MyPanel == null)
		{
			return;
		}
		
		// Stored even when hiding. OnOKButtonPressed broadcasts it, and an empty string sends
		// nothing.
		m_MessageToSendOnDismiss = messageToSend;
		bool isOfflineMode = OfflineManager.IsOfflineMode();

		if (doShow)
		{
			// Hide the OK button if it is a single player game
			if (m_OKButton != null)
			{
				Utilities.HideAllRecursively(m_OKButton.gameObject, isOfflineMode);
			}
			
			// Update instructions dependent on the game mode
			if (m_InstructionsLabel != null)
			{
				if (isOfflineMode)
				{
					m_InstructionsLabel.Text = LocalizationManager.Translate("UIMainMenuAssets_MapPrefsInstructionsSingle");
				}
				else
				{
					m_InstructionsLabel.Text = LocalizationManager.Translate("UIMainMenuAssets_MapPrefsInstructionsMulti");
				}
			}

			// Asks the preference items to refresh before the panel is brought in.
			Messenger.BroadcastToAllListeners("UpdateMapPrefsItems");
			m_MyPanel.BringIn();		
		}
		else
		{
			m_MyPanel.Dismiss();
		}
	}

	void OnMapSelected(ref int mapSelected)
	{
		if (m_MyPanel != null)
		{
			m_MyPanel.Dismiss();
		}
	}
	
	void OnOKButtonPressed()
	{
		m_MyPanel.Dismiss();
		if (!string.IsNullOrEmpty(m_MessageToSendOnDismiss))
		{
			Messenger.BroadcastToAllListeners(m_MessageToSendOnDismiss);
		}
	}
}
