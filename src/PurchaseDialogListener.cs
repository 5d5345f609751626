using UnityEngine;

/// <summary>
/// The purchase panel (MainMenuManager's Menu.Purchase). A buy button's "PurchaseDialog" (option ID,
/// currency) reaches it on its own object: it shows the option's name and price in the ConfirmPurchase
/// dialog on the panel and, on accept, buys the option through the web API ("DrameLor:PurchaseOption",
/// game or premium currency) or hands a real-money purchase to the platform's store. The web API's answer
/// goes on to the screens as "PurchaseResult" (success, option ID).
/// </summary>
public class PurchaseDialogListener : MonoBehaviour
{
	public enum Currency
	{
		IGC,	// in-game currency
		IAP,	// in-app purchase with real money
		PC,		// premium currency
		AUTO	// whichever the option is priced in
	}

	public ConfirmPurchase m_ConfirmPurchase;
	/// <summary>
	/// MainMenuManager forwards "PurchaseDialog" only to a panel it has just made, so a used dialog
	/// destroys itself and the next purchase gets a fresh one.
	/// </summary>
	public bool m_DestroyOnDismiss = true;

	private QuavaVoAPIModels.Option m_Option = null;
	private Currency m_Currency = Currency.AUTO;
	private bool m_AwaitingResponse = false;

	private void OnEnable()
	{
		Messenger<int, Currency>.AddListener(gameObject, "PurchaseDialog", OnPurchaseDialog);
		Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(gameObject, "DrameLor:PurchaseResponse", OnPurchaseResponse);
	}

	private void OnDisable()
	{
		Messenger<int, Currency>.RemoveListener(gameObject, "PurchaseDialog", OnPurchaseDialog);
		Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(gameObject, "DrameLor:PurchaseResponse", OnPurchaseResponse);
	}

	private void OnPurchaseDialog(ref int optionID, ref Currency currency)
	{
		// A purchase already sent keeps the dialog until its answer arrives.
		if (m_AwaitingResponse) { return; }
		if (!EndGamesAPIUtilities.GetOption(optionID, out m_Option) || null == m_Option) { DismissSelf(); return; }

		m_Currency = currency;
		if (Currency.AUTO == m_Currency)
		{
			// Game currency first, then premium currency, then real money.
			m_Currency = m_Option.IsPurchasableViaIgc() ? Currency.IGC : (m_Option.IsPurchasableViaPc() ? Currency.PC : Currency.IAP);
		}

		string cost;
		switch (m_Currency)
		{
			case Currency.IGC: cost = m_Option.IgcCost.ToString("N0"); break;
			case Currency.PC: cost = (m_Option.IsOnSale ? m_Option.PcSaleCost : m_Option.PcCost).ToString("N0"); break;
			default: cost = LocalizationManager.GetLocalizedPrice(m_Option.IapCost); break;
		}

		if (null == m_ConfirmPurchase) { m_ConfirmPurchase = GetComponent<ConfirmPurchase>(); }
		m_ConfirmPurchase.m_CallbackObject = gameObject;
		m_ConfirmPurchase.m_CallbackMethod = "UserChoice";
		// The game-currency icon shows for IGC, the credits icon otherwise.
		m_ConfirmPurchase.ShowDialog(cost, m_Option.Name, Currency.IGC == m_Currency);
	}

	private void UserChoice(bool Ok)
	{
		if (!Ok || null == m_Option) { DismissSelf(); return; }

		int optionID = m_Option.OptionID;
		if (Currency.IAP == m_Currency)
		{
			// Real money goes to the platform's store, which answers later through "DrameLor:FinalizePurchase".
			if (PlatformExtraInfo.GetPlatform() == PlatformExtraInfo.Platform.STEAM && null != Steamworks.User) { Steamworks.User.InitPayment(optionID); }
			else { JavaScriptCommunicator.PromptIapPurchase(optionID); }
			DismissSelf();
			return;
		}

		// The dialog stays until the web API answers, so the result can be passed on.
		m_AwaitingResponse = true;
		int parentOptionID = m_Option.ParentOptionID;
		EndGamesAPI.CurrencyType currencyType = (Currency.PC == m_Currency) ? EndGamesAPI.CurrencyType.PC : EndGamesAPI.CurrencyType.IGC;
		Messenger<int, int, EndGamesAPI.CurrencyType>.BroadcastToAllListeners("DrameLor:PurchaseOption", ref optionID, ref parentOptionID, ref currencyType);
	}

	private void OnPurchaseResponse(ref int optionID, ref EndGamesAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result)
	{
		if (!m_AwaitingResponse || null == m_Option || optionID != m_Option.OptionID) { return; }

		m_AwaitingResponse = false;
		bool success = (EndGamesAPI.PurchaseResponse.SUCCESS == response);
		int purchasedID = optionID;
		Messenger<bool, int>.BroadcastToAllListeners("PurchaseResult", ref success, ref purchasedID);
		DismissSelf();
	}

	private void DismissSelf()
	{
		UIPanel myPan = GetComponent<UIPanel>();
		if (null != myPan) { myPan.Dismiss(); }
		if (m_DestroyOnDismiss) { Destroy(gameObject); }
	}
}
