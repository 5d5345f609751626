using System;
using UnityEngine;
using ENDGames.Localization;

/// <summary>
/// Offers an unowned skin for real money or store currency, with a bronze or silver frame for
/// mastery levels 1 and 2.
/// </summary>
public class SurfaceMasteryOneTimeOffer : MonoBehaviour
{
	// Name of the skin
	public SpriteText m_ComboName;
	
	// Description of the skin
	public SpriteText m_OneTimeHint;
	
	// Real-money cost of the skin
	public SpriteText m_Cost;

	// Original cost
	public SpriteText m_OriginalCost;

	// text on the "RIGHT"
	public SpriteText m_ExtraText;

	// Text describing the effect of the player's mastery level
	public SpriteText m_MasteryDescription;
	
	// The sub-image displayed for the skin
	public WebUIImage m_ComboImage;
	
	// Whether or not this offer is for premium skins
	public bool m_IsForPremium;
	
	// Image displayed for player's mastery level
	public PackedSprite m_BronzeFrame;
	public PackedSprite m_SilverFrame;
	
	
	private int m_OptionIDShowing = -1;
	
    /// <summary>
    /// Called when this gameObject is enabled
    /// </summary>
    public void OnEnable()
    {
        // This is the same message the dragon skin panel listens to. Each panel applies its own
        // filters.
        Messenger<int, bool, int>.AddListener(this.gameObject, "RequestShowMasteryOffer", ShowPanel);
    } // OnEnable()


    /// <summary>
    /// Called when this gameObject is disabled
    /// </summary>
    public void OnDisable()
    {
        Messenger<int, bool, int>.RemoveListener(this.gameObject, "RequestShowMasteryOffer", ShowPanel);
    } // OnDisable()
	
	/// <summary>
    /// Called whenever a mastery level offer is available to show.
    /// </summary>
    /// <param name="optionID"> ID of the Skin to show for.</param>
	/// <param name="showSpecialOffer"> DOES NOT APPLY FOR SKINS. Whether to show a timer alongside the data.</param>
	public void ShowPanel(ref int optionID, ref bool showSpecialOffer, ref int masteryLevel)
	{
		bool doesUserOwnOption = DoesUserOwnOption(optionID);
		QuavaVoAPIModels.Option skinOption = null;
        EndGamesAPIUtilities.GetOption(optionID, out skinOption, Locale.xx);
        // Only mastery levels 0 to 2 pass, and options the user owns are never offered.
        if ( masteryLevel < 0 || masteryLevel > 2 || null == skinOption || doesUserOwnOption)
		{
			// The requested optionID is not in the database. Panel cannot display.
			return;
		}
		else
		{
			// Remembered so both confirm handlers buy the option that is actually shown.
			m_OptionIDShowing = optionID;
			
			if (m_ComboName)
			{
				// Set the "Context" or "title" of this offer with the Option's name (which IS the context/title)
				m_ComboName.Text = skinOption.Name;
			}
			if (m_OneTimeHint)
			{
				m_OneTimeHint.Text = skinOption.Description;
			}
			
			if (m_Cost)
			{
				// Set the real-money cost with the Option's cost.
				m_Cost.Text = LocalizationManager.GetLocalizedPrice(skinOption.IapCost);
			}
			
			if (m_ComboImage)
			{
				// Set the sub-image from the Option's URL
				m_ComboImage.LoadImage(skinOption.ImageUrl);
			}
			
			// Populuate our extra text
           	string extraText;
            if ((null != skinOption.Extras) && skinOption.Extras.TryGetValue("extratext", out extraText) 
				&& m_ExtraText)
            {
			  m_ExtraText.Text = extraText;
            }
            
			// Populate our original cost
			string dollarWorth;
			// The original price comes from the "dollarworth" extra. If the key is missing, the
			// old text stays.
			if ((null != skinOption.Extras) && skinOption.Extras.TryGetValue("dollarworth", out dollarWorth) 
				&& m_OriginalCost)
			{
				m_OriginalCost.Text = LocalizationManager.GetLocalizedPrice(dollarWorth);
			}
			
			// Level 0 passes the range check but matches no case, so the frames keep their
			// previous state.
			switch(masteryLevel)
			{
				case 1:
					ShowBronzePanel();
					break;
				case 2:
					ShowSilverPanel();
					break;
			}
				
			if (m_MasteryDescription)
			{
				// Types other than ship or weapon leave the previous description in place.
				if ( skinOption.Type == "ship" )
				{
					m_MasteryDescription.Text = "Mastery permanently improves dragon health and speed!";
				}
				else if (skinOption.Type == "weapon" )
				{
					m_MasteryDescription.Text = "Mastery permanently improves weapon cooldown time!";
				}
			}
			
			UIPanel panel = this.GetComponent<UIPanel>();
			// The panel is filled either way but only brought in when showSpecialOffer is true.
			if (showSpecialOffer)
			{
				panel.BringIn();
			}
		}
	}
	
	private bool DoesUserOwnOption(int optionID)
    {
        return EndGamesAPIUtilities.GetOptionUnlocked(optionID);
    }

    /// <summary>
    /// Called whenever the player confirms buying the offer.
    /// </summary>
    private void UserPressedConfirm()
    {
        JavaScriptCommunicator.PromptIapPurchase(m_OptionIDShowing);
        HidePanel();
    }

    private void UserPressedStoreConfirm()
	{
	    PurchaseDialogListener.Currency paidWith = PurchaseDialogListener.Currency.PC;
		Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners( "PurchaseDialog", ref m_OptionIDShowing, ref paidWith );
		HidePanel();
	}
	
	
	/// <summary>
    /// Called whenever we need to hide the panel.
    /// </summary>
    private void HidePanel()
    {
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
	}
}
