/*
 * An effect that, when applied, asks the target to dispel its status effects of the chosen
 * categories and reports how many were removed to whoever cast it.
 */
using UnityEngine;

public class StatusEffectDispel : StatusEffect
{
	public bool	m_DispelPositive;
	public bool	m_DispelNegative;
	public bool	m_DispelNeutral;

   	/// <summary>
   	/// Both branches give Add, so a dispel never replaces or blocks another effect.
   	/// </summary>
   	public override CompareResult CompareToOther(StatusEffect OtherEffect)
	{
		if( null == OtherEffect || OtherEffect.m_Stacks || m_Stacks )
		{
			return CompareResult.Add;
		}
		return CompareResult.Add;
	}

	protected override void Apply()
	{
		base.Apply();
		
		// With no category chosen, the effect still counts as applied but sends no dispel request.
		if( (m_DispelPositive == false)
		&&	(m_DispelNegative == false)
		&& 	(m_DispelNeutral == false))
		{
			return;
		}
		
		int NumberDispelled = 0;
		Messenger<bool,bool,bool,int>.Broadcast( m_TargetGameObject, "DispelStatus", 
													ref m_DispelPositive, ref m_DispelNegative, ref m_DispelNeutral, 
													ref NumberDispelled, false );
		
		// Nothing is reported when nothing was dispelled. The originating player's ship and the
		// originating object are both told, but the object is skipped when it is that same ship,
		// so no receiver is told twice.
		if ( NumberDispelled > 0 && (null != m_OriginatingObject || null != m_OriginatingPlayer ) )
		{
			GameObject MyShipInstance = ( null != m_OriginatingPlayer && null != m_OriginatingPlayer.m_SpawnedObject 
										&& null != m_OriginatingPlayer.m_SpawnedObject.m_ShipInstance )
										? m_OriginatingPlayer.m_SpawnedObject.m_ShipInstance.gameObject 
										: null;
			
			if ( MyShipInstance != null )
			{
				Messenger<GameObject,int>.Broadcast( MyShipInstance, "DispelActivityUpdate", ref m_TargetGameObject, ref NumberDispelled, true );
			}

			if ( m_OriginatingObject != null && (MyShipInstance == null || MyShipInstance != m_OriginatingObject ) )
			{
				Messenger<GameObject,int>.Broadcast( m_OriginatingObject, "DispelActivityUpdate", ref m_TargetGameObject, ref NumberDispelled, true );
			}
		}
	}

	protected override void UnApply()
	{
		base.UnApply();
	}
}
