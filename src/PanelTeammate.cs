/*
 * Fills one lobby slot with a player's name, ready or picking state, and selected ship, weapon,
 * avatar and two op thumbnails. RefreshControls is the entry point. It runs when a
 * LobbyPlayerUpdated message names this slot's player. It compares cached last-selected indices
 * with the player's and reloads only what differs. Each index becomes an info object through a
 * lookup broadcast. A cached value of -1 means nothing loaded, and that drives thumbnail
 * visibility. Selections load only for teamID 0; other teams see name and ready state, and Start
 * hides their blind-pick elements.
 */
using UnityEngine;

public class PanelTeammate : PanelUtility
{
	public bool useMicroShipThumbnail = true;
	public NetworkLobby_Client.PlayerInfo myPlayer;
	public SpriteText textAccountName;
	public SpriteText textReady;
	public SpriteText textPicking;
	public SpriteText textShipName;
	public SpriteText textWeaponName;
	public SpriteText textAvatarName;
	public GameObject techTreeDropDown;
	public WebUIImage shipWebThumbnail;
	public WebUIImage weaponWebThumbnail;
	public PackedSprite avatarThumbnailHolder;	
	public WebUIImage spell1Thumbnail;
	public WebUIImage spell2Thumbnail;

	/// <summary>
	/// Left active only when teamID is 0; this is set once, in Start.
	/// </summary>
	public GameObject[] elementsToHideForEnemiesInBlindPick;

	public int teamID;

	/// <summary>
	/// -1 means nothing loaded: the visibility helpers hide any thumbnail whose index is negative,
	/// and resetting to -1 forces a reload on the next refresh.
	/// </summary>
	private int lastSelectedShip = -1;
	private int lastSelectedShipSkin = -1;
	private int lastSelectedWeapon = -1;
	private int lastSelectedWeaponSkin = -1;
	private int lastSelectedAvatar = -1;
	private int lastSelectedAvatarSkin = -1;
	private int lastSelectedOp1 = -1;
	private int lastSelectedOp2 = -1;

	/// <summary>
	/// When false, the picking label never shows and an empty slot deactivates the whole panel.
	/// </summary>
	private bool showEmptySlots = true;

	private PerkListUI.SPerkInfo opPrefab1;
	private PerkListUI.SPerkInfo opPrefab2;

	public override void Start()
	{
		base.Start();
		HideEnemyInfoForBlindPick();
		RefreshShipVisibility();
		RefreshWeaponVisibility();		
	}

