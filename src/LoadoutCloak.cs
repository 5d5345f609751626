using uLink;
using UnityEngine;

/// <summary>
/// Cloaks the owner by swapping its renderer to the cloak material. The cloak ends when the timer
/// runs out or on a "Decloak" message, unless the matching m_DeCloakOn flag turns that message type
/// off.
/// </summary>
public class LoadoutCloak : Loadout
{
	public enum ECloakType
	{
		FIRE,
		HIT,
		AOE,
		TIME,
		CHAIN,
		SELF,
		CANCEL,
		FORCE,
		TAKE_DAMAGE = HIT,
		AOE_DAMAGE = AOE
	}

	// Public members
	public GameObject	m_CloakEffect;
	public float		m_CloakTime;
    public bool m_DeCloakOnFire = true;
    public bool m_DeCloakOnHit = true;
    public bool m_DeCloakOnAOE = true;
	public StatusEffect	m_UncloakStatusEffect;
	
	// Private members
	private int			m_Team;
	private int			m_PlayersTeam = -1;
	private Material	m_DefaultMaterial;
	private GameObject	m_Self = null;
	private Material	m_CloakMaterial;
	private bool		m_Cloaked;

	//-------------//
	// Init        // 
	//-------------//
	protected override void Init()
	{
		base.Init();

		m_Team = -1;
		m_PlayersTeam = -1;
		m_DefaultMaterial = null;
		m_Self = null;
		m_CloakMaterial = null;
		m_Cloaked = false;
	}
	
	//-------------// 
	// OnEnable    // 
	//-------------// 
	override public void OnEnable()
	{
		base.OnEnable();
		Messenger<ECloakType>.AddListener(this.gameObject, "Decloak", OnDecloakMsg);

		Messenger<int>.AddListener(this.gameObject, "SetLocalTeam", OnSetLocalTeam);

	}

	//-------------// 
	// OnDisable    // 
	//-------------// 
	override public void OnDisable()
	{
		base.OnDisable();

		Messenger<ECloakType>.RemoveListener(this.gameObject, "Decloak", OnDecloakMsg);
		Messenger<int>.RemoveListener(this.gameObject, "SetLocalTeam", OnSetLocalTeam);

		// If the loadout is disabled while cloaked, this ends the cloak as CANCEL. The owner is
		// not left cloaked, and no uncloak status effect is spawned.
		UncloakImmediate();
	}
	
