/*
 * Records who damaged this object and finds the top recent damager and the assisters when it dies.
 * Damage is summed per game object, keyed by instance ID. Entries stay stored but are ignored once
 * m_DecayTime seconds of real time pass since their last hit.
 */
using UnityEngine;
using System.Collections.Generic;

public class AggroList : MonoBehaviour {
	public class DamagerInfo
	{
		public GameObject Damager;
		public float DamageAmount;
		public float LastHitTime;
		public string DamageDisplay;
		public PlayerNode DamagerPlayer;
	}
	public float m_DecayTime = 10.0f;
	
	/// <summary>
	/// Keyed by the damager's GetInstanceID, so one game object has at most one entry.
	/// </summary>
	private Dictionary<int, DamagerInfo> m_DamagerList = new Dictionary<int, DamagerInfo>();

	public void AddDamage(float Damage, GameObject Damager, string DamageDisplay, PlayerNode DamagerPlayer)
	{
		DamagerInfo existingDamager = null;
		if (m_DamagerList.TryGetValue(Damager.GetInstanceID(), out existingDamager))
		{
			existingDamager.DamageAmount += Damage;
			existingDamager.DamageDisplay = DamageDisplay;
			existingDamager.DamagerPlayer = DamagerPlayer;
			existingDamager.LastHitTime = Time.realtimeSinceStartup;
		}
		else
		{
			// A new object for a player already listed replaces that player's old entry, and its
			// damage is not carried over.
			if (DamagerPlayer != null)
			{
				// find another damager that is the same player, and has a different game object id
				foreach(KeyValuePair<int, DamagerInfo> kvp in m_DamagerList)
				{
					DamagerInfo player = kvp.Value;
					if (player.DamagerPlayer == DamagerPlayer)
					{
						m_DamagerList.Remove(kvp.Key);
						// Stopping right after Remove avoids changing the dictionary while the
						// foreach is still iterating it, and only the first match is removed.
						break;
					}
				}
			}

			DamagerInfo newDamager = new DamagerInfo();
			newDamager.DamageAmount = Damage;
			newDamager.Damager = Damager;
			newDamager.DamageDisplay = DamageDisplay;
			newDamager.DamagerPlayer = DamagerPlayer;
			newDamager.LastHitTime = Time.realtimeSinceStartup;
			m_DamagerList.Add(Damager.GetInstanceID(), newDamager);
		}
	}

	public bool GetHighestDamager(ref GameObject Damager, ref string DamageDisplay, ref List<DamagerInfo> AssistList, GameObject filterKiller, PlayerNode filterKillerPlayer)
	{
		AssistList = new List<DamagerInfo>();
		float time = Time.realtimeSinceStartup;
		DamagerInfo highestDamager = null;
		float highest = 0.0f;

		foreach(DamagerInfo info in m_DamagerList.Values)
		{
			// With decay 10 and a last hit at 5s, the entry counts only while time is under 15s.
			if (info.LastHitTime + m_DecayTime > time && (info.Damager != null || info.DamagerPlayer != null))
			{
				// The comparison is strict and starts at 0, so zero or negative totals are never
				// chosen, and on a tie the first one found wins.
				if (info.DamageAmount > highest)
				{
					highestDamager = info;
					highest = info.DamageAmount;
				}
				
				if ((filterKiller == null || info.Damager != filterKiller) && (filterKillerPlayer == null || info.DamagerPlayer != filterKillerPlayer))
				{
					AssistList.Add(info);
				}
			}
		}

		if (highestDamager != null)
		{
			Damager = highestDamager.Damager;
			DamageDisplay = highestDamager.DamageDisplay;
			// Without filters, the killer is taken to be the highest damager, so it is removed
			// from the assists.
			if (filterKiller == null && filterKillerPlayer == null)
			{
				AssistList.Remove(highestDamager);
			}
			return true;
		}

		// On false, Damager and DamageDisplay keep their incoming values, but AssistList is always
		// replaced.
		return false;
	}
}
