using UnityEngine;
using System;
using static QuavaVoAPIModels;

/// <summary>
/// This class holds a list of definitions for all the AI players that should spawn.  It's placed on an AIPlayerSpawner prefab, and is a component of it.
/// </summary>
public class AIPlayerDefinitions : MonoBehaviour 
{
	/// <summary>
	/// One loadout a bot can be given. Fields left unset keep these defaults, which are also used
	/// when no other loadout can be chosen.
	/// </summary>
	[System.Serializable]
	public class Def
	{
		public string Name      = "FredBot";
		public int    ShipType  = 0, 
					  WeaponType= 0, 
					  AvatarType= 0, 
					  ShipSkin  = -1, 
					  WeaponSkin= -1, 
					  AvatarSkin= -1, 
					  FirstSpell= 0, 
					  SecondSpell=1, 
					  ShipMasteryLevel = 0, 
					  WeaponMasteryLevel=0, 
					  ShipTier  = 0;
	}

	public Def []	m_Definitions;

	public string			m_BotNamePrefix = string.Empty;
	public string			m_BotNameSuffix = string.Empty;

	/// <summary>
	/// Prefix and suffix go through the localization lookup, but the middle name is used exactly as
	/// given.
	/// </summary>
	public string		GetFullBotName( string botName )			{ return LocalizationManager.TryTranslate(m_BotNamePrefix) + botName + LocalizationManager.TryTranslate(m_BotNameSuffix);}
	
	/// <summary>
	/// Builds the name from the shop name part of the ship, then of the weapon, so the name follows
	/// the loadout.
	/// </summary>
	public string		GetFullBotName( int shipType, int weaponType )
	{
		string nameToUse		= string.Empty;

		// get ship name
		int		shipID			= -1;
		DragonShopDetail	shopDetail = null;
		Messenger<int,int>.BroadcastToAllListeners(MsgKeys.GetShipIDFromIndex, ref shipType, ref shipID);
		Messenger<int,DragonShopDetail>.BroadcastToAllListeners("DrameLor:GetDragonShopDetail", ref shipID, ref shopDetail);	

		// A lookup that leaves the detail null adds nothing.
		if(shopDetail != null)
			nameToUse		+= shopDetail.NamePart;

		// get weapon name
		Messenger<int,int>.BroadcastToAllListeners(MsgKeys.GetWeaponIDFromIndex, ref weaponType, ref shipID);
		Messenger<int,DragonShopDetail>.BroadcastToAllListeners("DrameLor:GetDragonShopDetail", ref shipID, ref shopDetail);	

		if(shopDetail != null)
			nameToUse		+= shopDetail.NamePart;
		
		// construct from prefix, names and suffix		
		return GetFullBotName(nameToUse);
	}
}