	//-------------//
	// Start       // 
	//-------------//
	override public void Start()
	{
		base.Start();
	
		if ( null != m_Owner )
		{
			m_Self = m_Owner;
			
			Messenger<int>.Broadcast(m_Self, "GetTeam", ref m_Team, true);

			// get the local team for the player cloaking.  
			Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_PlayersTeam);

			Cloak cloak = m_Self.GetComponent<Cloak>();
			if ( null != cloak )
			{
				m_CloakMaterial = cloak.GetCloakedMaterial();
				m_DefaultMaterial = cloak.GetDefaultMaterial();
			}
		}
	}
	
	//-------------// 
	// Uncloak     // 
	//-------------//
	private void UncloakImmediate()
	{
		if ( m_Cloaked )
		{
			// Stops a pending timed Uncloak, so a stale timer cannot end a later cloak early.
			CancelInvoke("Uncloak");
			
			if ( m_Cloaked )
			{
				OnDecloak(ECloakType.CANCEL);
			}
		}
	}
	
	//-------------// 
	// ActualFire  // 
	//-------------//
	// overrides Loadout.ActualFire(), which is called by the network if we're online
	public override void DoActualFire()
	{
		if ( null != m_CloakEffect )
		{
			Instantiate( m_CloakEffect, transform.position, Quaternion.identity);
		}
		
		base.DoActualFire();
		
		Cloak();
	}
	
	//-------------// 
	// Cloak       // 
	//-------------//
	protected void Cloak()
	{
		// check that we have a reference to our owner, and if not, give it one
		if ( null == m_Self )
		{
			m_Self = m_Owner;
			
			// if that doesn't work, then abort
			if ( null == m_Self )
			{	
				return;
			}
		}
		
		// A zero or negative time gives an untimed cloak that lasts until a Decloak message or
		// disable. Cloaking again restarts the timer instead of adding to it.
		if ( m_CloakTime > 0.0f )
		{
			CancelInvoke("Uncloak");
			Invoke("Uncloak", m_CloakTime);
		}
		
		// change our material to our cloak material
		if ( null != m_Self.GetComponent<Renderer>() )
		{
			if ( null != m_CloakMaterial )
			{
				m_Self.GetComponent<Renderer>().material = m_CloakMaterial;
			}
			else
			{
				Cloak cloak = m_Self.GetComponent<Cloak>();
				if ( null != cloak )
				{
					m_CloakMaterial = cloak.GetCloakedMaterial();
					if ( null != m_CloakMaterial )
					{
						m_Self.GetComponent<Renderer>().material = m_CloakMaterial;
					}
				}
			}
		}
		
		m_Cloaked = true;
		
		Messenger.Broadcast(m_Self, "Cloak");
	}
	
	//-------------// 
	// UnCloak     // 
	//-------------//
	private void Uncloak()
	{
		if ( m_Cloaked )
		{
			OnDecloak(ECloakType.TIME);
		}
	}
	
	//-------------// 
	// OnDecloak   // 
	//-------------//
	protected void OnDecloakMsg(ref ECloakType type)
	{
		OnDecloak(type);
	}
	
	//-------------// 
	// OnDecloak   // 
	//-------------//
	protected void OnDecloak(ECloakType type)
	{
		// SELF never decloaks. TIME, CHAIN, CANCEL and FORCE always decloak while cloaked, and
		// FIRE, HIT and AOE obey their flags.
		if (!m_Cloaked ||
			( type == ECloakType.AOE && !m_DeCloakOnAOE) || 
			( type == ECloakType.FIRE && !m_DeCloakOnFire) ||
			( type == ECloakType.HIT && !m_DeCloakOnHit) 
            || type == ECloakType.SELF)
			return;

		// check that we have a reference to our owner, and if not, give it one
		if ( null == m_Self )
		{
			m_Self = m_Owner;
			
			// if that doesn't work, then abort
			if ( null == m_Self )
			{	
				return;
			}
		}
		
		// Cleared before any material lookup, so the cloak counts as ended even when no renderer
		// or material is found.
		m_Cloaked = false;
		
		// change our material to our default material
		if ( null != m_Self.GetComponent<Renderer>() )
		{
			if ( null != m_DefaultMaterial )
			{
				m_Self.GetComponent<Renderer>().material = m_DefaultMaterial;
			}
			else
			{
				Cloak cloak = m_Self.GetComponent<Cloak>();
				if ( null != cloak )
				{
					m_DefaultMaterial = cloak.GetDefaultMaterial();
					if ( null != m_DefaultMaterial )
					{
						m_Self.GetComponent<Renderer>().material = m_DefaultMaterial;
					}
				}
			}
		}

		// spawn the loadout's uncloak effect, if there is one.  
		if ( null != m_UncloakStatusEffect && type != ECloakType.CANCEL )
		{
			GameObject ownerGameObject = transform.root.gameObject;

			StatusEffect statusEffect = (GameObjectPoolManager.Instantiate( m_UncloakStatusEffect.gameObject, transform.position, transform.rotation) as GameObject).GetComponent<StatusEffect>() ;

			statusEffect.SetOriginator( m_Owner, m_OwnerPlayerNode, this );
			
			statusEffect.Fire( ownerGameObject);
		}
		
		// broadcast a decloaked message
		if (type != ECloakType.CHAIN )
		{
			Messenger.Broadcast(m_Self, "Decloaked");
		}
		
	}

	//-------------// 
	// OnSetLocalTeam // 
	//-------------//
	protected void OnSetLocalTeam(ref int LocalTeam)
	{
		m_PlayersTeam = LocalTeam;
	}
}
