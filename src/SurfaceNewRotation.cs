/*
 * Shows a panel listing this week's and last week's rotation of dragons and weapons. A
 * "NewRotationAvailable" message calls ShowPanel. On the first call, ShowPanel asks for the
 * rotation lists by broadcasting a response delegate. OnLoadRotation then stores both lists and
 * calls ShowPanel again, which switches between the special and regular controls, fills the
 * thumbnail slots and brings the panel in. The stored lists are reused, so later requests redraw
 * without loading again, and any non-empty option update dismisses the panel.
 */
using System;
using UnityEngine;
using ENDGames.Localization;

public class SurfaceNewRotation : MonoBehaviour
{
	/// <summary>
	/// Holds the mode from the latest request, so OnLoadRotation can replay ShowPanel with it and
	/// last week's unowned thumbnails can copy it.
	/// </summary>
	private bool m_IsSpecialOffer;
	
    // Multiple objects may be contained, like buttons and sprites.
    public GameObject[] m_SpecialOfferObjects;
    public GameObject[] m_RegularOfferObjects;
	
	// New Weeks Rotations
	public PanelShipThumbnail m_NewDragon1;
	/// <summary>
	/// Slots are filled in the order their options appear in the rotation list, up to six of each
	/// kind; any beyond the sixth get no slot.
	/// </summary>
	public PanelShipThumbnail m_NewDragon2;
	public PanelShipThumbnail m_NewDragon3;
	public PanelShipThumbnail m_NewDragon4;
	public PanelShipThumbnail m_NewDragon5;
	public PanelShipThumbnail m_NewDragon6;
		
	public PanelShipThumbnail m_NewWeapon1;
	public PanelShipThumbnail m_NewWeapon2;
	public PanelShipThumbnail m_NewWeapon3;
	public PanelShipThumbnail m_NewWeapon4;
	public PanelShipThumbnail m_NewWeapon5;
	public PanelShipThumbnail m_NewWeapon6;
	
	// Old Weeks Rotations
	public PanelShipThumbnail m_OldDragon1;
	public PanelShipThumbnail m_OldDragon2;
	public PanelShipThumbnail m_OldDragon3;
	public PanelShipThumbnail m_OldDragon4;
	public PanelShipThumbnail m_OldDragon5;
	public PanelShipThumbnail m_OldDragon6;
		
	public PanelShipThumbnail m_OldWeapon1;
	public PanelShipThumbnail m_OldWeapon2;
	public PanelShipThumbnail m_OldWeapon3;
	public PanelShipThumbnail m_OldWeapon4;
	public PanelShipThumbnail m_OldWeapon5;
	public PanelShipThumbnail m_OldWeapon6;
	
	/// <summary>
	/// m_IsLoaded turns true only after a response with non-empty lists for both weeks; until then
	/// every ShowPanel request asks for the rotation again.
	/// </summary>
	private bool m_IsLoading = false;
	private bool m_IsLoaded = false;
	/// <summary>
	/// Option IDs as received in the response, for this week and last week respectively.
	/// </summary>
	private int[] m_CurrentRotationOptions;
	private int[] m_PreviousRotationOptions;
	
	/// <summary>
    /// Called when this gameObject is enabled.
    /// </summary>
    public void OnEnable()
    {
        Messenger<bool>.AddListener(this.gameObject, "NewRotationAvailable", ShowPanel);
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(this.gameObject, "DrameLor:UserOptionsUpdated", OnOptionUpdate);
    } // OnEnable()

    /// <summary>
    /// Called when this gameObject is disabled.
    /// </summary>
    public void OnDisable()
    {
        Messenger<bool>.RemoveListener(this.gameObject, "NewRotationAvailable", ShowPanel);
        Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(this.gameObject, "DrameLor:UserOptionsUpdated", OnOptionUpdate);
    } // OnDisable()
	
	/// <summary>
    /// Request the rotations from the server if yet undefined.
    /// </summary>
	private void LoadRotation()
	{
        // The reply arrives through OnLoadRotation, with the response object as its argument.
        QuavaVoAPIModels.ResponseDelegate oResponseDelegate = OnLoadRotation;
        Messenger<QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:LoadDragonRotations", ref oResponseDelegate);
	} // LoadRotation()
	
	
	/// <summary>
    /// Initialize our prices from the server callback.
    /// </summary>
	private void OnLoadRotation(object objResponse)
	{
		m_IsLoading = false;

        QuavaVoAPIModels.FreeRotationResponse oResponse = objResponse as QuavaVoAPIModels.FreeRotationResponse;
		// Both weeks must be non-empty; otherwise nothing is stored, m_IsLoaded stays false and
		// the panel is not brought in.
		if (null != oResponse && oResponse.success && oResponse.ThisWeek != null && oResponse.ThisWeek.Length > 0 
			&& oResponse.LastWeek != null && oResponse.LastWeek.Length > 0)
		{
			m_CurrentRotationOptions = oResponse.ThisWeek;
			m_PreviousRotationOptions = oResponse.LastWeek;
			
			m_IsLoaded = true;
			
			// This re-entry takes ShowPanel's loaded branch, using the mode saved by the request
			// that started the load.
			ShowPanel(ref m_IsSpecialOffer);
		} // if response success
	}
	
