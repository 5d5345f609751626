using UnityEngine;

/// <summary>
/// Handles making a hardpoint client object cloaked and invisible to enemies
/// </summary>
[ClientScript, AddComponentMenu( "Scripts/Shared/Cloak" )]
public class Cloak : MonoBehaviour
{
	/// <summary>
	/// The material to use for a cloaked ship when it is on the local players team
	/// </summary>
	public Material m_CloakedMaterial = null;
	
	/// <summary>
	/// Effect to play when this object is cloaked (only if on the local player's team
	/// </summary>
	public BasicEffect m_CloakedEffect = null;
	
	/// <summary>
	/// Effect to play when a cloak ends, played for all teams
	/// </summary>
	public BasicEffect m_EndCloakEffect = null;
	
	private Spawnable m_Spawnable = null;    //< Reference to spawnable component
	/// <summary>
	/// Has no initializer, so it is 0 until Start fills it from the GetTeam reply.
	/// </summary>
	private int m_Team;  //< cache the team of this object
	/// <summary>
	/// Starts at -1, and Start and OnSetLocalTeam overwrite it. Every visual choice compares it
	/// with m_Team.
	/// </summary>
	private int m_PlayersTeam = -1;              //< cache the local players team
	/// <summary>
	/// Stays null when the object had no Renderer at Start. Decloak then leaves the hardpoints on
	/// whatever material they have.
	/// </summary>
	private Material m_DefaultMaterial = null;   //< cache the default material so we can switch back to it
	/// <summary>
	/// Non-null while the same-team cloak effect plays. OnCloak will not start another one until
	/// this is null.
	/// </summary>
	private BasicEffect m_PlayingEffect = null;  //< Currently out effect
	
	/// <summary>
	/// Use this for initialization
	/// </summary>
	public void OnEnable()
	{
		// Register for our messages
		Messenger.AddListener( gameObject, "Cloak", OnCloak );
		Messenger.AddListener( gameObject, "Decloaked", OnDecloaked );
		// OnEnable runs before Start, so these handlers can fire while m_Spawnable is still null,
		// and each handler checks it first. Every listener here has a matching removal in
		// OnDisable with the same key and handler.
		Messenger<int>.AddListener( gameObject, "SetLocalTeam", OnSetLocalTeam );
	}
	
	/// <summary>
	/// Called when disabled
	/// </summary>
	public void OnDisable()
	{
		// Remove from our messenger
		Messenger.RemoveListener( gameObject, "Cloak", OnCloak );
		Messenger.RemoveListener( gameObject, "Decloaked", OnDecloaked );
		Messenger<int>.RemoveListener( gameObject, "SetLocalTeam", OnSetLocalTeam );
		
	}
	
	/// <summary>
	/// Called when the cloak ends
	/// </summary>
	void OnDecloaked()
	{
		// Get the hardpoints object
		Hardpoints hardpoints = gameObject.GetComponent<Hardpoints>();
		
		// Skip the hardpoints on a null reference
		if ( null != hardpoints)
		{
			// Send decloak to all hardpoints, resetting their state to not cloaked, this also enables the hardpoint objects
			hardpoints.SendDecloakToAllHardpoints();
			
			// Is one of our players on this ships team?
			if ( m_Team == m_PlayersTeam )
			{
				if ( null != m_DefaultMaterial )
				{
					// Set the default material back
					hardpoints.SetAllHardpointsMaterial( ref m_DefaultMaterial );	
				}
				
				if ( null != m_PlayingEffect )
				{
					// stop the cloaked effect
					BasicEffect.StopEffect( ref m_PlayingEffect);	
				}
			}
			else
			{
				// Try to set all the hardpoints visible
				hardpoints.SetAllHardpointsVisible( true );
			}
		}
		
		// Set not cloaked
		if ( m_Spawnable )
		{
			// OnSetLocalTeam reads this flag to replay the cloak state when the viewer's team
			// changes.
			m_Spawnable.m_IsCloaked = false;
		}
		
		// Do we have an end cloak effect to play
		if ( null != m_EndCloakEffect )
		{
			// Play the end cloak effect
			BasicEffect.PlayEffect( gameObject, m_EndCloakEffect, null, false, 
				-2, false, null, null );	
		}
	}
	