	public override void OnEnable()
	{
		base.OnEnable();
		Messenger<NetworkLobby_Client.PlayerInfo>.AddListener(gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		Messenger<NetworkLobby_Client.PlayerInfo>.RemoveListener(gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated);
	}

    public void OnLobbyPlayerUpdated(ref NetworkLobby_Client.PlayerInfo playerInfo)
    {
        // Only updates for this slot's player trigger a refresh; other players' updates are
        // ignored.
        if (myPlayer == playerInfo)
        {
            RefreshControls();
        }
    }

	public void ShowEmptySlots(bool show)
	{
		showEmptySlots = show;
	}

	public bool IsShowingEmptySlots()
	{
		return showEmptySlots;
	}

	public void RefreshControls()
	{
		// A null player means an empty slot, handled in the else branch.
		if (myPlayer != null)
		{
            gameObject.SetActive(true);
			RefreshShipVisibility();
			RefreshWeaponVisibility();	
			Utilities.UpdateTextOnParentAndChildren(textAccountName, myPlayer.Username);

			// Only team 0 resolves selections into names and thumbnails.
			if (teamID == 0)
			{
				bool loadedShip = false;
				bool loadedWeapon = false;
				bool loadedAvatar = false;

				if(lastSelectedShip != myPlayer.SelectedShip)
				{	
					lastSelectedShip = myPlayer.SelectedShip;
					loadedShip = true;
					LoadShip();
				}
				
				if(lastSelectedWeapon != myPlayer.SelectedWeapon)
				{					
					lastSelectedWeapon = myPlayer.SelectedWeapon;
					loadedWeapon = true;
					LoadWeapon();
				}				

				if(lastSelectedAvatar != myPlayer.SelectedAvatar)
				{
					lastSelectedAvatar = myPlayer.SelectedAvatar;
					loadedAvatar = true;
					LoadAvatar();
				}
				
				// Skin indices are recorded and resynced whenever their item reloads, but nothing
				// is loaded from them here.
				if(loadedShip || lastSelectedShipSkin !=  myPlayer.SelectedShipSkin)
				{
					lastSelectedShipSkin = myPlayer.SelectedShipSkin;
				}
				
				if(loadedWeapon || lastSelectedWeaponSkin != myPlayer.SelectedWeaponSkin)
				{
					lastSelectedWeaponSkin = myPlayer.SelectedWeaponSkin;
				}
				
				if(loadedAvatar || lastSelectedAvatarSkin != myPlayer.SelectedAvatarSkin)
				{
					lastSelectedAvatarSkin = myPlayer.SelectedAvatarSkin;
				}

				// Assumes Ops holds at least two entries; a change to either op reloads both
				// thumbnails.
				if(lastSelectedOp1 != myPlayer.Ops[0] || lastSelectedOp2  != myPlayer.Ops[1])
				{
					lastSelectedOp1 =  myPlayer.Ops[0];
					lastSelectedOp2 = myPlayer.Ops[1];
					LoadOps();
				}
				
				if(null != techTreeDropDown)
				{
					techTreeDropDown.SetActive(false);
				}
			}

			// Ready-to-launch display update
			if(null != textReady && null != textPicking)
			{
				textReady.gameObject.SetActive(myPlayer.Ready);
				// Picking shows only for a player who is not ready, and only while empty slots are
				// shown.
				textPicking.gameObject.SetActive(false == myPlayer.Ready && showEmptySlots);
			}
		}
		else
		{
            // Offline mode or a hidden-empty-slots setting removes the empty slot entirely.
            if (OfflineManager.IsOfflineMode() || false == showEmptySlots)
            {
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
                RefreshShipVisibility();
                RefreshWeaponVisibility();

                // Resetting the caches to -1 means a player arriving later reloads everything,
                // even with the same indices as before.
                if (lastSelectedShip != -1)
                {
                    lastSelectedShip = -1;
                    DestroyShipThumbnails();
                }

                if (lastSelectedWeapon != -1)
                {
                    lastSelectedWeapon = -1;
                    DestroyWeaponThumbnails();
                }

                if (lastSelectedAvatar != -1)
                {
                    lastSelectedAvatar = -1;
                    DestroyAvatarThumbnails();
                }

                if (lastSelectedOp1 != -1 || lastSelectedOp2 != -1)
                {
                    lastSelectedOp1 = lastSelectedOp2 = -1;
                    DestroyOpsThumbnails();
                }

                // Placeholder text for an empty slot that is still shown.
                Utilities.UpdateTextOnParentAndChildren(textAccountName, "(Connecting...)");
                Utilities.UpdateTextOnParentAndChildren(textShipName, string.Empty);
                Utilities.UpdateTextOnParentAndChildren(textWeaponName, string.Empty);
                Utilities.UpdateTextOnParentAndChildren(textAvatarName, string.Empty);
 
                if (null != textReady && null != textPicking)
                {
                    textReady.gameObject.SetActive(false);
                    textPicking.gameObject.SetActive(false);
                }

                if (null != techTreeDropDown)
                {
                    techTreeDropDown.SetActive(false);
                }
            }
		}
	}

	private void HideEnemyInfoForBlindPick()
	{
		foreach (GameObject elem in elementsToHideForEnemiesInBlindPick) 
		{			
			if (elem!=null)
			{
				elem.SetActive(teamID == 0);			
			}
		}
	}

	private void RefreshShipVisibility()
	{
		if (null != shipWebThumbnail)
		{
			// Hide(true) when no index is cached; for example, -1 hides the thumbnail and 3 shows
			// it.
			shipWebThumbnail.Hide(lastSelectedShip < 0);
		}
	}

	private void RefreshWeaponVisibility()
	{
		if (null != weaponWebThumbnail)
		{
			weaponWebThumbnail.Hide(lastSelectedWeapon < 0);
		}
	}

	private void RefreshOpsVisibility()
	{
		if (null != spell1Thumbnail)
		{
			spell1Thumbnail.Hide(lastSelectedOp1 < 0);
		}

		if (null != spell2Thumbnail)
		{
			spell2Thumbnail.Hide(lastSelectedOp2 < 0);
		}
	}

	/// <summary>
	/// For the web thumbnails, the Destroy helpers only hide the image; only the avatar holder
	/// actually destroys child objects.
	/// </summary>
	private void DestroyShipThumbnails()
	{
		if (null != shipWebThumbnail)
		{
			shipWebThumbnail.Hide(true);
		}
	}

	private void DestroyWeaponThumbnails()
	{
		if (null != weaponWebThumbnail)
		{
			weaponWebThumbnail.Hide(true);
		}
	}

	private void DestroyAvatarThumbnails()
	{
		DestroyThumbnail(avatarThumbnailHolder);
	}

	private void DestroyOpsThumbnails()
	{
		if (null != spell1Thumbnail)
		{
			spell1Thumbnail.Hide(true);
		}
		if (null != spell2Thumbnail)
		{
			spell2Thumbnail.Hide(true);
		}
	}

	private void DestroyThumbnail(PackedSprite holder)
	{
		if (null == holder)
		{
			return;
		}
		foreach (Transform child in holder.transform)
		{
			// Detaches each child before Destroy, since Destroy only takes effect at the end of
			// the frame.
			child.transform.parent = null;
			Object.Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Places a prefab copy at the holder's pose and parents it there. It resizes every child
	/// sprite to the holder's size and anchor, keeping only its z offset, then strips all particle
	/// systems.
	/// </summary>
	private void CreateThumbnail(PackedSprite holder, GameObject thumbnailPrefab)
	{
		//Create new thumbnail
		GameObject newThumb = Instantiate(thumbnailPrefab, holder.transform.position, holder.transform.rotation) as GameObject;
		if (null != newThumb)
		{
			newThumb.transform.parent = holder.transform;
			newThumb.transform.localPosition = Vector3.zero;

			//if its a ship, we'll need to convert the sprites to be the same size as the holder (avatar should already be scaled so it doesn't need to be done)
			PackedSprite[] sprites = newThumb.GetComponentsInChildren<PackedSprite>();
			foreach (PackedSprite sprite in sprites)
			{
				sprite.width = holder.width;
				sprite.height = holder.height;
				sprite.Anchor = holder.Anchor;
				sprite.CalcSize();

				Vector3 pos = Vector3.zero;
				pos.z = sprite.transform.localPosition.z;
				sprite.transform.localPosition = pos;
			}

			//remove all the auto particles that are playing
			ParticleSystem[] particleSystems = newThumb.GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem ps in particleSystems)
			{
				ps.transform.parent = null;
				Object.Destroy(ps.gameObject);
			}
		}
	}

	private void LoadShip()
	{
		DestroyShipThumbnails();

		PlayerShipListUI.SShipInfo shipInfo = null;
		// A negative index skips the lookup, so shipInfo stays null and the name is cleared.
		if(lastSelectedShip >= 0)
		{
			// If no listener answers the lookup, shipInfo stays null and the else branch clears
			// the name.
			Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromIndex, ref lastSelectedShip, ref shipInfo);
		}

		if(null != shipInfo)
		{
			Utilities.UpdateTextOnParentAndChildren(textShipName, shipInfo.option.Name);

			if(null != shipWebThumbnail)
			{
                // Ships load their ThumbnailUrl, whereas weapons use ImageUrl.
                shipWebThumbnail.LoadImage(shipInfo.option.ThumbnailUrl);
			}
		}
		else
		{
			Utilities.UpdateTextOnParentAndChildren(textShipName, string.Empty);
		}
		RefreshShipVisibility();
	}

	private void LoadWeapon()
	{
		DestroyWeaponThumbnails();

		PlayerShipListUI.SShipInfo weaponInfo = null;
		if(lastSelectedWeapon >= 0)
		{
			Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetWeaponInfoFromIndex, ref lastSelectedWeapon, ref weaponInfo);
		}

		if(null != weaponInfo)
		{
			Utilities.UpdateTextOnParentAndChildren(textWeaponName, weaponInfo.option.Name);

			if(null != weaponWebThumbnail)
			{
                weaponWebThumbnail.LoadImage(weaponInfo.option.ImageUrl);
			}
		}
		else
		{
			Utilities.UpdateTextOnParentAndChildren(textWeaponName, string.Empty);
		}
		RefreshWeaponVisibility();		
	}

