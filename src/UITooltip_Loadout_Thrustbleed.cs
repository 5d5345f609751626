/*
 * Gives tooltip text for a status-effect loadout. The rotation slow and its duration are read from
 * the player's ship: the first originator effect's first boosted-loadout entry names a ship
 * loadout and a level, and that launcher's target effect for that level is picked. CheckReferences
 * stores the effect in a field that GetTooltipStatString reads right after, so the lookup runs
 * before each read.
 */
using UnityEngine;

public class UITooltip_Loadout_Thrustbleed : UITooltip_Loadout
{
	/// <summary>
	/// Set only by CheckReferences and kept between calls; a lookup that finds nothing leaves the
	/// earlier value in place.
	/// </summary>
	private StatusEffectMovementAdjust m_TargetEffectSpecific;

	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutStatusEffect loadoutStatusEffect = (LoadoutStatusEffect)LoadoutInstance;
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			// Requires a non-null originator array with a non-null first entry before
			// CheckReferences indexes into it.
			if (LoadoutInstance.m_IsPlaceholder || null == (loadoutStatusEffect.m_StatusEffectsOriginator != null ? loadoutStatusEffect.m_StatusEffectsOriginator[0] : null))
			{
				return "---";
			}
			CheckReferences(loadoutStatusEffect);
			if (null != m_TargetEffectSpecific)
			{
				// Negated for display: m_RotateAdjust -0.6 shows 60%.
				return (m_TargetEffectSpecific.m_RotateAdjust * -100f).ToString("F0") + "%";
			}
			// Returns empty text rather than "---" when no effect has been stored.
			return string.Empty;
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || null == (loadoutStatusEffect.m_StatusEffectsOriginator != null ? loadoutStatusEffect.m_StatusEffectsOriginator[0] : null))
			{
				return "---";
			}
			CheckReferences(loadoutStatusEffect);
			if (null != m_TargetEffectSpecific)
			{
				return m_TargetEffectSpecific.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			}
			return string.Empty;
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}

	private void CheckReferences(LoadoutStatusEffect LoadoutSpecificInstance)
	{
		// Slot 0 of the originator and of its boosted loadouts gives the ship loadout number and
		// the level to read.
		int loadoutNumber = LoadoutSpecificInstance.m_StatusEffectsOriginator[0].m_BoostedLoadouts[0].LoadoutNumber;
		int level = LoadoutSpecificInstance.m_StatusEffectsOriginator[0].m_BoostedLoadouts[0].Level;
		GameObject Obj = null;
		// The ship is fetched through a messenger broadcast; if no listener fills Obj, it stays
		// null and the lookup stops.
		Messenger<GameObject>.BroadcastToAllListeners("GetPlayerShip", ref Obj);
		if (null != Obj)
		{
			Hardpoints component = Obj.GetComponent<Hardpoints>();
			if (null == component)
			{
				return;
			}
			Loadout loadout = component.GetLoadout(loadoutNumber);
			if (null != loadout)
			{
				LoadoutLauncher loadoutLauncher = (LoadoutLauncher)loadout;
				// The level is one-based: level 1 reads m_TargetStatusEffects[0], and level 2
				// reads [1].
				StatusEffect statusEffect = loadoutLauncher.m_ProjectilePrefab.m_TargetStatusEffects[level - 1];
				if (null != statusEffect)
				{
					m_TargetEffectSpecific = (StatusEffectMovementAdjust)statusEffect;
				}
			}
		}
	}
}
