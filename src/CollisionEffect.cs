/*
 * A particle effect spawned at a collision point. It scales its emitters, copies the source's
 * velocity, and makes the source object lose energy in proportion to the collision speed. Servers
 * skip both the visuals and the damage.
 */
using System;
using UnityEngine;
using Network = uLink.Network;

[RequireComponent(typeof(Rigidbody))]
public class CollisionEffect : BasicEffect
{	
	public float m_CollisionSpeedThreshold = 1.0f;
	public float m_VisualMagnitudeFactor = 1.0f;
	public float m_DamageMagnitudeFactor = 1.0f;
	public EnergyPool.Type m_DamageEnergyType;


	#region Mono


	public override void Awake()
	{
		// All three settings are clamped to zero or more, so negative values in the inspector
		// cannot invert damage or scaling.
		m_CollisionSpeedThreshold = Mathf.Max(m_CollisionSpeedThreshold, 0f);
		m_VisualMagnitudeFactor = Mathf.Max(m_VisualMagnitudeFactor, 0f);
		m_DamageMagnitudeFactor = Mathf.Max(m_DamageMagnitudeFactor, 0f);

		base.Awake();
	}


	#endregion


	public bool Play(GameObject SourceGameObject, GameObject CollidingGameObject, float CollisionMagnitude)
	{
		if (Network.isServerOrCellServer)
		{
			// Returning true on servers reports success even though nothing is played and no
			// damage is applied.
			return true;
		}
		
		if (!Play(SourceGameObject))
			return false;

		PlayDamage(CollidingGameObject, CollisionMagnitude);

		return true;
	}
	

	protected override void PlayVisual()
	{
		float cFactor = m_VisualMagnitudeFactor;

		foreach (ParticleEmitter cParticleEmitter in m_ParticleEmitters)
		{
			if (null != cParticleEmitter)
			{
				// Each emitter value is multiplied in place by m_VisualMagnitudeFactor before the
				// base playback starts.
				cParticleEmitter.rndVelocity *= cFactor;
				cParticleEmitter.minEnergy *= cFactor;
				cParticleEmitter.maxEnergy *= cFactor;
				cParticleEmitter.maxSize *= cFactor;
			}
		}

		if (null != m_SourceGameObject && null != m_SourceGameObject.GetComponent<Rigidbody>())
		{
			// Copying the source's velocity lets the effect drift along with the object that
			// collided.
			GetComponent<Rigidbody>().velocity = m_SourceGameObject.GetComponent<Rigidbody>().velocity;
		}

		base.PlayVisual();
	}
	
	
	protected void PlayDamage(GameObject CollidingGameObject, float CollisionMagnitude)
	{
		// Example: a magnitude of 5 with a factor of 2 sends an energy change of -10 to the source
		// object, with this effect as instigator and no team.
		float cDamageEnergyDelta = CollisionMagnitude * m_DamageMagnitudeFactor;
		if(cDamageEnergyDelta > 0f)
		{
			EnergyPool.AlterEnergyParams cParams = new EnergyPool.AlterEnergyParams();
			cParams.EnergyType = m_DamageEnergyType;
			cParams.EnergyDelta = -cDamageEnergyDelta;
			cParams.Instigator = gameObject;
			cParams.DamageDisplay = string.Empty;
			cParams.ProjectileRef = null;
			cParams.Team = -1;
			cParams.IsAOE = false;
			cParams.Destroyed = false;
			Messenger<EnergyPool.AlterEnergyParams>.Broadcast(m_SourceGameObject, "AlterEnergy", ref cParams, true);			
		}
	}
}
