using UnityEngine;

// USAGE : Put this on a HardPoint Loadout Slot
// If the player has active cooldowns (Inside System, Primary or Secondary Loadouts) then performing the equip gesture will actually remove/reset those cooldowns, 
// and perform no specific action of it's own.  The HardPoint's Loadout will (be "equipped", no matter what the loadout is) after the action, 
// which could be another one of these Loadouts, or an Offense or còns
public class LoadoutCooldown : Loadout
{
    public bool m_ResetCooldowns = true;
	public bool m_AllowFireIfNoCoolDowns = true;
    public bool m_IncludeOps = false;
    public float m_ReduceCooldowns = 0f;

    //-------------// 
    // ActualFire  // 
    //-------------//
    // overrides Loadout.ActualFire(), which is called by the network if we're online
    override public void DoActualFire()
    {
        if (null != m_Owner)
        {
            // A reset takes priority. m_ReduceCooldowns is only used when m_ResetCooldowns is off,
            // and then only if it is positive.
            if ( m_ResetCooldowns )
            {
                Messenger<bool>.Broadcast(m_Owner, "ResetCooldowns", ref m_IncludeOps, true);
                // Only a reset reports "ConsumableFired" for this slot; a reduction does not.
                Messenger<int>.BroadcastToAllListeners("ConsumableFired", ref m_HardpointSlotIndex);
            }
            else
            {
                if (m_ReduceCooldowns > 0)
                {
                    Messenger<float, bool>.Broadcast(m_Owner, "ReduceCooldowns", ref m_ReduceCooldowns, ref m_IncludeOps, true);
                }

            }

        }

        base.DoActualFire();
    }

	//-------------//
	// CanFire     // 
	//-------------//
	protected override bool CanFire()
	{
		// if the player has no hpcooldowns or op cooldowns, don't fire ( the Loadout will remain equipped on the slot )
		if (!m_AllowFireIfNoCoolDowns && !CooldownsInProgress())
		{
			return false;
		}
		else
		{
			return (base.CanFire());
		}
	}
	
	//-------------//
	// CooldownsInProgress // 
	//-------------//
	private bool CooldownsInProgress()
	{
		// With no owner or no listener this stays false. With m_AllowFireIfNoCoolDowns off, the
		// slot then cannot fire.
		bool bCooldownsInProgress = false;
		
		if (m_Owner != null)
		{
			Messenger<bool>.Broadcast( m_Owner, "HasCooldownRemaining", ref bCooldownsInProgress, true);
		}
		
		return bCooldownsInProgress;
	}

}
