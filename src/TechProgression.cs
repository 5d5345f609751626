/*
 * Minimum player level for each loadout slot; indices outside the array require level 0.
 */
using UnityEngine;

public class TechProgression : MonoBehaviour 
{
	public int[] m_LoadoutTechUnlockLevels = new int[30];

	public int GetLevelRequirementForSlot( int index )
	{
		if( index >= 0 && index < m_LoadoutTechUnlockLevels.Length )
		{
			return m_LoadoutTechUnlockLevels[index];
		}
		return 0;
	}
}
