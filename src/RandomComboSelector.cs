/*
 * Picks a random ship index for a given role. Init runs its work once: it asks listeners for every
 * "ship" option, looks up each option's shop detail and sorts AutoSet options into offense,
 * defense and support ID lists by role text. It then joins those lists into one list of all roles.
 * Each Get method calls Init, draws a random ID from its list and asks listeners to turn it into a
 * ship index.
 */
using System.Collections.Generic;
using UnityEngine;

public static class RandomComboSelector
{
	private static List<int> m_OffenseDragons = new List<int>();
	private static List<int> m_DefenseDragons = new List<int>();
	private static List<int> m_SupportDragons = new List<int>();
	/// <summary>
	/// Stays null until Init finishes; GetAnyDragonIndex relies on Init having filled it.
	/// </summary>
	private static List<int> m_AllDragons;
	private static bool m_hasBeenInitialized = false;

	/// <summary>
	/// Sorts ship options into role lists once, and later calls reuse them. A listener must answer
	/// DrameLor:GetOptionsByType before the first call, because shipOptions is enumerated straight
	/// away.
	/// </summary>
	public static void Init()
	{
		if(m_hasBeenInitialized)
			return;

		string shipString = "ship";
		Dictionary<int, QuavaVoAPIModels.Option> shipOptions = null;
		Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref shipString, ref shipOptions);
		
		foreach (QuavaVoAPIModels.Option thisShipOption in shipOptions.Values)
		{
			QuavaVoAPIModels.DragonShopDetail shipData = null;
			Messenger<int, QuavaVoAPIModels.DragonShopDetail>.BroadcastToAllListeners("DrameLor:GetDragonShopDetail", ref thisShipOption.OptionID, ref shipData);
			// Options with no shop detail are left out of every list.
			if(null == shipData)
				continue;

     		// Lowercasing makes the match ignore case, but the text must otherwise be exact; for
     		// example "Healer" or "fighter " falls to the default branch and counts as offense.
     		switch(shipData.Role.ToLower())
     		{
		     	case "fighter":
		     	case "brawler":
		     	case "offense/assassin":
		     	case "striker": 
		     	case "ranged striker":
		     	case "attacker":
     				// In every branch, options without AutoSet are left out of all lists.
     				if(thisShipOption.AutoSet)
     					m_OffenseDragons.Add(thisShipOption.OptionID);
     				break;
     			case "support":
		     	case "striker support":
		     	case "support striker":
		     	case "fighter, support":
		     	case "carry":
     				if(thisShipOption.AutoSet)
     					m_SupportDragons.Add(thisShipOption.OptionID);
     				break;
		     	case "defensive guardian":
		     	case "defender":
		     	case "fighter, defender":
		     	case "crowd control":
     				if(thisShipOption.AutoSet)
     					m_DefenseDragons.Add(thisShipOption.OptionID);
     				break;
     			default:
     				// Put them into offense by default
     				if(thisShipOption.AutoSet)
     					m_OffenseDragons.Add(thisShipOption.OptionID);
     				break;
     		}
		}

		// Joined after sorting, so every role's IDs appear here once each.
		m_AllDragons = new List<int>();
		m_AllDragons.AddRange(m_DefenseDragons);
		m_AllDragons.AddRange(m_OffenseDragons);
		m_AllDragons.AddRange(m_SupportDragons);

		m_hasBeenInitialized = true;
	}

	public static int GetOffenseDragonIndex()
	{
		Init();

		// Random.Range with int arguments excludes the maximum, so for a list of 4 this gives 0 to
		// 3. When the list is empty, Range(0, 0) returns 0 and 0 is sent as the ship ID.
		int offenseRandom = Random.Range(0, m_OffenseDragons.Count);
		int shipID = m_OffenseDragons.Count > 0 ? m_OffenseDragons[offenseRandom] : offenseRandom;
		int shipIndex = -1;
		// shipIndex starts at -1 and keeps that value unless a listener writes an index into it.
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref shipID, ref shipIndex);
		return shipIndex;
	}

	public static int GetDefenseDragonIndex()
	{
		Init();

		// Same selection as GetOffenseDragonIndex, drawn from the defense list.
		int defenseRandom = Random.Range(0, m_DefenseDragons.Count);
		int shipID = m_DefenseDragons.Count > 0 ? m_DefenseDragons[defenseRandom] : defenseRandom;
		int shipIndex = -1;
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref shipID, ref shipIndex);
		return shipIndex;
	}

	public static int GetSupportDragonIndex()
	{
		Init();

		// Same selection as GetOffenseDragonIndex, drawn from the support list.
		int supportRandom = Random.Range(0, m_SupportDragons.Count);
		int shipID = m_SupportDragons.Count > 0 ? m_SupportDragons[supportRandom] : supportRandom;
		int shipIndex = -1;
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref shipID, ref shipIndex);
		return shipIndex;
	}

	public static int GetAnyDragonIndex()
	{
		Init();

		// Draws from the joined list, so each AutoSet ship in any role is equally likely.
		int anyRandom = Random.Range(0, m_AllDragons.Count);
		int shipID = m_AllDragons.Count > 0 ? m_AllDragons[anyRandom] : anyRandom;
		int shipIndex = -1;
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref shipID, ref shipIndex);
		return shipIndex;
	}
}
