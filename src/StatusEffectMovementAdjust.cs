/*
 * Changes how a target moves and which loadouts it can use while the effect lasts. Apply sends
 * each nonzero adjustment and each set disable flag to the target, and UnApply sends negated
 * values and false flags through the same keys, so field values must hold across both calls. Init
 * fixes a random sign for the rotation lock once. CompareToOther settles overlap with another
 * movement effect by the first field both share a sign in. An effect with m_AllowApplyToFriendly
 * off applies nothing when source and target report the same team.
 */
using UnityEngine;

public class StatusEffectMovementAdjust : StatusEffect 
{
	public float						m_TopSpeedAdjust;				// Adjustment to the top speed, 0.1 = +10%
	public bool							m_DisableRotation;				// Stops rotation of the ship
	public float						m_RotateAdjust;					// Rotation adjust 0.1 = +10% base rotation, -0.15 = -15% rotation
	public float						m_LockRotationFactor;			// Locks the rotation to a fixed value
	public bool							m_DisableThrusters;				// Stops manual ship thrust
	public float						m_LockThrustersFactor;			// Locks the thrusters to a fixed value
	/// <summary>
	/// Index is the loadout number; each true entry is disabled on Apply and re-enabled on UnApply.
	/// </summary>
	public bool[]						m_DisableLoadouts;				// List of loadouts we should disable based on the current list index
	public bool							m_AllowApplyToFriendly = true;	// In cases like "slow other players" we don't want to hurt our own teammates	
	/// <summary>
	/// Sent as-is when nonzero and negated on removal, like the other adjustments.
	/// </summary>
	public float						m_AOEPulseFrequencyAdjust;

	public override void Init()
	{
		base.Init();

		// Zero means no rotation lock, so there is no sign to pick.
		if(0 != m_LockRotationFactor)
		{
			// randomize the rotation direction per player, and not continuously
			m_LockRotationFactor = (.5f <= Random.Range( 0.0f, 1.0f )) ? -m_LockRotationFactor : m_LockRotationFactor;
		}
	}

	public override CompareResult CompareToOther( StatusEffect OtherEffect )
	{
		if(null == OtherEffect || false == OtherEffect.m_Stacks || m_Stacks == true)
		{
			return CompareResult.Add;
		}

		// Any two movement effects are compared, whatever their status names.
		if(OtherEffect is StatusEffectMovementAdjust)
		{
			StatusEffectMovementAdjust OtherEffectMovement = (StatusEffectMovementAdjust)OtherEffect;

			// Fields are tried in a fixed order and the first where both are positive or both
			// negative decides; e.g. top speeds -0.2 and -0.3 settle the result even if rotations
			// differ.
			if( (m_TopSpeedAdjust > 0 && OtherEffectMovement.m_TopSpeedAdjust > 0) || (m_TopSpeedAdjust < 0 && OtherEffectMovement.m_TopSpeedAdjust < 0) )
			{
				return CompareToOtherValues( OtherEffect, m_TopSpeedAdjust, OtherEffectMovement.m_TopSpeedAdjust );
			}
			else if( (m_LockRotationFactor > 0 && OtherEffectMovement.m_LockRotationFactor > 0) || (m_LockRotationFactor < 0 && OtherEffectMovement.m_LockRotationFactor < 0) )
			{
				return CompareToOtherValues( OtherEffect, m_LockRotationFactor, OtherEffectMovement.m_LockRotationFactor );
			}
			else if( (m_RotateAdjust > 0 && OtherEffectMovement.m_RotateAdjust > 0) || (m_RotateAdjust < 0 && OtherEffectMovement.m_RotateAdjust < 0) )
			{
				return CompareToOtherValues( OtherEffect, m_RotateAdjust, OtherEffectMovement.m_RotateAdjust );
			}
			else if( (m_LockThrustersFactor > 0 && OtherEffectMovement.m_LockThrustersFactor > 0) || (m_LockThrustersFactor < 0 && OtherEffectMovement.m_LockThrustersFactor < 0) )
			{
				return CompareToOtherValues( OtherEffect, m_LockThrustersFactor, OtherEffectMovement.m_LockThrustersFactor );
			}
			else if((m_DisableRotation || m_DisableThrusters) && m_DisableRotation == OtherEffectMovement.m_DisableRotation && m_DisableThrusters == OtherEffectMovement.m_DisableThrusters )
			{
				return CompareToOtherTimer( OtherEffect );
			}
			else if( (m_AOEPulseFrequencyAdjust > 0 && OtherEffectMovement.m_AOEPulseFrequencyAdjust > 0) || (m_AOEPulseFrequencyAdjust < 0 && OtherEffectMovement.m_AOEPulseFrequencyAdjust < 0) )
			{
				return CompareToOtherValues( OtherEffect, m_AOEPulseFrequencyAdjust, OtherEffectMovement.m_AOEPulseFrequencyAdjust);
			}

			// Falls back to loadout array lengths: Replace when the other's array is longer,
			// otherwise Add.
			if( m_DisableLoadouts.Length > 0 )
			{
				if( OtherEffectMovement.m_DisableLoadouts.Length > m_DisableLoadouts.Length )
				{
					return CompareResult.Replace;
				}
			}
		}

		return CompareResult.Add;
	}

	public override string GetDescriptor(string separator)
	{
		string retVal = base.GetDescriptor(separator);
		
		// Only a speed increase is described, e.g. 0.1 gives "+10% " followed by the translated
		// speed label.
		if(m_TopSpeedAdjust > 0)
		{
			AddToStringWithSeparator(ref retVal, separator, "+" + (m_TopSpeedAdjust * 100).ToString("F0") + "% " + LocalizationManager.Translate("Tooltip_Speed"));
		}
		
		return retVal;
	}

