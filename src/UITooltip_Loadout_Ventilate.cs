/*
 * Builds tooltip rows for a launcher loadout whose projectile applies a movement-adjust status
 * effect and which has a sequence of build-up projectiles. CheckReferences stores the first target
 * status effect and the sphere colliders of the first and last build-up prefabs in fields. The
 * rows then read those fields, so rows 1, 2 and 5 call it before using them. Row 3 reads impact
 * force directly from the projectile.
 */
using UnityEngine;

public class UITooltip_Loadout_Ventilate : UITooltip_Loadout
{
	/// <summary>
	/// The first target status effect, set by CheckReferences and kept on the instance between
	/// calls.
	/// </summary>
	private StatusEffectMovementAdjust m_TargetEffectSpecific;

	/// <summary>
	/// The sphere collider of the first build-up prefab, which gives the low end of the radius
	/// range in row 5.
	/// </summary>
	private SphereCollider m_SphereColliderMin;

	/// <summary>
	/// The sphere collider of the last build-up prefab, which gives the high end of the radius
	/// range in row 5.
	/// </summary>
	private SphereCollider m_SphereColliderMax;

	/// <summary>
	/// Row 1 negates the speed adjustment, so -0.3 shows as 30%. Row 3 shows impact force in
	/// thousands, so 25000 shows as 25K. Row 5 joins the two collider radii as a range, for example
	/// 5-20. Row 4 is not handled here and goes to the base tooltip.
	/// </summary>
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex) { if ((null == LoadoutInstance)) { return null; } LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance; switch (EnumIndex) { case UITooltip.StatFields.Text_Stats1: { if ((LoadoutInstance.m_IsPlaceholder || (null == loadoutLauncher.m_ProjectilePrefab) || loadoutLauncher.m_ProjectilePrefab.m_TargetStatusEffects == null) || loadoutLauncher.m_ProjectilePrefab.m_TargetStatusEffects.Length == 0) { return "---"; } CheckReferences(loadoutLauncher); return (null != m_TargetEffectSpecific) ? ((m_TargetEffectSpecific.m_TopSpeedAdjust * -100f).ToString("F0") + "%") : "---"; } case UITooltip.StatFields.Text_Stats2: { if (LoadoutInstance.m_IsPlaceholder || (null == loadoutLauncher.m_ProjectilePrefab)) { return "---"; } CheckReferences(loadoutLauncher); return (null != m_TargetEffectSpecific) ? (m_TargetEffectSpecific.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s")) : "---"; } case UITooltip.StatFields.Text_Stats3: { return ((!LoadoutInstance.m_IsPlaceholder && !(null == loadoutLauncher.m_ProjectilePrefab)) ? ((loadoutLauncher.m_ProjectilePrefab.m_ImpactForce / 1000f).ToString("F0") + "K") : "---"); } case UITooltip.StatFields.Text_Stats5: { if (LoadoutInstance.m_IsPlaceholder || (null == loadoutLauncher.m_ProjectilePrefab)) { return "---"; } CheckReferences(loadoutLauncher); return (null != m_SphereColliderMin && null != m_SphereColliderMax) ? (m_SphereColliderMin.radius.ToString("F0") + "-" + m_SphereColliderMax.radius.ToString("F0")) : "---"; } default: { return base.GetTooltipStatString(LoadoutInstance, EnumIndex); } } }
	/// <summary>
	/// Fills the cached fields. The cast to StatusEffectMovementAdjust throws if the first effect
	/// is of another type. The colliders are refreshed only when build-up prefabs exist, and
	/// otherwise keep the values from an earlier call.
	/// </summary>
	private void CheckReferences(LoadoutLauncher LoadoutLauncherInstance) { m_TargetEffectSpecific = (StatusEffectMovementAdjust)LoadoutLauncherInstance.m_ProjectilePrefab.m_TargetStatusEffects[0]; if (LoadoutLauncherInstance.m_BuildUpProjectilePrefab != null && LoadoutLauncherInstance.m_BuildUpProjectilePrefab.Length != 0) { m_SphereColliderMin = LoadoutLauncherInstance.m_BuildUpProjectilePrefab[0].GetComponent<SphereCollider>(); m_SphereColliderMax = LoadoutLauncherInstance.m_BuildUpProjectilePrefab[LoadoutLauncherInstance.m_BuildUpProjectilePrefab.Length - 1].GetComponent<SphereCollider>(); } }
}
