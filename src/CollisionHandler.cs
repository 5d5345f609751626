/*
 * Plays mapped CollisionEffects for client-side collisions close to the main camera. A mapping
 * matches on the colliding layer, an optional prefab and the effect's speed threshold, and every
 * matching mapping spawns and plays its own effect. Effects are throttled to one burst per 0.1 s,
 * and the component deletes itself if no mapping has an effect.
 */
using System;
using UnityEngine;
using Network = uLink.Network;

[RequireComponent(typeof(Collider))]
public class CollisionHandler : MonoBehaviour
{
	[Serializable]
	public class CollisionMapping
	{
		public LayerMask m_LayerFilter;
		public PrefabPointer m_ColliderPrefabFilter;
		public CollisionEffect m_CollisionEffectPrefab;
	}

	public CollisionMapping[] m_CollisionMappings;

	protected float m_SpazTimer = 0.1f;
	protected float m_LastEffect;


	private void Awake()
	{
		bool cHasEffect = false;
		foreach (CollisionMapping cMapping in m_CollisionMappings)
		{
			if (null != cMapping.m_CollisionEffectPrefab)
			{
				cHasEffect = true;
				break;
			}
		}

		if (!cHasEffect)
		{
			Debug.LogWarning("CollisionHandler has no effect (" + name + ")");
			// Only this component is removed; the game object and its collider stay.
			Destroy(this);
		}
	}


	public void OnCollisionEnter(Collision CollisionInfo)
	{
		if(!Network.isServerOrCellServer && Camera.main != null)
		{
			Vector3 cScPosition = CollisionInfo.contacts[0].point - Camera.main.transform.position;
			cScPosition.z = 0;
			// 500^2
			if(cScPosition.sqrMagnitude < 250000)
			{
				HandleCollision(CollisionInfo);
			}
		}
	}


	private void HandleCollision(Collision CollisionInfo)
	{
		GameObject cCollidingGameObject = CollisionInfo.gameObject;
		if (null == cCollidingGameObject)
			return;

		float cLastTime = Time.time;
		// Example: a last effect at 1.00 s and a contact at 1.05 s is skipped. The time is
		// recorded before any mapping is checked, so a contact that matches no mapping still
		// starts the throttle.
		if((cLastTime - m_LastEffect) < m_SpazTimer)
		{
			return;
		}
		m_LastEffect = cLastTime;

		PrefabPointer cCollidingPrefabPointer = cCollidingGameObject.GetComponent<PrefabPointer>();

		foreach(CollisionMapping cMapping in m_CollisionMappings)
		{
			if(null != cMapping.m_CollisionEffectPrefab &&
				CollisionInfo.relativeVelocity.magnitude >= cMapping.m_CollisionEffectPrefab.m_CollisionSpeedThreshold &&
				(cMapping.m_LayerFilter.value & (1<<cCollidingGameObject.layer)) != 0 &&
				(null == cMapping.m_ColliderPrefabFilter || (null != cCollidingPrefabPointer && cMapping.m_ColliderPrefabFilter.Is(cCollidingPrefabPointer))))
			{
				// The effect is placed at the first contact with this object's rotation; the cast
				// yields null if the prefab is not a CollisionEffect.
				CollisionEffect cCollisionEffect = BasicEffect.GetEffect(cMapping.m_CollisionEffectPrefab, CollisionInfo.contacts[0].point, transform.rotation) as CollisionEffect;
				if (null != cCollisionEffect)
				{
					// This object is passed as the source, so it is the one that receives the
					// collision damage.
					cCollisionEffect.Play(gameObject, cCollidingGameObject, CollisionInfo.relativeVelocity.magnitude);
				}
			}
		}
	}
}
