/*
 * Shows a lobby player's selection in a UI panel: a live model of the chosen ship (or, when
 * m_DisplayFullWeapon is set, of the weapon alone) under m_ShipHolder, plus name labels. Preview
 * messages reach it through Messenger listeners that exist only while it is enabled. They are
 * addressed by m_Identifier or "all", while lobby updates for the local player reach only a panel
 * with an empty identifier. UpdatePreview caches each selection and redoes only what changed,
 * sending type, skin and tier messages to the instanced model. While the model's asset bundle
 * references are broken its renderers stay hidden, and CheckForShipReferences polls until they
 * load, then reapplies every type and skin.
 */
using System;
using UnityEngine;

public class PanelPlayerPreview : MonoBehaviour
{
	/// <summary>
	/// Address matched by the preview messages; an empty value also makes this panel follow the
	/// local player's lobby updates.
	/// </summary>
	public string m_Identifier = string.Empty;

	/// <summary>
	/// Drag tag this panel rotates for; when empty, no drag listener is registered at all.
	/// </summary>
	public string m_ListenForRotate = string.Empty;

	public Transform m_ShipHolder;

	public SpriteText m_ShipName;

	public SpriteText m_WeaponName;

	public SpriteText m_AvatarName;

	public SpriteText m_PlayerName;

	/// <summary>
	/// When set, the model is the selected weapon prefab rather than the ship, and a ship type
	/// change only clears the model.
	/// </summary>
	public bool m_DisplayFullWeapon;

	protected string m_CurrentPlayerName = string.Empty;

	/// <summary>
	/// Cached selections start at -1, which the code treats as none, so the first UpdatePreview
	/// sees every set value as changed. Tier starts at 0 instead.
	/// </summary>
	protected int m_CurrentShipType = -1;

	protected int m_CurrentWeaponType = -1;

	protected int m_CurrentAvatarType = -1;

	protected int m_CurrentShipSkin = -1;

	protected int m_CurrentWeaponSkin = -1;

	protected int m_CurrentAvatarSkin = -1;

	protected int m_CurrentShipTier;

	/// <summary>
	/// Remembered so that a model built while the preview is hidden is hidden as well, in
	/// UpdatePreview and in CheckForShipReferences.
	/// </summary>
	protected bool m_PreviewEnabled = true;

	protected Quaternion m_OriginalRotation = Quaternion.identity;

	protected GameObject m_ShipVisual;

	/// <summary>
	/// True while the model waits for asset bundle references; the type, skin and tier senders skip
	/// the model until CheckForShipReferences clears it.
	/// </summary>
	protected bool m_ShipDownloading;

	private void Start()
	{
		if (null != this.m_ShipHolder)
		{
			// Captured so that a new ship undoes any rotation left over from dragging.
			this.m_OriginalRotation = this.m_ShipHolder.localRotation;
		}
		// Labels are filled from the cached values, so a type still at -1 shows dashes until a
		// preview arrives.
		this.UpdatePlayerName();
		this.UpdateShipName();
		this.UpdateWeaponName();
		this.UpdateAvatarName();
	}

	private void OnEnable()
	{
		Messenger<NetworkLobby_Client.PlayerInfo>.AddListener(base.gameObject, MsgKeys.LobbyPlayerUpdated, new Callback<NetworkLobby_Client.PlayerInfo>(this.OnLobbyPlayerUpdated));
		Messenger<string, NetworkLobby_Client.PlayerInfo>.AddListener(base.gameObject, "ShowPlayerPreview", new Callback<string, NetworkLobby_Client.PlayerInfo>(this.OnShowPlayerPreview));
		Messenger<string, bool>.AddListener(base.gameObject, "EnablePlayerPreview", new Callback<string, bool>(this.OnEnablePlayerPreview));
		Messenger<string, BasicEffect>.AddListener(base.gameObject, "PlayPlayerPreviewEffect", new Callback<string, BasicEffect>(this.OnPlayPlayerPreviewEffect));
		// The same condition guards removal in OnDisable, so the drag listener is added and
		// removed as a pair.
		if (!string.IsNullOrEmpty(this.m_ListenForRotate))
		{
			Messenger<string, Vector2>.AddListener(base.gameObject, "DragToRotate", new Callback<string, Vector2>(this.OnDragToRotate));
		}
	}

