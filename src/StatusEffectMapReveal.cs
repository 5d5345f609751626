/*
 * Turns map reveal on for the target while applied and off when removed; when a stacking effect of
 * the same name meets it, the one with more time left is kept.
 */
using UnityEngine;

public class StatusEffectMapReveal : StatusEffect 
{
	public override CompareResult CompareToOther( StatusEffect OtherEffect )
	{
		if(null == OtherEffect || false == OtherEffect.m_Stacks || m_Stacks == true)
		{
			return CompareResult.Add;
		}

		if(OtherEffect is StatusEffectMapReveal && m_StatusName.Equals(OtherEffect.m_StatusName))
		{
			StatusEffectMapReveal OtherEffectRadar = (StatusEffectMapReveal)OtherEffect;

			// Only remaining duration matters here: Replace when the other has more left, Ignore
			// on a tie or less.
			if(m_DurationTimer.GetRemaining() < OtherEffectRadar.m_DurationTimer.GetRemaining())
			{
				return CompareResult.Replace;	// If other effect has more time remaining, use that one
			}

			return CompareResult.Ignore;
		}

		return CompareResult.Add ;
	}

	protected override void Apply()
	{
		base.Apply();

		bool Reveal = true;
		Messenger<bool>.Broadcast( m_TargetGameObject, "SetMapReveal", ref Reveal);
	}

	protected override void UnApply()
	{
		base.UnApply();

		bool Reveal = false;
		Messenger<bool>.Broadcast( m_TargetGameObject, "SetMapReveal", ref Reveal);
	}
}
