/*
 * Holds a player's socketed tech as option ids in 30 loadout slots and 3 combiner slots, where 0
 * means empty. Callers address combiner slots with negative indices: -1 for the first, -2 for the
 * second, -3 for the third. The loadout can be saved as a slash-separated string and trimmed by
 * Validate against the owner's level and owned counts. It is applied to a game object by looking
 * up each id through the GetTechByOptionID message.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using static QuavaVoAPIModels;

public class TechLoadout
{
	/// <summary>
	/// For example, slots holding 5, 7 and then zeros give "5/7/0/.../0" with all 30 values;
	/// combiner slots are not included.
	/// </summary>
	public string Serialize()
	{
		string serialized = string.Empty;
		for( int t = 0; t < m_LoadoutTech.Length; ++t )
		{
			serialized += m_LoadoutTech[t].ToString();
			if( t + 1 < m_LoadoutTech.Length )
			{
				serialized += "/";
			}
		}
		return serialized;
	}

	public void Deserialize( string loadout )
	{
		if( null == loadout )
		{
			return;
		}	

		// The string is parsed fully before any slot is written, so a non-numeric token makes
		// int.Parse throw and leaves the loadout unchanged.
		int[] tempArray = new int[0];
		if( loadout.Length > 0 )
		{
			string[] splitLoadout = loadout.Split( new char[] { '/' } );
			if( splitLoadout.Length > 0 )
			{
				tempArray = new int[ splitLoadout.Length ];
				for( int t = 0; t < splitLoadout.Length; ++t )
				{
					tempArray[ t ] = int.Parse( splitLoadout[ t ] );
				}
			}
		}		

		int tempIter = 0;
		// Values fill the slots in order; missing ones become 0 and any past 30 are dropped. For
		// example, "5/7" sets slots 0 and 1 and clears the rest, and an empty string clears every
		// slot.
		for( int t = 0; t < m_LoadoutTech.Length; ++t )
		{			
			if( tempIter < tempArray.Length )
			{
				m_LoadoutTech[t] = tempArray[tempIter++];
			}
			else{
				m_LoadoutTech[t] = 0;
			}
		}
	}

	public int GetUsedTechCount( int techID )
	{
		int count = 0;

		for( int t = 0; t < m_LoadoutTech.Length; ++t )
		{
			if( techID == m_LoadoutTech[t] )
			{
				++count;
			}
		}

		for( int t = 0; t < m_CombinerTech.Length; ++t )
		{
			if( techID == m_CombinerTech[t] )
			{
				++count;
			}
		}

		return count;
	}
	
	public int GetSocketedTech( int index )
	{
		if( index < 0 )
		{
			if( (-1-index) < m_CombinerTech.Length )
			{
				return m_CombinerTech[-1-index];
			}
		}
		else if( index < m_LoadoutTech.Length )
		{
			return m_LoadoutTech[index];
		}

		return 0;
	}

	public void SetSocketedTech( int optionID, int index )
	{
		if( index < 0 )
		{
			if( (-1-index) < m_CombinerTech.Length )
			{
				m_CombinerTech[-1-index] = optionID;
			}
		}
		else if( index < m_LoadoutTech.Length )
		{
			m_LoadoutTech[index] = optionID;
		}
	}

	public int[] GetCombinerTech()
	{
		int[] techs = new int[ m_CombinerTech.Length ];
		for( int i = 0; i < m_CombinerTech.Length; ++i )
		{
			techs[i] = m_CombinerTech[i];
		}

		return techs;
	}

	public void ClearCombinerTech()
	{
		for( int t = 0; t < m_CombinerTech.Length; ++t )
		{
			m_CombinerTech[t] = 0;
		}
	}

	public void AutoPopulateCombiner( int withOptionID )
	{
		for( int t = 0; t < m_CombinerTech.Length; ++t )
		{
			// An id of 0 or less leaves the combiner untouched.
			if( withOptionID > 0 )
			{
				m_CombinerTech[t] = withOptionID;
			}
		}
	}

	/// <summary>
	/// Coroutine that reports each slot to listeners one frame apart: loadout indices first, then
	/// combiner indices as -1 to -3.
	/// </summary>
	public IEnumerator BroadcastSocketStatus()
	{
		for( int t = 0; t < m_LoadoutTech.Length; ++t )
		{
			Messenger< int, int >.BroadcastToAllListeners( "SocketTechSuccessful", ref m_LoadoutTech[t], ref t );
			yield return null;
		}

		for( int t = 0; t < m_CombinerTech.Length; ++t )
		{
			int index = -1-t;
			Messenger< int, int >.BroadcastToAllListeners( "SocketTechSuccessful", ref m_CombinerTech[t], ref index );
			yield return null; // Give the UI listener a chance to process.
		}
	}

	public void Validate( TechProgression progression, long EndAccountID = -1 )
	{
		UserRecord userData = null;
		if( EndAccountID < 0 )
		{
			Messenger< UserRecord >.BroadcastToAllListeners( "DrameLor:GetUserInfo", ref userData );
		}
		else
		{
			Messenger< long, UserRecord >.BroadcastToAllListeners( "DrameLor:GetSpecificUserInfo", ref EndAccountID, ref userData );
		}
		int userLevel = ( userData == null ? 0 : userData.Lvl );

		Dictionary< int, int > optionUseCounts = new Dictionary< int, int >();
		for( int t = 0; t < m_LoadoutTech.Length; ++t )
		{
			// The level check comes first, so a locked slot is emptied before it can use up one of
			// the owned copies.
			if( null != progression && progression.GetLevelRequirementForSlot(t) > userLevel )
			{
				m_LoadoutTech[t] = 0;
			}
			// Only loadout slots are validated; combiner slots are left as they are.
			CheckOptionCount( optionUseCounts, ref m_LoadoutTech[t], EndAccountID );
		}
	}

	/// <summary>
	/// Keeps a tech only while earlier slots have used fewer copies than the user owns. For
	/// example, owning 2 copies of id 12 placed in three slots keeps the first two and zeroes the
	/// third.
	/// </summary>
	protected void CheckOptionCount( Dictionary< int, int > optionUseCounts, ref int techID, long EndAccountID )
	{
		if( 0 != techID )
		{
			int useCount = 0;
			if( !optionUseCounts.TryGetValue( techID, out useCount ) )
			{
				optionUseCounts.Add( techID, 0 );
			}

			if( useCount < GetUserOptionCount( techID, EndAccountID ) )
			{
				++optionUseCounts[ techID ];
			}
			else
			{
				techID = 0;
			}
		}
	}

	protected int GetUserOptionCount( int optionID, long EndAccountID )
	{
		UserOption userOption = null;
		if( EndAccountID < 0 )
		{
			Messenger< int, UserOption >.BroadcastToAllListeners( "DrameLor:GetUserOption", ref optionID, ref userOption );
		}
		else
		{
			Messenger< long, int, UserOption >.BroadcastToAllListeners( "DrameLor:GetSpecificUserOption", ref EndAccountID, ref optionID, ref userOption );
		}
		return ( userOption == null ? 0 : userOption.Count );
	}
	
	public void ApplyAllTechToObj( GameObject obj, MetricsManager Metrics )
	{
		for( int i = 0; i < m_LoadoutTech.Length; i++ )
		{
			// Each level grants two slots; skip slots beyond the current level.
			if(i >= Metrics.Level * 2)
				continue;

			// For example, at level 3 only slots 0 to 5 are applied; ids with no matching Tech are
			// skipped.
			GetTech( m_LoadoutTech[i] )?.Apply( obj );
		}
	}

	public void ApplyLevelUpTechToObj( GameObject obj, MetricsManager Metrics )
	{
		// Starts at the two slots the current level unlocks, so at level 3 only slots 4 and 5 are
		// applied.
		for( int i = ( Metrics.Level-1 ) * 2; i < m_LoadoutTech.Length; ++i )
		{
			// Each level grants two slots; skip slots beyond the current level.
			if(i >= Metrics.Level * 2)
				continue;

			GetTech( m_LoadoutTech[i] )?.Apply( obj );
		}
	}

	protected Tech GetTech( int optionID )
	{
		if( 0 == optionID )
		{
			return null;
		}
		Tech tech = null;
		Messenger< int, Tech >.BroadcastToAllListeners( "GetTechByOptionID", ref optionID, ref tech );
		return tech;
	}

	protected int[] m_LoadoutTech = new int[30];
	protected int[] m_CombinerTech = new int[3];
}
