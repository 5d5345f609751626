using UnityEngine;

/// <summary>
/// Common code for a ui element that is to control the selection
/// of a player ship skin
/// </summary>
public class UISkinSelect : MonoBehaviour 
{
	/// <summary>
	/// Which ship is this element associated with
	/// </summary>
	public int m_ShipIndex = -1;
	
	/// <summary>
	/// which skin is it associated with
	/// </summary>
	public int m_SkinIndex = 0;
	
	public bool m_ShipIsComingSoon = false;

	public PackedSprite m_LockImage = null;

	protected UIButton m_ButtonComponent = null;

	protected int m_SkinOptionID = -1;

	protected bool m_IsOwned = false;
	
	protected bool m_ThisButtonEnabled = false;
	
	protected GameObject m_ThumbnailPrefab = null;
	
	/// <summary>
	/// Assumes a UIButton on the same object. RefreshControls and EnableSkin use it without a null
	/// check.
	/// </summary>
	private void Awake()
	{
		//get the base UISkinSelect behavior from components of this element.
		m_ButtonComponent = gameObject.GetComponent<UIButton>();
	}

	private void Start()
	{
		//Update the static text and skin thumbnail
		RefreshControls();
	}
	
	private void OnEnable()
	{
		//This is to refresh the skin buttons incase the shipIndex changes.
		Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserOptions);
		// Both user-info messages rebuild the controls so ownership and lock state follow the
		// latest data.
		Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserOptions);
	}

	private void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserOptions);
		Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserOptions);
	}

	/// <summary>
	/// Called when the player presses / taps one of the skin buttons.
	/// </summary>
	public void SelectSkin()
	{
		if (!m_ThisButtonEnabled)
			return;
		
		if (!m_IsOwned)
		{
			// -1 means no purchasable option is known, so tapping an unowned skin does nothing.
			if (-1 == m_SkinOptionID)
			{
				return;
			}
			
			Messenger<int>.BroadcastToAllListeners("PurchaseSkinDialog", ref m_SkinOptionID);
			
			if (null != m_ThumbnailPrefab)
			{
				// This temporary thumbnail is set to this skin and handed to the dialog listeners,
				// then destroyed here. Listeners must take what they need during the broadcast.
				GameObject go =  GameObject.Instantiate(m_ThumbnailPrefab) as GameObject;
				
				int index = m_SkinIndex;
				Messenger<int>.Broadcast(go, "SetThumbnailSkin", ref index);
				
				Messenger<GameObject>.BroadcastToAllListeners("PurchaseSkinDialogExtra", ref go);
				
				if (null != go)
					GameObject.DestroyObject(go);
			}
			
		}
		else
		{
			//tell the ship to switch to this shipIndex
			Messenger<int,int>.BroadcastToAllListeners("SelectShipSkinByIndex", ref m_SkinIndex, ref m_ShipIndex);
		}
	}
	
	/// <summary>
	/// Sets the ship index to be displaying
	/// </summary>
	/// <param name='shipIndex'>
	/// Ship index to display.
	/// </param>
	public void SetShipIndex(int shipIndex)
	{
		if (m_ShipIndex != shipIndex)
		{
			m_ShipIndex = shipIndex;	
			RefreshControls();
		}	
	}
	
	public void RefreshControls()
	{
		// A ship index of -1 or a coming-soon ship hides and disables the button.
		if (m_ShipIndex == -1 || m_ShipIsComingSoon)
		{
			EnableSkin(false);
			return;
		}
		
		//Find ship details
		PlayerShipListUI.SShipInfo info = null;
			Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromIndex, ref m_ShipIndex, ref info);

		// Hidden when the ship has one skin or fewer, when this skin index lies past the list, or
		// when the entry is null.
		if (info == null || info.skinInfo == null || info.skinInfo.Length <= 1 || m_SkinIndex >= info.skinInfo.Length || info.skinInfo[m_SkinIndex] == null)
		{
			EnableSkin(false);
			return;
		}
		
		
		
		m_SkinOptionID = info.skinInfo[m_SkinIndex].optionID;

		QuavaVoAPIModels.Option op = null;
		Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref m_SkinOptionID, ref op);
		
		// A skin with an option ID needs a visible option. With ID -1 it is still shown.
		if (m_SkinOptionID != -1 && (op == null || !op.Visible))
		{
			EnableSkin(false);
			return;

		}

		// No option, an auto-set option, or any owned tier all count as owned.
		m_IsOwned = (op == null || op.AutoSet || EndGamesAPIUtilities.HasAnyTier(op.UserValues));
			
		EnableSkin(true);

		m_ButtonComponent.Color = info.skinInfo[m_SkinIndex].buttonColor;

		if(null != m_LockImage)
			m_LockImage.Hide(m_IsOwned);

	}
	
	protected void EnableSkin(bool enable)
	{
		if (enable)
		{
			m_ThisButtonEnabled = true;
			m_ButtonComponent.controlIsEnabled = true;
			Utilities.HideParentAndChildrenButtonsSpritesAndText(gameObject, false);
		}
		else
		{
			// Disabling also clears ownership and the option ID, so taps do nothing until the next
			// successful refresh.
			m_IsOwned = false;
			m_SkinOptionID = -1;

			m_ThisButtonEnabled = false;
			m_ButtonComponent.controlIsEnabled = false;
			Utilities.HideParentAndChildrenButtonsSpritesAndText(gameObject, true);
			
			m_ThumbnailPrefab = null;
		}		
		
	}


	#region Event Handlers
	
	protected void OnLoadUserOptions()
	{
		RefreshControls();
		
	}
	
	#endregion
}
