using System;
using System.Collections.Generic;

/// <summary>
/// Serializable so Unity can store the rule fields, including as the m_AchievementList array on
/// AchievementList.
/// </summary>
[Serializable]
public class Achievement {

	public enum AchievementType {
		Kill = 0,
		Upgrade,
		Deposit,
		Special,
		Damage,
		MatchEnd,
		Energy,
		Damaged,
		Hit,
		Assist,
		TeamKill,
	}

	public enum KillFlag {
		None = 0,
		NoDamageFromVictim = 1,
		NoDamageToVictimFromOtherPlayers,
	}

	public enum ProjectileFlag {
		None = 0,
		IsReturning = 1,
		UndamagedByOtherProjectiles,
	}

	public string					m_Title;

	public float					m_DisplayTime				= 10.0f;

	public Constants.Achievements	m_OptionIndex;
	public AchievementType			m_AchievementType			= AchievementType.Special;

	public Projectile[]				m_KillWithProjectiles;
	public int						m_KillCount					= -1;
	public float					m_KillNearDistance			= -1.0f;
	public float					m_KillWithinDistance		= -1.0f;
	public float					m_KillOutisdeDistance		= -1.0f;
	public KillTag.KillTagType		m_KillTag;
	public KillTag.KillTagSubType	m_KillSubTag;
	public KillFlag					m_KillFlag					= KillFlag.None;
	public int						m_KillMinCollisionCount		= -1;
	public float					m_KillWithMinCargoPercent	= -1.0f;
	public KillTag.KillTagType[]	m_KillNearTags;
	public bool						m_KillNearEnemy				= false;
	public float					m_KillDamageDoneToVictim	= -1.0f;
	public ProjectileFlag			m_KillProjectileFlag		= ProjectileFlag.None;
	public int						m_KillMultiCount			= 1;
	public float					m_KillMultiTime				= -1.0f;
	public bool						m_KillResetProgressOnDeath	= false;

	public int						m_UpgradeSlotIndex			= -1;
	public int						m_UpgradeLevel				= -1;

	public int						m_DepositAmount				= -1;

	public Projectile[]				m_DamageWithProjectiles;
	public KillTag.KillTagType		m_DamageTag;
	public KillTag.KillTagSubType	m_DamageSubTag;
	public int						m_DamageMultiCount			= 1;
	public float					m_DamageTime				= -1.0f;
	public float					m_DamageContinuousTime		= -1.0f;
	public float					m_DamageVictimEnergyBelowPercent = -1.0f;
	public bool						m_DamageResetProgressOnDeath = false;
	public float					m_DamageCount;

	public float					m_MatchEndCount				= -1.0f;

	public float					m_EnergyMinPercent			= -1.0f;
	public float					m_EnergyTime				= -1.0f;

	public Projectile[]				m_DamagedWithProjectiles;
	public KillTag.KillTagType		m_DamagedTag;
	public KillTag.KillTagSubType	m_DamagedSubTag;
	public int						m_DamagedMultiCount			= 1;
	public float					m_DamagedTime				= -1.0f;
	public float					m_DamagedContinuousTime		= -1.0f;
	public bool						m_DamagedResetProgressOnDeath = false;
	public bool						m_DamagedResetProgressOnDepotHealing = false;
	public float					m_DamagedCount;

	public HitGroup[]				m_HitGroups;
	public KillTag.KillTagType		m_HitTag;
	public KillTag.KillTagSubType	m_HitSubTag;
	public int						m_HitVictimCount			= 1;
	public float					m_HitTime					= -1.0f;

	public BasicEffect				m_DisplayEffect;

	[Serializable]
	public class HitGroup {

		public Projectile[]		m_HitWithProjectiles;
		public int				m_HitCount					= 1;

		[Serializable]
		private class State {
			public int			m_VictimInstanceID;
			public float		m_TimeToExpire;

			public State(int VictimInstanceID, float TimeToExpire) {
				m_VictimInstanceID			= VictimInstanceID;
				m_TimeToExpire				= TimeToExpire;
			}
		}

		/// <summary>
		/// Holds one entry per hit, not per victim, so the same victim ID can appear many times;
		/// GetVictimsForWhichSatisfied tallies them.
		/// </summary>
		private List<State>		m_States					= new List<State>();

