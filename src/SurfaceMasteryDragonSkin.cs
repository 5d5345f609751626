using System;
using UnityEngine;
using ENDGames.Localization;

/// <summary>
/// Shows a dragon's name, image, mastery frame and skin list. It appears only for a dragon the user
/// owns that still has at least one visible skin the user does not own.
/// </summary>
public class SurfaceMasteryDragonSkin : MonoBehaviour
{
	public WebUIImage m_dragonImage;
	public SpriteText m_dragonName;
	public StoreItemThumbnailContainer m_scrollListContainer;
	
	// Image displayed for player's mastery level
	public PackedSprite m_BronzeFrame;
	public PackedSprite m_SilverFrame;
	public PackedSprite m_GoldFrame;
	
	private int m_OptionIDToShow = -1;

	/// <summary>
    /// Called when this gameObject is enabled
    /// </summary>
    public void OnEnable()
    {
        Messenger<int, bool, int>.AddListener(this.gameObject, "RequestShowMasteryOffer", ShowPanel);
        Messenger<int>.AddListener(this.gameObject, "ShopItemButtonPressed", HidePanel);
    }


    /// <summary>
    /// Called when this gameObject is disabled
    /// </summary>
    public void OnDisable()
    {
        Messenger<int, bool, int>.RemoveListener(this.gameObject, "RequestShowMasteryOffer", ShowPanel);
        Messenger<int>.RemoveListener(this.gameObject, "ShopItemButtonPressed", HidePanel);
    }

    /// <summary>
    /// Called whenever a mastery level offer is available to show.
    /// </summary>
    /// <param name="optionID"> ID of the Skin to show for.</param>
	/// <param name="showSpecialOffer"> DOES NOT APPLY FOR SKINS. Whether to show a timer alongside the data.</param>
	public void ShowPanel(ref int optionID, ref bool showSpecialOffer, ref int masteryLevel)
	{
		QuavaVoAPIModels.Option skinOption = null;
        EndGamesAPIUtilities.GetOption(optionID, out skinOption, Locale.xx);
        // Only ship options the user already owns qualify. Weapons and unowned dragons leave the
        // panel untouched.
        if (null == skinOption || skinOption.Type != "ship" || !DoesUserOwnOption(skinOption))
		{
			// The requested optionID is not in the database. Panel cannot display.
			return;
		}
		else
		{
			//Make sure we have a dragon to show on this panel
			
			// Count the other visible skins the user does not own yet
			int numSkinsOwned = 0;
			
			PlayerShipListUI.SShipInfo shipInfo = null;
			// Listeners fill shipInfo by ref. If none answers it stays null and the panel is
			// skipped.
			Messenger<int,PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromID, ref optionID, ref shipInfo);
			if (null != shipInfo && null != shipInfo.skinInfo && shipInfo.skinInfo.Length > 0)
			{	
				foreach(PlayerShipListUI.SSkinInfo otherSkinInfo in shipInfo.skinInfo)
				{
					QuavaVoAPIModels.Option currOption = null;
					
					// The dragon's own option and IDs that fail to resolve are never counted.
					if (otherSkinInfo.optionID == shipInfo.optionID || !EndGamesAPIUtilities.GetOption(otherSkinInfo.optionID, out currOption, Locale.xx))
					{
						continue;
					}
					
					if(currOption.Visible && !DoesUserOwnOption(currOption))
					{
						++numSkinsOwned;
					}
				}


				// With nothing left to sell, the panel is not shown and m_OptionIDToShow keeps its
				// previous value.
				if (numSkinsOwned > 0)
				{
					if (m_dragonName)
					{
						// Set the "Context" or "title" of this offer with the Option's name (which IS the context/title)
						m_dragonName.Text = skinOption.Name;
					}
					if (m_dragonImage)
					{
						// Set the sub-image from the Option's URL
						m_dragonImage.LoadImage(skinOption.ImageUrl);
					}
					
					// Levels outside 0 to 3 match no case, so the frames keep whatever the
					// previous show left.
					switch (masteryLevel)
					{
				        case 0:
				            ShowNoPanel();
				            break;
				        case 1:
				            ShowBronzePanel();
				            break;
				        case 2:
				            ShowSilverPanel();
				            break;
				        case 3:
				            ShowGoldPanel();
				            break;
				    }
							
					UIPanel panel = this.GetComponent<UIPanel>();
					if (panel)
					{
						panel.BringIn();
					}
					
					// Kept in a field because PrepareForSpecificParent takes it by ref.
					m_OptionIDToShow = optionID;
					if (null != m_scrollListContainer)
					{
						bool showListRegardless = true;
						string nextPanel = "SurfaceMasterySkins";
						m_scrollListContainer.PrepareForSpecificParent(ref m_OptionIDToShow, ref showListRegardless, ref nextPanel);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns false when the option lookup fails, so unknown IDs count as not owned.
	/// </summary>
	private bool DoesUserOwnOption(int optionID)
    {
        QuavaVoAPIModels.Option option;

        if (EndGamesAPIUtilities.GetOption(optionID, out option, Locale.xx))
        {
            bool isUnlocked = EndGamesAPIUtilities.GetHasOption(option.OptionID);

            return isUnlocked;
        }

        return false;
    }

    /// <summary>
    /// The caller must pass a non-null option.
    /// </summary>
    private bool DoesUserOwnOption(QuavaVoAPIModels.Option option)
    {
        bool isUnlocked = EndGamesAPIUtilities.GetHasOption(option.OptionID);

        return isUnlocked;
    }
	
	/// <summary>
    /// Called whenever we need to hide the panel.
    /// </summary>
    private void HidePanel(ref int optionID)
    {
		// optionID is ignored, so any shop item press dismisses this panel.
		UIPanel panel = this.GetComponent<UIPanel>();
        if (panel)
        {
            panel.Dismiss();
        }
    }
	
	// Switches control over to the Bronze frame
	private void ShowBronzePanel()
	{
		if (m_BronzeFrame)
		{	
			m_BronzeFrame.Hide(false);
		}
		
		if(m_SilverFrame)
		{
			m_SilverFrame.Hide(true);
		}
		
		if(m_GoldFrame)
		{
			m_GoldFrame.Hide(true);
		}
	}
	
	private void ShowSilverPanel()
	{
		if (m_SilverFrame)
		{	
			m_SilverFrame.Hide(false);
		}
		
		if(m_BronzeFrame)
		{
			m_BronzeFrame.Hide(true);
		}
		
		if(m_GoldFrame)
		{
			m_GoldFrame.Hide(true);
		}
	}
	
	private void ShowGoldPanel()
	{
		if (m_GoldFrame)
		{	
			m_GoldFrame.Hide(false);
		}
		
		if(m_SilverFrame)
		{
			m_SilverFrame.Hide(true);
		}
		
		if(m_BronzeFrame)
		{
			m_BronzeFrame.Hide(true);
		}
	}
	
	/// <summary>
	/// Used for mastery level 0, where no frame applies.
	/// </summary>
	private void ShowNoPanel()
	{
		if(m_GoldFrame)
		{
			m_GoldFrame.Hide(true);
		}
		
		if(m_SilverFrame)
		{
			m_SilverFrame.Hide(true);
		}
		
		if(m_BronzeFrame)
		{
			m_BronzeFrame.Hide(true);
		}
	}
}
