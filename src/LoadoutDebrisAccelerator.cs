using UnityEngine;
using uLink;
using Network = uLink.Network;

/// <summary>
/// Fires debris taken from the owner's debris shield. Except on a connected client, it also asks
/// the shield to collect a new piece after each timer period.
/// </summary>
public class LoadoutDebrisAccelerator : LoadoutLauncher
{
	public string			m_LayerForFiredDebris = "Projectiles";
	public Projectile		m_AutoAccumulateDebrisPrefab;
	public float 			m_AutoAccumulateDebrisTime = 1.0f;
	private Timer			m_AutoAccumulateDebrisTimer;

	//-------------// 
	// Awake       // 
	//-------------//
	public override void Awake()
	{
		// Clamped above zero, so the timer always has a positive period.
		m_AutoAccumulateDebrisTime = Mathf.Max(m_AutoAccumulateDebrisTime, 0.0001f);
		m_AutoAccumulateDebrisTimer = new Timer( m_AutoAccumulateDebrisTime, false );

		base.Awake();
	}

	//-------------// 
	// Start       // 
	//-------------//
	public override void Start()
	{
		base.Start();
	}

	//-------------// 
	// OnEnable    // 
	//-------------//
	public override void OnEnable()
	{
		base.OnEnable();
	}

	//-------------// 
	// OnDisable   // 
	//-------------//
	public override void OnDisable()
	{
		base.OnDisable();
	}

	//-------------// 
	// Update      // 
	//-------------//
	public override void Update()
	{
		base.Update();

		// No update beyond this point if we don't have a owner
		if ( null == m_Owner)
			return;

		AutoAccumulateDebris();
	}

	//-------------// 
	// CanFire     // 
	//-------------//
	protected override bool CanFire()
	{
		bool hasDebrisAvailable = false;
		// With no listener the flag stays false, so without a debris shield on the owner this
		// never fires.
		Messenger<bool>.Broadcast(m_Owner, "GetHasDebris", ref hasDebrisAvailable );
		if (!hasDebrisAvailable)
			return false;

		return base.CanFire();
	}

	//-------------// 
	// CreateProj. // 
	//-------------//
	override protected Projectile CreateProjectile()
	{
		// Retrieve the raw debris from the owner's debris shield
		Projectile debrisProjectile = null;
		Messenger<Projectile>.Broadcast(m_Owner, "RetrieveDebris", ref debrisProjectile );

		if ( null != debrisProjectile )
		{
			Utilities.AssignHierarchyLayer( debrisProjectile.gameObject, m_LayerForFiredDebris );
		}

		return debrisProjectile;
	}

	//-------------// 
	// AutoAccu    // 
	//-------------//
	private void AutoAccumulateDebris()
	{
		// Client network games don't do this: the server does this
		if ( (Network.isClient && Network.status == NetworkStatus.Connected ) ||
		  	m_AutoAccumulateDebrisTimer.GetIsElapsed() )
			return;

		// Update the timer
		m_AutoAccumulateDebrisTimer.Update(Time.deltaTime);
		if ( m_AutoAccumulateDebrisTimer.GetIsElapsed() )
		{
			// If AND When the timer has elapsed, create another piece of debris, and store it
			if ( null != m_AutoAccumulateDebrisPrefab)
			{
				GameObject AutoAccumulateDebrisPrefabGameObject = m_AutoAccumulateDebrisPrefab.gameObject;
				// A full shield drops the request, but the timer still resets, so the next attempt
				// comes one full period later.
				Messenger<GameObject>.Broadcast(m_Owner, "AttemptAutoDebrisShieldCollect", ref AutoAccumulateDebrisPrefabGameObject);
			}

			// Reset to start timing again
			m_AutoAccumulateDebrisTimer.Reset();
		}
	}
	
}