		public void AddState(int VictimInstanceID, float TimeToExpire) {
			m_States.Add(new State(VictimInstanceID, TimeToExpire));
		}

		public void ClearStates() {
			m_States.Clear();
		}

		/// <summary>
		/// Walks backwards so RemoveAt never shifts an entry not yet visited. Expiry is strict
		/// (&lt; 0): with 0.5 left and DeltaTime 0.5 the hit stays at 0.0 and goes on the next
		/// update.
		/// </summary>
		public void UpdateStates(float DeltaTime) {

			// Start at the back of the list, removing items as needed
			for (int Index = m_States.Count - 1; Index >= 0; --Index) {

				// Get our state
				State SingleState		= m_States[Index];

				// Subtract off some time
				SingleState.m_TimeToExpire	-= DeltaTime;

				// Did this one expire?
				if (SingleState.m_TimeToExpire < 0.0f) {

					// Remove it
					m_States.RemoveAt(Index);
				}
			}
		}

		/// <summary>
		/// Returns victims with at least m_HitCount live hits. With m_HitCount 3 and hits on
		/// victims 7, 7, 7, 9 the result is [7]. An empty state list gives an empty result.
		/// </summary>
		public List<int> GetVictimsForWhichSatisfied() {
			List<int> Result = new List<int>();

			// Create a dictionary of hit counters per victim
			Dictionary<int, int> VictimCounters = new Dictionary<int, int>();

			// Go through the states and count hits on each victim
			foreach (State ProcessState in m_States) {

				// If we don't have this victim, make one
				if (VictimCounters.ContainsKey(ProcessState.m_VictimInstanceID) == false) {
					VictimCounters[ProcessState.m_VictimInstanceID] = 1;
				}

				// Else, increment it
				else {
					++VictimCounters[ProcessState.m_VictimInstanceID];
				}
			}

			foreach (KeyValuePair<int, int> SingleCounter in VictimCounters) {

				// Do we have enough hits on the victim?
				if (SingleCounter.Value >= m_HitCount) {

					// Add this to the list of victims for which we've been hit
					Result.Add(SingleCounter.Key);
				}
			}

			return Result;
		}

	}
	/// <summary>
	/// Award flag per account ID, so one instance can track several players. Unknown accounts read
	/// as false.
	/// </summary>
	private Dictionary<long, bool>	m_HasBeenAwarded			= new Dictionary<long, bool>();

	// Our parent option id
	private int						m_ParentOptionID;

	// Our current state stuff
	private Dictionary<int, float>	m_States					= new Dictionary<int, float>();

	// Time elapsed while doing damage
	private float					m_DamageContinuousTimeElapsed;
	// Time elapsed while damage has been taken
	private float					m_DamagedContinuousTimeElapsed;

	// Time elapsed while energy level
	private float					m_EnergyTimeElapsed			= -1.0f;

	// Damage taken historically
	private class HistoricDamage {
		public float				m_DamageAmount;
		public float				m_TimeToExpire;

		public HistoricDamage(float DamageAmount, float TimeToExpire) {
			m_DamageAmount			= DamageAmount;
			m_TimeToExpire			= TimeToExpire;
		}
	}
	private List<HistoricDamage>	m_HistoricDamages			= new List<HistoricDamage>();

    //--------------------------------------------------------------------------------
    public bool GetHasBeenAwarded(long accountID)
    {
		bool HasBeenAwarded;

		return (m_HasBeenAwarded.TryGetValue(accountID, out HasBeenAwarded)) ? HasBeenAwarded : false;
	}

	//--------------------------------------------------------------------------------
	public void SetHasBeenAwarded(long accountID, bool Val) {
		m_HasBeenAwarded[accountID] = Val;
	}

	//--------------------------------------------------------------------------------
	public void SetParentOptionID(int ParentID) {
		m_ParentOptionID		= ParentID;
	}

	//--------------------------------------------------------------------------------
	public int GetParentOptionID() {
		return m_ParentOptionID;
	}

	//--------------------------------------------------------------------------------
	public int GetStatesCount() {
		return m_States.Count;
	}

	//--------------------------------------------------------------------------------
	public bool GetHasState(int InstanceID) {
		return m_States.ContainsKey(InstanceID);
	}

