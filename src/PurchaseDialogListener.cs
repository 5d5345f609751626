/// <summary>
/// Holds the currencies a purchase can be paid in.
/// </summary>
public class PurchaseDialogListener
{
	public enum Currency
	{
		IGC,	// in-game currency
		IAP,	// in-app purchase with real money
		PC,		// premium currency
		AUTO	// whichever the option is priced in
	}
}
