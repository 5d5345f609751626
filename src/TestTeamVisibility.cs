/*
 * Shows or hides this object's radar marker for the local player, depending on whether any
 * collider of another team is inside its trigger. Start fetches this object's team from
 * FollowObject and the local player's team, then InitWithTeam either sets a fixed color or starts
 * polling UpdateVisibility every half second. Trigger enter and exit keep m_Viewers current, and
 * each poll prunes it before choosing the color. PoolAwake resets this state so a reused object
 * runs Start again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TestTeamVisibility : MonoBehaviour
{
	public GameObject FollowObject;
	/// <summary>
	/// Values of -1 or lower mean unknown, and InitWithTeam does nothing while either team is
	/// unknown.
	/// </summary>
	public int m_Team = -2;
	private int m_PlayersTeam = -1;
	private Color m_ColorLastFrame = Color.black;
	/// <summary>
	/// Maps each other-team collider inside the trigger to its team; any entry makes the object
	/// visible.
	/// </summary>
	private Dictionary<Collider, int> m_Viewers = new Dictionary<Collider, int>(); 
	public bool m_AlwaysVisible = false;
    private bool m_EnabledAtAwake = true;

    /// <summary>
    /// This is for pool boy
    /// and can be ignored by everything else basically
    /// </summary>
    void Awake()
    {
        m_EnabledAtAwake = enabled;
    }

	void PoolAwake()
	{
		m_PlayersTeam = -1;
		
		m_ColorLastFrame = Color.black;
		// A new dictionary rather than Clear, because OnGetNearEnemies may have handed the old one
		// out by reference.
		m_Viewers = new Dictionary<Collider, int>();
        
        if ( enabled != m_EnabledAtAwake )
        {
            enabled = m_EnabledAtAwake;
        }
		
		if ( enabled )
		{
			Invoke( "Start", 0 );
		}
	}
		
	
	void OnEnable()
	{
		Messenger<Dictionary<Collider, int>>.AddListener( gameObject, "GetNearEnemies", OnGetNearEnemies );
		Messenger<int>.AddListener( gameObject, "SetLocalTeam", OnSetLocalTeam );
	}
	void OnDisable()
	{
		Messenger<Dictionary<Collider, int>>.RemoveListener( gameObject, "GetNearEnemies", OnGetNearEnemies );
		Messenger<int>.RemoveListener( gameObject, "SetLocalTeam", OnSetLocalTeam );
		// Stops the UpdateVisibility polling; OnEnable does not restart it.
		CancelInvoke();
	}	
	
	public void Start()
	{
		if ( null != FollowObject )
		{
			Messenger<int>.Broadcast( FollowObject, "GetTeam", ref m_Team, true );
		}
			
		Messenger<int>.BroadcastToAllListeners( MsgKeys.GetLocalTeam, ref m_PlayersTeam );
		InitWithTeam();
	}
	public void InitWithTeam()
	{
		if ( (-1 >= m_Team) || (-1 >= m_PlayersTeam) )
		{
			return;
		}
		
		if ( ( m_Team != m_PlayersTeam ) && ( !m_AlwaysVisible ) )
		{
			// Same-team or always-visible objects skip polling and get one fixed color below.
			InvokeRepeating( "UpdateVisibility", 0.1f, 0.5f );
		}

		bool IsLocalClient = false;
		if ( null != FollowObject )
		{
			NetworkHints Hints = FollowObject.GetComponent<NetworkHints>();
			if ( null != Hints )
			{
				IsLocalClient = Hints.GetIsLocalClient(); 
			}
		}
		
		if ( !IsLocalClient )
		{
			// No color is set when FollowObject reports itself as the local client.
			UpdateRadarColor( ( m_Team == m_PlayersTeam ) || m_AlwaysVisible );
		}
	}

	private void CleanList()
	{
		if ( 0 >= m_Viewers.Count )
		{
			return;
		}
		
		// Create new dictionary
		Dictionary<Collider, int> NewViewers = new Dictionary<Collider, int>();
		
		// Use our enumerator
		Dictionary<Collider, int>.Enumerator Enum = m_Viewers.GetEnumerator();
		// Copies survivors into a new dictionary instead of removing during enumeration, which
		// would break the enumerator.
		while (Enum.MoveNext ())
		{
			if (  ( null != Enum.Current.Key ) && ( Enum.Current.Key.gameObject.activeInHierarchy ) )
			{
				NewViewers.Add( Enum.Current.Key, Enum.Current.Value );
			}
		}	
		
		m_Viewers = NewViewers;
	}
	
	private void UpdateVisibility()
	{
		CleanList();
	
		if ( null == FollowObject )
		{
			return;
		}
		
		UpdateRadarColor( ( 0 < m_Viewers.Count ) ); 
	}
	
	protected void UpdateRadarColor( bool Visible )
	{
		if ( !uLink.Network.isServerOrCellServer )
		{
			// Not visible (no viewers, and not always visible): a clear color, so it is not shown.
			Color DesiredColor = Visible ? PlayerNode.GetRelativeTeamColor( m_Team == m_PlayersTeam ) : Color.clear;
			GameObject NodeObject = ( null != FollowObject ) ? FollowObject : gameObject;
			
			// Broadcasts only on change; the starting black still lets a first clear color go out.
			if ( DesiredColor != m_ColorLastFrame )
			{
				NodeObject.BroadcastMessage( "OnChangeMaterialColor", DesiredColor, SendMessageOptions.DontRequireReceiver  );
				m_ColorLastFrame = DesiredColor;
			}
		}
	}
	
	protected void OnTriggerExit( Collider OtherCollider )
	{
		int Team = -1;
		Messenger<int>.Broadcast( OtherCollider.gameObject, "GetTeam", ref Team, true );	
		// A team of -1 means nothing answered GetTeam; teammates never count as viewers.
		if ( (-1 == Team) || ( Team == m_Team ) )
		{
			return;
		}	

		m_Viewers.Remove( OtherCollider );
	}
	protected void OnTriggerEnter( Collider OtherCollider )
	{
		int Team = -1;
		Messenger<int>.Broadcast( OtherCollider.gameObject, "GetTeam", ref Team, true );	
		if ( (-1 == Team) || ( Team == m_Team ) )
		{
			return;
		}	
		
		if ( m_Viewers.ContainsKey(OtherCollider) )
		{
			return;
		}		

		m_Viewers.Add( OtherCollider, Team );
	}

	void OnGetNearEnemies( ref Dictionary<Collider, int> Enemies )
	{
		// Make sure the enemies are clean
		CleanList();
		// Hands out the live dictionary; a later CleanList swaps in a new one, so the caller's
		// reference goes stale.
		Enemies = m_Viewers;	
	}

	void OnSetLocalTeam( ref int LocalTeam )
	{
		// Accepts the team only while still unknown: from -1, a LocalTeam of 2 is stored and
		// InitWithTeam runs, while later values are ignored.
		if ( (-1 >= m_PlayersTeam) && ( LocalTeam != m_PlayersTeam ) )
		{
			m_PlayersTeam = LocalTeam; 
			InitWithTeam();
		}
	}	
}
