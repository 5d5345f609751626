/*
 * An effect that, while active, gives the target its own list of effects to apply on hit, and
 * takes that list back when it ends.
 */
using UnityEngine;

public class StatusEffectApplyStatus : StatusEffect
{
	public enum WhenToApply
	{
		ON_HIT,
	}
	public StatusEffect[] m_EffectsToApply = null;
	public WhenToApply m_WhenToApply = WhenToApply.ON_HIT;

   	public override CompareResult CompareToOther(StatusEffect OtherEffect)
	{
		if( null == OtherEffect || OtherEffect.m_Stacks || m_Stacks )
		{
			return CompareResult.Add;
		}
		else if (OtherEffect is StatusEffectApplyStatus && m_StatusName.Equals(OtherEffect.m_StatusName))
		{
			StatusEffectApplyStatus OtherStatus = (StatusEffectApplyStatus)OtherEffect;
			if( m_DurationTimer.GetRemaining() < OtherStatus.m_DurationTimer.GetRemaining() )
			{
				return CompareResult.Replace;
			}

			return CompareResult.Ignore;
		}
		return CompareResult.Add;
	}

	protected override void Apply()
	{
		base.Apply();

		if (null != m_TargetGameObject)
		{
			Messenger<StatusEffect[], WhenToApply>.Broadcast(m_TargetGameObject, "AddStatusEffectsToApply", ref m_EffectsToApply, ref m_WhenToApply, true);
		}
	}

	protected override void UnApply()
	{
		base.UnApply();
		if (null != m_TargetGameObject)
		{
			// Removal sends the same array and trigger that Apply sent when adding.
			Messenger<StatusEffect[], WhenToApply>.Broadcast(m_TargetGameObject, "RemoveStatusEffectsToApply", ref m_EffectsToApply, ref m_WhenToApply, true);
		}
	}
}
