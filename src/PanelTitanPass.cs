using ENDGames.Localization;
using UnityEngine;

/// <summary>
/// Purchase prompt. The free-to-play panel shows first and the pass panel after OnContinue. The
/// button price comes from the loaded option.
/// </summary>
public class PanelTitanPass : PanelUtility
{
	#region Public Fields

    public UIPanel          m_FreeToPlay;
    public UIPanel          m_TitanPass;

    public UIButton         m_PurchaseButton;

	/// <summary>
	/// Loaded in Awake. If it stays null, the price text is left as is and OnPurchase does nothing.
	/// </summary>
	public QuavaVoAPIModels.Option  m_PurchaseOption;

	#endregion

	#region Unity Methods

	public override void Awake()
	{
		base.Awake();

		// Get Option Resources
		EndGamesAPIUtilities.GetOption(5734, out m_PurchaseOption, Locale.xx);
	}

    public override void OnBringInEnd(EZTransition EZTFinished)
    {
        base.OnBringInEnd(EZTFinished);

	    RefreshControls();
	    // Only the free-to-play panel is brought in when it is assigned; the pass panel then waits
	    // for OnContinue.
	    ShowPanel();
    }

	private void RefreshControls()
	{
		// Purchase Button Text
		if (null != m_PurchaseButton && null != m_PurchaseOption)
		{
			SpriteText spriteText = m_PurchaseButton.GetComponentInChildren<SpriteText>();

			if (null != spriteText)
			{
				spriteText.Text = LocalizationManager.GetLocalizedPrice(m_PurchaseOption.IapCost);
			}
		}
	}

	private void ShowPanel()
	{
		if (null != m_FreeToPlay)
		{
			m_FreeToPlay.BringIn();
		}
		else if (null != m_TitanPass)
		{
			m_TitanPass.BringIn();
		}
	}

	#endregion

	#region Callbacks

    /// <summary>
    /// Make a purchase and close the Nag panel.
    /// </summary>
    public void OnPurchase()
    {
		if (null != m_PurchaseOption)
		{
			// The prompt closes and the menu request goes out before the purchase dialog is
			// requested.
			OnClose();
			PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.IAP;
			// Copied to a local because the broadcast takes its arguments by ref.
			int OptionID = m_PurchaseOption.OptionID;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref OptionID, ref currency);
		}
    }

	/// <summary>
    /// Cancel out of this nag panel and continue to show the Titan Pass nag panel.
    /// </summary>
    public void OnContinue()
    {
        // Close the Free To Play Panel if open.
        if (null != m_FreeToPlay)
        {
            m_FreeToPlay.Dismiss();
        }

        // Show the Titan Pass Panel
        if (null != m_TitanPass)
        {
            m_TitanPass.BringIn();
        }
    }

    /// <summary>
	/// Cancel out of both Nag panels and return to the Main Menu.
    /// </summary>
    public void OnClose()
    {
        // Close the Titan Pass Panel if open.
        if (null != m_TitanPass)
        {
            m_TitanPass.Dismiss();
        }

        // Close the Free To Play Panel if open.
        if (null != m_FreeToPlay)
        {
            m_FreeToPlay.Dismiss();
        }

	    // Requests menu None through the display-menu message.
	    var requestedMenu = MainMenuManager.Menu.None;
	    Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref requestedMenu);
    }

	#endregion
}