	/// <summary>
	/// Called when the cloak begins
	/// </summary>
	void OnCloak()
	{
		// Try to set spawnable
		if ( m_Spawnable )
		{
			// This is set before the Hardpoints check, so the flag is right even when there are no
			// hardpoints to change.
			m_Spawnable.m_IsCloaked = true;	
		}
		
		
		// Get the hardpoints object
		Hardpoints hardpoints = gameObject.GetComponent<Hardpoints>();
		
		// Exit case null reference
		if ( null == hardpoints)
		{
			// Without Hardpoints nothing is hidden or retinted, and no cloaked effect plays.
			return;	
		}
		
		// Is one of our players on this ships team?
		if ( m_Team == m_PlayersTeam )
		{
			if ( null != m_CloakedMaterial )
			{
				// Set the hardpoints to use the cloaked material
				hardpoints.SetAllHardpointsMaterial( ref m_CloakedMaterial );	
			}
			
			// Repeated Cloak messages do not stack a second effect while one is playing.
			if ( null != m_CloakedEffect && null == m_PlayingEffect)
			{
				// Play the cloaked effect
				m_PlayingEffect = BasicEffect.PlayEffect( gameObject, m_CloakedEffect, null, false, 
				-2, false, null, null );	
			}
		}
		else
		{
			// Hide all the hardpoints when the ship is cloaked
			hardpoints.SetAllHardpointsVisible( false );
		}
	}
	
	/// <summary>
	/// Called when the client player gets a team assignment from the server
	/// </summary>
	/// <param name="LocalTeam">
	/// Ref to a team id that we can copy
	/// </param>
	void OnSetLocalTeam( ref int LocalTeam )
	{
		// did we already get a team?
		if ( m_PlayersTeam == LocalTeam )
		{
			// A repeat of the same team is a no-op, because the visuals already match it.
			return;
		}
		
		// Copy input params
		m_PlayersTeam = LocalTeam;
		
		// Try to get the spawnable component
		if ( m_Spawnable )
		{
			// IS this spawnable cloaked and were on a different team?
			if ( m_Spawnable.m_IsCloaked )
			{
				// Reapplies the current state for the new team. Teammates see the cloaked
				// material, and everyone else sees hidden hardpoints.
				OnCloak();
			}
			else
			{
				// Besides restoring visuals, this also plays the end cloak effect when one is set.
				OnDecloaked();	
			}
		}
	}
	
	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start()
	{
		// Get the spawnable component
		m_Spawnable = GetComponent<Spawnable>();
		
		// This is a clientside object attached to a serverside object so we need to get the team id through a message
		// this gets the teamid with out compromising the servers protection
		Messenger<int>.Broadcast( gameObject, "GetTeam", ref m_Team, true );
		
		
		// Get the local players team
		Messenger<int>.BroadcastToAllListeners( MsgKeys.GetLocalTeam, ref m_PlayersTeam );
		
		// The material is read once here. A change to the renderer's material after Start is not
		// what decloak restores.
		if ( null != gameObject.GetComponent<Renderer>() )
		{
			// Cache off the default material
			m_DefaultMaterial = gameObject.GetComponent<Renderer>().material;
		}
	}
	
	/// <summary>
	/// Gets the cloaked material.
	/// </summary>
	/// <returns>
	/// A <see cref="Material"/>
	/// </returns>
	public Material GetCloakedMaterial()
	{
		return m_CloakedMaterial;
	}
	
	/// <summary>
	/// Gets the default material.
	/// </summary>
	/// <returns>
	/// A <see cref="Material"/>
	/// </returns>
	public Material GetDefaultMaterial()
	{
		// Null before Start runs, and when the object has no Renderer.
		return m_DefaultMaterial;
	}
}
