/*
 * Applies mastery bonuses to the owning player's ship at Start. The option ID comes from a
 * SkinList on the same object. If that ID matches the player's ship or weapon option, the matching
 * mastery level scales each positive bonus. Each scaled bonus is then broadcast to the ship
 * instance.
 */
using UnityEngine;

public class Mastery : MonoBehaviour
{
	public bool[] m_AppliesToHardpointsSlot = new bool[]{ true, true, true, true, true, true };

	public float m_MaxHealthBonus;
	public float m_MaxSpeedBonus;
	public float m_CooldownReduction;
	
	protected int			m_OptionID		= -1;
	
	void Awake()
	{
		SkinList skinList = GetComponent<SkinList>();
		if (null != skinList)
		{
			m_OptionID = skinList.m_ShipOptionID;
		}
	}
	
	void Start()
	{
		// Still -1 when no SkinList was found, so no bonus applies.
		if (m_OptionID < 0)
		{
			return;
		}
		
		PlayerNode node = null;
		Messenger<PlayerNode>.Broadcast(transform.root.gameObject, "GetPlayerNode", ref node, true);
		
		// A negative EndAccountID also skips the bonus.
		if (null == node || 
			node.Metrics.EndAccountID < 0 || 
			null == node.m_SpawnedObject ||
			null == node.m_SpawnedObject.m_ShipInstance)
		{
			return;
		}
		
  		int mastery = 0;
		// The ship is checked first, so if both IDs equal this option the ship level is used.
		if (node.Metrics.ShipOptionID == m_OptionID)
		{
			mastery = node.Metrics.ShipMasteryLevel;
		}
		else if (node.Metrics.WeaponOptionID == m_OptionID)
		{
			mastery = node.Metrics.WeaponMasteryLevel;
		}
		if (mastery <= 0)
		{
			return; //if they don't have mastery
		}
		
		GameObject root = node.m_SpawnedObject.m_ShipInstance.gameObject;
		
		float bonusValue = 0;
		
		if (m_MaxHealthBonus > 0)
		{
			// Bonuses scale linearly with level: 0.05 at level 3 gives 0.15.
			bonusValue = m_MaxHealthBonus * mastery;
			EnergyPool.Type type = EnergyPool.Type.HEALTH;
			Messenger<EnergyPool.Type, float>.Broadcast(root, "AddMaxEnergyPercent", ref type, ref bonusValue, true);
		}
		if (m_MaxSpeedBonus > 0)
		{
			bonusValue = m_MaxSpeedBonus * mastery;
			Messenger<float>.Broadcast(root, "AddMaxSpeed", ref bonusValue, true);
		}
		if (m_CooldownReduction > 0)
		{
			bonusValue = m_CooldownReduction * mastery;
			// Sends one message per enabled slot. The default array enables slots 0 to 5.
			for (int i = 0; i < m_AppliesToHardpointsSlot.Length; i++)
			{
				if (m_AppliesToHardpointsSlot[i])
				{
					Messenger<float, int>.Broadcast(root, "AddSlotCooldownReduce", ref bonusValue, ref i, true);
				}
			}
		}
		return;
	}
}
