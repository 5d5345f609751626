using UnityEngine;
using System.Collections;

/// <summary>
/// Drives one forge element's countdown and its buttons. Requests are keyed by
/// ForgeManager.ActiveWeaponID and m_ElementName.
/// </summary>
public class ForgeElementUI : MonoBehaviour
{
	[HideInInspector]
	public string m_ElementName = string.Empty;
	public ForgeElement.State m_State;
	
	public int m_OptionID;
	public UIProgressBar m_ProgressBar;
	public SpriteText m_ProgressText;
	
	public BasicEffect m_UpgradeEffect;

	public void UpdateExpirationDate(System.DateTime expireTime)
	{
		Utilities.HideParentAndChildrenButtonsSpritesAndText(gameObject, false);
		// Stop by name before starting so only one countdown runs per element. The string
		// overloads must be used together for the stop to find the running coroutine.
		StopCoroutine("ProgressBarCoroutine");
		StartCoroutine("ProgressBarCoroutine", expireTime);
	}
	
	protected IEnumerator ProgressBarCoroutine(System.DateTime expireTime)
	{
		ForgeDefinition fDef = null;
		// The definition is fetched once per countdown. If nothing answers, fDef stays null, the
		// bar stays at 0 and only the text counts down.
		Messenger<ForgeDefinition>.BroadcastToAllListeners("GetForgeDefinition", ref fDef);
		
		while (true)
		{
			var curTime = System.DateTime.UtcNow;
			if (expireTime <= curTime)
			{
				break;
			}
			
			var remaining = expireTime - curTime;
			if (null != m_ProgressBar)
			{
				// Example: with m_MinutesToUpgrade 60 and 15 minutes left, the bar is 1 - 0.25 =
				// 0.75. The clamp keeps it at 0 when the time left exceeds the full duration.
				m_ProgressBar.Value = null != fDef ? (1f - Mathf.Clamp01((float)(remaining.TotalMinutes / fDef.m_MinutesToUpgrade))) : 0f;
			}
			
			Utilities.UpdateTextOnParentAndChildren(m_ProgressText, Utilities.TimeSpanToHourMinSec(remaining), false);
			
			yield return new WaitForSeconds(0.5f);
		}
		
		// Reached also when expireTime has already passed at start, so the bar ends full and the
		// text shows zero.
		if (null != m_ProgressBar)
		{
			m_ProgressBar.Value = 1f;
		}
		
		Utilities.UpdateTextOnParentAndChildren(m_ProgressText, Utilities.TimeSpanToHourMinSec(System.TimeSpan.Zero), false);
	}
	
	public void HideGuiImmediate()
	{
		Utilities.HideParentAndChildrenButtonsSpritesAndText(gameObject, true);
	}
	
	// This is a Button function... do not refactor, name change, or delete without updating the Prefab!
	private void DialogOk(string customMessage)
	{
		string acceptFunc = string.Empty;
		string cancelFunc = string.Empty;
		string boxName = "MessageBox_YesNo";
		string customButtonText = "|" + LocalizationManager.Translate("UImainmenuassets_OK");
		MonoBehaviour thisScript = this;
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref boxName, ref thisScript, ref acceptFunc, ref cancelFunc, ref customMessage, ref customButtonText);
	}
	
	// This is a Button function... do not refactor, name change, or delete without updating the Prefab!
	private void FinishNow()
	{
		bool isConnectedToLobby = false;
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.IsConnectedToLobby, ref isConnectedToLobby);
		if (!isConnectedToLobby)
		{
			DialogOk(LocalizationManager.Translate("Error_Youmustbeconnected"));
			return;
		}
		
		//determine if we are allowed to do this transaction... make sure we have a transaction right
		int instantUpgradeOptionID = 4342;
		QuavaVoAPIModels.Option instantUpgradeOption;
		// If the option is not found, nothing happens and no dialog is shown.
		if (EndGamesAPIUtilities.GetOption(instantUpgradeOptionID, out instantUpgradeOption))
		{
			var userOption = instantUpgradeOption.UserValues;
			if (userOption == null || userOption.Count <= 0)
			{
				DialogOk(LocalizationManager.Translate("Error_Youneedtohaveatleast1", null, instantUpgradeOption.Name));
				return;
			}
			else
			{
				// The request is sent only while the user holds at least one of the option. The
				// element is hidden at once, without waiting for the server.
				Messenger<int, string>.BroadcastToAllListeners("RequestFinishForgeElement", ref ForgeManager.ActiveWeaponID, ref m_ElementName);
				HideGuiImmediate();
			}
		}
	}
	
	// This is a Button function... do not refactor, name change, or delete without updating the Prefab!
	private void HelpFinish()
	{
	
	}
	
	// This is a Button function... do not refactor, name change, or delete without updating the Prefab!
	private void Forge()
	{
		//if we are trying to use the optimized forge, make sure we are the only person with forging in progress
		if (m_OptionID > 0)
		{
			//make sure we are connected to the sever.
			bool isConnectedToLobby = false;
			Messenger<bool>.BroadcastToAllListeners(MsgKeys.IsConnectedToLobby, ref isConnectedToLobby);
			if (!isConnectedToLobby)
			{
				DialogOk(LocalizationManager.Translate("Error_Youmustbeconnected"));
				return;
			}
			
			QuavaVoAPIModels.Option optionForging;
			if (!EndGamesAPIUtilities.GetOption(m_OptionID, out optionForging))
			{
				return;
			}
			
			var userOption = optionForging.UserValues;
			if (userOption == null || userOption.Count <= 0)
			{
				DialogOk(LocalizationManager.Translate("Error_Youneedtohaveatleast1", null, optionForging.Name));
				return;
			}
			
			//make sure other weapons not currently forging...
			System.Collections.Generic.List<ForgeManager.ForgeInProgress> inProgressList = null;
			Messenger<System.Collections.Generic.List<ForgeManager.ForgeInProgress>>.BroadcastToAllListeners("GetAllForgeInProgress", ref inProgressList);
			if (inProgressList != null && inProgressList.Count > 0)
			{
				// At most one weapon may be forging, and it must be the active one. The optionID
				// of an in-progress entry holds a weapon ID.
				if (inProgressList.Count > 1 || inProgressList[0].optionID != ForgeManager.ActiveWeaponID)
				{
					DialogOk(LocalizationManager.Translate("Error_Sorryyoucannotbeginforging"));
					return;
				}
			}
		}
		
		Messenger<int, string>.BroadcastToAllListeners("RequestUpgradeForgeElement", ref ForgeManager.ActiveWeaponID, ref m_ElementName);
		HideGuiImmediate();
	}
}
