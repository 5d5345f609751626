/*
 * A single upgrade loaded from option data. It is applied to a game object by broadcasting its
 * message with m_Value and removed by broadcasting the negated value. Energy-related message names
 * are first translated through a shared table into a generic message plus an EnergyPool.Type.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tech
{
	public int m_Tier = 1;
	public int m_OptionID = -1;

	public float m_Value;
	public string m_Name = string.Empty;
	public string m_Message;
	public string m_Description = string.Empty;
	public string m_Icon;

	protected class MessageMapInfo
	{
		public MessageMapInfo( string s, int i )
		{
			Message = s;
			Param = i;
		}
		public string	Message;
		public int		Param;
	}
	/// <summary>
	/// Shared by all instances and built on first use by CheckMappings; health and energy names map
	/// to parameter 0, mana names to 1.
	/// </summary>
	protected static Dictionary< string, MessageMapInfo > sm_EnergyMessageMappings;

	protected void CheckMappings()
	{
		if( null == sm_EnergyMessageMappings )
		{
			sm_EnergyMessageMappings = new Dictionary< string, MessageMapInfo >();

			sm_EnergyMessageMappings["AddMaxEnergy"] = new MessageMapInfo( "AddMaxEnergy", 0 );
			sm_EnergyMessageMappings["AddMaxHealth"] = new MessageMapInfo( "AddMaxEnergy", 0 );
			sm_EnergyMessageMappings["AddMaxMana"] = new MessageMapInfo( "AddMaxEnergy", 1 );
			sm_EnergyMessageMappings["AddEnergyRegen"] = new MessageMapInfo( "AddEnergyRegen", 0 );
			sm_EnergyMessageMappings["AddHealthRegen"] = new MessageMapInfo( "AddEnergyRegen", 0 );
			sm_EnergyMessageMappings["AddManaRegen"] = new MessageMapInfo( "AddEnergyRegen", 1 );
			sm_EnergyMessageMappings["AddDamageReduce"] = new MessageMapInfo( "AddDamageReduce", 0 );
			sm_EnergyMessageMappings["AddManaDamageReduce"] = new MessageMapInfo( "AddDamageReduce", 1 );
			sm_EnergyMessageMappings["AddEnergySteal"] = new MessageMapInfo( "AddEnergySteal", 0 );
			sm_EnergyMessageMappings["AddHealthSteal"] = new MessageMapInfo( "AddEnergySteal", 0 );
			sm_EnergyMessageMappings["AddManaSteal"] = new MessageMapInfo( "AddEnergySteal", 1 );
			sm_EnergyMessageMappings["AddEnergyCollectableBoost"] = new MessageMapInfo( "AddEnergyCollectableBoost", 0 );
			sm_EnergyMessageMappings["AddHealthCollectableBoost"] = new MessageMapInfo( "AddEnergyCollectableBoost", 0 );
			sm_EnergyMessageMappings["AddManaCollectableBoost"] = new MessageMapInfo( "AddEnergyCollectableBoost", 1 );
		}
	}

	public void Apply( GameObject TargetGameObject )
	{
		// A zero value or a null message makes Apply do nothing, and UnApply checks the same, so
		// the pair stays balanced.
		if( null != TargetGameObject && 
			m_Value != 0.0f && null != m_Message )
		{
			BroadcastMessage( TargetGameObject, m_Value );
		}
	}

	public void UnApply( GameObject TargetGameObject )
	{
		if( null != TargetGameObject && 
			m_Value != 0.0f && null != m_Message )
		{
			BroadcastMessage( TargetGameObject, -m_Value );
		}
	}

	protected void BroadcastMessage( GameObject TargetGameObject, float Value )
	{
		CheckMappings();
		MessageMapInfo info;
		// For example, m_Message "AddManaRegen" with value 2 sends "AddEnergyRegen" with type
		// (EnergyPool.Type)1 and 2, and UnApply sends -2.
		if( sm_EnergyMessageMappings.TryGetValue( m_Message, out info ) )
		{
			EnergyPool.Type type = (EnergyPool.Type)info.Param;
			Messenger< EnergyPool.Type, float  >.Broadcast( TargetGameObject, info.Message, ref type, ref Value, true );
		}
		else
		{
			// Names not in the table are sent unchanged, carrying only the float.
			Messenger< float >.Broadcast( TargetGameObject, m_Message, ref Value, true );
		}
	}
}
