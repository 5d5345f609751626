/// <summary>
/// Messenger keys of the web API service's own events (the "DrameLor:" family that EndGamesAPI sends).
/// </summary>
public static class QuavaVoAPIMsgKeys
{
	public static string PurchaseResponse = "DrameLor:PurchaseResponse";
	public static string UserOptionsUpdated = "DrameLor:UserOptionsUpdated";
}
