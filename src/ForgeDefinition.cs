/*
 * Holds the forge's designer-set definitions (elements, upgrades, rewards and ability bonuses) and
 * applies the per-weapon forge rules to a player's loadout. BuildDefinitions indexes the
 * definitions by name, and every public entry point calls it first. A loadout maps entry names to
 * values: an absent name means not started, "1/<end tick>" means still forging, and an empty value
 * means forged or unlocked. The methods that change player data fetch the weapon option and the
 * loadouts through Messenger broadcasts, then parse the weapon's loadout into a ForgeLoadout and
 * edit it. They send the whole serialized loadout back with DrameLor:UpdateForgeLoadout or
 * DrameLor:AutoForgeLoadout.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ForgeDefinition : MonoBehaviour
{
	/// <summary>
	/// Name is the loadout key for the entry. It must be unique across elements, rewards and
	/// upgrades, because BuildDefinitions adds all three to one dictionary and Dictionary.Add
	/// throws on a duplicate key.
	/// </summary>
	[Serializable]
	public class BaseDefinition
	{
		public string Name;
		/// <summary>
		/// When true, CheckPrereqs needs every prerequisite forged; when false, any one forged
		/// prerequisite is enough. It has no effect when Prereqs is empty.
		/// </summary>
		public bool RequiresAllPrereqs;
		public string[] Prereqs;
	}

	[Serializable]
	public class ElementDefinition : BaseDefinition
	{
		/// <summary>
		/// One unit of this option is spent when the element starts forging.
		/// FinishAllRemainingUpgrades gives it back when refunds are requested.
		/// </summary>
		public int OptionID;
	}

	[Serializable]
	public class UpgradeDefinition : BaseDefinition
	{
		/// <summary>
		/// Name of an AbilityBonusDefinition. An upgrade whose bonus name matches nothing is left
		/// out of the name lookups, so UpgradeForgeEntry rejects it.
		/// </summary>
		public string AbilityBonus;
		[HideInInspector] //Filled out by BuildDefinitions()
		public AbilityBonusDefinition AbilityBonusDef;
	}

	[Serializable]
	public class RewardDefinition : BaseDefinition
	{
		/// <summary>
		/// One unit of this option is granted when the reward is unlocked, or when
		/// FinishAllRemainingUpgrades completes a weapon that lacks the reward.
		/// </summary>
		public int OptionID;
	}

	[Serializable]
	public class AbilityBonusDefinition
	{
		public string Name;
		/// <summary>
		/// ApplyForgeLoadout broadcasts Message as the event name to the weapon object, with Value
		/// passed by reference as its argument.
		/// </summary>
		public string Message;
		public float Value;
	}

	/// <summary>
	/// A combine takes MAX copies of a weapon: the lobby asks for it when the option holds that many,
	/// and its ForgeCombineOption delta is -MAX.
	/// </summary>
	public enum ForgeElements { MAX = 3 }

	/// <summary>
	/// Element forging time in minutes on non-mobile platforms. Zero or less makes
	/// UpgradeForgeEntry finish the element at once.
	/// </summary>
	public float m_MinutesToUpgrade;
	/// <summary>
	/// Mobile counterpart of the forging time; the default is 4 × 60 = 240 minutes.
	/// </summary>
	public float m_MinutesToUpgradeMobile = 60f * 4;
	public ElementDefinition[] m_Elements = new ElementDefinition[0];
	public UpgradeDefinition[] m_Upgrades = new UpgradeDefinition[0];
	public RewardDefinition[] m_Rewards = new RewardDefinition[0];
	public AbilityBonusDefinition[] m_AbilityBonuses = new AbilityBonusDefinition[0];
	/// <summary>
	/// Name lookups filled by BuildDefinitions. m_SortedBaseDefinitions holds elements, rewards and
	/// resolved upgrades together, and its count is the number of entries a fully forged loadout
	/// must have.
	/// </summary>
	protected Dictionary<string, ElementDefinition> m_SortedElements = new Dictionary<string, ElementDefinition>();
	protected Dictionary<string, UpgradeDefinition> m_SortedUpgrades = new Dictionary<string, UpgradeDefinition>();
	protected Dictionary<string, RewardDefinition> m_SortedRewards = new Dictionary<string, RewardDefinition>();
	protected Dictionary<string, AbilityBonusDefinition> m_SortedAbilityBonuses = new Dictionary<string, AbilityBonusDefinition>();
	protected Dictionary<string, BaseDefinition> m_SortedBaseDefinitions = new Dictionary<string, BaseDefinition>();

	public bool m_DebugForceForgeSkins;

	private void Awake()
	{
		BuildDefinitions();
	}

	public void BuildDefinitions()
	{
		// A non-empty combined map means the lookups are already built, which keeps the repeated
		// calls from every public method cheap.
		if(m_SortedBaseDefinitions.Count > 0)
		{
			return;
		}

		foreach(var element in m_Elements)
		{
			m_SortedElements.Add(element.Name, element);
			m_SortedBaseDefinitions.Add(element.Name, element as BaseDefinition);
		}
		
		foreach(var reward in m_Rewards)
		{
			m_SortedRewards.Add(reward.Name, reward);
			m_SortedBaseDefinitions.Add(reward.Name, reward as BaseDefinition);
		}
		
		foreach(var ability in m_AbilityBonuses)
		{
			m_SortedAbilityBonuses.Add(ability.Name, ability);
		}
		
		// Upgrades are indexed last because each needs the ability bonus map filled above.
		// TryGetValue writes the matched bonus straight into the upgrade's AbilityBonusDef field.
		foreach(var upgrade in m_Upgrades)
		{
			if(m_SortedAbilityBonuses.TryGetValue(upgrade.AbilityBonus, out upgrade.AbilityBonusDef))
			{
				m_SortedUpgrades.Add(upgrade.Name, upgrade);
				m_SortedBaseDefinitions.Add(upgrade.Name, upgrade as BaseDefinition);
			}
		}
	}

	/// <summary>
	/// Counts elements, rewards and the upgrades that resolved a bonus; ability bonuses themselves
	/// are not counted.
	/// </summary>
	public int GetTotalDefinitionCount()
	{
		BuildDefinitions();
		return m_SortedBaseDefinitions.Count;
	}

	public void ApplyForgeLoadout(GameObject obj, string loadout)
	{
		var fLoadout = new ForgeLoadout(loadout);
		ApplyForgeLoadout(obj, fLoadout);
	}

	/// <summary>
	/// Only entries whose name starts with 'U' and matches a registered upgrade send a broadcast.
	/// Elements and rewards in the loadout are ignored.
	/// </summary>
	public void ApplyForgeLoadout(GameObject obj, ForgeLoadout fLoadout)
	{
		BuildDefinitions();

		string[] entries = fLoadout.GetEntries();
		for(int i = 0; i < entries.Length; i++)
		{
			UpgradeDefinition upgradeDef;
			if(entries[i][0] == 'U' && m_SortedUpgrades.TryGetValue(entries[i], out upgradeDef))
			{
				Messenger<float>.Broadcast(obj, upgradeDef.AbilityBonusDef.Message, ref upgradeDef.AbilityBonusDef.Value);
			}
		}
	}

	/// <summary>
	/// Lists of forging end times per weapon, keyed by weapon option ID, produced by
	/// UpdateAllPlayerForgeLoadouts.
	/// </summary>
	public class InProgressValues : Dictionary<int, List<System.DateTime>>
	{
	}

	/// <summary>
	/// Entry names finished during an update, keyed by weapon option ID.
	/// </summary>
	public class ModifiedValues : Dictionary<int, List<string>>
	{
	}

	/// <summary>
	/// Weapon option IDs whose timers ran out but whose loadouts were left unchanged because
	/// another weapon was active.
	/// </summary>
	public class RequireVisitValues : List<int>
	{
	}

	public bool IsCompletelyForged(string loadout)
	{
		var fLoadout = new ForgeLoadout(loadout);
		return IsCompletelyForged(fLoadout);
	}

	/// <summary>
	/// Returns true only when the loadout has as many entries as there are registered definitions
	/// and none is still forging. Example: with 5 definitions, 5 empty values give true; 4 entries,
	/// or 5 entries with one "1/..." value, give false.
	/// </summary>
	public bool IsCompletelyForged(ForgeLoadout fLoadout)
	{
		BuildDefinitions();

		if(fLoadout.Entries.Count != m_SortedBaseDefinitions.Count)
		{
			return false;
		}
		else
		{
			foreach(var obj in fLoadout.Entries.Values)
			{
				if(!string.IsNullOrEmpty(obj))
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Returns false and changes nothing when the name is unknown, the weapon isn't unlocked, the
	/// loadouts can't be fetched, the entry is already in the loadout (forging or done), or its
	/// prerequisites aren't forged. spentOption is set only when an element is spent. listModified
	/// stays null unless the entry is applied.
	/// </summary>
	public bool UpgradeForgeEntry(long endAccountID, int weaponID, string entryName, bool hasAnotherWeaponInProgress, out int spentOption, out List<string> listModified)
	{
		BuildDefinitions();
		spentOption = -1;
		listModified = null;

		BaseDefinition bDef;
		if(m_SortedBaseDefinitions.TryGetValue(entryName, out bDef))
		{
			//Check if we have unlocked this weapon
			QuavaVoAPIModels.UserOption userOption = null;
			Messenger<long, int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetSpecificUserOption", ref endAccountID, ref weaponID, ref userOption);
			if(userOption == null || !userOption.Unlocked)
			{
				return false;
			}

			//Get ForgeLoadouts
			Dictionary<int, QuavaVoAPIModels.UserForgeLoadout> mapLoadouts = null;
			Messenger<long, Dictionary<int, QuavaVoAPIModels.UserForgeLoadout>>.BroadcastToAllListeners("DrameLor:GetUserForgeLoadouts", ref endAccountID, ref mapLoadouts);
			if(mapLoadouts == null)
			{
				return false;
			}

			//Get ForgeLoadout of weapon being worked on
			string loadout = string.Empty;
			QuavaVoAPIModels.UserForgeLoadout userForgeLoadout = null;
			// A weapon with no stored loadout starts from an empty one, so an entry with no
			// prerequisites can still begin.
			if(mapLoadouts.TryGetValue(weaponID, out userForgeLoadout) && userForgeLoadout != null && !string.IsNullOrEmpty(userForgeLoadout.Loadout))
			{
				loadout = userForgeLoadout.Loadout;
			}
			var fLoadout = new ForgeLoadout(loadout);

			//Check if entry has already been unlocked
			string val;
			if(fLoadout.TryGetValue(entryName, out val))
			{
				return false;
			}

			//Check if prereqs have been unlocked
			if(!CheckPrereqs(bDef, fLoadout))
			{
				return false;
			}

			//Start unlocking entry
			if(bDef as ElementDefinition != null)
			{
				//Currently an element is afk'ing a weapon, which is not allowed
				if(hasAnotherWeaponInProgress)
				{
					return false;
				}

				//Check if we have the element that needs to be spent
				ElementDefinition def = bDef as ElementDefinition;
				QuavaVoAPIModels.UserOption userElementOption = null;
				Messenger<long, int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetSpecificUserOption", ref endAccountID, ref def.OptionID, ref userElementOption);
				if(userElementOption == null || userElementOption.Count <= 0)
				{
					return false;
				}

				// Only the element branch reports a spent option. Upgrades and rewards below apply
				// immediately with no cost check.
				spentOption = userElementOption.OptionID;

				//Remove from inventory
				int optionChange = -1;
				// The tag is "<weaponID>:<entry name>"; for example, weapon 12 and entry E1 give
				// "12:E1".
				string extra = weaponID.ToString() + ":" + bDef.Name;
				Messenger<long, int, int, string>.BroadcastToAllListeners("DrameLor:ForgeOption", ref endAccountID, ref userElementOption.OptionID, ref optionChange, ref extra);

				listModified = new List<string>();

				// When minutes is zero or less, the timer is skipped: the element finishes at
				// once, and any upgrades it completes are unlocked in the same save.
				float minutes = PlatformExtraInfo.IsMobile(true) ? m_MinutesToUpgradeMobile : m_MinutesToUpgrade;

				//So the client knows which entries are have changed
				if(minutes > 0.0f)
				{
					// With 240 minutes the lock is 240 × 60 × 10,000,000 = 144,000,000,000 ticks.
					// The loadout stores the absolute end tick after "1/", while listModified
					// carries only the duration, as in "E1:1/144000000000".
					long currentTick = System.DateTime.UtcNow.Ticks;
					long timeLockicks = System.TimeSpan.FromMinutes(minutes).Ticks;
					string sEntry = "1/" + (currentTick + timeLockicks).ToString();

					fLoadout.SetValue(entryName, sEntry);
					listModified.Add(entryName + ":1/"+ timeLockicks);
				}
				else
				{
					//Check if forging is complete
					FinishForgeEntry(endAccountID, entryName, fLoadout, ref listModified);
				}

				//Save loadout
				loadout = fLoadout.ToString();
				Messenger<long, int, string>.BroadcastToAllListeners("DrameLor:UpdateForgeLoadout", ref endAccountID, ref weaponID, ref loadout);
			}
			else if(bDef as UpgradeDefinition != null)
			{
				UpgradeDefinition def = bDef as UpgradeDefinition;
				UnlockUpgrade(def, fLoadout, endAccountID);

				listModified = new List<string>();
				listModified.Add(entryName);
				
				//Save loadout
				loadout = fLoadout.ToString();
				Messenger<long, int, string>.BroadcastToAllListeners("DrameLor:UpdateForgeLoadout", ref endAccountID, ref weaponID, ref loadout);
			}
			else if(bDef as RewardDefinition != null)
			{
				RewardDefinition def = bDef as RewardDefinition;
				// The reward option is granted first, and then the loadout records the reward as
				// done.
				UnlockReward(def, fLoadout, endAccountID, weaponID);

				listModified = new List<string>();
				listModified.Add(entryName);

				//Save loadout
				loadout = fLoadout.ToString();
				Messenger<long, int, string>.BroadcastToAllListeners("DrameLor:UpdateForgeLoadout", ref endAccountID, ref weaponID, ref loadout);
			}

			return true;
		}
		return false;
	}

	//Checks if ForgeLoadout entry has prereqs fulfilled
	private bool CheckPrereqs(BaseDefinition bDef, ForgeLoadout fLoadout)
	{
		// An empty Prereqs array always passes. A prerequisite counts only when it is in the
		// loadout with an empty value, so one that is still forging does not satisfy it.
		if(bDef.Prereqs.Length > 0)
		{
			if(bDef.RequiresAllPrereqs)
			{
				foreach(string prereq in bDef.Prereqs)
				{
					string prereqVal;
					if(!fLoadout.TryGetValue(prereq, out prereqVal) || !string.IsNullOrEmpty(prereqVal))
					{
						return false;
					}
				}
			}
			else
			{
				bool hasUnlock = false;
				foreach(var prereq in bDef.Prereqs)
				{
					string prereqVal;
					if(fLoadout.TryGetValue(prereq, out prereqVal) && string.IsNullOrEmpty(prereqVal))
					{
						hasUnlock = true;
						break;
					}
				}

				if(!hasUnlock)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Finishes one running timer at the cost of one unit of option 4342, which the account must
	/// own. The entry must already hold a value starting with '1'. If it is absent or already
	/// finished, the method returns false and nothing is spent.
	/// </summary>
	public bool PlayerRequestFinishForgeEntry(long endAccountID, int weaponID, string entryName, out List<string> listModified)
	{
		BuildDefinitions();
		listModified = null;

		//Find API option for instant forge
		int optionID = 4342;
		QuavaVoAPIModels.UserOption userOption = null;
		Messenger<long, int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetSpecificUserOption", ref endAccountID, ref optionID, ref userOption);
		if(userOption == null || userOption.Count <= 0)
		{
			return false;
		}

		//Get ForgeLoadouts
		Dictionary<int, QuavaVoAPIModels.UserForgeLoadout> mapLoadouts = null;
		Messenger<long, Dictionary<int, QuavaVoAPIModels.UserForgeLoadout>>.BroadcastToAllListeners("DrameLor:GetUserForgeLoadouts", ref endAccountID, ref mapLoadouts);
		if(mapLoadouts == null)
		{
			return false;
		}
		
		//Get ForgeLoadout of weapon being worked on
		string loadout = string.Empty;
		QuavaVoAPIModels.UserForgeLoadout userForgeLoadout = null;
		if(mapLoadouts.TryGetValue(weaponID, out userForgeLoadout) && userForgeLoadout != null && !string.IsNullOrEmpty(userForgeLoadout.Loadout))
		{
			loadout = userForgeLoadout.Loadout;
		}
		var fLoadout = new ForgeLoadout(loadout);

		//Check if the entry is forging
		string val;
		if(!fLoadout.TryGetValue(entryName, out val) || string.IsNullOrEmpty(val) || val[0] != '1')
		{
			return false;
		}

		//Remove from inventory
		int optionChange = -1;
		string extra = weaponID.ToString() + ":" + entryName;
		Messenger<long, int, int, string>.BroadcastToAllListeners("DrameLor:ForgeOption", ref endAccountID, ref userOption.OptionID, ref optionChange, ref extra);

		listModified = new List<string>();

		//Check if forging is complete
		FinishForgeEntry(endAccountID, entryName, fLoadout, ref listModified);

		//Save loadout
		loadout = fLoadout.ToString();
		Messenger<long, int, string>.BroadcastToAllListeners("DrameLor:UpdateForgeLoadout", ref endAccountID, ref weaponID, ref loadout);

		return true;
	}

	/// <summary>
	/// Marks entryName done and appends it to listModified. It then unlocks each upgrade in
	/// m_Upgrades that lists entryName as a prerequisite, isn't in the loadout yet and now has its
	/// prerequisites met. Upgrades that don't list entryName are not checked, even if an upgrade
	/// unlocked here completes their prerequisites.
	/// </summary>
	private bool FinishForgeEntry(long endAccountID, string entryName, ForgeLoadout fLoadout, ref List<string> listModified)
	{
		fLoadout.SetValue(entryName, string.Empty);
		listModified.Add(entryName);

		//Check if any upgrades need to be unlocked
		foreach(var upgrade in m_Upgrades)
		{
			//If we have a prereq met
			if(ContainsPrereq(upgrade, entryName))
			{
				//Unlock upgrade if no other prereqs exist
				if(!fLoadout.Entries.ContainsKey(upgrade.Name) && CheckPrereqs(upgrade, fLoadout))
				{
					UnlockUpgrade(upgrade, fLoadout, endAccountID);
					listModified.Add(upgrade.Name);
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Grants one unit of the reward option, tagged "&lt;weaponID&gt;:&lt;reward name&gt;", and
	/// records the reward as done.
	/// </summary>
	protected void UnlockReward(RewardDefinition def, ForgeLoadout fLoadout, long endAccountID, int weaponID)
	{
		//Unlock reward
		int optionChange = 1;
		string extra = weaponID.ToString() + ":" + def.Name;
		Messenger<long, int, int, string>.BroadcastToAllListeners("DrameLor:ForgeOption", ref endAccountID, ref def.OptionID, ref optionChange, ref extra);
		
		fLoadout.SetValue(def.Name, string.Empty);
	}

	/// <summary>
	/// An upgrade only needs its loadout entry set; ApplyForgeLoadout applies its bonus.
	/// </summary>
	protected void UnlockUpgrade(UpgradeDefinition def, ForgeLoadout fLoadout, long endAccountID)
	{
		fLoadout.SetValue(def.Name, string.Empty);
	}

	protected bool ContainsPrereq(BaseDefinition def, string entryName)
	{
		foreach(string prereq in def.Prereqs)
		{
			if(entryName == prereq)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Checks every weapon's loadout for timers. Running timers go into mapInProgress as DateTimes
	/// built from the stored UTC ticks. Finished timers are completed and saved only for
	/// ActiveWeaponID, with the names and any upgrades they unlock collected in mapModified. Other
	/// weapons with finished timers go into mapNeedsUpdate, and their loadouts stay as stored.
	/// </summary>
	public void UpdateAllPlayerForgeLoadouts(long endAccountID, int ActiveWeaponID, out InProgressValues mapInProgress, out ModifiedValues mapModified, out RequireVisitValues mapNeedsUpdate)
	{
		BuildDefinitions();

		mapInProgress = new InProgressValues();
		mapModified = new ModifiedValues();
		mapNeedsUpdate = new RequireVisitValues();

		//Get ForgeLoadouts
		Dictionary<int, QuavaVoAPIModels.UserForgeLoadout> mapLoadouts = null;
		Messenger<long, Dictionary<int, QuavaVoAPIModels.UserForgeLoadout>>.BroadcastToAllListeners("DrameLor:GetUserForgeLoadouts", ref endAccountID, ref mapLoadouts);
		if(mapLoadouts == null)
		{
			return;
		}

		// One timestamp is taken before the loop, so every loadout is judged against the same
		// moment.
		long timeToTick = System.DateTime.UtcNow.Ticks;

		foreach(var userForgeLoadout in mapLoadouts.Values)
		{
			var modifiedEntries = new List<string>();

			ForgeLoadout fLoadout = new ForgeLoadout(userForgeLoadout.Loadout);
			foreach(KeyValuePair<string, string> entryPair in fLoadout.Entries)
			{
				//Check if forging
				if(string.IsNullOrEmpty(entryPair.Value) || entryPair.Value[0] != '1' || entryPair.Value[1] != '/')
				{
					continue;
				}

				//Check if entry has completed
				long tickDone = long.Parse(entryPair.Value.Substring(2));
				// The "1/<ticks>" value is parsed from index 2 on. An end tick equal to now
				// already counts as finished.
				if(timeToTick >= tickDone)
				{
					// Finished names are gathered here and completed only after the loop.
					// FinishForgeEntry changes the loadout, which would alter Entries while it is
					// being enumerated.
					modifiedEntries.Add(entryPair.Key);
				}
				else
				{
					//In progress
					List<System.DateTime> list;
					if(!mapInProgress.TryGetValue(userForgeLoadout.OptionID, out list))
					{
						list = new List<System.DateTime>();
						mapInProgress.Add(userForgeLoadout.OptionID, list);
					}

					list.Add(new System.DateTime(tickDone));
				}
			}

			if(modifiedEntries.Count <= 0)
			{
				continue;
			}

			//Check if we can edit the loadout
			if(ActiveWeaponID == userForgeLoadout.OptionID)
			{
				//Finish unlocking entry
				foreach(var modifiedEntry in modifiedEntries)
				{
					List<string> list;
					if(!mapModified.TryGetValue(userForgeLoadout.OptionID, out list))
					{
						list = new List<string>();
						mapModified.Add(userForgeLoadout.OptionID, list);
					}

					FinishForgeEntry(endAccountID, modifiedEntry, fLoadout, ref list);
				}

				//Save loadout
				string loadout = fLoadout.ToString();
				int weaponID = userForgeLoadout.OptionID;
				Messenger<long, int, string>.BroadcastToAllListeners("DrameLor:UpdateForgeLoadout", ref endAccountID, ref weaponID, ref loadout);
			}
			else
			{
				//Save unlock to be finished when player is in appropriate weapon
				mapNeedsUpdate.Add(userForgeLoadout.OptionID);
			}
		}
	}

	/// <summary>
	/// This finishes all remaining forge entries, granting rewards not yet received and optionally refunding spent forge elements.
	/// </summary>
	public bool FinishAllRemainingUpgrades(long endAccountID, int weaponOptionID, bool refundElements)
	{
        var modifiedEntries = new List<string>();

        QuavaVoAPIModels.UserOption option = null;
		Messenger<long, int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetSpecificUserOption", ref endAccountID, ref weaponOptionID, ref option);
		if(option == null || !option.Unlocked)
		{
			return false;
		}

		Dictionary<int, QuavaVoAPIModels.UserForgeLoadout> mapLoadouts = null;
		Messenger<long, Dictionary<int, QuavaVoAPIModels.UserForgeLoadout>>.BroadcastToAllListeners("DrameLor:GetUserForgeLoadouts", ref endAccountID, ref mapLoadouts);
		// A weapon with no stored loadout is treated as empty, so every entry is completed and
		// every reward is granted.
		var forgeLoadout = (mapLoadouts != null && mapLoadouts.ContainsKey(weaponOptionID)) ? new ForgeLoadout(mapLoadouts[weaponOptionID].Loadout) : new ForgeLoadout();
		// Besides rejecting finished weapons, IsCompletelyForged builds the definition maps that
		// the loop below reads.
		if(IsCompletelyForged(forgeLoadout))
		{
			return false;
		}

		var mapRefunds = new Dictionary<int, int>();
		// For each definition: an element in the loadout, forging or done, refunds one unit of its
		// option when refundElements is set. A reward not yet in the loadout grants one unit, and
		// upgrades give nothing. Every entry is then set to done.
		foreach(var pair in m_SortedBaseDefinitions)
		{
			int optionToRefund = 0;
			int refundDelta = 0;

            if (pair.Value as ElementDefinition != null)
            {
                if (refundElements && forgeLoadout.Entries.ContainsKey(pair.Key))
                {
                    var element = (ElementDefinition)pair.Value;

                    optionToRefund = element.OptionID;
                    refundDelta = 1;
                }
            }
            else if (pair.Value as RewardDefinition != null)
            {
                if (!forgeLoadout.Entries.ContainsKey(pair.Key))
                {
                    //Need to give rewards instead of taking
                    var reward = (RewardDefinition)pair.Value;

                    optionToRefund = reward.OptionID;
                    refundDelta = 1;
                }
            }

			// Deltas for the same option add up: two elements that both use option 7 and are both
			// in the loadout give mapRefunds[7] = 2. Option IDs of zero or less are skipped.
			if(optionToRefund > 0 && refundDelta > 0)
			{
				if(mapRefunds.ContainsKey(optionToRefund))
				{
					mapRefunds[optionToRefund] += refundDelta;
				}
				else
				{
					mapRefunds.Add(optionToRefund, refundDelta);
				}
			}

			// Entries that were absent or still forging are reported as modified.
			if(!forgeLoadout.Entries.ContainsKey(pair.Key) || !string.IsNullOrEmpty(forgeLoadout.Entries[pair.Key]))
			{
				modifiedEntries.Add(pair.Key);
			}
			forgeLoadout.SetValue(pair.Key, string.Empty);

		}

		string newLoadout = forgeLoadout.ToString(); //Save back and pass along so update happens on server immediately
		// Option changes here do not go through DrameLor:ForgeOption. They travel in this single
		// broadcast together with the loadout and the changed names.
		Messenger<long, int, string, Dictionary<int, int>, List<string>>.BroadcastToAllListeners("DrameLor:AutoForgeLoadout", ref endAccountID, ref weaponOptionID, ref newLoadout, ref mapRefunds, ref modifiedEntries);

		return true;
	}
}