	private void OnDisable()
	{
		Messenger<NetworkLobby_Client.PlayerInfo>.RemoveListener(base.gameObject, MsgKeys.LobbyPlayerUpdated, new Callback<NetworkLobby_Client.PlayerInfo>(this.OnLobbyPlayerUpdated));
		Messenger<string, NetworkLobby_Client.PlayerInfo>.RemoveListener(base.gameObject, "ShowPlayerPreview", new Callback<string, NetworkLobby_Client.PlayerInfo>(this.OnShowPlayerPreview));
		Messenger<string, bool>.RemoveListener(base.gameObject, "EnablePlayerPreview", new Callback<string, bool>(this.OnEnablePlayerPreview));
		Messenger<string, BasicEffect>.RemoveListener(base.gameObject, "PlayPlayerPreviewEffect", new Callback<string, BasicEffect>(this.OnPlayPlayerPreviewEffect));
		if (!string.IsNullOrEmpty(this.m_ListenForRotate))
		{
			Messenger<string, Vector2>.RemoveListener(base.gameObject, "DragToRotate", new Callback<string, Vector2>(this.OnDragToRotate));
		}
	}

	/// <summary>
	/// Stores input and reports whether it differed, so a caller updates the cache and learns of a
	/// change in one step; e.g. output -1 with input 3 returns true and leaves output at 3.
	/// </summary>
	private bool SetInt(int input, ref int output)
	{
		bool result = input != output;
		output = input;
		return result;
	}

	private bool SetString(string input, ref string output)
	{
		bool result = input != output;
		output = input;
		return result;
	}

	private void OnLobbyPlayerUpdated(ref NetworkLobby_Client.PlayerInfo info)
	{
		if (info.IsLocalPlayer && this.m_Identifier == string.Empty)
		{
			this.UpdatePreview(info);
		}
	}

	/// <summary>
	/// Rebuilding the ship or weapon visual discards what was applied to it. Hence a ship change
	/// cascades into avatarChanged and weaponChanged, and each type visual runs before its skin.
	/// </summary>
	private void UpdatePreview(NetworkLobby_Client.PlayerInfo info)
	{
		bool nameChanged = this.SetString(info.Username, ref this.m_CurrentPlayerName);
		bool shipChanged = this.SetInt(info.SelectedShip, ref this.m_CurrentShipType);
		// The | operator, unlike ||, still runs SetInt when the ship changed, so the new avatar is
		// cached instead of left stale for the next call. E.g. ship 2→5 with avatar 1→1 still
		// yields avatarChanged and weaponChanged true.
		bool avatarChanged = shipChanged | this.SetInt(info.SelectedAvatar, ref this.m_CurrentAvatarType);
		bool weaponChanged = avatarChanged | this.SetInt(info.SelectedWeapon, ref this.m_CurrentWeaponType);
		bool shipSkinChanged = this.SetInt(info.SelectedShipSkin, ref this.m_CurrentShipSkin);
		bool avatarSkinChanged = this.SetInt(info.SelectedAvatarSkin, ref this.m_CurrentAvatarSkin);
		bool weaponSkinChanged = this.SetInt(info.SelectedWeaponSkin, ref this.m_CurrentWeaponSkin);
		bool shipTierChanged = this.SetInt(info.ShipTier, ref this.m_CurrentShipTier);
		// In full-weapon mode this only destroys the old model; the cascaded weaponChanged then
		// builds the weapon model through UpdateWeaponTypeVisual.
		if (shipChanged)
		{
			this.UpdateShipTypeVisual();
		}
		if (shipChanged || shipSkinChanged)
		{
			this.UpdateShipSkinVisual();
		}
		if (avatarChanged)
		{
			this.UpdateAvatarTypeVisual();
		}
		if (avatarChanged || avatarSkinChanged)
		{
			this.UpdateAvatarSkinVisual();
		}
		if (weaponChanged)
		{
			this.UpdateWeaponTypeVisual();
		}
		if (weaponChanged || weaponSkinChanged)
		{
			this.UpdateWeaponSkinVisual();
		}
		// Tier is resent on a ship change because the new model has not received it yet.
		if (shipChanged || shipTierChanged)
		{
			this.UpdateShipTierVisual();
		}
		if (nameChanged)
		{
			this.UpdatePlayerName();
		}
		if (shipChanged)
		{
			this.UpdateShipName();
		}
		if (avatarChanged)
		{
			this.UpdateAvatarName();
		}
		if (weaponChanged)
		{
			this.UpdateWeaponName();
		}
		// A new model starts from the holder's saved rotation rather than the dragged one.
		if (shipChanged && null != this.m_ShipHolder)
		{
			this.m_ShipHolder.localRotation = this.m_OriginalRotation;
		}
		// A model built by this call is active even when the panel was hidden, so it is hidden
		// again here.
		if (!this.m_PreviewEnabled && null != this.m_ShipVisual && this.m_ShipVisual.activeSelf)
		{
			this.m_ShipVisual.SetActive(false);
		}
	}

