/*
 * Handles the lobby's party, player-status, ship-reroll, pre-room and forge RPCs, plus the helpers
 * that find clients across the lobby's state dictionaries. Each client sits in one or more
 * dictionaries keyed by network peer, one per state (idle, queued, in room, pre-room and others),
 * and clients in a match are found by scanning every active server's room. An invite is checked
 * and stored under a new request ID by PartyInvite. PartyResponse takes that invite out and builds
 * the party through AddClientToParty, while RemoveClientFromParty calls itself to hand over
 * leadership or break the party up. User-count broadcasts are deferred: SendNumUsersInLobby only
 * sets a flag, which CheckSendNumUsersInLobby later reads and clears.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public partial class NetworkLobby_Lobby : NetworkLobbyBase
{
	// This will get called when a client has their purchases pulled but something isn't working right
	[UnityEngine.RPC]
		private void ClientPurchase( uLink.NetworkP2PMessageInfo info )
	{
		Debug.Log( "Got Client Purchase Notification: " + info.sender );
		
		ClientInfo Client;
		uLink.NetworkPeer Peer = info.sender;
		if ( GetClientInAnyList( info.sender, out Client ) )
		{
			// The wait counter limits this to two counted calls: a call at 0 triggers the reload
			// and moves it to 1, a call at 1 only moves it to 2, and later calls do nothing until
			// something else lowers the counter.
			if ( Client.UserInfoWaitCounter < 2 )
			{
				// No reload is requested while the client's first account load is still pending.
				if ( Client.UserInfoWaitCounter == 0 && !Client.WaitingOnInitialLoad )
				{
					Debug.Log( "Reloading Client Account (" + Client.Uid + ")" );
					// Both constructor flags are false, so only the options flag and the client's
					// platform are set for this request.
					QuavaVoAPIModels.LoadAccountFlags flags = new QuavaVoAPIModels.LoadAccountFlags( false, false );
					flags.Options = true; // Only pull the options
					flags.Platform = Client.Platform;

					//Send GetAccountTrigger
					Messenger<long, QuavaVoAPIModels.LoadAccountFlags>.BroadcastToAllListeners( "DrameLor:LoadAccount", ref Client.Uid, ref flags );
				}
				
				Client.UserInfoWaitCounter++;
			}
		}
	}
	
	[UnityEngine.RPC]
		private void PartyInvite( long player, uLink.NetworkP2PMessageInfo info )
	{
		// A maximum party size of 1 or less turns every party RPC in this file off.
		if ( m_MaxPartySize <= 1 )
		{
			return;
		}
		
		ClientInfo Inviter = null;
		// Only clients in the pre-room can send invites; other senders are ignored without any
		// reply.
		if ( !m_ClientsInPreRoom.TryGetValue( info.sender, out Inviter ) )
		{
			return;
		}
		
		if ( Inviter.Party != null && IsPartyFull( Inviter.Party, Inviter ) )
		{
			RPCtoPeer( "PartyError", Inviter.Peer, PartyInviteErrors.PARTY_FULL, string.Empty );
			return;
		}

		ClientInfo ActiveClient;
		ServerInfo ActiveServer;
		// The inviter must not be in a running match; this scans every active server.
		if ( GetActiveClient( Inviter.Uid, out ActiveClient, out ActiveServer ) )
		{
			RPCtoPeer( "PartyError", Inviter.Peer, PartyInviteErrors.STILL_IN_MATCH, string.Empty );
			return;
		}
		if ( m_RequireValidSessionID && Inviter.SessionID == 0 )
		{
			RPCtoPeer( "PartyError", Inviter.Peer, PartyInviteErrors.INVALID_SESSION, string.Empty );
			return;
		}

		ClientInfo Invitee = null;
		// The invitee is looked up by Uid, first among idle clients and then in the pre-room, so
		// queued or playing users count as not online.
		if ( !GetClientByUid( m_IdleClientList, player, out Invitee ) && !GetClientByUid( m_ClientsInPreRoom, player, out Invitee ) )
		{
			RPCtoPeer( "PartyError", Inviter.Peer, PartyInviteErrors.INVITEE_NOT_ONLINE, string.Empty );
			return;
		}
		if ( Invitee.Uid == Inviter.Uid )
		{
			RPCtoPeer( "PartyError", Inviter.Peer, PartyInviteErrors.INVITEE_IS_SELF, Invitee.Username );
			return;
		}
		if ( GetActiveClient( Invitee.Uid, out ActiveClient, out ActiveServer ) )
		{
			RPCtoPeer( "PartyError", Inviter.Peer, PartyInviteErrors.INVITEE_IN_MATCH, Invitee.Username );
			return;
		}
		if ( Invitee.Party != null )
		{
			RPCtoPeer( "PartyError", Inviter.Peer, PartyInviteErrors.INVITEE_ALREADY_IN_TEAM, Invitee.Username );
			return;
		}
		if ( m_RequireValidSessionID && Invitee.SessionID == 0 )
		{
			RPCtoPeer( "PartyError", Inviter.Peer, PartyInviteErrors.INVITEE_INVALID_SESSION, Invitee.Username );
			return;
		}
		// An invitee in the forge is reported back as declined without ever being asked.
		if ( Invitee.CurrentState == PlayerState.InForge )
		{
			RPCtoPeer( "PartyError", Inviter.Peer, PartyInviteErrors.INVITEE_DECLINED, Invitee.Username );
			return;
		}
		
		// The invite is stored with both peers and both names, so the response can later check its
		// sender and still name each side if one of them has left.
		int RequestID = GetNewPartyRequestID();
		PartyInvitation NewInvite = new PartyInvitation();
		NewInvite.inviter = Inviter.Peer;
		NewInvite.invitee = Invitee.Peer;
		NewInvite.inviterName = Inviter.Username;
		NewInvite.inviteeName = Invitee.Username;
		m_PartyInvites[ RequestID ] = NewInvite;
		RPCtoPeer( "PartyRequest", Invitee.Peer, Inviter.Username, RequestID );
	}
	
	[UnityEngine.RPC]
		private void PartyResponse( int RequestID, bool Response, uLink.NetworkP2PMessageInfo info )
	{
		if ( m_MaxPartySize <= 1 )
		{
			return;
		}
		
		PartyInvitation Invite = null;
		// Only the peer the invite was sent to may answer it; unknown IDs and replies from other
		// peers are dropped silently.
		if ( !m_PartyInvites.TryGetValue( RequestID, out Invite ) 
			|| Invite.invitee != info.sender )
		{
			return;
		}
		
		// The invite is removed before any other check, so each request ID can be answered only
		// once, even when the later checks fail.
		m_PartyInvites.Remove( RequestID );
		
		ClientInfo Invitee;
		// Both sides are looked up again by peer in the idle and pre-room lists; anyone who has
		// moved to another list in the meantime is treated as gone.
		if ( !m_IdleClientList.TryGetValue( Invite.invitee, out Invitee ) 
			&& !m_ClientsInPreRoom.TryGetValue( Invite.invitee, out Invitee ) )
		{
			Invitee = null;
		}
		ClientInfo Inviter;
		if ( !m_IdleClientList.TryGetValue( Invite.inviter, out Inviter ) 
			&& !m_ClientsInPreRoom.TryGetValue( Invite.inviter, out Inviter ) )
		{
			Inviter = null;
		}
		
		// On a decline only the inviter is told, and only while still connected.
		if ( !Response )
		{
			if ( Inviter != null && IsConnected( Inviter.Peer ) )
			{
				RPCtoPeer( "PartyError", Inviter.Peer, PartyInviteErrors.INVITEE_DECLINED, Invite.inviteeName );
			}
			return;
		}
		
		bool inviterConnected = (Inviter != null && IsConnected( Inviter.Peer ));
		bool inviteeConnected = (Invitee != null && IsConnected( Invitee.Peer ));
		// When one side is gone, only the side that is still connected gets an error; if both are
		// gone nobody is told.
		if ( !inviterConnected || !inviteeConnected )
		{
			if ( inviteeConnected )
			{
				RPCtoPeer( "PartyError", Invitee.Peer, PartyInviteErrors.INVITER_NOT_ONLINE, Invite.inviterName );
			}
			else if ( inviterConnected )
			{
				RPCtoPeer( "PartyError", Inviter.Peer, PartyInviteErrors.INVITEE_NOT_ONLINE, Invite.inviteeName );
			}
		}
		else if ( Inviter.Party != null && IsPartyFull( Inviter.Party, Inviter ) )
		{
			// The party is checked again because it may have filled up while the invite was open.
			RPCtoPeer( "PartyError", Invitee.Peer, PartyInviteErrors.PARTY_FULL, Invite.inviterName );
		}
		else
		{
			// The invitee may have joined a party since the invite was sent: if it is the
			// inviter's party both sides get an error, otherwise the invitee first leaves the old
			// party.
			if ( Invitee.Party != null )
			{
				if ( Invitee.Party.Members.Contains( Inviter ) )
				{
					RPCtoPeer( "PartyError", Inviter.Peer, PartyInviteErrors.INVITEE_ALREADY_IN_TEAM, Invite.inviteeName );
					RPCtoPeer( "PartyError", Invitee.Peer, PartyInviteErrors.ALREADY_IN_TEAM, Invite.inviterName );
					return;
				}

				// Remove the invitee from their party.
				RemoveClientFromParty( Invitee, PartyLeaveReasons.PLAYER_LEFT );
			}
			
			ClientInfo Invited;
			ServerInfo ActiveServer;
			// The match checks run after the invitee may already have left an old party, so a
			// failure here still leaves them without a party.
			if ( GetActiveClient( Invitee.Uid, out Invited, out ActiveServer ) )
			{
				RPCtoPeer( "PartyError", Inviter.Peer, PartyInviteErrors.INVITEE_IN_MATCH, Invite.inviteeName );
				return;
			}
			if ( GetActiveClient( Inviter.Uid, out Invited, out ActiveServer ) )
			{
				RPCtoPeer( "PartyError", Invitee.Peer, PartyInviteErrors.INVITER_IN_MATCH, Invite.inviterName );
				return;
			}

			// Finally
			{
				// Create the party.
				if ( Inviter.Party == null )
				{
					// With a null party, AddClientToParty creates a new one led by the inviter and
					// sets Inviter.Party, which the next call then uses.
					AddClientToParty( null, Inviter );
				}
				
				// Add the invitee to the party.
				AddClientToParty( Inviter.Party, Invitee );
			}
		}
	}
	
	[UnityEngine.RPC]
		private void PartyLeave( uLink.NetworkP2PMessageInfo info )
	{
		if ( m_MaxPartySize <= 1 )
		{
			return;
		}
	
		ClientInfo Client = null;
		// Any known client may leave, whatever list it is in; a client without a party is ignored.
		if ( GetClientInAnyList( info.sender, out Client ) )
		{
			if ( Client.Party != null )
			{
				RemoveClientFromParty( Client, PartyLeaveReasons.PLAYER_LEFT );
			}
		}
	}
		
	[UnityEngine.RPC]
		private void PlayerStatus( long Uid, uLink.NetworkP2PMessageInfo info )
	{
        // A null platform ID is passed on, and SendPlayerStatus fills it in from the client's
        // record if one is found.
        SendPlayerStatus(Uid, null, info);
    }

	[UnityEngine.RPC]
		private void PlayerStatusByPlatformID( string PlatformID, PlatformExtraInfo.Platform platform, uLink.NetworkP2PMessageInfo info )
	{
		// -1 is sent when no client matches both the platform ID and the platform.
		long Uid = -1;

		ClientInfo Client;
		if ( GetClientInAnyList( PlatformID, platform, out Client ) )
		{
			Uid = Client.Uid;
		}

		SendPlayerStatus( Uid, PlatformID, info );
	}
	
	[UnityEngine.RPC]
		void PlayerRerolled( uLink.NetworkP2PMessageInfo info )
	{
		ClientInfo client;
		GetClientInAnyList( info.sender, out client );

		if( client == null )
			return;
		

		// Get the ship lookup
		int zero = 0;
		// The broadcast fills the ship count in through the ref argument, so after this call the
		// variable holds the count, not zero; if it stays 0 the loop below never runs and nothing
		// changes.
		Messenger<int>.BroadcastToAllListeners( MsgKeys.GetShipCount, ref zero );

		// The ship count is fetched before this check, but a client with no rerolls left gets no
		// reply at all.
		if( client.ARAMRerollsRemaining <= 0 )
			return;

		HashSet<int> tested = new HashSet<int>();

		// The current ship is marked as tested first so a reroll never lands on it again.
		tested.Add( client.SelectedShip[ 0 ] );

		// There are at most as many attempts as there are ships; if none is usable the reroll is
		// not spent and the client gets no reply.
		for( int i = 0; i < zero; i++ )
		{
			// Try to find an open ship index
			// We want to make sure we don't loop forever in this case, so we do maxShipCount iterations for this
			// The longer we loop, the more probability that we will actually find one.
			int index = UnityEngine.Random.Range( 0, zero );

			int it = 0;
			// Redrawing is capped at the ship count, so with 10 ships an attempt draws at most 11
			// times and may still end on a ship already tested.
			while( tested.Contains( index ) && it < zero )
			{
				index = UnityEngine.Random.Range( 0, zero );
				it++;
			}


			// On success the ship is recorded as rerolled, the skin is reset to -1, the selection
			// is applied through ShipSelect, one reroll is spent, and the client is sent how many
			// remain.
			if( PlayerCanUseShip ( SelectionType.Ship, client, index, true ) )
			{
				client.ARAMRerolledShips.Add( index );
				client.SelectedShip[ 0 ] = index;
				client.SelectedSkin[ 0 ] = -1;

				ShipSelect( SelectionType.Ship, index, client.Peer );
				client.ARAMRerollsRemaining--;

				RPCtoPeer( "PlayerRerolled", client.Peer, client.ARAMRerollsRemaining );
				return;
			}
			else
				tested.Add( index );
		}
	}
		
	private void SendPlayerStatus( long Uid, string platformUserID, uLink.NetworkP2PMessageInfo info )
	{
		ClientInfo Sender = null;
		// No status is sent when parties are off, when the sender is unknown, or while the
		// sender's first load is still pending.
		if ( m_MaxPartySize > 1 
			&& GetClientInAnyList( info.sender, out Sender ) &&
			!Sender.WaitingOnInitialLoad)
		{
			// Check that this user is INVITABLE
			bool InForge = (GetClientByUid( m_IdleClientList, Uid, out Sender ) && Sender.CurrentState == PlayerState.InForge);
			// From here on Sender is only a scratch out variable for each lookup and no longer
			// refers to the requester.
			bool InPreRoom = GetClientByUid( m_ClientsInPreRoom, Uid, out Sender );
			
			ServerInfo outServer;
			bool InMenu = GetClientByUid( m_IdleClientList, Uid, out Sender );
			// The flags are exclusive in order: idle wins over queued, queued over room, and room
			// (which also counts the pre-room) over match.
			bool InQueue = (!InMenu && (GetClientByUid( m_QueuedClientList, Uid, out Sender ) || GetClientByUid( m_QueuedClientListLevel1, Uid, out Sender )));
			bool InRoom = (!InMenu && !InQueue && (GetClientByUid( m_ClientsInRooms, Uid, out Sender ) || InPreRoom));
			// Being in a match covers the rejoin list, solo clients, any active server's room and
			// the adventure list.
			bool InMatch = (!InQueue && !InRoom && (									// Unnecessary in all of the sub-conditions but here for good form.
									 GetClientByUid( m_ClientsWaitingOnRejoin, Uid, out Sender ) || 
									 GetClientByUid( m_SoloClientList, Uid, out Sender ) || 
									 GetActiveClient( Uid, out Sender, out outServer ) ||
									 GetClientByUid( m_ClientsInAdventure, Uid, out Sender )));
			bool InLobby = (InMenu || InQueue || InRoom || InMatch || InPreRoom);
			// A user can take party invites only from the pre-room or the idle list, and not while
			// in the forge.
			bool PartyWaiting = ((InPreRoom || (InMenu && !InMatch)) && !InForge);
			
			string UsernameText = string.Empty;
			List<ClientInfo> PlayerInfo;
			// The first record found wins, and records are collected in a fixed list order, so an
			// idle record goes before a queued one.
			if ( GetClientsInAnyList( Uid, out PlayerInfo ) )
			{
				UsernameText = PlayerInfo[ 0 ].Username;
				platformUserID = PlayerInfo[ 0 ].PlatformUserID;
			}
		
			// A null platform ID is replaced with an empty string before it is sent.
			if(platformUserID == null)
			{
				platformUserID = string.Empty;
			}
		
			RPCtoPeer( "PlayerStatus", info.sender, Uid, InLobby, PartyWaiting, platformUserID, UsernameText);
		}
	}
	
	private bool IsPartyFull( PartyInfo party, ClientInfo inviter )
	{
		int targetPartySize = m_MaxPartySize;
		// Developers get the larger developer limit only when it is set above the normal one; with
		// 4 and 8, a developer's party of 5 is still not full.
		if ( inviter != null && inviter.IsDeveloper && m_MaxDevPartySize > m_MaxPartySize )
		{
			targetPartySize = m_MaxDevPartySize;
		}	
	
		// A null party is never full.
		return (party != null && !(party.Members.Count < targetPartySize));
	}
	
	private void CheckPartyConnections( PartyInfo party )
	{
		if ( party == null )
		{
			return;
		}
	
		// Members that have lost their connection are gathered first, because
		// RemoveClientFromParty changes the member list, and can remove others too, while an index
		// loop over it would still be running.
		List<ClientInfo> LostClients = null;
		for ( int i = 0, c = party.Members.Count; i < c; i++ )
		{
			if ( !IsConnected( party.Members[ i ].Peer ) )
			{
				if ( LostClients == null )
				{
					LostClients = new List<ClientInfo>();
				}
				LostClients.Add( party.Members[ i ] );
			}
		}
		
		if ( LostClients != null )
		{
			for ( int i = 0, c = LostClients.Count; i < c; i++ )
			{
				// A client already taken out by an earlier removal in this loop has no party any
				// more, so the call for it returns at once.
				RemoveClientFromParty( LostClients[ i ], PartyLeaveReasons.PLAYER_DISCONNECTED );
			}
		}
	}
	
	private void RemoveClientFromParty( ClientInfo client, PartyLeaveReasons reason )
	{
		// This early return makes the recursive and repeated calls below harmless.
		if ( client.Party == null )
		{
			return;
		}
		
		// Notify every party member that the client has left the party.
		foreach ( ClientInfo member in client.Party.Members )
		{
			// The leaving client is still in the list at this point, so it gets the PartyLeave
			// notice too if connected.
			if ( IsConnected( member.Peer ) )
			{
				RPCtoPeer( "PartyLeave", member.Peer, client.ID, client.Username, reason );
			}
		}

		client.Party.Members.Remove( client );
		client.Party.CalculateRating();
		
		// A leader who leaves while not queued, with migration off, breaks the party up; otherwise
		// leadership passes on.
		if ( client.Party.Leader == client && !IsClientInQueue( client ) && !m_MigratePartyLeaders )
		{
			// Y'all done. Arbitrary separation of where functionality is intended to differ.
			
			while ( client.Party.Members.Count > 0 )
			{
				// Each call removes at least the first member, so the loop ends; for leader A with
				// B and C, B leaves with LEADER_LEFT, then C is alone and the recursive call
				// removes C with LAST_PLAYER.
				RemoveClientFromParty( client.Party.Members[ 0 ], PartyLeaveReasons.LEADER_LEFT );
			}
		}
		else
		{
			if ( client.Party.Leader == client && client.Party.Members.Count > 0 )
			{
				// The new leader is whoever is now first in the member list.
				client.Party.Leader = client.Party.Members[ 0 ];
			}
		
			// A party never stays at one member: the last one is removed with LAST_PLAYER.
			if ( client.Party.Members.Count == 1 )
			{
				RemoveClientFromParty( client.Party.Members[ 0 ], PartyLeaveReasons.LAST_PLAYER );
			}
		}
				
		// The client's party is cleared only after the recursive calls, because they still read
		// client.Party.
		client.Party = null;
	}
	
	private void AddClientToParty( PartyInfo party, ClientInfo client )
	{
		// With a null party a new one is created with this client as leader, and the client is
		// sent PartyCreate with the leader's ID.
		if ( party == null )
		{
			party = new PartyInfo();
			party.Leader = client;
		}
	
		// Notify other party members of the new member
		RPCtoPeer( "PartyCreate", client.Peer, client.ID, client.Username, client.Uid, party.Leader.ID );
		// The joiner learns about each current member, and each connected member learns about the
		// joiner; the joiner is added only after this loop, so it is never told about itself.
		foreach ( ClientInfo member in party.Members )
		{
			RPCtoPeer( "PartyJoin", client.Peer, member.ID, member.Username, member.Uid );
			if ( IsConnected( member.Peer ) )
			{
				RPCtoPeer( "PartyJoin", member.Peer, client.ID, client.Username, client.Uid );
			}
		}
		party.Members.Add( client );
		
		client.Party = party;
		party.CalculateRating();

		// Match the party leader's queue during party join
		if ( party.Leader != null && party.Leader.QueueType != client.QueueType )
		{
			// The joiner takes on the leader's queue type, so all members queue for the same match
			// type.
			client.QueueType = party.Leader.QueueType;
		}
		
		if ( m_IdleClientList.ContainsKey( client.Peer ) )
		{
			// An idle joiner is moved into the pre-room to join the rest of the party.
			AddClientToPreRoom( client );
		}
		
		// Each member's selections are sent to every other member, one message per ordered pair,
		// so a party of 3 sends 6 pairs of 3 messages; a member's avatar selection is reset to 0
		// first, but with only one member the inner loop skips and nothing is reset or sent.
		for ( int i = 0; i < party.Members.Count; i++ )
		{
			ClientInfo i1 = party.Members[ i ];
			
			for ( int j = 0; j < party.Members.Count; j++ )
			{
				if ( i == j ) { continue; }
				ClientInfo j1 = party.Members[ j ];
				
				i1.SelectedShip[ (int)SelectionType.Avatar ] = 0;
				RPCtoPeer( c_RPCSendSelection[ (int)SelectionType.Ship ],   j1.Peer, i1.ID, i1.SelectedShip[ (int)SelectionType.Ship ], i1.GetMasteryLevel( SelectionType.Ship ) );
				RPCtoPeer( c_RPCSendSelection[ (int)SelectionType.Weapon ], j1.Peer, i1.ID, i1.SelectedShip[ (int)SelectionType.Weapon ], i1.GetMasteryLevel( SelectionType.Weapon ) );
				RPCtoPeer( c_RPCSendSelection[ (int)SelectionType.Avatar ], j1.Peer, i1.ID, i1.SelectedShip[ (int)SelectionType.Avatar ], i1.GetMasteryLevel( SelectionType.Avatar ) );
			}
		}
	}
	
	private bool GetClientInAnyList( uLink.NetworkPeer peer, out ClientInfo outClient )
	{
		// The lists are checked in a fixed order and the first match wins; the rejoin list is not
		// searched.
		if ( m_IdleClientList.TryGetValue( peer, out outClient ) ) { return true; }
		if ( m_QueuedClientList.TryGetValue( peer, out outClient ) ) { return true; }
		if ( m_QueuedClientListLevel1.TryGetValue( peer, out outClient ) ) { return true; }
		if ( m_ClientsInRooms.TryGetValue( peer, out outClient ) ) { return true; }
		if ( m_ClientsInPreRoom.TryGetValue( peer, out outClient ) ) { return true; }
		if ( m_ClientsWaitingOnUserInfo.TryGetValue( peer, out outClient ) ) { return true; }
		if ( m_SoloClientList.TryGetValue( peer, out outClient ) ) { return true; }
		if ( m_ClientsInAdventure.TryGetValue( peer, out outClient ) ) { return true; }
		outClient = null;
		return false;
	}
	
	private bool GetClientsInAnyList( long Uid, out List<ClientInfo> outClients )
	{
		// Unlike the single lookups, this gathers every record for the Uid from all the listed
		// dictionaries, so one user can show up more than once.
		outClients = new List<ClientInfo>();
		GetClientsByUid( m_IdleClientList, Uid, ref outClients );
		GetClientsByUid( m_QueuedClientList, Uid, ref outClients );
		GetClientsByUid( m_QueuedClientListLevel1, Uid, ref outClients );
		GetClientsByUid( m_ClientsInRooms, Uid, ref outClients );
		GetClientsByUid( m_ClientsInPreRoom, Uid, ref outClients );
		GetClientsByUid( m_ClientsWaitingOnUserInfo, Uid, ref outClients );
		GetClientsByUid( m_SoloClientList, Uid, ref outClients );
		GetClientsByUid( m_ClientsInAdventure, Uid, ref outClients );
		return outClients.Count > 0;
	}
	
	private bool GetClientInAnyList( string PlatformUserID, PlatformExtraInfo.Platform platform, out ClientInfo outClient )
	{
		// A match needs both the platform and the platform user ID to be equal.
		if ( GetClientByPlatformUserID( m_IdleClientList, PlatformUserID, platform, out outClient ) ) { return true; }
		if ( GetClientByPlatformUserID( m_QueuedClientList, PlatformUserID, platform, out outClient ) ) { return true; }
		if ( GetClientByPlatformUserID( m_QueuedClientListLevel1, PlatformUserID, platform, out outClient ) ) { return true; }
		if ( GetClientByPlatformUserID( m_ClientsInRooms, PlatformUserID, platform, out outClient ) ) { return true; }
		if ( GetClientByPlatformUserID( m_ClientsInPreRoom, PlatformUserID, platform, out outClient ) ) { return true; }
		if ( GetClientByPlatformUserID( m_ClientsWaitingOnUserInfo, PlatformUserID, platform, out outClient ) ) { return true; }
		if ( GetClientByPlatformUserID( m_SoloClientList, PlatformUserID, platform, out outClient ) ) { return true; }
		if ( GetClientByPlatformUserID( m_ClientsInAdventure, PlatformUserID, platform, out outClient ) ) { return true; }
		outClient = null;
		return false;
	}
	
	private bool GetClientInAnyList( string Username, out ClientInfo outClient, bool IgnoreCase )
	{
		if ( GetClientByUsername( m_IdleClientList, Username, out outClient, IgnoreCase ) ) { return true; }
		if ( GetClientByUsername( m_QueuedClientList, Username, out outClient, IgnoreCase ) ) { return true; }
		if ( GetClientByUsername( m_QueuedClientListLevel1, Username, out outClient, IgnoreCase ) ) { return true; }
		if ( GetClientByUsername( m_ClientsInRooms, Username, out outClient, IgnoreCase ) ) { return true; }
		if ( GetClientByUsername( m_ClientsInPreRoom, Username, out outClient, IgnoreCase ) ) { return true; }
		if ( GetClientByUsername( m_ClientsWaitingOnUserInfo, Username, out outClient, IgnoreCase ) ) { return true; }
		if ( GetClientByUsername( m_SoloClientList, Username, out outClient, IgnoreCase ) ) { return true; }
		if ( GetClientByUsername( m_ClientsInAdventure, Username, out outClient, IgnoreCase ) ) { return true; }
		outClient = null;
		return false;
	}
	
	private bool GetActiveClient( long Uid, out ClientInfo outClient, out ServerInfo outServer )
	{
		outClient = null;
		outServer = null;
		
		// Every active server's room is scanned, and the first client with the Uid is returned
		// along with its server.
		foreach ( ServerInfo TempServer in m_ActiveServerList.Values )
		{
			foreach ( ClientInfo Client in TempServer.Room.Clients )
			{
				if ( Client.Uid == Uid )
				{
					outClient = Client;
					outServer = TempServer;
					return true;
				}
			}
		}
		
		return false;
	}
	
	private bool GetClientByUid( Dictionary<uLink.NetworkPeer, ClientInfo> list, long Uid, out ClientInfo outClient )
	{
		// This is a linear scan that returns the first match in the dictionary's enumeration
		// order.
		foreach ( ClientInfo Client in list.Values )
		{
			if ( Client.Uid == Uid )
			{
				outClient = Client;
				return true;
			}
		}
		outClient = null;
		return false;
	}
	
	private bool GetClientByPlatformUserID( Dictionary<uLink.NetworkPeer, ClientInfo> list, string PlatformUserID, PlatformExtraInfo.Platform platform, out ClientInfo outClient )
	{
		foreach ( ClientInfo Client in list.Values )
		{
			if ( Client.Platform == platform && Client.PlatformUserID == PlatformUserID )
			{
				outClient = Client;
				return true;
			}
		}
		outClient = null;
		return false;
	}
	
	private bool GetClientsByUid( Dictionary<uLink.NetworkPeer, ClientInfo> list, long Uid, ref List<ClientInfo> outClients )
	{
		foreach ( ClientInfo Client in list.Values )
		{
			if ( Client.Uid == Uid )
			{
				outClients.Add( Client );
			}
		}
		// This checks the whole list, so it is true if an earlier call already added clients, even
		// when this dictionary has none.
		return outClients.Count > 0;
	}
	
	private bool GetClientByUsername( Dictionary<uLink.NetworkPeer, ClientInfo> list, string Username, out ClientInfo outClient, bool IgnoreCase )
	{
		if ( IgnoreCase ) { Username = Username.ToLower(); }

		// With IgnoreCase the search name has already been lowercased, and each stored name is
		// lowercased before it is compared.
		foreach ( ClientInfo Client in list.Values )
		{
			if ( (IgnoreCase && Client.Username.ToLower() == Username )
			   || (!IgnoreCase && Client.Username == Username ) )
			{
				outClient = Client;
				return true;
			}
		}
		outClient = null;
		return false;
	}
	
	private int GetNewClientID()
	{
		// The counter is increased before it is returned, so each call gives one more than the
		// last.
		return ++m_ClientIDCounter;
	}
	
	private int GetNewPartyRequestID()
	{
		return ++m_PartyRequestIDCounter;
	}

	private void SendNumUsersInLobby()
	{
		// This only marks that an update is due, so many changes in a row lead to one broadcast
		// from CheckSendNumUsersInLobby.
		m_NeedToSendUserCountUpdate = true;
	}
	
	private void CheckSendNumUsersInLobby()
	{
		if (!m_NeedToSendUserCountUpdate)
			return;

		int numLobby = m_IdleClientList.Count();
		int numSearching = m_QueuedClientList.Count() + m_QueuedClientListLevel1.Count();
		// The room count includes the pre-room, and the match count adds up the clients in every
		// active server's room.
		int numRooms = m_ClientsInRooms.Count() + m_ClientsInPreRoom.Count();
		int numPlaying = m_SoloClientList.Count() + m_ClientsInAdventure.Count();
		int numMatches = 0;
		foreach( var s in m_ActiveServerList.Values )
		{
			numMatches += s.Room.Clients.Count;
		}

		RPCtoAllClients( "UpdatedNumUsersInLobby", numLobby, numSearching, numRooms, numMatches, numPlaying );

		// The flag is cleared only after the broadcast, so any change marked later still triggers
		// the next one.
		m_NeedToSendUserCountUpdate = false;
	}
	
	[UnityEngine.RPC]
		private void JPR( MatchTypes matchType, uLink.NetworkP2PMessageInfo info )
	{
		if ( m_Shutdown )
		{
			// During shutdown every sender gets the shutdown message, whatever state it is in.
			RPCtoPeer( "LobbyShutdown", info.sender, m_ShutdownMessage, false );
			return;
		}
		
		ClientInfo Client;
		// Only idle clients can join the pre-room this way; others are ignored without a reply.
		if ( !m_IdleClientList.TryGetValue( info.sender, out Client ) )
		{
			return;
		}
        if (m_RequireValidSessionID && Client.SessionID == 0)
        {
            RPCtoPeer("InvalidSession", info.sender);
            Debug.Log("Received Client Join Preroom Request with 0 SessionID: " + Client.Uid + ","
                       + (string)Client.Peer.endpoint);
            return;
        }
		
		UnityEngine.Debug.Log( "Received Client Join Preroom Request: " + Client.Uid + "," + (string)Client.Peer.endpoint );
		// The queue type is set before the match check, so it is kept even when the client is sent
		// back to its existing match.
		Client.QueueType = matchType;
		
		ClientInfo Player;
		ServerInfo ActiveServer;
		// A client still in a running match is told so and added to the rejoin list once, and it
		// stays in the idle list.
		if ( GetActiveClient( Client.Uid, out Player, out ActiveServer ) )
		{
			UnityEngine.Debug.Log( "Client was in existing server match:" + Client.Uid + "," + (string)Client.Peer.endpoint );
			RPCtoPeer( "ExistingMatch", Client.Peer );
			if ( m_ClientsWaitingOnRejoin.ContainsKey( Client.Peer ) )
			{
				UnityEngine.Debug.LogWarning( "Client was already in the rejoin list:" + Client.Uid + "," + (string)Client.Peer.endpoint );
			}
			else
			{
				m_ClientsWaitingOnRejoin.Add( Client.Peer, Client );
			}
			return;
		}
		
		if ( Client.Party != null )
		{
			// Every party member is moved with the same match type; removing a member who is not
			// idle leaves the idle list as it is.
			foreach ( ClientInfo member in Client.Party.Members )
			{
				m_IdleClientList.Remove( member.Peer );
				member.QueueType = matchType;
				AddClientToPreRoom( member );
			}
		}
		else
		{
			m_IdleClientList.Remove( info.sender );
			AddClientToPreRoom( Client );
		}
	}
	
	[UnityEngine.RPC]
		private void LPR( uLink.NetworkP2PMessageInfo info )
	{
		ClientInfo Client = null;
		// TryGetValue leaves Client null when the sender is not in the pre-room, so such a sender
		// also keeps its party.
		if ( m_ClientsInPreRoom.TryGetValue( info.sender, out Client ) )
		{
			m_ClientsInPreRoom.Remove( info.sender );
			Client.IsInPreRoom = false;
			m_IdleClientList.Add( info.sender, Client );
			// The client gets its ID, a false flag, its three selections and its queue type after
			// moving back to the idle list.
			RPCtoPeer( "ATPR", info.sender, Client.ID, false, Client.SelectedShip[ 0 ], Client.SelectedShip[ 1 ], Client.SelectedShip[ 2 ], Client.QueueType );
		}
		
		if ( Client != null && Client.Party != null )
		{
			// A leader leaving the pre-room is removed with LEADER_LEFT, which can break up the
			// whole party.
			RemoveClientFromParty( Client, Client.Party.Leader == Client ? PartyLeaveReasons.LEADER_LEFT : PartyLeaveReasons.PLAYER_LEFT );
		}
	}
	
	[UnityEngine.RPC]
		private void RequestForgeLoadout( int weaponID, uLink.NetworkP2PMessageInfo info )
	{
		ClientInfo client = null;
		
		if( GetClientInAnyList( info.sender, out client ) )
		{
			// Loadout requests are taken only in the forge or menu states.
			if( client.CurrentState == PlayerState.InForge || client.CurrentState == PlayerState.InMenu )
			{
				client.ActiveForgeLoadout = weaponID;
				client.NeedsForgeLoadout = true;
					
				// While the first load is pending, only the weapon and the flag are stored, and
				// nothing is sent.
				if(!client.WaitingOnInitialLoad)
				{
					UpdatePlayerForgeLoadouts( client );
				}
			}
		}
	}

	// This function should go through the validation process and update the forge
	[UnityEngine.RPC]
		private void RequestUpgradeForgeElement( int weaponID, string forgeElement, uLink.NetworkP2PMessageInfo info )
	{
		ClientInfo client = null;
		
		if( GetClientInAnyList( info.sender, out client ) )
		{
			// The upgrade is allowed in the forge state or the state's zero value, and only once
			// the first load is done.
			if( (client.CurrentState == PlayerState.InForge || client.CurrentState == 0) && !client.WaitingOnInitialLoad )
			{
				// Early check so we don't waste resources and crash
				if( null == m_ForgeDefinition )
					return;

				// Test if waiting on stats changes to come in from the backend
				bool forgeUpdateInProgress = false;
				// A pending backend update for this weapon is passed on, so the upgrade step can
				// take it into account.
				if( null != client.ForgeUpdater && client.ForgeUpdater.HasUpdateInProgress( weaponID ) )
				{
					forgeUpdateInProgress = true;
				}

				// So we can tell the client how many roll overs were done for an option
				int rolledOver;
				// The element names that changed come back from UpgradeForgeEntry and are sent to
				// the client as an array.
				List<string> forgeUpdateElements;
				if( m_ForgeDefinition.UpgradeForgeEntry( client.Uid, weaponID, forgeElement, forgeUpdateInProgress, out rolledOver, out forgeUpdateElements ) )
				{
					RPCtoPeer( "ForgeDelta", client.Peer, weaponID, forgeUpdateElements.ToArray() );

					if( rolledOver > 0 )
					{
						RPCtoPeer( "UsedOption", client.Peer, rolledOver );
					}

					// Make sure everyone gets to see the new entries (generates their stats)
					UpdatePlayerForgeLoadouts( client, true );
				}
			}
		}
	}
}
