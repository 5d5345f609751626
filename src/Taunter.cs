using UnityEngine;

/// <summary>
/// Plays the kill-taunt effect on connected clients, at most once per m_TauntSpazTime seconds.
/// </summary>
public class Taunter : MonoBehaviour
{
	public float m_TauntSpazTime = 5.0f;
	public BasicEffect m_KillTauntEffect;

	private Timer m_TauntSpazTimer;


    /// <summary>
    /// Called when this object is loaded.
    /// </summary>
	public void Awake()
	{
		//We don't want to allow 0.0 because we don't want to allow the
		//possibility of 0.0 making the timer return 0.0 as remaining and
		//then making it think it need to use set the initial value agin
		m_TauntSpazTime = Mathf.Max(m_TauntSpazTime, 0.0001f);
		
		m_TauntSpazTimer = new Timer(m_TauntSpazTime, true);
	}

    public void OnEnable()
    {
        Messenger.AddListener(this.gameObject, "PlayKillTaunt", OnPlayKillTaunt);
    }

    public void OnDisable()
    {
        Messenger.RemoveListener(this.gameObject, "PlayKillTaunt", OnPlayKillTaunt);
    }
	
	
	// Update is called once per frame
	public void Update ()
	{
		// The cooldown only advances while this component updates.
		m_TauntSpazTimer.Update(Time.deltaTime);
	}
	
	// All clients receive this RPC.
	[RPC]
	private void RPCPlayKillTaunt(uLink.NetworkViewID KillerNetworkViewID)
	{
        // Servers and disconnected clients ignore the RPC.
        if (!(uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected)))
		{
			return;
		}
		
		//Validate input
		if(null == NetworkObject.sm_Self)
		{
			return;
		}
        PlayerNode FoundNode = NetworkObject.sm_Self.GetPlayerNodeFromID(KillerNetworkViewID);
        if (null != FoundNode)
        {
    	    GameObject KillerObject = FoundNode.m_SpawnedObject.m_ShipInstance.gameObject;
		    if(null != KillerObject)
		    {
                // can't play it when he dies...
                Messenger.Broadcast(KillerObject, "PlayKillTaunt");
            }
		}
	}
	
	private void OnPlayKillTaunt()
	{
        if (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            // Taunts that arrive before the cooldown elapses are dropped, not queued.
            if (m_TauntSpazTimer.GetIsElapsed())
            {
                // Play Effect, pass NULLs because we don't have special positions
                BasicEffect.PlayEffect(this.gameObject, m_KillTauntEffect, null, false, EffectUniqueIDs.None, false, null, null);

                m_TauntSpazTimer.Reset();
            }
        }
	}
}
