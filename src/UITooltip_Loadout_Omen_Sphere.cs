/*
 * Builds tooltip stat strings for a multi-part loadout by scanning its child transforms for a
 * launcher and a status effect. The launcher's projectile prefab supplies the first-stage values.
 * Slot 0 of that projectile's own Hardpoints supplies a second launcher, and its projectile gives
 * the second-stage values. The first status effect, read as a movement adjustment, supplies a
 * duration. Six stat fields each read one of these, and other fields fall back to the base
 * tooltip.
 */
using UnityEngine;
public class UITooltip_Loadout_Omen_Sphere : UITooltip_Loadout
{
	protected override string GetTooltipStatString (Loadout LoadoutInstance, UITooltip.StatFields EnumIndex){
		if (null == LoadoutInstance){
			return null;
		}
		// The instance must be a LoadoutMulti, or this cast throws.
		LoadoutMulti multi = (LoadoutMulti)LoadoutInstance;
			Projectile lpProjectileMine = null, lpProjectileSchrapnel = null; StatusEffectMovementAdjust lefSlow = null;
			LoadoutLauncher component = null; LoadoutStatusEffect loadoutStatusEffect = null;
			// With no children, every field shows "---", including fields the base tooltip would
			// otherwise fill.
			if(multi.transform.childCount > 0){
				foreach (Transform transform in multi.transform){
					// Only the first child holding a LoadoutLauncher is used, even if its
					// projectile prefab is null; launchers on later children are ignored.
					if (null == component){
						component = transform.GetComponent<LoadoutLauncher>();
						if (null != component) { lpProjectileMine = component.m_ProjectilePrefab;
							Hardpoints hardpoints = null == lpProjectileMine ? null : lpProjectileMine.GetComponent<Hardpoints>();
							if (null != hardpoints){
								LoadoutLauncher loadoutLauncher = (LoadoutLauncher)hardpoints.GetPrefabLoadout(0);
								if (null != loadoutLauncher){
									lpProjectileSchrapnel = loadoutLauncher.m_ProjectilePrefab;
								}
							}}}
					// Children whose originator array is null or empty are passed over; once a
					// slow is found, later children are skipped. One child can supply both the
					// launcher and the slow.
					if (null == lefSlow){
						loadoutStatusEffect = transform.GetComponent<LoadoutStatusEffect>();
						if (null != loadoutStatusEffect && loadoutStatusEffect.m_StatusEffectsOriginator != null && loadoutStatusEffect.m_StatusEffectsOriginator.Length > 0){
							lefSlow = (StatusEffectMovementAdjust)loadoutStatusEffect.m_StatusEffectsOriginator[0];
						}}}
				switch (EnumIndex){
				case UITooltip.StatFields.Text_Stats1:
					// Placeholders and missing projectiles show "---". "F0" rounds to a whole
					// number, e.g. 47.6 becomes "48".
					if(LoadoutInstance.m_IsPlaceholder || null == lpProjectileMine) return "---";
					return lpProjectileMine.m_AreaOfEffectEnergyDamage.ToString("F0");
				case UITooltip.StatFields.Text_Stats2:
					if(LoadoutInstance.m_IsPlaceholder || null == lpProjectileSchrapnel) return "---";
					return lpProjectileSchrapnel.m_AreaOfEffectRadius.ToString("F0");
				case UITooltip.StatFields.Text_Stats3:
					if(LoadoutInstance.m_IsPlaceholder || null == lpProjectileSchrapnel) return "---";
					return lpProjectileSchrapnel.m_AreaOfEffectEnergyDamage.ToString("F0");
				case UITooltip.StatFields.Text_Stats4:
					if(LoadoutInstance.m_IsPlaceholder || null == lpProjectileSchrapnel) return "---";
					return lpProjectileSchrapnel.m_AreaOfEffectFrequency.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
				case UITooltip.StatFields.Text_Stats5:
					if(LoadoutInstance.m_IsPlaceholder || null == lpProjectileMine) return "---";
					return lpProjectileMine.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
				case UITooltip.StatFields.Text_Stats6:
					if(LoadoutInstance.m_IsPlaceholder || null == lefSlow) return "---";
					return lefSlow.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
				}
			} else {
				return "---";
			}
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
