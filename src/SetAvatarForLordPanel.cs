/*
 * On each SetupDragonForLordPanel message, builds a local-player PlayerInfo from the last-used
 * avatar and the favorite ship and weapon, then broadcasts it as LobbyPlayerUpdated. The listener
 * is registered only while the object is enabled.
 */
using UnityEngine;

public class SetAvatarForLordPanel : MonoBehaviour
{
	public void OnEnable()
	{
		Messenger.AddListener(gameObject, MsgKeys.SetupDragonForLordPanel, UpdatePlayerPreview);
	}

	public void OnDisable()
	{
		Messenger.RemoveListener(gameObject, MsgKeys.SetupDragonForLordPanel, UpdatePlayerPreview);
	}

	public void UpdatePlayerPreview()
	{
		int localAvatarIndex = GlobalSettings.GetLastUsedAvatar();
		NetworkLobby_Client.PlayerInfo playerInfo = new NetworkLobby_Client.PlayerInfo();
		playerInfo.IsLocalPlayer = true;
		// Both IDs start at -1 and stay -1 when no listener answers, which selects the fallbacks
		// below.
		int ShipID = -1;
		int WeaponID = -1;
		Messenger<int>.BroadcastToAllListeners("GetFavoriteShip", ref ShipID);
		Messenger<int>.BroadcastToAllListeners("GetFavoriteWeapon", ref WeaponID);
		if (ShipID >= 0)
		{
			// Whichever listener answers GetShipIndexFromID turns the ship ID into an index and
			// writes it straight into SelectedShip.
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref ShipID, ref playerInfo.SelectedShip);
		}
		else
		{
			playerInfo.SelectedShip = 0;
		}

		if (WeaponID >= 0)
		{
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref WeaponID, ref playerInfo.SelectedWeapon);
		}
		else
		{
			playerInfo.SelectedWeapon = -1;
		}

		playerInfo.SelectedShipSkin = -1;
		playerInfo.SelectedWeaponSkin = -1;
		playerInfo.SelectedAvatar = localAvatarIndex;
		playerInfo.SelectedAvatarSkin = -1;
		playerInfo.ShipMasteryLevel = 0;
		playerInfo.WeaponMasteryLevel = 0;

		Messenger<NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref playerInfo);
	}
}
