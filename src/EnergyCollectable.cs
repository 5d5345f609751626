/*
 * Credits a collector with energy on pickup and reports whether the collector has room for it. It
 * handles one primary energy type plus any number of extra types listed in m_AdditionalEnergy. For
 * each type, it asks the collector for a boost and then queues an AlterEnergy message.
 */
using UnityEngine;

public class EnergyCollectable : Collectable
{
	[System.Serializable]
	public class AdditionalValues
	{
		public float worth = 0.0f;
		public EnergyPool.Type type = EnergyPool.Type.NONE;
	}
	
    public float m_Worth;
    public EnergyPool.Type m_EnergyType;
	public AdditionalValues[] m_AdditionalEnergy = null;
	
    protected override bool Collect(GameObject Collector)
    {
        if(base.Collect(Collector))
        {
			//With -1 index it will ref the primary energy
			for(int jj = -1; jj < m_AdditionalEnergy.Length; ++jj)
			{
	            // Index -1 selects m_Worth and m_EnergyType. With two additional entries the loop
	            // makes three passes: the primary, then entries 0 and 1.
	            float worth = (jj >= 0) ? m_AdditionalEnergy[jj].worth : m_Worth;
	            EnergyPool.Type type = (jj >= 0) ? m_AdditionalEnergy[jj].type : m_EnergyType;
				float additionalBoost = 0.0f;
				Messenger<EnergyPool.Type, float>.Broadcast(Collector, "GetEnergyCollectableBoost", ref type, ref additionalBoost, true);
				
	            //Send the core a message to heal it for Ammo
	            EnergyPool.AlterEnergyParams alterParams =  new EnergyPool.AlterEnergyParams();
	
	            //Queue Energy Alter
	            alterParams.EnergyType = type;
	            // additionalBoost starts at zero, so the delta is the bare worth unless a listener
	            // writes a boost back. For example, worth 10 with a boost of 2 gives 12.
	            alterParams.EnergyDelta = worth + additionalBoost;
	            alterParams.Instigator = this.gameObject;
	            alterParams.DamageDisplay = string.Empty;
	            alterParams.ProjectileRef = null;
	            alterParams.Team = -1;
	            alterParams.IsAOE = false;
	            alterParams.Destroyed = false;
	            Messenger<EnergyPool.AlterEnergyParams>.Broadcast(Collector, "AlterEnergy", ref alterParams, true);
			}
            return true;
        }
        return false;
    }
	
	protected override bool TestifFull(GameObject Collector)
	{
		for(int jj = -1; jj < m_AdditionalEnergy.Length; ++jj)
		{
	            EnergyPool.Type type = (jj >= 0) ? m_AdditionalEnergy[jj].type : m_EnergyType;
				float percFull = 0.0f;
				Messenger<EnergyPool.Type, float>.Broadcast(Collector, "GetEnergyPercent", ref type, ref percFull, true);
				// Any type below 100% means the pickup is still usable. percFull starts at zero,
				// so a type that no listener reports on also counts as not full.
				if(percFull < 1.0f)
				{
					return false;
				}
		}
		return true;
	}
}