	protected override void Apply()
	{
		// Each team starts at -1 and stays so when its object is null or no listener sets it; two
		// known, equal teams return before base.Apply, so nothing is applied.
		if(false == m_AllowApplyToFriendly)
		{
			int EffectTeam = -1;
			int ReceiverTeam = -1;

			if(null != m_TargetGameObject)
			{
				Messenger<int>.Broadcast( m_TargetGameObject, "GetTeam", ref ReceiverTeam);
			}
			if(null != m_OriginatingObject)
			{
				Messenger<int>.Broadcast( m_OriginatingObject, "GetTeam", ref EffectTeam);
			}

			if(-1 != EffectTeam && -1 != ReceiverTeam && EffectTeam == ReceiverTeam)
			{
				return;
			}
		}

		base.Apply();

		if(0 != m_TopSpeedAdjust)
		{		
			Messenger<float>.Broadcast( m_TargetGameObject, MsgKeys.SetSpeedAdjust, ref m_TopSpeedAdjust);
		}		
		if(0 != m_LockRotationFactor)
		{		
			Messenger<float>.Broadcast( m_TargetGameObject, MsgKeys.SetLockRotationFactor, ref m_LockRotationFactor);
		}		
		if(0 != m_RotateAdjust)
		{
			Messenger<float>.Broadcast( m_TargetGameObject, MsgKeys.SetRotateAdjust, ref m_RotateAdjust);
		}
		if(0 != m_LockThrustersFactor)
		{		
			Messenger<float>.Broadcast( m_TargetGameObject, MsgKeys.SetLockThrustersFactor, ref m_LockThrustersFactor);
		}
		if(m_DisableRotation)
		{
			Messenger<bool>.Broadcast( m_TargetGameObject, MsgKeys.DisableRotation, ref m_DisableRotation);
		}
		if(m_DisableThrusters)
		{
			Messenger<bool>.Broadcast( m_TargetGameObject, MsgKeys.DisableThrusters, ref m_DisableThrusters);
		}
		if(0 != m_AOEPulseFrequencyAdjust)
		{
			Messenger<float>.Broadcast( m_TargetGameObject, MsgKeys.SetAOEPulseAdjust, ref m_AOEPulseFrequencyAdjust);
		}
		// An empty disable list ends Apply after the stat messages.
		if( m_DisableLoadouts.Length == 0 )
		{
			return;
		}

		int DisableLoadoutIndex;
		
		for( DisableLoadoutIndex = 0; DisableLoadoutIndex < m_DisableLoadouts.Length; DisableLoadoutIndex++ )
		{
			if( m_DisableLoadouts[DisableLoadoutIndex] )
			{
				bool Disable = true;
				// The loop index is passed by ref and read as the loadout number.
				Messenger<bool, int>.Broadcast( m_TargetGameObject, MsgKeys.DisableLoadout, ref Disable, ref DisableLoadoutIndex);
			}
		}
	}

	protected override void UnApply()
	{
		// base.UnApply runs first, even when the target is gone and no messages follow.
		base.UnApply();

		// Check object still exists
		if((null == m_TargetGameObject))
		{
		  	return;
		}

		// Enable is the false value sent for both disable flags; AdjustDelta carries each negated
		// value so the fields stay unchanged.
		bool Enable = false;
		float AdjustDelta;

		if(0 != m_TopSpeedAdjust)
		{
			AdjustDelta = -m_TopSpeedAdjust;
			Messenger<float>.Broadcast( m_TargetGameObject, MsgKeys.SetSpeedAdjust, ref AdjustDelta);
		}		
		if(0 != m_RotateAdjust)
		{
			AdjustDelta = -m_RotateAdjust;
			Messenger<float>.Broadcast( m_TargetGameObject, MsgKeys.SetRotateAdjust, ref AdjustDelta);
		}
		if(0 != m_LockRotationFactor)
		{
			AdjustDelta = -m_LockRotationFactor;
			Messenger<float>.Broadcast( m_TargetGameObject, MsgKeys.SetLockRotationFactor, ref AdjustDelta);
		}
		if(0 != m_LockThrustersFactor)
		{
			AdjustDelta = -m_LockThrustersFactor;
			Messenger<float>.Broadcast( m_TargetGameObject, MsgKeys.SetLockThrustersFactor, ref AdjustDelta);
		}
		if(m_DisableRotation)
		{
			Messenger<bool>.Broadcast( m_TargetGameObject, MsgKeys.DisableRotation, ref Enable);
		}
		if(m_DisableThrusters)
		{
			Messenger<bool>.Broadcast( m_TargetGameObject, MsgKeys.DisableThrusters, ref Enable);
		}
		if(0 != m_AOEPulseFrequencyAdjust)
		{
			AdjustDelta = -m_AOEPulseFrequencyAdjust;
			Messenger<float>.Broadcast( m_TargetGameObject, MsgKeys.SetAOEPulseAdjust, ref AdjustDelta);
		}
		if( m_DisableLoadouts.Length == 0 )
		{
			return;
		}

		int DisableLoadoutIndex;
		
		// Re-enables each loadout Apply disabled, walking the same true entries.
		for( DisableLoadoutIndex = 0; DisableLoadoutIndex < m_DisableLoadouts.Length; DisableLoadoutIndex++ )
		{
			if( m_DisableLoadouts[DisableLoadoutIndex] )
			{
				bool Disable = false;
				Messenger<bool, int>.Broadcast( m_TargetGameObject, MsgKeys.DisableLoadout, ref Disable, ref DisableLoadoutIndex);
			}
		}
	}
}
