/*
 * A timed effect component that follows a target object and is kept in that target's
 * StatusEffectList. Fire registers it there, adding the list component if it is missing, and asks
 * each effect already present to compare itself with the newcomer; the first answer other than Add
 * decides whether the newcomer replaces that effect or is thrown away. Accepted effects run Apply.
 * Update keeps the component on the target and ends it when the duration timer elapses. CeaseFire
 * reverses Apply, leaves the list and returns the object to the pool; Init runs on both Awake and
 * PoolAwake, so reused instances start clean.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffect : MonoBehaviour 
{
	public enum Type
	{
		NEUTRAL,
		POSITIVE,
		NEGATIVE,
	}

	/// <summary>
	/// An existing effect's answer to a new one: Replace ends the existing effect and keeps the new
	/// one, Add keeps both, and Ignore discards the new one.
	/// </summary>
	public enum CompareResult
	{
		Replace,
		Add,
		Ignore,
	}
	
	[System.Serializable]
	public class DynamicModifier
	{
		public enum Type
		{
			HEALTH,
			MANA,
			SPEED,
		}
	
		public Type ModifierType = Type.HEALTH;
		public float MinPercent = 0.0f;
		public float ScalarAtMin = 0.0f;
		public float MaxPercent = 1f;
		public float ScalarAtMax = 1.0f;
		
		public float GetModifierScalar( GameObject targetObject )
		{
			float CurrentValue = 0;
			if( ModifierType == Type.HEALTH )
			{
				EnergyPool.Type PoolType = EnergyPool.Type.HEALTH;
				float Current = 0;
				float Max = 0;
				Messenger<EnergyPool.Type,float>.Broadcast( targetObject, "GetCurrentEnergy", ref PoolType, ref Current, true);
				Messenger<EnergyPool.Type,float>.Broadcast( targetObject, "GetMaxEnergy", ref PoolType, ref Max, true);	
				// Max is floored at 1, so a pool whose max is zero does not cause a division by
				// zero.
				CurrentValue = Current / Mathf.Max(1, Max);
			}
			else if( ModifierType == Type.MANA )
			{
				EnergyPool.Type PoolType = EnergyPool.Type.MANA;
				float Current = 0;
				float Max = 0;
				Messenger<EnergyPool.Type,float>.Broadcast( targetObject, "GetCurrentEnergy", ref PoolType, ref Current, true);
				Messenger<EnergyPool.Type,float>.Broadcast( targetObject, "GetMaxEnergy", ref PoolType, ref Max, true);	
				CurrentValue = Current / Mathf.Max(1, Max);
			}
			else if( ModifierType == Type.SPEED )
			{
				Messenger<float>.Broadcast( targetObject, "GetCurrentSpeedModifier", ref CurrentValue, true);	
			}
			
			float CorrectedMin = MinPercent;
			float CorrectedMax = MaxPercent;
			float CorrectedMinScalar = ScalarAtMin;
			float CorrectedMaxScalar = ScalarAtMax;
			
			// Reversed bounds are swapped together with their scalars, so the mapping stays the
			// same.
			if( MinPercent > MaxPercent )
			{
				CorrectedMin = MaxPercent;
				CorrectedMax = MinPercent;
				CorrectedMinScalar = ScalarAtMax;
				CorrectedMaxScalar = ScalarAtMin;
			}
			
			// Example: MinPercent 0.2 with scalar 2, MaxPercent 0.8 with scalar 1, and health
			// 50/100. Sigma is (0.5 - 0.2) / 0.6 = 0.5, so the result is 2 + (1 - 2) * 0.5 = 1.5.
			// Clamping keeps the result between the two scalars.
			CurrentValue = Mathf.Clamp( CurrentValue, CorrectedMin, CorrectedMax );
		
			float LinearSigma = 0;
			float Range = (CorrectedMax - CorrectedMin);
			// A zero-width range skips the division and yields the lower bound's scalar.
			if( Range > Mathf.Epsilon )
			{
				LinearSigma = (CurrentValue - CorrectedMin) / Range;
			}
			
			return CorrectedMinScalar + (CorrectedMaxScalar - CorrectedMinScalar) * LinearSigma;
		}
	}
	
	[System.Serializable]
	public class BoostLoadout
	{
		public int LoadoutNumber = 0;
		public int Level = 0;
	}

	public string m_StatusName = string.Empty;
	public Type m_Type = Type.NEUTRAL;
	public bool m_CanBeDispelled = false;
	public bool m_Invulnerable = false;
	public bool m_Stacks = false;
	
	public DynamicModifier[] m_DynamicModifiers = null;
	public BoostLoadout[] m_BoostedLoadouts = null;
	public bool m_UseLoadoutIndexStatusEffect = false;
	public bool[] m_LoadoutsToApplyEffect = null; 
	/// <summary>
	/// -1 means no time limit, so Update never ends the effect by timer.
	/// </summary>
	public float m_Duration;
	public BasicEffect m_Effect;
	public BasicEffect m_DeathEffect;
	
	protected GameObject m_TargetGameObject = null;
	protected GameObject m_OriginatingObject = null;
	protected PlayerNode m_OriginatingPlayer = null;
	protected Loadout	m_OriginatingLoadout = null;
	protected Timer		m_DurationTimer = null;
	protected BasicEffect m_PlayingEffect = null;
	protected bool m_Active = false;
			
	/// <summary>
	/// Multiplies every modifier's scalar together; with no modifiers it returns 0, not 1.
	/// </summary>
	public float GetDynamicModifier(GameObject targetObject)
	{
		if( (null != m_DynamicModifiers) && (m_DynamicModifiers.Length > 0 ) )
		{
			float ModifierScalar = 1.0f;
			for( int i = 0; i < m_DynamicModifiers.Length; ++i )
			{
				ModifierScalar *= m_DynamicModifiers[i].GetModifierScalar( targetObject );
			}
			return ModifierScalar;
		}
		
		return 0.0f;
	}

	public virtual void Awake()
	{
		Init();
	}

	public virtual void PoolAwake()
	{
		Init();
	}
	
	public virtual void Init()
	{
		m_TargetGameObject = null;
		// The timer length is taken from m_Duration here; SetDuration later updates both together.
		m_DurationTimer = new Timer( m_Duration, true );
		m_PlayingEffect = null;
		m_Active = false;
	}

	public virtual void Update()
	{
		//Seek the target
		if (null != m_TargetGameObject)
		{
			this.transform.position = m_TargetGameObject.transform.position;
			this.transform.rotation = m_TargetGameObject.transform.rotation;

			if (m_Duration != -1)
			{
				m_DurationTimer.Update(Time.deltaTime);
				if( m_DurationTimer.GetIsElapsed() )
				{
					CeaseFire();
				}
			}
		}
		else 
		{
			// Losing the target ends the effect and destroys it.
			CeaseFire();
		}
	}
	
	public void OnDestroy()
	{
		// Passes false so the effect is undone without another destroy request for the same
		// object.
		CeaseFire( false );
	}
	
	public void OnPoolDestroy()
	{
		CeaseFire( false );
	}

	/// <summary>
	/// Called on an effect already on the target, with the new effect as OtherEffect. Stacking on
	/// either side gives Add; two invulnerability effects are judged by remaining time.
	/// </summary>
	public virtual CompareResult CompareToOther(StatusEffect OtherEffect)
	{
		//Anything can replace, add, or get thrown away
		//by other status effects that stack
		if( null == OtherEffect || OtherEffect.m_Stacks || m_Stacks )
		{
			return CompareResult.Add;
		}
		else if (m_Invulnerable && OtherEffect.m_Invulnerable)
		{
			return CompareToOtherTimer(OtherEffect);
		}
		else if( m_BoostedLoadouts.Length > 0 && OtherEffect.m_BoostedLoadouts.Length > 0)
		{
			// Only indices present in both arrays are compared. The first pair with the same
			// loadout number and different levels decides: a higher new level replaces this effect
			// and a lower one is ignored; otherwise both are kept.
			for( int i = 0; i < m_BoostedLoadouts.Length && OtherEffect.m_BoostedLoadouts.Length > i; ++i )
			{
				if( OtherEffect.m_BoostedLoadouts[i].LoadoutNumber == m_BoostedLoadouts[i].LoadoutNumber )
				{
					if( OtherEffect.m_BoostedLoadouts[i].Level > m_BoostedLoadouts[i].Level )
					{
						return CompareResult.Replace;
					}
					else if( OtherEffect.m_BoostedLoadouts[i].Level < m_BoostedLoadouts[i].Level )
					{
						return CompareResult.Ignore;
					}
				}
			}
			return CompareResult.Add;
		}
		return CompareResult.Add;
	}

	public void SetOriginator(GameObject Originator, PlayerNode OriginatingPlayer, Loadout OriginatingLoadout)
	{
		m_OriginatingObject = Originator;
		m_OriginatingPlayer = OriginatingPlayer;
		m_OriginatingLoadout = OriginatingLoadout;
	}
		
	public void Fire( GameObject Target )
	{		
		m_TargetGameObject = Target;
		// Reset before comparing, so the new effect's remaining time in CompareToOtherTimer is its
		// full duration.
		m_DurationTimer.Reset();
		
		// Look for a list on the target gameObject, and either stop, replace, add, or destroy this effect depending on results
		List<StatusEffect> List = null;
		if (!Messenger<List<StatusEffect>>.Broadcast(m_TargetGameObject, "GetStatusEffectList", ref List, true))
		{
			m_TargetGameObject.AddComponent<StatusEffectList>();
			Messenger<List<StatusEffect>>.Broadcast(m_TargetGameObject, "GetStatusEffectList", ref List, true);
		}

		//Compare Effects
		CompareResult Result = CompareResult.Add;
		// Existing effects are asked in list order, and the first answer other than Add ends the
		// loop. On Replace the existing effect ceases at once; the break right after keeps its
		// removal from shifting an index that has not been visited yet.
		for (var index = 0; index < List.Count; index++)
		{
			StatusEffect OtherEffect = List[index];
			if (OtherEffect == null)
				continue;
			CompareResult TempResult = OtherEffect.CompareToOther(this);
			switch (TempResult)
			{
			case CompareResult.Replace:
				Result = TempResult;
				OtherEffect.CeaseFire();
				break;
			case CompareResult.Ignore:
				Result = TempResult;
				break;
			}
			if (TempResult != CompareResult.Add)
				break;
		}
		
		//Apply
		if (Result == CompareResult.Add || Result == CompareResult.Replace)
		{
			// Joins the list before Apply, so effects that arrive later are compared against it.
			List.Add(this);
			Apply();
		}
		else
		{
			GameObjectPoolManager.Destroy( this.gameObject, true );
		}
	}
	
	public virtual void CeaseFire( bool DestroyMe )
	{
		// Undoing runs only while the effect is active, and UnApply clears m_Active, so repeated
		// calls do not undo it twice.
		if( m_Active )
		{
			// The list is changed only while the target exists and is active in the hierarchy;
			// UnApply runs in either case.
			if( (null != m_TargetGameObject) && (m_TargetGameObject.activeInHierarchy) )
			{
				//Remove from target status effect list
				List<StatusEffect> List = null;
				if (!Messenger<List<StatusEffect>>.Broadcast(m_TargetGameObject, "GetStatusEffectList", ref List, true))
				{
					m_TargetGameObject.AddComponent<StatusEffectList>();
					Messenger<List<StatusEffect>>.Broadcast(m_TargetGameObject, "GetStatusEffectList", ref List, true);
				}
				
				List.Remove( this );
			}
	
			UnApply();		
		}
		
		if( DestroyMe == true )
		{
			GameObjectPoolManager.Destroy( this.gameObject, true );
		}
	}

	public virtual void CeaseFire()
	{
		CeaseFire( true );
	}
	
	public virtual void SetDuration( float seconds )
	{
		m_Duration = seconds;
		m_DurationTimer.SetLength( m_Duration );
	}
	
	/// <summary>
	/// True only for a dispellable effect whose Type matches one of the requested categories.
	/// </summary>
	public bool CheckDispel( bool DispelPositive, bool DispelNegative, bool DispelNeutral )
	{
		if( !m_CanBeDispelled )
		{
			return false;
		}
		
		if( (DispelPositive && m_Type == Type.POSITIVE)
		||	(DispelNegative && m_Type == Type.NEGATIVE)
		||	(DispelNeutral && m_Type == Type.NEUTRAL) )
		{
			return true;
		}
		
		return false;
	}
	
	public virtual string GetDescriptor( string separator )
	{
		return string.Empty;	
	}

	protected virtual void Apply()
	{
		m_Active = true;
	
		// Starts the effect for duration
		if( null != m_Effect &&  null == m_PlayingEffect )
		{
			// play effect, set it to stop
			m_PlayingEffect = BasicEffect.PlayEffect( m_TargetGameObject, m_Effect,
											null, false /*no children*/,
											-2, false/*no overrides*/);
		}
			
		// Invulnerable effects turn health invulnerability on; UnApply sends false to turn it off
		// again.
		if (m_Invulnerable)
		{
			EnergyPool.Type Type = EnergyPool.Type.HEALTH;
			Messenger<EnergyPool.Type,bool>.Broadcast( m_TargetGameObject, MsgKeys.SetInvulnerable, ref Type, ref m_Invulnerable, true );
		}
	}
	
	protected virtual void UnApply()
	{
		m_Active = false;
		
		// Immediately end the Effect in case it times out before the FX is destroyed on its own
		if( null != m_PlayingEffect )
		{
			BasicEffect.StopEffect( ref m_PlayingEffect );
			m_PlayingEffect = null;
		}
				
		// The death effect plays on the target whenever the effect ends, whether it timed out or
		// was replaced.
		if( null != m_DeathEffect )
		{
			BasicEffect.PlayEffect( m_TargetGameObject, m_DeathEffect,
									null,
									false /*no children*/,-2,
									false/*no overrides*/);
		}
		
		if (null != m_TargetGameObject && m_Invulnerable)
		{
			bool NotInvulnerable = false;
			EnergyPool.Type Type = EnergyPool.Type.HEALTH;
			Messenger<EnergyPool.Type,bool>.Broadcast( m_TargetGameObject, MsgKeys.SetInvulnerable, ref Type, ref NotInvulnerable, true );
		}
	}
	
	protected virtual CompareResult CompareToOtherValues(StatusEffect OtherEffect, int Value, int OtherValue)
	{
		return CompareToOtherValues( OtherEffect, (float)Value, (float)OtherValue );	
	}
	
	protected virtual CompareResult CompareToOtherValues(StatusEffect OtherEffect, float Value, float OtherValue)
	{
		//compare values
		if( Mathf.Abs(Value) < Mathf.Abs(OtherValue) )
		{
			return CompareResult.Replace;
		}
		else if( Mathf.Abs(Value) > Mathf.Abs(OtherValue) )
		{
			return CompareResult.Ignore;
		}
		
		return CompareToOtherTimer(OtherEffect);
	}
	
	protected virtual CompareResult CompareToOtherTimer(StatusEffect OtherEffect)
	{
		// Compare Timers
		if (m_Duration == -1)
		{
			return CompareResult.Add;
		}
		else if( m_DurationTimer.GetRemaining() < OtherEffect.m_DurationTimer.GetRemaining() )
		{
			return CompareResult.Replace;
		}
		
		return CompareResult.Ignore;		
	}
	
	/// <summary>
	/// Adds the separator only after the first item: "" plus "A" gives "A", and then adding "B"
	/// with ", " gives "A, B".
	/// </summary>
	protected void AddToStringWithSeparator( ref string baseString, string separator, string toAdd )
	{
		if( !string.IsNullOrEmpty( baseString ) )
		{
			baseString += separator;
		}
		
		baseString += toAdd;
	}
}
