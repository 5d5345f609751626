using UnityEngine;
using ENDGames.Localization;

/// <summary>
/// This class represents the skin selection UI panel for the selected ship.
/// </summary>
public class PanelSkinSelector : MonoBehaviour
{
	public SkinSelectThumbnail m_SkinThumbnailPrefab;
	public UIScrollList m_SkinScrollList;
	public bool m_ShowLockedSkins = false;
	
	protected int m_ShipIndex = -1;

	void OnEnable()
	{
		// Local player
		Messenger<int, bool, bool>.AddListener(this.gameObject, MsgKeys.SetShipSelection, this.OnSetShipSelection );
        
		// Lobby Messages
		Messenger<bool>.AddListener(this.gameObject, MsgKeys.JoinedLobbyRoom, this.OnJoinedLobbyRoom );

	}
	
	void OnDisable()
	{
		// Local player
		Messenger<int, bool, bool>.RemoveListener(this.gameObject, MsgKeys.SetShipSelection, this.OnSetShipSelection );
        
		// Lobby Messages
		Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.JoinedLobbyRoom, this.OnJoinedLobbyRoom );
	}

	void Start ()
	{
	}
	
	/// <summary>
	/// Only the local player's selection rebuilds the list. Deselecting resets the ship index and
	/// hides every child.
	/// </summary>
	void OnSetShipSelection(ref int selection, ref bool isSelecting, ref bool isLocalPlayer)
	{
		if(!isLocalPlayer)
		{
			return;
		}

		if(isSelecting == true)
		{ 
			// Clear the current skin list
			if(null != m_SkinScrollList)
			{
				m_SkinScrollList.ClearList(true);
			}
			
			m_ShipIndex = selection;
			
			int numSkins = 0;
			int numAvailableSkins = 1; // start at 1 to always have one in the scroll list.
			
			QuavaVoAPIModels.Option skinOption = null;
			
			// Get the ship info
			PlayerShipListUI.SShipInfo shipInfo = null;
			Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromIndex, ref selection, ref shipInfo);
	
			// Deal with the skinning if the info is present
			if(shipInfo != null && shipInfo.skinInfo != null)
			{
				// At this point the object is actually visible, add the skin UI components
				foreach(PlayerShipListUI.SSkinInfo skin in shipInfo.skinInfo)
				{
					if(EndGamesAPIUtilities.GetOption(skin.optionID, out skinOption, Locale.xx) && (skinOption.Visible || GlobalSettings.IsDev))
					{
						// A skin counts as selectable when it is the ship's own default option,
						// when the player owns it, or in dev builds.
						bool canSelect = ((skin.optionID==shipInfo.optionID) || EndGamesAPIUtilities.GetHasOption(skin.optionID)) || GlobalSettings.IsDev;
						
						// List the unlocked skins
						if(canSelect == true)
						{
							numAvailableSkins++;
						}

						// Add to UI list if it's owned or is not excluded
						if((canSelect == true) || (skinOption.HasExtra("hideUnlessOwned") == false))
						{
							numSkins++;
						}
					}
				}
			}

			// Do not show a skin UI if no actual skins are available
			if(((m_ShowLockedSkins == false) && (numAvailableSkins <= 1)) || (numSkins <= 0))
			{
				HideAll(true);
			}
			else
			{
				if((null != m_SkinThumbnailPrefab) && (null != m_SkinScrollList))
				{
					HideAll(false);

					foreach(PlayerShipListUI.SSkinInfo skin in shipInfo.skinInfo)
					{
						if(EndGamesAPIUtilities.GetOption(skin.optionID, out skinOption, Locale.xx) && (skinOption.Visible || GlobalSettings.IsDev))
						{
							bool canSelect = ((skin.optionID==shipInfo.optionID) || EndGamesAPIUtilities.GetHasOption(skin.optionID)) || GlobalSettings.IsDev;
							// Selectable skins are always listed. Locked ones appear only when
							// m_ShowLockedSkins is set and the option lacks the "hideUnlessOwned"
							// extra.
							bool addToList = (((m_ShowLockedSkins == true) && (skinOption.HasExtra("hideUnlessOwned") == false)) || canSelect);

							if(addToList == true)
							{
								IUIListObject listobj = m_SkinScrollList.CreateItem(m_SkinThumbnailPrefab.gameObject);
								SkinSelectThumbnail thumbnail = listobj.gameObject.GetComponent<SkinSelectThumbnail>();
	
								thumbnail.SetFromOption(skinOption);
								thumbnail.SetButtonPressCallback( OnSkinSelected );
	
								// Mark it as selected if appropriate.
								if (skinOption.OptionID == shipInfo.optionID)
								{
									thumbnail.SetSelected();
								}
							}
						}
					}

					// Need to make this happen now...
					Utilities.ScanChildrenUpward(m_SkinScrollList.transform);
				}
			}
		}
		else
		{
			// No ship selected
			m_ShipIndex = -1;
			HideAll(true);
		}
	}
	
	private void OnJoinedLobbyRoom(ref bool joined)
	{
		HideAll(true);
	}
	
	private void OnSkinSelected(QuavaVoAPIModels.Option option)
	{
		// -1 means no ship is selected, so thumbnail presses are ignored.
		if(m_ShipIndex < 0)
		{
			return;
		}
		
		PlayerShipListUI.SShipInfo shipInfo = null;
		// The ship info is looked up again by index so that the broadcast index refers to the
		// current skinInfo array.
		Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromIndex, ref m_ShipIndex, ref shipInfo);
		
		if((shipInfo == null) || (shipInfo.skinInfo == null))
		{
			return;
		}

		for(int i = 0; i < shipInfo.skinInfo.Length; i++)
		{
			if((shipInfo.skinInfo[i] != null) && (shipInfo.skinInfo[i].optionID == option.OptionID) && (CanSelectSkin(option) == true))
			{
				// The lobby receives the skin's position in skinInfo, not its option ID.
				int index = i;
				
				// This is for the lobby list purposes.
				Messenger<int>.BroadcastToAllListeners("SetLobbyShipSkin", ref index);

				break;
			}
		}
	}
	
	/// <summary>
	/// Options of type "ship" are always selectable. Any other type needs ownership unless this is
	/// a dev build.
	/// </summary>
	private bool CanSelectSkin(QuavaVoAPIModels.Option option)
	{
        if (option.Type  != "ship")
        {
            if (!EndGamesAPIUtilities.GetHasOption(option.OptionID) && !GlobalSettings.IsDev)
            {
                return false;
            }
        }

        return true;
	}
	
	private void HideAll(bool hide)
	{
		// The list is only cleared while it is active in the hierarchy.
		if ( hide && m_SkinScrollList!=null && m_SkinScrollList.gameObject.activeInHierarchy )
		{
			m_SkinScrollList.ClearList(true);
			Utilities.ScanChildrenUpward(m_SkinScrollList.transform);
		}

		// Hide them all but leave us enabled.
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive(!hide);
		}
	}
}
