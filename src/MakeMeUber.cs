/*
 * Boosts the local player's ship after it spawns. A "PlayerSpawned" message for the node marked as
 * this player starts a coroutine. One frame later, the coroutine broadcasts damage, armor, speed
 * and mana-cost adjustments to the ship object. Listening lasts only while the component is
 * enabled.
 */
using UnityEngine;
using System.Collections;

public class MakeMeUber : MonoBehaviour
{
	public float m_DamageModifier = 10.0f;
	public float m_ArmorModifier = 2.0f;
	public float m_SpeedModifier = 2.0f;
	public float m_ManaCostModifier = .1f;

	void OnEnable()
	{
		Messenger<PlayerNode>.AddListener(gameObject, "PlayerSpawned", OnPlayerSpawned);
	}

	void OnDisable()
	{
		Messenger<PlayerNode>.RemoveListener(gameObject, "PlayerSpawned", OnPlayerSpawned);
	}

	void OnPlayerSpawned(ref PlayerNode node)
	{
		if (node.m_IsMe)
		{
			StartCoroutine(ApplyBonus(node));
		}
	}

	IEnumerator ApplyBonus(PlayerNode node)
	{
		// Defers one frame, so the null checks below see the node as it stands one frame after the
		// spawn message.
		yield return null;
		if (null != node && null != node.m_SpawnedObject && null != node.m_SpawnedObject.m_ShipInstance)
		{
			GameObject playerObj = node.m_SpawnedObject.m_ShipInstance.gameObject;
			EnergyPool.Type typeHealth = EnergyPool.Type.HEALTH;
			EnergyPool.Type typeMana = EnergyPool.Type.MANA;
			// The message adds an increase, so the multiplier becomes a delta: 10 becomes 9.
			float damageModifier = m_DamageModifier - 1.0f;
			Messenger<float>.Broadcast(playerObj, "AddDamageIncrease", ref damageModifier, true);
			// Armor is expressed as scaling of incoming health damage: 2 gives 1/2 - 1 = -0.5,
			// which halves that damage.
			float armorModifier = (1.0f/m_ArmorModifier) - 1.0f;
			Messenger<EnergyPool.Type, float>.Broadcast(playerObj, "AddDamageAdjust", ref typeHealth, ref armorModifier, true);
			float speedModifier = m_SpeedModifier;
			Messenger<float>.Broadcast(playerObj, MsgKeys.SetSpeedAdjust, ref speedModifier, true);
			float manaCostModifier = m_ManaCostModifier - 1.0f;
			// Mana cost reuses the damage-adjust message on the MANA pool: 0.1 gives -0.9.
			Messenger<EnergyPool.Type, float>.Broadcast(playerObj, "AddDamageAdjust", ref typeMana, ref manaCostModifier, true);
		}
	}
}
