/*
 * Holds the status effects active on one game object and answers messages sent to that object. It
 * hands out the live effect list, reports loadout boost levels and dispels matching effects. It
 * also tracks whether the object sits in a friendly depot that clears negative effects, and keeps
 * the energy delta effects that have dynamic modifiers. Listeners are added in OnEnable and
 * removed in OnDisable with identical keys and types, and all effects are destroyed when the
 * object is destroyed or returned to its pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatusEffectList : MonoBehaviour
{
	/// <summary>
	/// Shared by reference with GetStatusEffectList callers; nothing in this class adds to it.
	/// </summary>
	protected List< StatusEffect > m_StatusEffects = new List< StatusEffect >();
	/// <summary>
	/// Filled and emptied only by ModifierEffectEnergyDeltaAdjust messages.
	/// </summary>
	protected List< StatusEffectEnergyDeltaAdjust > m_ModifiedEnergyDeltaAdjustEffects = new List<StatusEffectEnergyDeltaAdjust>();

	/// <summary>
	/// Set and cleared only by depot enter and exit messages that pass the team check.
	/// </summary>
	protected bool	m_InDepot = false;

	///////////////////////////////////////////////////////////////////////////
	
	public void OnEnable()
	{
		Messenger<List< StatusEffect >>.AddListener( gameObject, "GetStatusEffectList", OnGetList);		
		Messenger<int,int>.AddListener( gameObject, "GetStatusEffectBoost", OnGetBoost);		
		Messenger<bool, bool, bool, int>.AddListener(gameObject, "DispelStatus", OnDispelStatus);
		Messenger<Depot.DepotDefinition, int, int>.AddListener( gameObject, "DepotEntered", OnSetInDepot);
		Messenger<Depot.DepotDefinition, int, int>.AddListener( gameObject, "DepotExited", OnSetOutDepot);
		Messenger<bool>.AddListener(gameObject, "CanApplyNegativeEffect", OnCanApplyNegativeEffect);
		Messenger<List<StatusEffectEnergyDeltaAdjust>>.AddListener(gameObject, "GetModifiedEnergyDeltaAdjustEffects", OnGetModifiedEnergyDeltaAdjustEffects);
		Messenger<StatusEffectEnergyDeltaAdjust, bool>.AddListener( gameObject, "ModifierEffectEnergyDeltaAdjust", OnModifierEffectEnergyDeltaAdjust);
	}

	public void OnDisable()
	{
		Messenger<List< StatusEffect >>.RemoveListener( gameObject, "GetStatusEffectList", OnGetList);		
		Messenger<int,int>.RemoveListener( gameObject, "GetStatusEffectBoost", OnGetBoost);		
		Messenger<bool, bool, bool, int>.RemoveListener(gameObject, "DispelStatus", OnDispelStatus);
		Messenger<Depot.DepotDefinition, int, int>.RemoveListener( gameObject, "DepotEntered", OnSetInDepot);
		Messenger<Depot.DepotDefinition, int, int>.RemoveListener( gameObject, "DepotExited", OnSetOutDepot);
		Messenger<bool>.RemoveListener(gameObject, "CanApplyNegativeEffect", OnCanApplyNegativeEffect);
		Messenger<List<StatusEffectEnergyDeltaAdjust>>.RemoveListener(gameObject, "GetModifiedEnergyDeltaAdjustEffects", OnGetModifiedEnergyDeltaAdjustEffects);
		Messenger<StatusEffectEnergyDeltaAdjust, bool>.RemoveListener( gameObject, "ModifierEffectEnergyDeltaAdjust", OnModifierEffectEnergyDeltaAdjust);
	}

	public void OnDestroy()
	{
		RemoveAllStatusEffects();
	}

	public void OnPoolDestroy()
	{
		RemoveAllStatusEffects();
	}

	public void RemoveAllStatusEffects()
	{
		// The old list is detached before the loop, so anything the destroyed effects trigger that
		// reaches m_StatusEffects sees the new empty list, not the one being enumerated.
		List< StatusEffect > OldStatusEffects = m_StatusEffects;
		m_StatusEffects = new List<StatusEffect>();

		foreach(StatusEffect effect in OldStatusEffects)
		{
			// Null entries and effects whose object is already gone are skipped.
			if( null != effect && null != effect.gameObject )
			{
				Destroy(effect.gameObject);
			}
		}
		// Replaced rather than cleared, so a list handed out earlier keeps its old contents.
		m_ModifiedEnergyDeltaAdjustEffects = new List<StatusEffectEnergyDeltaAdjust>();
	}

	public void OnGetList( ref List< StatusEffect > List )
	{
		// Gives the caller the live list itself, so later changes here show up there and changes
		// made by the caller land here.
		List = m_StatusEffects;
	}

	// returns the level of a boost for a specific loadout. Zero if not being boosted
	public void OnGetBoost(ref int Loadout, ref int Level )
	{
		// The first effect in list order with a boost entry for this loadout decides the level;
		// Level is left untouched when none matches, so the zero comes from the caller's starting
		// value.
		foreach( StatusEffect statusEffect in m_StatusEffects )
		{
			if( statusEffect.m_BoostedLoadouts.Length == 0 )
			{
				continue;
			}

			StatusEffect.BoostLoadout[] boosts = statusEffect.m_BoostedLoadouts;
			foreach(StatusEffect.BoostLoadout boost in boosts )
			{
				if( boost.LoadoutNumber == Loadout )
				{
					Level = boost.Level;
					return;
				}
			}
		}
	}

	public void OnDispelStatus( ref bool DispelPositive, ref bool DispelNegative, ref bool DispelNeutral, ref int ResultCount )
	{
		// Matches are gathered first and ceased afterwards, so CeaseFire never runs while
		// m_StatusEffects is being enumerated.
		List< StatusEffect > CeaseFireList = new List<StatusEffect>();

		foreach( StatusEffect statusEffect in m_StatusEffects )
		{
			if( statusEffect.CheckDispel( DispelPositive, DispelNegative, DispelNeutral ))
			{
				// ResultCount is added to, not reset, so it keeps the caller's starting value.
				ResultCount++;
				CeaseFireList.Add(statusEffect);
			}

		}

		for( int CeaseFireIndex = 0; CeaseFireIndex < CeaseFireList.Count; CeaseFireIndex++ )
		{
			CeaseFireList[CeaseFireIndex].CeaseFire();
		}
	}

	void OnSetInDepot( ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam )
	{
		// Ignored when the depot belongs to another team or does not clear negative effects; team
		// -1 passes for everyone, e.g. DepotTeam 2 with MyTeam 1 is ignored, DepotTeam -1 is
		// accepted.
		if( (DepotTeam != MyTeam && DepotTeam != -1) || false == DepotDef.clearsNegativeEffects )
		{
			return;
		}

		m_InDepot = true;
	}

	void OnSetOutDepot( ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam )
	{
		if( (DepotTeam != MyTeam && DepotTeam != -1) || false == DepotDef.clearsNegativeEffects )
		{
			return;
		}

		m_InDepot = false;
	}

	void OnCanApplyNegativeEffect(ref bool canApply)
	{
		// Negative effects are refused only while m_InDepot is set.
		canApply = (false == m_InDepot);
	}

	void OnGetModifiedEnergyDeltaAdjustEffects( ref List<StatusEffectEnergyDeltaAdjust> List)
	{
		List = m_ModifiedEnergyDeltaAdjustEffects;
	}

	void OnModifierEffectEnergyDeltaAdjust(ref StatusEffectEnergyDeltaAdjust effect, ref bool adding)
	{
		// List.Remove drops only the first occurrence, so an effect added twice needs two
		// removals.
		if (adding)
		{
			m_ModifiedEnergyDeltaAdjustEffects.Add(effect);
		}
		else
		{
			m_ModifiedEnergyDeltaAdjustEffects.Remove(effect);
		}
	}
}