	private void PopulateCurrentWeeksRotation()
	{
		if(m_CurrentRotationOptions == null)
		{
			return;
		}
		
		int numWeapons = 0;
		int numDragons = 0;
		// One variable is passed by reference to every index lookup below, so each broadcast
		// writes its answer into the same slot.
		int type = -1; 		// For avoiding garbage.
		
		for(int i = 0; i < m_CurrentRotationOptions.Length; ++i)
		{
			QuavaVoAPIModels.Option shopOption = null;
			EndGamesAPIUtilities.GetOption(m_CurrentRotationOptions[i], out shopOption, Locale.xx);
			
			bool isUnlocked = EndGamesAPIUtilities.GetOptionUnlocked(m_CurrentRotationOptions[i]);
			
			PanelShipThumbnail PST = null;
			
			//If we cannot find the Option just continue;
			if(null == shopOption)
				continue;
			
			//We want to fill Dragons and weapons in a
			//particular order.
			if(shopOption.Type.Equals("ship"))
			{
				//Find the type of dragon this is
				Messenger<int,int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref shopOption.OptionID, ref type);
				
				// numDragons counts every ship seen. With IDs [ship A, weapon B, ship C], A goes
				// to m_NewDragon1, B to m_NewWeapon1 and C to m_NewDragon2; a seventh ship matches
				// no case and leaves PST null.
				switch(numDragons)
				{
					case 0:
						m_NewDragon1.ChangeShipType(type);
						PST = m_NewDragon1;
						break;
					case 1:
						m_NewDragon2.ChangeShipType(type);
						PST = m_NewDragon2;
						break;
					case 2:
						m_NewDragon3.ChangeShipType(type);
						PST = m_NewDragon3;
						break;
					case 3:
						m_NewDragon4.ChangeShipType(type);
						PST = m_NewDragon4;
						break;
					case 4:
						m_NewDragon5.ChangeShipType(type);
						PST = m_NewDragon5;
						break;
					case 5:
						m_NewDragon6.ChangeShipType(type);
						PST = m_NewDragon6;
						break;
				}
				numDragons++;
			}
			else if(shopOption.Type.Equals("weapon"))
			{
				//Find the type of weapon this is
				Messenger<int,int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref shopOption.OptionID, ref type);
				
				switch(numWeapons)
				{
					case 0:
						m_NewWeapon1.ChangeShipType(type);
						PST = m_NewWeapon1;
						break;
					case 1:
						m_NewWeapon2.ChangeShipType(type);
						PST = m_NewWeapon2;
						break;
					case 2:
						m_NewWeapon3.ChangeShipType(type);
						PST = m_NewWeapon3;
						break;
					case 3:
						m_NewWeapon4.ChangeShipType(type);
						PST = m_NewWeapon4;
						break;
					case 4:
						m_NewWeapon5.ChangeShipType(type);
						PST = m_NewWeapon5;
						break;
					case 5:
						m_NewWeapon6.ChangeShipType(type);
						PST = m_NewWeapon6;
						break;
				}
				numWeapons++;
			}
			
