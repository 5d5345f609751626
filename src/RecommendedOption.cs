using System.Collections.Generic;
using UnityEngine;

// A recommended option is an option that contains metadata to help recommend other
// optoins. For example, if you are equipped with a recommended ship, you will be shown
// a set of matching weapons, and if you are equipped with a recommended weapon, you will be shown a set of matching ships.
//
// The metadata is read from the "recommend" extra as a comma-separated list of option IDs.
public class RecommendedOption : MonoBehaviour 
{
	void OnEnable()
	{
		Messenger<int>.AddListener(gameObject, "SetLobbyShipType", OnSetLobbyShipType);
		Messenger<int>.AddListener(gameObject, "SetLobbyWeaponType", OnSetLobbyWeaponType);
	}

	void OnDisable()
	{
		Messenger<int>.RemoveListener(gameObject, "SetLobbyShipType", OnSetLobbyShipType);
		Messenger<int>.RemoveListener(gameObject, "SetLobbyWeaponType", OnSetLobbyWeaponType);
	}

	/// <summary>
	/// A chosen ship asks for matching weapons, and a chosen weapon for matching ships. The id
	/// stays -1 if no listener maps the index.
	/// </summary>
	void OnSetLobbyShipType(ref int optionIndex)
	{
		int id = -1;
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIDFromIndex, ref optionIndex, ref id);
		SetLobbyOptionType(id, ShipThumbnailContainer.Type.WEAPONS);
	}
	
	void OnSetLobbyWeaponType(ref int optionIndex)
	{
		int id = -1;
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIDFromIndex, ref optionIndex, ref id);
		SetLobbyOptionType(id, ShipThumbnailContainer.Type.SHIPS);
	}
	
	void SetLobbyOptionType(int optionID, ShipThumbnailContainer.Type type)
	{
		QuavaVoAPIModels.Option targetOption;
		if (!EndGamesAPIUtilities.GetOption(optionID, out targetOption))
		{
			return;
		}

		List<int> toBeRecommended = new List<int>();

		string recommended = targetOption.GetExtra("recommend");

		if (!string.IsNullOrEmpty(recommended))
		{
			// int.TryParse skips entries that aren't integers and accepts surrounding spaces, so
			// "5, 7,x" yields [5, 7].
			string[] splitString = recommended.Split(new char[] { ',' });
			for (int i=0; i<splitString.Length; i++)
			{
				int recommendedId;
				if (int.TryParse(splitString[i], out recommendedId))
				{
					toBeRecommended.Add(recommendedId);
				}
			}
		}

		// Sent even when the list is empty, as long as the target option exists.
		Messenger<List<int>, ShipThumbnailContainer.Type>.BroadcastToAllListeners("SetOptionForRecommendations", ref toBeRecommended, ref type);
	}
}
