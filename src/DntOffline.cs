using System.Collections.Generic;
using UnityEngine;
using static QuavaVoAPIModels;

/// <summary>
/// Offline mode, off by default. When Enabled, the user's option saves are kept here and the
/// option requests (account/options, account/saveoptions) are answered from them without a web
/// call. Every other request, purchases above all, still goes to the server.
/// </summary>
public static class DntOffline
{
	public static bool Enabled = false;

	/// <summary>
	/// The last saved copy of each user option, keyed by option and parent option.
	/// </summary>
	private static Dictionary<string, UserOption> m_UserOptions = new Dictionary<string, UserOption>();

	public static void MergeUserOptions(List<UserOption> options)
	{
		if (options == null)
			return;
		foreach (UserOption option in options)
			m_UserOptions[option.OptionID + ":" + option.ParentOptionID] = option;
	}

	/// <summary>
	/// Returns true when it answered the request (the reply is set on it), false when the request
	/// must go to the server: disabled, another function, or nothing kept yet.
	/// </summary>
	public static bool ServeRequest(DrameLorRequest request)
	{
		if (!Enabled || m_UserOptions.Count == 0 || (request.Function != "account/options" && request.Function != "account/saveoptions"))
			return false;
		request.SetResponse(new UserOptionsResponse() { success = true, UserOptions = new List<UserOption>(m_UserOptions.Values) });
		return true;
	}

	/// <summary>
	/// Buys one rune picked at random (a "tech" option with a "next" extra and an IGC price)
	/// through the ordinary purchase request, so the server checks the balance and charges it.
	/// </summary>
	public static void CompraRunaAleatoria()
	{
		string type = "tech";
		Dictionary<int, Option> tech = null;
		Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref type, ref tech);
		if (tech == null)
			return;

		List<int> runes = new List<int>();
		foreach (Option option in tech.Values)
		{
			if (option.IgcCost > 0 && option.Extras != null && new List<string>(option.Extras.Keys).Exists(key => key.Contains("next")))
				runes.Add(option.OptionID);
		}
		if (runes.Count == 0)
			return;

		int optionID = runes[Random.Range(0, runes.Count)];
		int parentOptionID = 0;
		EndGamesAPI.CurrencyType currency = EndGamesAPI.CurrencyType.IGC;
		Messenger<int, int, EndGamesAPI.CurrencyType>.BroadcastToAllListeners("DrameLor:PurchaseOption", ref optionID, ref parentOptionID, ref currency);
	}
}