	private void OnShowPlayerPreview(ref string identifier, ref NetworkLobby_Client.PlayerInfo info)
	{
		// "all" addresses every panel, including one with an empty identifier.
		if (this.m_Identifier == identifier || identifier == "all")
		{
			this.UpdatePreview(info);
		}
	}

	private void OnEnablePlayerPreview(ref string identifier, ref bool enable)
	{
		if (this.m_Identifier == identifier || identifier == "all")
		{
			this.EnablePreview(enable);
		}
	}

	private void OnPlayPlayerPreviewEffect(ref string identifier, ref BasicEffect effect)
	{
		// Unlike the other messages, "all" is not accepted here. The effect plays on the model if
		// present, else on the holder, else on this object.
		if (this.m_Identifier == identifier && null != effect)
		{
			GameObject emitter = base.gameObject;
			if (null != this.m_ShipVisual)
			{
				emitter = this.m_ShipVisual;
			}
			else if (null != this.m_ShipHolder)
			{
				emitter = this.m_ShipHolder.gameObject;
			}
			BasicEffect.PlayEffect(emitter, effect);
		}
	}

	private void OnDragToRotate(ref string dragTag, ref Vector2 dragDelta)
	{
		if (null != this.m_ShipHolder && this.m_ListenForRotate == dragTag)
		{
			// Horizontal drag turns the holder about its Z axis by dragDelta.x degrees; vertical
			// drag is ignored.
			this.m_ShipHolder.Rotate(0f, 0f, dragDelta.x);
		}
	}

	private void UpdatePlayerName()
	{
		if (null != this.m_PlayerName)
		{
			Utilities.UpdateTextOnParentAndChildren(this.m_PlayerName, this.m_CurrentPlayerName, false);
		}
	}

