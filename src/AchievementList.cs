using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static QuavaVoAPIModels;

/// <summary>
/// Shared lookup reached through Messenger. It caches each ship's achievement options by ship
/// option ID, so the backend list is filtered once per ship.
/// </summary>
public class AchievementList : MonoBehaviour {
	public Achievement[]												m_AchievementList;

	public Dictionary<int, Dictionary<int, Option>> 					m_ShipAchievements			= new Dictionary<int, Dictionary<int, Option>> ();

	//--------------------------------------------------------------------------------
	void OnEnable() {
		Messenger<AchievementList>.AddListener(gameObject, "GetAchievementList", OnGetAchievementList);
		Messenger<int, GameObject>.AddListener(gameObject, "LoadAchievementsForShip", OnLoadAchievementsForShip);
		Messenger<int, int, Option>.AddListener(gameObject, "GetAchOptionRecord", OnGetAchOptionRecord);
		Messenger<int, Achievement>.AddListener(gameObject, "GetAchievementFromID", OnGetAchievementFromID);
	}

	//--------------------------------------------------------------------------------
	void OnDisable() {
		Messenger<AchievementList>.RemoveListener(gameObject, "GetAchievementList", OnGetAchievementList);
		Messenger<int, GameObject>.RemoveListener(gameObject, "LoadAchievementsForShip", OnLoadAchievementsForShip);
		Messenger<int, int, Option>.RemoveListener(gameObject, "GetAchOptionRecord", OnGetAchOptionRecord);
		Messenger<int, Achievement>.RemoveListener(gameObject, "GetAchievementFromID", OnGetAchievementFromID);
	}

	// Get the Singleton Reference
	//--------------------------------------------------------------------------------
	void OnGetAchievementList(ref AchievementList ListRef) {
		ListRef					= this;
	}

	//--------------------------------------------------------------------------------
	public Achievement GetAchievementFromOption(Constants.Achievements OptionIndex) {

		// Get it
		foreach (Achievement ach in m_AchievementList) {
			if (ach.m_OptionIndex == OptionIndex) {
				return ach;
			}
		}

		// Oh well?
		return null;
	}

	//--------------------------------------------------------------------------------
	public Achievement GetAchievementFromIndex(int Index) {

		// Validate index
		if (Index >= 0 && Index < m_AchievementList.Length) {
			return m_AchievementList[Index];
		}

		// Oh well?
		return null;
	}

	//--------------------------------------------------------------------------------
	public int GetIndexFromAchievement(Achievement InputAchievement) {

		// Iterate
		for (int Index = 0; Index < m_AchievementList.Length; ++Index) {
			if (InputAchievement.m_OptionIndex == m_AchievementList[Index].m_OptionIndex) {
				return Index;
			}
		}

		// Couldn't find it
		return -1;
	}

	//--------------------------------------------------------------------------------
	void OnLoadAchievementsForShip(ref int ShipOptionID, ref GameObject ReturnMessageTarget) {

		// It has been loaded already
		if(m_ShipAchievements.ContainsKey(ShipOptionID)) {
			Dictionary<int, Option> msg = m_ShipAchievements[ShipOptionID];
			Messenger<Dictionary<int, Option>>.Broadcast(ReturnMessageTarget, "ShipAchievementsLoaded", ref msg, true);
		}
		// API needs loading
		else {
			StartCoroutine(ApiLoadAchievements(ShipOptionID, ReturnMessageTarget));
		}
	}

	// Coroutine to load achievements from the option tree
	//--------------------------------------------------------------------------------
	public IEnumerator ApiLoadAchievements(int ShipOptionID, GameObject ReturnMessageTarget) {
		Dictionary<int, Option> shipAchievements = new Dictionary<int, Option>();

		Dictionary<int, Option> achievements = null;
		// Polls about every 33 ms until the backend option list exists, with no time limit.
		while(true) {
			string type = "achievement";
			Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref type, ref achievements);

			if(achievements != null) {
				break;
			} else {
				yield return new WaitForSeconds(0.033f);
			}
		}

		foreach (Option achievement in achievements.Values) {

			// Keeps this ship's options plus those with a parent ID <= 0, which every ship
			// receives.
			if(achievement.ParentOptionID == ShipOptionID || achievement.ParentOptionID <= 0) {
				shipAchievements.Add(achievement.OptionID, achievement);
			}
		}

		if(!m_ShipAchievements.ContainsKey(ShipOptionID)) {
			m_ShipAchievements.Add(ShipOptionID, shipAchievements);
		}

		// Invoke the callback
		if(null != ReturnMessageTarget) {
			Messenger<Dictionary<int, Option>>.Broadcast(ReturnMessageTarget, "ShipAchievementsLoaded", ref shipAchievements, true);
		}

		// Quit
		yield return null;
	}

	//--------------------------------------------------------------------------------
	void OnGetAchOptionRecord(ref int OptionID, ref int ParentOptionID, ref Option OptionRecord) {
		Dictionary<int, Option>		ShipAchievements;
		// OptionRecord becomes null when the ship is cached but the option isn't. It is left
		// unchanged when the ship isn't cached.
		if(m_ShipAchievements.TryGetValue(ParentOptionID, out ShipAchievements)) {
			ShipAchievements.TryGetValue(OptionID, out OptionRecord);
		}
	}
	//--------------------------------------------------------------------------------
	void OnGetAchievementFromID(ref int OptionID, ref Achievement AchVisual) {
		// A plain cast, so Constants.Achievements values must equal the backend option IDs.
		AchVisual				= GetAchievementFromOption((Constants.Achievements) OptionID);
	}

}
