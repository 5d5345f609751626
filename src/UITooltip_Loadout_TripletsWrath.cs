/*
 * Reads stats for a multi-loadout from the LoadoutLauncher on its first child transform: that
 * launcher's charge time and its projectile's energy damage. Only the first child is examined, and
 * later children are ignored.
 */
using System;
using System.Collections;

public class UITooltip_Loadout_TripletsWrath : UITooltip_Loadout
{
	/// <summary>
	/// A loadout with no child transforms returns "---" for every row, including rows the base
	/// class would otherwise fill. The cast to LoadoutMulti throws for other loadout types. The
	/// enumerator is disposed in finally if it implements IDisposable. Charge time uses F0, so 1.5
	/// shows as 2 before the seconds suffix.
	/// </summary>
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex) { if ((null == LoadoutInstance)) { return null; } LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance; LoadoutLauncher loadoutLauncher = null; if (!(loadoutMulti.transform.childCount > 0)) { return "---"; } IEnumerator enumerator = loadoutMulti.transform.GetEnumerator(); try { if (enumerator.MoveNext()) { UnityEngine.Transform transform = (UnityEngine.Transform)enumerator.Current; if (transform.GetComponent<LoadoutLauncher>() != null) { loadoutLauncher = transform.GetComponent<LoadoutLauncher>(); } } } finally { IDisposable disposable; if ((disposable = enumerator as IDisposable) != null) { disposable.Dispose(); } } switch (EnumIndex) { case UITooltip.StatFields.Text_Stats1: { return ((!(null == loadoutLauncher) && !LoadoutInstance.m_IsPlaceholder) ? (loadoutLauncher.m_ChargeTime.ToString("F0") + LocalizationManager.Translate("Tooltip_s")) : "---"); } case UITooltip.StatFields.Text_Stats2: { return ((!(null == loadoutLauncher) && !(null == loadoutLauncher.m_ProjectilePrefab) && !LoadoutInstance.m_IsPlaceholder) ? loadoutLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0") : "---"); } default: { return base.GetTooltipStatString(LoadoutInstance, EnumIndex); } } }
}