	private void UpdateShipName()
	{
		if (null != this.m_ShipName)
		{
			// The info is filled by whichever listener answers the broadcast; with no type set or
			// no answer the label shows dashes. The weapon and avatar labels work the same way.
			PlayerShipListUI.SShipInfo sShipInfo = null;
			if (this.m_CurrentShipType != -1)
			{
				Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromIndex, ref this.m_CurrentShipType, ref sShipInfo);
			}
			Utilities.UpdateTextOnParentAndChildren(this.m_ShipName, (sShipInfo == null) ? "-----" : sShipInfo.option.Name, false);
		}
	}

	private void UpdateWeaponName()
	{
		if (null != this.m_WeaponName)
		{
			PlayerShipListUI.SShipInfo sShipInfo = null;
			if (this.m_CurrentWeaponType != -1)
			{
				Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetWeaponInfoFromIndex, ref this.m_CurrentWeaponType, ref sShipInfo);
			}
			Utilities.UpdateTextOnParentAndChildren(this.m_WeaponName, (sShipInfo == null) ? "-----" : sShipInfo.option.Name, false);
		}
	}

	private void UpdateAvatarName()
	{
		if (null != this.m_AvatarName)
		{
			PlayerShipListUI.SShipInfo sShipInfo = null;
			if (this.m_CurrentAvatarType != -1)
			{
				Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetAvatarInfoFromIndex, ref this.m_CurrentAvatarType, ref sShipInfo);
			}
			Utilities.UpdateTextOnParentAndChildren(this.m_AvatarName, (sShipInfo == null) ? "-----" : sShipInfo.option.Name, false);
		}
	}

	private void UpdateShipTypeVisual()
	{
		// Cancelling a pending poll and clearing the downloading flag keeps a poll begun for the
		// old model from acting on the new one.
		base.CancelInvoke("CheckForShipReferences");
		this.m_ShipDownloading = false;
		if (null != this.m_ShipVisual)
		{
			// Listeners on the old model get the silent-death notice before it is destroyed.
			Messenger.Broadcast(this.m_ShipVisual, "PrepareForSilentDeath");
			UnityEngine.Object.DestroyObject(this.m_ShipVisual);
			this.m_ShipVisual = null;
		}
		if (this.m_CurrentShipType == -1)
		{
			return;
		}
		if (this.m_DisplayFullWeapon)
		{
			return;
		}
		Ship ship = null;
		// The ship prefab comes back through the broadcast; if none answers or there is no holder,
		// the panel stays without a model.
		Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromIndex, ref this.m_CurrentShipType, ref ship);
		if (null != ship && null != this.m_ShipHolder)
		{
			this.m_ShipVisual = (UnityEngine.Object.Instantiate(ship.gameObject, this.m_ShipHolder.position, this.m_ShipHolder.rotation) as GameObject);
			PrefabPointer.SetPrefab(this.m_ShipVisual, ship.gameObject);
			// Stripping gameplay components keeps the display copy from acting as a live ship.
			PanelPlayerPreview.DestroyShipGameplayComponents(this.m_ShipVisual);
			this.m_ShipVisual.transform.parent = this.m_ShipHolder;
			// E.g. a prefab scale of (2,2,2) with uiScale 0.5 gives (1,1,1). uiOffset then
			// replaces the position given at Instantiate, now relative to the holder.
			this.m_ShipVisual.transform.localScale = ship.transform.localScale * ship.uiScale;
			this.m_ShipVisual.transform.localPosition = ship.uiOffset;
			UsesAssetBundle component = this.m_ShipVisual.GetComponent<UsesAssetBundle>();
			// Renderers stay off while the bundle's references are broken, and m_ShipDownloading
			// holds back every type, skin and tier message until polling succeeds.
			if (null != component && component._referencesBroken)
			{
				Renderer[] componentsInChildren = this.m_ShipVisual.GetComponentsInChildren<Renderer>();
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					Renderer renderer = componentsInChildren[i];
					renderer.enabled = false;
				}
				this.m_ShipDownloading = true;
				base.Invoke("CheckForShipReferences", 0.01f);
			}
		}
	}

	public static void DestroyShipGameplayComponents(GameObject obj)
	{
		// Inactive children are included, and ActOnDisable parts get the silent-death call before
		// the other removals. Object.Destroy takes effect at the end of the frame, so the removed
		// components still exist for the rest of this frame.
		ActOnDisable[] actOnDisables = obj.GetComponentsInChildren<ActOnDisable>(true);
		for (int i = 0; i < actOnDisables.Length; i++)
		{
			ActOnDisable actOnDisable = actOnDisables[i];
			actOnDisable.OnPrepareForSilentDeath();
		}
		DropOnDeath[] dropOnDeaths = obj.GetComponentsInChildren<DropOnDeath>(true);
		for (int i = 0; i < dropOnDeaths.Length; i++)
		{
			DropOnDeath dropOnDeath = dropOnDeaths[i];
			UnityEngine.Object.Destroy(dropOnDeath);
		}
		Loadout[] loadouts = obj.GetComponentsInChildren<Loadout>(true);
		for (int i = 0; i < loadouts.Length; i++)
		{
			Loadout loadout = loadouts[i];
			UnityEngine.Object.Destroy(loadout);
		}
		PlayBasicEffectEvent[] effectEvents = obj.GetComponentsInChildren<PlayBasicEffectEvent>(true);
		for (int i = 0; i < effectEvents.Length; i++)
		{
			PlayBasicEffectEvent playBasicEffectEvent = effectEvents[i];
			playBasicEffectEvent.BasicEffectEvent = null;
		}
		UnityEngine.Object.Destroy(obj.GetComponent<Player>());
		UnityEngine.Object.Destroy(obj.GetComponent<InputHandler>());
		UnityEngine.Object.Destroy(obj.GetComponent<BountyOnDeath>());
		UnityEngine.Object.Destroy(obj.GetComponent<KillingSpreeHandler>());
		UnityEngine.Object.Destroy(obj.GetComponent<Spawnable>());
		UnityEngine.Object.Destroy(obj.GetComponent<Stats>());
		UnityEngine.Object.Destroy(obj.GetComponent<NetworkHints>());
		UnityEngine.Object.Destroy(obj.GetComponent<Thruster>());
		UnityEngine.Object.Destroy(obj.GetComponent<SpawnChildObjects>());
		UnityEngine.Object.Destroy(obj.GetComponent<AchievementLoader>());
		UnityEngine.Object.Destroy(obj.GetComponent<Hardpoints>());
		UnityEngine.Object.Destroy(obj.GetComponent<Collector>());
		UnityEngine.Object.Destroy(obj.GetComponent<HasMastery>());
		// Kinematic keeps physics from moving the display model.
		if (null != obj.GetComponent<Rigidbody>())
		{
			obj.GetComponent<Rigidbody>().isKinematic = true;
		}
	}

	private void CheckForShipReferences()
	{
		// If the model was removed meanwhile, polling stops and goes straight to reapplying state.
		if (null != this.m_ShipVisual)
		{
			UsesAssetBundle component = this.m_ShipVisual.GetComponent<UsesAssetBundle>();
			if (null != component && component._referencesBroken)
			{
				// Still broken: retry in 0.01 seconds with the renderers kept hidden.
				base.Invoke("CheckForShipReferences", 0.01f);
				return;
			}
			Renderer[] componentsInChildren = this.m_ShipVisual.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				Renderer renderer = componentsInChildren[i];
				renderer.enabled = true;
			}
		}
		this.m_ShipDownloading = false;
		// Every message skipped during the download is sent now, types before skins as in
		// UpdatePreview. Weapon type is skipped in full-weapon mode because UpdateWeaponTypeVisual
		// would destroy and rebuild the model that just loaded.
		this.UpdateShipSkinVisual();
		this.UpdateAvatarTypeVisual();
		this.UpdateAvatarSkinVisual();
		if (!this.m_DisplayFullWeapon)
		{
			this.UpdateWeaponTypeVisual();
		}
		this.UpdateWeaponSkinVisual();
		this.UpdateShipTierVisual();
		if (null != this.m_ShipVisual && !this.m_PreviewEnabled)
		{
			this.m_ShipVisual.SetActive(false);
		}
	}

	private void UpdateWeaponTypeVisual()
	{
		// A weapon type is sent only with both avatar and weapon types set and the model fully
		// loaded; in full-weapon mode the whole model is rebuilt instead.
		if (!this.m_DisplayFullWeapon && null != this.m_ShipVisual && this.m_CurrentAvatarType != -1 && this.m_CurrentWeaponType != -1 && !this.m_ShipDownloading)
		{
			Messenger<int>.Broadcast(this.m_ShipVisual, "SetUserWeaponType", ref this.m_CurrentWeaponType);
		}
		else if (this.m_DisplayFullWeapon)
		{
			this.UpdateWeaponTypeVisualFull();
		}
	}

	/// <summary>
	/// Follows the same teardown and download steps as UpdateShipTypeVisual, but instantiates the
	/// weapon prefab itself, keeps its own scale and does not strip gameplay components.
	/// </summary>
	private void UpdateWeaponTypeVisualFull()
	{
		base.CancelInvoke("CheckForShipReferences");
		this.m_ShipDownloading = false;
		if (null != this.m_ShipVisual)
		{
			Messenger.Broadcast(this.m_ShipVisual, "PrepareForSilentDeath");
			UnityEngine.Object.DestroyObject(this.m_ShipVisual);
			this.m_ShipVisual = null;
		}
		if (this.m_CurrentWeaponType == -1)
		{
			return;
		}
		GameObject gameObject = null;
		Messenger<int, GameObject>.BroadcastToAllListeners(MsgKeys.GetWeaponFromIndex, ref this.m_CurrentWeaponType, ref gameObject);
		if (null != gameObject && null != this.m_ShipHolder)
		{
			this.m_ShipVisual = (UnityEngine.Object.Instantiate(gameObject, this.m_ShipHolder.position, this.m_ShipHolder.rotation) as GameObject);
			PrefabPointer.SetPrefab(this.m_ShipVisual, gameObject);
			this.m_ShipVisual.transform.parent = this.m_ShipHolder;
			this.m_ShipVisual.transform.localScale = gameObject.transform.localScale;
			UsesAssetBundle component = this.m_ShipVisual.GetComponent<UsesAssetBundle>();
			if (null != component && component._referencesBroken)
			{
				Renderer[] componentsInChildren = this.m_ShipVisual.GetComponentsInChildren<Renderer>();
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					Renderer renderer = componentsInChildren[i];
					renderer.enabled = false;
				}
				this.m_ShipDownloading = true;
				base.Invoke("CheckForShipReferences", 0.01f);
			}
		}
	}

	private void UpdateAvatarTypeVisual()
	{
		if (null != this.m_ShipVisual && this.m_CurrentAvatarType != -1 && !this.m_ShipDownloading)
		{
			Messenger<int>.Broadcast(this.m_ShipVisual, "SetUserAvatarType", ref this.m_CurrentAvatarType);
		}
	}

	private void UpdateShipSkinVisual()
	{
		if (null != this.m_ShipVisual && !this.m_ShipDownloading)
		{
			Messenger<int>.Broadcast(this.m_ShipVisual, "SetUserShipSkinType", ref this.m_CurrentShipSkin, true);
		}
	}

	private void UpdateWeaponSkinVisual()
	{
		if (null != this.m_ShipVisual && !this.m_ShipDownloading)
		{
			Messenger<int>.Broadcast(this.m_ShipVisual, "SetUserWeaponSkinType", ref this.m_CurrentWeaponSkin);
		}
	}

	private void UpdateAvatarSkinVisual()
	{
		if (null != this.m_ShipVisual && !this.m_ShipDownloading)
		{
			Messenger<int>.Broadcast(this.m_ShipVisual, "SetUserAvatarSkinType", ref this.m_CurrentAvatarSkin);
		}
	}

	private void UpdateShipTierVisual()
	{
		if (null != this.m_ShipVisual && !this.m_ShipDownloading)
		{
			// Unity's BroadcastMessage reaches the model and all its children; DontRequireReceiver
			// avoids an error when none handles the tier.
			this.m_ShipVisual.BroadcastMessage("SetUserShipTier", this.m_CurrentShipTier, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void EnablePreview(bool enable)
	{
		// Stored so that models built later respect it. Only the player name label is toggled with
		// the model; the other labels stay visible.
		this.m_PreviewEnabled = enable;
		if (null != this.m_ShipVisual)
		{
			this.m_ShipVisual.SetActive(enable);
		}
		if (null != this.m_PlayerName)
		{
			this.m_PlayerName.gameObject.SetActive(enable);
		}
	}
}
