using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The rest of Utilities: game data lookups over the web API's options (zones, currency packs,
/// match rewards) and a player's ship parts.
/// </summary>
public static partial class Utilities
{
	// Zones are the options of this type; one marked "random" stands for "any map".
	private const string s_ZoneOptionType = "zone";

	#region Zones
	private static Dictionary<int, QuavaVoAPIModels.Option> GetZoneOptions()
	{
		string type = s_ZoneOptionType;
		Dictionary<int, QuavaVoAPIModels.Option> zones = null;
		Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref type, ref zones);
		return zones;
	}

	private static QuavaVoAPIModels.Option GetZoneOption(int zoneID)
	{
		Dictionary<int, QuavaVoAPIModels.Option> zones = GetZoneOptions();
		QuavaVoAPIModels.Option zone;
		return (null != zones && zones.TryGetValue(zoneID, out zone)) ? zone : null;
	}

	/// <summary>
	/// The zone's display name; empty for an unknown zone (or options not loaded yet).
	/// </summary>
	public static string GetZoneTitleByID(int zoneID)
	{
		QuavaVoAPIModels.Option zone = GetZoneOption(zoneID);
		return (null != zone) ? zone.Name : string.Empty;
	}

	/// <summary>
	/// The scene a zone loads, kept in the zone option's LongName (Extras are lower-cased, so
	/// they cannot hold it). Empty for an unknown zone, which the game server takes as its default.
	/// </summary>
	public static string GetZoneMapNameByID(int zoneID)
	{
		QuavaVoAPIModels.Option zone = GetZoneOption(zoneID);
		if (null == zone)
		{
			LogDateWarning("No zone option " + zoneID);
			return string.Empty;
		}
		return string.IsNullOrEmpty(zone.LongName) ? zone.Name : zone.LongName;
	}

	/// <summary>
	/// The playable zones in option ID order, leaving out the "random" one and those kept out of
	/// matchmaking ("no_campaign", as GlobalSettings.GetAllMaps does: the tutorials); externalOnly
	/// keeps only the visible (released) zones. Empty while options are not loaded.
	/// </summary>
	public static QuavaVoAPIModels.Option[] GetMapList(bool externalOnly)
	{
		List<QuavaVoAPIModels.Option> maps = new List<QuavaVoAPIModels.Option>();
		Dictionary<int, QuavaVoAPIModels.Option> zones = GetZoneOptions();
		if (null != zones)
		{
			foreach (QuavaVoAPIModels.Option zone in zones.Values)
			{
				if (!zone.HasExtra("random") && !zone.HasExtra("no_campaign") && (!externalOnly || zone.Visible))
				{
					maps.Add(zone);
				}
			}
		}
		maps.Sort((a, b) => a.OptionID.CompareTo(b.OptionID));
		return maps.ToArray();
	}

	/// <summary>
	/// A random zone from GetMapList(false); ZoneAny when there is none.
	/// </summary>
	public static int GetRandomMapID()
	{
		QuavaVoAPIModels.Option[] maps = GetMapList(false);
		if (maps.Length == 0)
		{
			return (int)Constants.ZoneMapID.ZoneAny;
		}
		return maps[UnityEngine.Random.Range(0, maps.Length)].OptionID;
	}
	#endregion

	#region Currency packs
	private static Dictionary<int, QuavaVoAPIModels.Option> GetAllOptions()
	{
		Dictionary<int, QuavaVoAPIModels.Option> options = null;
		Messenger<Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetAllOptions", ref options);
		return options;
	}

	/// <summary>
	/// The smallest real-money pack giving at least the premium currency needed (the cheapest
	/// of equal packs); null when no pack gives that much.
	/// </summary>
	public static QuavaVoAPIModels.Option GetDragonbucksOptionsForRequiredNumber(int required)
	{
		QuavaVoAPIModels.Option best = null;
		Dictionary<int, QuavaVoAPIModels.Option> options = GetAllOptions();
		if (null != options)
		{
			foreach (QuavaVoAPIModels.Option option in options.Values)
			{
				if (option.IapCost > 0 && option.PcReward >= required &&
					(null == best || option.PcReward < best.PcReward || (option.PcReward == best.PcReward && option.IapCost < best.IapCost)))
				{
					best = option;
				}
			}
		}
		return best;
	}

	/// <summary>
	/// The smallest war mark pack sold for premium currency that gives at least the marks needed;
	/// null when none does.
	/// </summary>
	public static QuavaVoAPIModels.Option GetWarMarkOptionsForRequiredNumber(int required)
	{
		QuavaVoAPIModels.Option best = null;
		int bestMarks = 0;
		Dictionary<int, QuavaVoAPIModels.Option> options = GetAllOptions();
		if (null != options)
		{
			foreach (QuavaVoAPIModels.Option option in options.Values)
			{
				if (option.OptionID == (int)Constants.Options.EpicWarMark || option.PcCost <= 0)
				{
					continue;
				}
				int marks = GetWarMarksInOption(option);
				if (marks >= required && marks > 0 && (null == best || marks < bestMarks || (marks == bestMarks && option.PcCost < best.PcCost)))
				{
					best = option;
					bestMarks = marks;
				}
			}
		}
		return best;
	}

	/// <summary>
	/// How many war marks an option gives: its "bundle" extra lists "count*optionID" entries
	/// (comma separated), and the war mark option itself is one mark. Zero for null.
	/// </summary>
	public static int GetWarMarksInOption(QuavaVoAPIModels.Option option)
	{
		if (null == option)
		{
			return 0;
		}
		int warMark = (int)Constants.Options.EpicWarMark;
		if (option.OptionID == warMark)
		{
			return 1;
		}
		int marks = 0;
		string bundle = option.GetExtra("bundle");
		if (!string.IsNullOrEmpty(bundle))
		{
			foreach (string entry in bundle.Split(','))
			{
				string[] parts = entry.Split('*');
				int count, id;
				if (parts.Length == 2 && int.TryParse(parts[0], out count) && int.TryParse(parts[1], out id) && id == warMark)
				{
					marks += count;
				}
			}
		}
		return marks;
	}
	#endregion

	#region Match rewards
	/// <summary>
	/// What a past match would still give if its reward were claimed with a war mark: the match's
	/// XP (as MetricsManager counts it) and IGC times the war mark's multipliers, less what its
	/// current reward option gave. A match already claimed with a war mark gives nothing more.
	/// </summary>
	public static void CalculatePreviousRewards(QuavaVoAPIModels.PlayerMatch match, out int igc, out int xp, out bool claimed)
	{
		igc = 0;
		xp = 0;
		claimed = true;
		if (null == match)
		{
			return;
		}

		int warMark = (int)Constants.Options.EpicWarMark;
		claimed = (match.RewardOptionID == warMark);
		if (claimed)
		{
			return;
		}

		QuavaVoAPIModels.RewardMultipliers had = EndGamesAPIUtilities.GetRewardMultipliers(match.RewardOptionID);
		QuavaVoAPIModels.RewardMultipliers full = EndGamesAPIUtilities.GetRewardMultipliers(warMark);

		int baseXp = MetricsManager.CalcXpForMatch((float)match.MatchLength, match.WinningTeam == match.Team, match.GameType == "PVP");
		xp = Mathf.Max(0, Mathf.RoundToInt(baseXp * (full.XP - had.XP)));

		// The IGC already paid was the base amount times the old multiplier.
		double baseIgc = (had.IGC > 0f) ? match.IgcReward / had.IGC : match.IgcReward;
		igc = Mathf.Max(0, (int)Math.Round(baseIgc * (full.IGC - had.IGC)));
	}
	#endregion

	#region Player's ship
	private static Hardpoints GetHardpointsForPlayer(PlayerNode player)
	{
		if (null == player || null == player.m_SpawnedObject || null == player.m_SpawnedObject.m_ShipInstance)
		{
			return null;
		}
		return player.m_SpawnedObject.m_ShipInstance.GetComponent<Hardpoints>();
	}

	/// <summary>
	/// The ship upgrade package the player's ship has now; null without a ship.
	/// </summary>
	public static ShipUpgradePackage GetShipUpgradeForPlayer(PlayerNode player)
	{
		Hardpoints hardpoints = GetHardpointsForPlayer(player);
		return (null != hardpoints) ? hardpoints.GetUpgradePackage() : null;
	}

	/// <summary>
	/// The loadout in the player's ship's slot; null without a ship.
	/// </summary>
	public static Loadout GetLoadoutForPlayer(PlayerNode player, int slot)
	{
		Hardpoints hardpoints = GetHardpointsForPlayer(player);
		return (null != hardpoints) ? hardpoints.GetLoadout(slot) : null;
	}
	#endregion

	#region CDN
	/// <summary>
	/// The game's CDN folder without its trailing slash, so callers append "/Bundles/..."; from
	/// the given game record or the one the web API loaded. Without one, the data folder.
	/// </summary>
	public static string GetCdnPath(QuavaVoAPIModels.GameRecord record = null)
	{
		if (null == record)
		{
			Messenger<QuavaVoAPIModels.GameRecord>.BroadcastToAllListeners("DrameLor:GetGameInfo", ref record);
		}
		if (null == record || string.IsNullOrEmpty(record.CdnPath))
		{
			return Application.dataPath;
		}
		return record.CdnPath.TrimEnd('/');
	}
	#endregion
}
