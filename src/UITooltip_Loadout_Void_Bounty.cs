/// <summary>
/// Shows two static heal amounts from the LoadoutHeal children of a multi-loadout: one set to fire
/// when a player dies and one set to fire when a drone dies.
/// </summary>
public class UITooltip_Loadout_Void_Bounty : UITooltip_Loadout
{
	/// <summary>
	/// Every direct child is checked. A heal with a player-death trigger is taken as the player
	/// heal and is never also counted as the drone heal. If several children match, the last match
	/// wins. A missing match shows "---".
	/// </summary>
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex) { if ((null == LoadoutInstance)) { return null; } LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance; LoadoutHeal loadoutHeal = null; LoadoutHeal loadoutHeal2 = null; foreach (UnityEngine.Transform item in loadoutMulti.transform) { LoadoutHeal component = item.GetComponent<LoadoutHeal>(); if (null != component) { if (component.m_FireOnOthersDeath.FireOnPlayerDeath != Loadout.FireOnOthersDeathValues.Type.NONE) { loadoutHeal = component; } else if (component.m_FireOnOthersDeath.FireOnDroneDeath != Loadout.FireOnOthersDeathValues.Type.NONE) { loadoutHeal2 = component; } } } switch (EnumIndex) { case UITooltip.StatFields.Text_Stats1: { return ((!LoadoutInstance.m_IsPlaceholder && !(null == loadoutHeal)) ? loadoutHeal.m_StaticHeal.ToString("F0") : "---"); } case UITooltip.StatFields.Text_Stats2: { return ((!LoadoutInstance.m_IsPlaceholder && !(null == loadoutHeal2)) ? loadoutHeal2.m_StaticHeal.ToString("F0") : "---"); } default: { return base.GetTooltipStatString(LoadoutInstance, EnumIndex); } } }
}
