/*
 * Answers GetBoostFromIndex and GetBoostCount messages from its m_Boosts array, so a boost's index
 * is its position in that array.
 */
using UnityEngine;

// Code alert! Boost indices are based on this array's index.
public class BoostList : MonoBehaviour
{
	
	public Loadout[] m_Boosts;
		
	protected void OnEnable()
	{
		Messenger<int, Loadout>.AddListener(gameObject, "GetBoostFromIndex", OnGetBoostFromIndex);
		Messenger<int>.AddListener(gameObject, "GetBoostCount", OnGetBoostCount );
	}
	
	protected void OnDisable()
	{
		Messenger<int, Loadout>.RemoveListener(gameObject, "GetBoostFromIndex", OnGetBoostFromIndex);
		Messenger<int>.RemoveListener(gameObject, "GetBoostCount", OnGetBoostCount );
	}

	public void OnGetBoostFromIndex(ref int BoostIndex, ref Loadout NewLoadout)
	{
		NewLoadout = GetLoadoutByIndex( BoostIndex );
	}

	public void OnGetBoostCount(ref int count)
	{
		count = m_Boosts.Length;
	}
	
	protected Loadout GetLoadoutByIndex( int index)
	{
		// Any index below 0, or at or past the array length, yields null rather than an exception.
		if( 0 <= index && m_Boosts.Length > index )
			return m_Boosts[ index ];
	
		return null;
	}
}
