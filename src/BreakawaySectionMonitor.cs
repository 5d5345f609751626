/*
 * Watches a set of transforms and, once they fail the chosen rule, breaks a section by running its
 * mesh swaps, effects and animation. The server, or a game with no client connection, polls the
 * objects each frame, runs the change once and relays it to other peers by RPC; clients only react
 * to that RPC. A player the server starts listening for after the break gets an immediate version,
 * which sets the swap state without effects or animation.
 */
using System.Collections;
using UnityEngine;
using Network = uLink.Network;
using NetworkPlayerWrapper = uLink.NetworkPlayerWrapper;
using RPCMode = uLink.RPCMode;


public class BreakawaySectionMonitor : uLink.MonoBehaviour 
{
	/// <summary>
	/// WHILE_ALL holds while every monitored object exists; WHILE_ONE holds while at least one
	/// does.
	/// </summary>
	public enum MonitorStatus
	{
		WHILE_ALL,
		WHILE_ONE,
	};


	public GameObject m_BreakawaySection;
	public Transform[] m_MonitorObjects;
	public MonitorStatus m_MonitorRequirement = MonitorStatus.WHILE_ALL;

	/// <summary>
	/// Cleared for good when the section breaks, which stops monitoring from restarting on a later
	/// enable and marks late-joining players for an immediate sync.
	/// </summary>
	protected bool m_MonitorOkay = true;
	protected bool m_IsEnabled = false;


	//-------------------------------------------------------------------------
	void OnEnable()
	{
		StartCoroutine( "DelayedOnEnable" );
	}


	//-------------------------------------------------------------------------
	IEnumerator DelayedOnEnable()
	{
		// Setup waits three frames after enabling before registering the listener and starting to
		// monitor.
		yield return( null );
		yield return( null );
		yield return( null );

		if ( m_IsEnabled == false )
		{
			m_IsEnabled = true;

			if ( Network.isServerOrCellServer )
			{
				Messenger<NetworkPlayerWrapper, bool>.AddListener( this.gameObject, "ListenForPlayer", OnListenForPlayer );
			}
			
			BeginMonitoring();
		}
	}


	//-------------------------------------------------------------------------
	void OnDisable()
	{
		if ( m_IsEnabled == true )
		{
			m_IsEnabled = false;

			if ( Network.isServerOrCellServer )
			{
				Messenger<NetworkPlayerWrapper, bool>.RemoveListener( this.gameObject, "ListenForPlayer", OnListenForPlayer );
			}
		}
	}


	//-------------------------------------------------------------------------
	void BeginMonitoring()
	{
		if ( m_MonitorOkay == false )
		{
			return;
		}

		// Pure clients return here; servers, cell servers and offline play do the polling.
		if ( !Network.isServerOrCellServer && Network.isClient )
		{
			return; // client gets synced by server
		}

		StartCoroutine( "DoMonitor" );
	}


	//-------------------------------------------------------------------------
	IEnumerator DoMonitor()
	{


		// Polls once per frame; a destroyed Transform compares equal to null in Unity, which is
		// how a removed object fails the check.
		while ( ObjectsOkay() == true )
		{
			yield return( null );
		}


		// Runs once, with effects, when the rule first fails.
		StatusChanged( false );
	}


	//-------------------------------------------------------------------------
	bool ObjectsOkay()
	{
		// With an empty array, WHILE_ALL holds forever and WHILE_ONE fails at once.
		if ( m_MonitorRequirement == MonitorStatus.WHILE_ALL )
		{
			for ( int index=0; index < m_MonitorObjects.Length; ++index )
			{
				if ( null == m_MonitorObjects[ index ] )
				{
					return( false );
				}
			}
			return( true );
		}
		else
		{
			for ( int index=0; index < m_MonitorObjects.Length; ++index )
			{
				if ( null != m_MonitorObjects[ index ] )
				{
					return( true );
				}
			}
			return( false );
		}
	}


	//-------------------------------------------------------------------------
	void StatusChanged( bool immediate )
	{
		m_MonitorOkay = false;

		// Visuals change only when the section exists and is active, but the flag above and the
		// RPC below run either way.
		if ( null != m_BreakawaySection && m_BreakawaySection.activeInHierarchy )
		{
			MeshSwapper[] breakawayMeshSwappers = m_BreakawaySection.GetComponentsInChildren<MeshSwapper>();

			// The immediate path sets each swapper's m_DoTheSwap to 1 instead of playing start
			// effects and the animation.
			if ( immediate )
			{
				for ( int i=0; i < breakawayMeshSwappers.Length; ++i )
				{
					breakawayMeshSwappers[ i ].m_DoTheSwap = 1.0F;
				}
			}
			else
			{
				for ( int i=0; i < breakawayMeshSwappers.Length; ++i )
				{
					breakawayMeshSwappers[ i ].PlayStartFX();
				}

				Animation anime = m_BreakawaySection.GetComponent<Animation>();
				if ( null != anime )
				{
					anime.Play();
				}
			}
		}

		if ( Network.isServerOrCellServer )
		{
			// The server relays the change to all other peers with the same immediate value.
			NetworkManager.RPC( this.networkView, "RPCStatus", RPCMode.Others, new object[] { immediate } );
		}
	}


	//-------------------------------------------------------------------------
	[RPC]
	void RPCStatus( bool immediate )
	{
		// The server ignores the call, so only clients apply the change.
		if ( !Network.isServerOrCellServer )
		{
			StatusChanged( immediate );
		}
	}


	//-------------------------------------------------------------------------
	public void OnListenForPlayer( ref NetworkPlayerWrapper Player, ref bool Enabled )
	{
		if ( Network.isServerOrCellServer && Enabled )
		{
			if ( !m_MonitorOkay )
			{
				// A player who starts listening after the break gets an RPC sent only to them,
				// with immediate set to true.
				NetworkManager.RPC( this.networkView, "RPCStatus", Player.np, new object[] { true } );
			}
		}
	}
}