			// Options of any other type, or past the sixth of their kind, have no thumbnail and
			// are left alone.
			if(isUnlocked && PST != null)
			{
				// Owned items become display-only; unowned ones keep whatever state the thumbnail
				// already had.
				PST.SetForDisplayOnly(true);
			}
		}
	}
	
	
	/// <summary>
	/// Fills last week's slots the same way as the current week, but unowned thumbnails are also
	/// told whether this is a special offer.
	/// </summary>
	private void PopulateLastWeeksRotation()
	{
		if(m_PreviousRotationOptions == null)
		{
			return;
		}
		
		int numWeapons = 0;
		int numDragons = 0;
		int type = -1; 		// For avoiding garbage.
		
		for(int i = 0; i < m_PreviousRotationOptions.Length; ++i)
		{
			QuavaVoAPIModels.Option shopOption = null;
			EndGamesAPIUtilities.GetOption(m_PreviousRotationOptions[i], out shopOption, Locale.xx);
			
			bool isUnlocked = EndGamesAPIUtilities.GetOptionUnlocked(m_PreviousRotationOptions[i]);
			
			
			PanelShipThumbnail PST = null;
			
			//If we cannot find the Option just continue;
			if(shopOption == null)
				continue;
			
			//We want to fill Dragons and weapons in a
			//particular order.
			if(shopOption.Type.Equals("ship"))
			{
				//Find the type of dragon this is
				Messenger<int,int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref shopOption.OptionID, ref type);
				
				switch(numDragons)
				{
					case 0:
						m_OldDragon1.ChangeShipType(type);
						PST = m_OldDragon1;
						break;
					case 1:
						m_OldDragon2.ChangeShipType(type);
						PST = m_OldDragon2;
						break;
					case 2:
						m_OldDragon3.ChangeShipType(type);
						PST = m_OldDragon3;
						break;
					case 3:
						m_OldDragon4.ChangeShipType(type);
						PST = m_OldDragon4;
						break;
					case 4:
						m_OldDragon5.ChangeShipType(type);
						PST = m_OldDragon5;
						break;
					case 5:
						m_OldDragon6.ChangeShipType(type);
						PST = m_OldDragon6;
						break;
				}
				numDragons++;
				
			}
			else if(shopOption.Type.Equals("weapon"))
			{
				//Find the type of weapon this is
				Messenger<int,int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref shopOption.OptionID, ref type);
				
				switch(numWeapons)
				{
					case 0:
						m_OldWeapon1.ChangeShipType(type);
						PST = m_OldWeapon1;
						break;
					case 1:
						m_OldWeapon2.ChangeShipType(type);
						PST = m_OldWeapon2;
						break;
					case 2:
						m_OldWeapon3.ChangeShipType(type);
						PST = m_OldWeapon3;
						break;
					case 3:
						m_OldWeapon4.ChangeShipType(type);
						PST = m_OldWeapon4;
						break;
					case 4:
						m_OldWeapon5.ChangeShipType(type);
						PST = m_OldWeapon5;
						break;
					case 5:
						m_OldWeapon6.ChangeShipType(type);
						PST = m_OldWeapon6;
						break;
				}
				numWeapons++;
			}
			
			if(PST == null)
				continue;
			
			if(isUnlocked)
			{
				PST.SetForDisplayOnly(true);
			}
			else
			{
				// Unowned items from last week carry the special-offer flag into their thumbnail.
				PST.isShowingRotationOffer = m_IsSpecialOffer;
			}
		}
	}
	
	
    /// <summary>
    /// Converts panel to match the version specified.
    /// </summary>
	private void RefreshControls()
	{
		// Regular objects are hidden in special mode and special objects in regular mode, so only
		// one group shows.
		GameObject[] offers = m_RegularOfferObjects;
        foreach (GameObject objItem in offers)
        {
            Utilities.HideParentAndChildrenButtonsSpritesAndText(objItem, m_IsSpecialOffer);
        }

        offers = m_SpecialOfferObjects;
        foreach (GameObject objItem in offers)
        {
            Utilities.HideParentAndChildrenButtonsSpritesAndText(objItem, !m_IsSpecialOffer);
        }
	}

    /// <summary>
    /// Method called when we want to show. This panel is reused by display options.
    /// </summary>
    private void ShowPanel(ref bool showSpecialOffer)
    {
		// Requests that arrive while a load is marked in progress are dropped without storing
		// their mode.
		if(m_IsLoading)
			return;
		
		// Stored before any load starts, so the callback can reuse it.
		m_IsSpecialOffer = showSpecialOffer;
		
		if(!m_IsLoaded)
		{
			LoadRotation();
		}
		else
		{
			// Controls are switched before the thumbnails are filled, and both weeks are
			// repopulated from the stored lists on every show.
			RefreshControls();
			
	        //Gather the data we need
	        PopulateCurrentWeeksRotation();
			PopulateLastWeeksRotation();
			
	        UIPanel panel = this.GetComponent<UIPanel>();
	        if (panel)
	        {
	            panel.BringIn();
	        }
		}
    } // ShowPanel()

    /// <summary>
    /// Hide
    /// </summary>
    private void HidePanel()
    {
        UIPanel panel = this.GetComponent<UIPanel>();
        if (panel)
        {
            panel.Dismiss();
        }
    } // HidePanel()
	
	
	private void OnOptionUpdate(ref QuavaVoAPIModels.UserOptionUpdateList newOptions)
	{
		// Any non-empty batch of option updates dismisses the panel; it is filled again the next
		// time it is shown.
		if(newOptions.Updates.Count > 0)
		{
			HidePanel();
		}
	}
}