	private void LoadAvatar()
	{
		DestroyAvatarThumbnails();

		PlayerShipListUI.SShipInfo avatarInfo = null;
		if(lastSelectedAvatar >= 0)
		{
			// The avatar lookup only yields a name here; the holder's old children were destroyed
			// above and no new thumbnail is created.
			Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetAvatarInfoFromIndex, ref lastSelectedAvatar, ref avatarInfo);
		}
		
		if(null != avatarInfo)
		{
			Utilities.UpdateTextOnParentAndChildren(textAvatarName, avatarInfo.option.Name);
		}
		else
		{
			Utilities.UpdateTextOnParentAndChildren(textAvatarName, string.Empty);
		}
	}

	private void LoadOps()
	{
		DestroyOpsThumbnails();
		// The ref fields are not reset first, so a lookup that no listener answers leaves the
		// previous op info in place; there is no negative-index guard.
		Messenger<int, PerkListUI.SPerkInfo>.BroadcastToAllListeners("GetPerkInfoFromIndex", ref lastSelectedOp1, ref opPrefab1);
		Messenger<int, PerkListUI.SPerkInfo>.BroadcastToAllListeners("GetPerkInfoFromIndex", ref lastSelectedOp2, ref opPrefab2);


		// An image loads only when the info, its option and a non-empty URL all exist; visibility
		// afterwards depends only on the index sign.
		if(null != spell1Thumbnail && null != opPrefab1 && null != opPrefab1.option && false == string.IsNullOrEmpty(opPrefab1.option.ImageUrl))
		{
			spell1Thumbnail.LoadImage(opPrefab1.option.ImageUrl);
		}

		if(null != spell2Thumbnail && null != opPrefab2 && null != opPrefab2.option && false == string.IsNullOrEmpty(opPrefab2.option.ImageUrl))
		{
			spell2Thumbnail.LoadImage(opPrefab2.option.ImageUrl);
		}

		RefreshOpsVisibility();
	}	
}
