/*
 * Builds, at most once, a player preview of the ship awarded for completing an act. While enabled,
 * it listens for option-load messages and checks again after each enable. A check reads the act's
 * "actComplete" extra as a ship option ID and looks up its rewards. Unless the act is complete and
 * hiding is configured, it broadcasts placeholder local-player info carrying that ship to the
 * PanelPlayerPreview on this object.
 */
using UnityEngine;

[RequireComponent(typeof(PanelPlayerPreview))]
public class ActMapRewardPreview : MonoBehaviour
{
	public int m_ActNumber = 0;
	public bool m_HideIfActComplete = true;
	
	protected PanelPlayerPreview m_Preview = null;
	protected bool m_PlayFlyingAnim = true;
	/// <summary>
	/// Set once the preview is shown; later checks then return at once, so the preview is not
	/// rebuilt.
	/// </summary>
	protected bool m_CreatedPreview = false;
	
	void Awake()
	{
		m_Preview = GetComponent<PanelPlayerPreview>();
	}
	
	void OnEnable()
	{
		Messenger.AddListener(gameObject, "DrameLor:LoadUserOptionsComplete", OnLoadUserOptions);
		Messenger.AddListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadUserOptions);
		Invoke("InitialCalculate", 0f);
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "DrameLor:LoadUserOptionsComplete", OnLoadUserOptions);
		Messenger.RemoveListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadUserOptions);
	}
	
	void OnLoadUserOptions ()
	{
		CheckForCreatePreview();
	}
	
	void InitialCalculate()
	{
		if (enabled && gameObject.activeInHierarchy)
		{
			CheckForCreatePreview();
		}
	}
	void CheckForCreatePreview()
	{
		if (m_CreatedPreview)
			return;
		
		QuavaVoAPIModels.Option myAct = EndGamesAPIUtilities.GetActOption(m_ActNumber);
		// Returns without building if the act option or its "actComplete" extra is not yet
		// available; a later options-load message retries.
		if (null == myAct || !myAct.HasExtra("actComplete"))
			return;

		string raw = myAct.GetExtra("actComplete");
		int rewardPreviewShipID = int.Parse(raw);

		QuavaVoAPIModels.Option shipOption; 
		int playerLevelReward;
		double bankamoutReward;
		if (PanelActDetails.GetRewards(rewardPreviewShipID, out shipOption, out playerLevelReward, out bankamoutReward))
		{
			if ( !m_HideIfActComplete || !EndGamesAPIUtilities.IsActComplete(m_ActNumber) )
			{
				NetworkLobby_Client.PlayerInfo dummyInfo = new NetworkLobby_Client.PlayerInfo();
			
				dummyInfo.IsLocalPlayer = true;
				dummyInfo.SelectedAvatar = Constants.AvatarType.Unset;
				dummyInfo.SelectedWeaponSkin = Constants.WeaponSkinType.Unset;
				dummyInfo.SelectedAvatarSkin = Constants.AvatarSkinType.Unset;
				dummyInfo.ShipMasteryLevel = 0;
				dummyInfo.WeaponMasteryLevel = 0;
				dummyInfo.SelectedShipSkin = Constants.ShipSkinType.Unset;
				dummyInfo.ShipTier = 0;
			
				int optionID = shipOption.OptionID;
				// Turns the ship's option ID into a ship index, written by ref straight into
				// dummyInfo.SelectedShip.
				Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref optionID, ref dummyInfo.SelectedShip);

				string identifier = m_Preview.m_Identifier;
				Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref identifier, ref dummyInfo);
				
				// If allowed, play the ship flying animations once we've finished building the preview
				if(m_PlayFlyingAnim)
				{
					// Sent to every component under the ship holder; objects without a handler are
					// ignored.
					m_Preview.m_ShipHolder.BroadcastMessage("OnMovementSpeedNormal", SendMessageOptions.DontRequireReceiver);
				}
				
				m_CreatedPreview = true;
			}
		}
	}
}
