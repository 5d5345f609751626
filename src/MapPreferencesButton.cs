using UnityEngine;

public class MapPreferencesButton : MonoBehaviour
{
	protected UIPanel mapVotePanel;

	void Start()
	{
		MainMenuManager.Menu mapVote = MainMenuManager.Menu.MapVote;
		// Fills mapVotePanel by ref. It stays null if no listener answers.
		Messenger<MainMenuManager.Menu, UIPanel>.BroadcastToAllListeners(
			"GetPanelFromMainMenu", ref mapVote, ref mapVotePanel);

		//set all maps selected on load, only on first select
		string userMapPrefs = GlobalSettings.GetMapPreferencesString();
		// Empty preferences mean a first run: every map is selected, and the panel opens only
		// outside adventure and tutorial.
		if (string.IsNullOrEmpty(userMapPrefs) && (null != mapVotePanel))
		{
			bool isInAdventure = !string.IsNullOrEmpty(GlobalSettings.sAdventureMapName);
			bool isInTutorial = TutorialManager.IsTutorialActive();
			GlobalSettings.SetMapPreferences(GlobalSettings.GetAllMaps());
			if (!isInAdventure && !isInTutorial)
			{
				mapVotePanel.BringIn();
			}
		}

		// The item refresh is sent half a second later rather than from Start.
		Invoke("DelayedUpdateMapPrefs",0.5f);
	}

	void DelayedUpdateMapPrefs()
	{
		Messenger.BroadcastToAllListeners("UpdateMapPrefsItems");
	}

	void PVPButtonPressed()
	{
		if (PlatformExtraInfo.IsMobile(true))
		{
			// Don't show panel for mobile, go with map selection of "all"
			Messenger.BroadcastToAllListeners("MPModePVPConfirmed");
		}
		else
		{
  			// On OK, the panel broadcasts this confirm message, so the mode starts only after map
  			// selection.
  			bool show = true;
			string msgToSend = "MPModePVPConfirmed";
			Messenger<bool, string>.BroadcastToAllListeners("ShowMapVotePanel", ref show, ref msgToSend);
		}
	}

	void COOPButtonPressed()
	{
		if (PlatformExtraInfo.IsMobile(true))
		{
			// Don't show panel for mobile, go with map selection of "all"
			Messenger.BroadcastToAllListeners("MPModeCOOPConfirmed");
		}
		else
		{
  			bool show = true;
			string msgToSend = "MPModeCOOPConfirmed";
			Messenger<bool, string>.BroadcastToAllListeners("ShowMapVotePanel", ref show, ref msgToSend);
		}
	}
}