	//--------------------------------------------------------------------------------
	public bool GetState(int InstanceID, out float TimeLeft) {
		if (GetHasState(InstanceID) == false) {
			TimeLeft		= 0.0f;
			return false;
		}

		TimeLeft			= m_States[InstanceID];
		return true;
	}

	//--------------------------------------------------------------------------------
	public bool GetState(int InstanceID) {
		float TimeLeft	= 0.0f;
		return GetState(InstanceID, out TimeLeft);
	}

	//--------------------------------------------------------------------------------
	public void SetState(int InstanceID, float TimeToExpire) {
		if (GetHasState(InstanceID) == false) {
			m_States.Add(InstanceID, TimeToExpire);
		}
		m_States[InstanceID]	= TimeToExpire;
	}

	//--------------------------------------------------------------------------------
	public void UpdateStates(float DeltaTime) {

		// Update our states
		if (m_States.Count > 0) {

			// Keep track of keys to delete
			List<int>	DeleteKeys		= new List<int>();

			// Keep track of Keys to modify
			List<int>	ModifyKeys		= new List<int>();

			// Go through
			foreach (KeyValuePair<int, float> SingleKV in m_States) {

				// Remove it
				if (SingleKV.Value <= DeltaTime) {
					DeleteKeys.Add(SingleKV.Key);
				}
				// Modify it
				else {
					ModifyKeys.Add(SingleKV.Key);
				}
			}

			// Remove things
			for (int Index = 0, Count = DeleteKeys.Count; Index < Count; ++Index) {
				m_States.Remove(DeleteKeys[Index]);
			}

			// Modify
			for (int Index = 0, Count = ModifyKeys.Count; Index < Count; ++Index) {
				m_States[ModifyKeys[Index]] -= DeltaTime;
			}
		}

		// Update our states for the hit groups
		for (int Index = 0; Index < m_HitGroups.Length; ++Index) {
			m_HitGroups[Index].UpdateStates(DeltaTime);
		}

		// Update historic damages
		UpdateHistoricDamages(DeltaTime);
	}

	//--------------------------------------------------------------------------------
	public float GetDamageContinuousTimeElapsed() {
		return m_DamageContinuousTimeElapsed;
	}

	//--------------------------------------------------------------------------------
	public void SetDamageContinuousTimeElapsed(float DamageContinuousTimeElapsed) {
		m_DamageContinuousTimeElapsed	= DamageContinuousTimeElapsed;
	}

	//--------------------------------------------------------------------------------
	public float GetEnergyTimeElapsed() {
		return m_EnergyTimeElapsed;
	}

	//--------------------------------------------------------------------------------
	public void SetEnergyTimeElapsed(float EnergyTimeElapsed) {
		m_EnergyTimeElapsed				= EnergyTimeElapsed;
	}

	//--------------------------------------------------------------------------------
	public float GetDamagedContinuousTimeElapsed() {
		return m_DamagedContinuousTimeElapsed;
	}

	//--------------------------------------------------------------------------------
	public void SetDamagedContinuousTimeElapsed(float DamagedContinuousTimeElapsed) {
		m_DamagedContinuousTimeElapsed	= DamagedContinuousTimeElapsed;
	}

	//--------------------------------------------------------------------------------
	public void AddHistoricDamage(float DamageAmount, float TimeToExpire) {
		HistoricDamage NewDamage	= new HistoricDamage(DamageAmount, TimeToExpire);
		m_HistoricDamages.Add(NewDamage);
	}

	//--------------------------------------------------------------------------------
	public void UpdateHistoricDamages(float DeltaTime) {
		// Go through
		for (int Index =  m_HistoricDamages.Count - 1; Index >= 0; --Index) {
			HistoricDamage	Damage	= m_HistoricDamages[Index];

			// Count down
			Damage.m_TimeToExpire	-= DeltaTime;

			// Remove if nessecary
			if (Damage.m_TimeToExpire < 0.0f) {
				m_HistoricDamages.RemoveAt(Index);
			}
		}
	}

	//--------------------------------------------------------------------------------
	public float GetHistoricDamageTotal() {
		float Result				= 0.0f;

		// Add together
		for(int Index = 0, Count = m_HistoricDamages.Count; Index < Count; ++Index) {
			Result					+= m_HistoricDamages[Index].m_DamageAmount;
		}

		// Return it
		return Result;
	}

}
