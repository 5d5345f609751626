/*
	Handles the ability for groups to vote to concede a match
	and shut it down.  This is to allow for a surrender state
	in Global Offensive so that people can stop playing if it's
	obvious they are going to lose and the losing team wants to
	go home or go otherwise do something else.
 */

using UnityEngine;
using System;

/// <summary>
/// Vote for a team to concede a match. Clients only send requests and votes by RPC. The server
/// alone checks the rules, counts the votes, ends the match and sends status back to the clients.
/// Only the team that started the vote may vote in it.
/// </summary>
public class ConcedeHandler : uLink.MonoBehaviour
{
    /// <summary>
    /// Errors the concede handler throws
    /// </summary>
    public enum ConcedeErrors
    {
        /// <summary>
        /// Attempt to initate concede but there's already one ongoing.
        /// </summary>
        INIT_ALREADY_IN_PROGRESS,

        /// <summary>
        /// Attempt to initiate a concede but this player has done it recently.
        /// </summary>
        INIT_ATTEMPTED_TOO_RECENTLY,

        /// <summary>
        /// Attempt to initiate concede but not enough time has elapsed since the match began.
        /// </summary>
        INIT_NOT_ENOUGH_ELAPSED_TIME,

        /// <summary>
        /// Attempt to reply to voting but not on the right team to do so.
        /// </summary>
        REPLY_WRONG_TEAM,

        /// <summary>
        /// Attempt to reply to voting but no vote is actually ongoing.
        /// </summary>
        REPLY_NOT_IN_PROGRESS,

        /// <summary>
        /// Attempt to reply to voting but player has already done so this time.
        /// </summary>
        REPLY_ALREADY_VOTED
    };

    #region public members

    /// <summary>
    /// Number of seconds which must have elapsed in the match since it began before
    /// a team may vote to concede.
    /// </summary>
    public float m_ConcedeVoteInitialDelay = 300.0f;

    /// <summary>
    /// Number of seconds which must have elapsed in the match since a teammate disconnected before
    /// a team may vote to concede.
    /// </summary>
    public float m_ConcedeVoteDisconnectDelay = 180.0f;

    /// <summary>
    /// Number of seconds a player must wait in the match before trying to call a vote to concede.
    /// </summary>
    public float m_IndividualConcedeInitiateBuffer = 180.0f;

    /// <summary>
    /// Number of seconds after a player calls for a vote, before votes are counted.
    /// </summary>
    public float m_ConcedeTimeoutLength = 60.0f;

    /// <summary>
    /// Number of seconds between success of a concede vote and the final call to end the match.
    /// </summary>
    public float m_ConcedeFinalDelay = 5.0f;

    /// <summary>
    /// Number of votes a side needs to win a surrender vote.
    /// </summary>
    public float m_RequiredConcedeVoteAcceptance = 0.7f;

    #endregion

    #region protected data
    // Tracked info
    protected bool m_ConcedeCommencing = false;
    /// <summary>
    /// -1 means no vote is running. Any other value is the team whose vote is open. It stays set
    /// while a passed vote waits to end the match, so no second vote can start in that window.
    /// </summary>
    protected int m_TeamInConcedeProcess = -1;
    /// <summary>
    /// Set only when ConcedeComplete actually ends the match. It is read back through
    /// GetFinalConcedeState.
    /// </summary>
    protected bool m_GameEndedWithConcede = false;
    protected int m_GameEndingTeamThatConceded = -1;
    protected int m_ConcedeVotesFor = 0;
    protected int m_ConcedeVotesAgainst = 0;
    protected int m_ConcedeVotesUndecided = 0;
    /// <summary>
    /// Client side only. It is set when a vote starts and reused when the result arrives, to choose
    /// between the defeat and victory text.
    /// </summary>
    protected bool m_ConcedeVoteIsForLocalTeam = false;

    protected bool m_Enabled = false;
    #endregion

    #region accessors
    protected NetworkObject m_NetworkObject;
    #endregion

    #region Unity function overloads
    void Awake()
    {
        m_NetworkObject = GetComponent<NetworkObject>();
    }

    // Called when first appearing in a level (or when enabled)
    void OnEnable()
    {
        // Pairs each AddListener here with exactly one RemoveListener in OnDisable, even if enable
        // or disable runs twice in a row.
        if ( m_Enabled == false )
        {
            m_Enabled = true;

            // Outgoing message registrations
            Messenger.AddListener( gameObject, "InitiateConcede", OnInitiateConcede );
            Messenger<bool>.AddListener( gameObject, "SendConcedeVote", OnSendConcedeVote );

            // Incoming
            Messenger<uLink.NetworkPlayerWrapper, bool>.AddListener( gameObject, "ListenForPlayer", OnListenForPlayer );
            Messenger<bool, int>.AddListener( gameObject, "GetFinalConcedeState", OnGetFinalConcedeState );
        }
    }

    // Called when going out of scope (or when disabled)
    void OnDisable()
    {
        if ( m_Enabled == true )
        {
            m_Enabled = false;

            // Outgoing
            Messenger.RemoveListener( gameObject, "InitiateConcede", OnInitiateConcede );
            Messenger<bool>.RemoveListener( gameObject, "SendConcedeVote", OnSendConcedeVote );

            // Incoming
            Messenger<uLink.NetworkPlayerWrapper, bool>.RemoveListener( gameObject, "ListenForPlayer", OnListenForPlayer );
            Messenger<bool, int>.RemoveListener( gameObject, "GetFinalConcedeState", OnGetFinalConcedeState );
        }
    }
    #endregion

    #region message receivers
    /// <summary>
    /// Core function - a player would like to initiate a request to concede.
    /// </summary>
    protected void OnInitiateConcede()
    {
        // Clients only ask. RequestConcede on the server checks every rule and answers refusals
        // with a ConcedeError RPC.
        if ( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected )
        {
            // Ask the server for concede to begin
            NetworkManager.RPC( networkView, "RequestConcede", uLink.RPCMode.Server );
        }
    }

    /// <summary>
    /// Core function - a player has sent their vote for concede.
    /// </summary>
    /// <param name="acceptConcede">A flag to say whether the client is accepting the concede or not.</param>
    protected void OnSendConcedeVote( ref bool acceptConcede )
    {
        if ( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected )
        {
            // Vote in the concede must be sent back to the server
            NetworkManager.RPC( networkView, "ConcedeReply", uLink.RPCMode.Server, acceptConcede );
        }
    }
    #endregion

    #region Client RPCs
    // These should only be called while connected to a server of some flavor
    // as clients will have no code to respond to this process otherwise.

    /// <summary>
    /// An error has cropped up concerning the concede process.
    /// </summary>
    /// <param name="error">Error type.</param>
    [RPC]
    protected void ConcedeError( ConcedeErrors error )
    {
        if ( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected )
        {
            string message = string.Empty;

            switch ( error )
            {
                case ConcedeErrors.INIT_ALREADY_IN_PROGRESS:
                    {
                        message = "There is already a vote in progress.";

                        break;
                    }
                case ConcedeErrors.INIT_ATTEMPTED_TOO_RECENTLY:
                    {
                        message = "You must wait a bit longer before requesting another vote.";

                        break;
                    }
                case ConcedeErrors.INIT_NOT_ENOUGH_ELAPSED_TIME:
                    {
                        // With the default 300 seconds this reads "5 minutes". A delay that is not
                        // a multiple of 60 prints a fractional minute count.
                        message = "A vote to surrender cannot be cast until " + ( m_ConcedeVoteInitialDelay / 60.0f ).ToString() + " minutes have elapsed.";

                        break;
                    }
                case ConcedeErrors.REPLY_ALREADY_VOTED:
                    {
                        message = "You have already placed your vote.";

                        break;
                    }
                case ConcedeErrors.REPLY_NOT_IN_PROGRESS:
                    {
                        message = "There is no vote currently in progress.";

                        break;
                    }
                case ConcedeErrors.REPLY_WRONG_TEAM:
                    {
                        message = "The vote in progress is not for your team.";

                        break;
                    }
            }

            // An error value with no case above leaves the message empty, and nothing is shown.
            if ( message.Length > 0 )
            {
                // Bring this up through the chat interface
                ChatEntry outEntry = new ChatEntry();
                outEntry.Name = "System";
                outEntry.Text = message;
                outEntry.Type = ChatManager.MessageType.NOTIFICATION_GENERAL;
                Messenger<ChatEntry>.BroadcastToAllListeners( MsgKeys.LogChatEntryLine, ref outEntry );
            }
        }
    }

    /// <summary>
    /// A vote to concede has been initiated with the conditions as specified,
    /// this prompts the HUD to display the current status of that.
    /// </summary>
    /// <param name="teamThatInitiated">Flag to indicate which team is attempting to concede.</param>
    /// <param name="votesFor">Number of votes currently for teamThatInitiated.</param>
    /// <param name="votesAgainst">Number of votes current against teamThatInitiated.</param>
    /// <param name="undecided">Number of votes that remain undecided.</param>
    [RPC]
    protected void ConcedeInitiated( int teamThatInitiated, int votesFor, int votesAgainst, int undecided )
    {
        if ( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected )
        {
            // Cache all this stuff
            m_TeamInConcedeProcess = teamThatInitiated;
            m_ConcedeVotesFor = votesFor;
            m_ConcedeVotesAgainst = votesAgainst;
            m_ConcedeVotesUndecided = undecided;

            // Determine if this is the local player's team or not
            int localTeam = -2;
            // Starts at -2 so that, if no listener answers, it can match neither a real team nor
            // the -1 "no vote" marker.
            Messenger<int>.BroadcastToAllListeners( MsgKeys.GetLocalTeam, ref localTeam );
            m_ConcedeVoteIsForLocalTeam = ( teamThatInitiated == localTeam );

            // Notify the HUD so it can prompt the player to vote and display vote status
            Messenger<bool>.BroadcastToAllListeners( "ConcedeInitiated", ref m_ConcedeVoteIsForLocalTeam );

            // Broadcast vote status so the HUD can see it
            Messenger<int, int, int>.BroadcastToAllListeners( "ConcedeStatus", ref m_ConcedeVotesFor, ref m_ConcedeVotesAgainst, ref m_ConcedeVotesUndecided );

            // Also drop a message in the chat box
            ChatEntry outEntry = new ChatEntry();
            outEntry.Name = "System";
            if ( m_ConcedeVoteIsForLocalTeam == true )
            {
                outEntry.Text = "A call to surrender has been initiated.  Do you wish to surrender the match?  Type /voteyes or /voteno";
            }
			else
			{
				outEntry.Text = "The other team has initiated a call to surrender.  Voting now in progress.";
			}
            outEntry.Type = ChatManager.MessageType.NOTIFICATION_GENERAL;
            Messenger<ChatEntry>.BroadcastToAllListeners( MsgKeys.LogChatEntryLine, ref outEntry );
        }
    }

    /// <summary>
    /// Core function - update concede vote status readouts on clients.
    /// </summary>
    /// <param name="votesFor">Number of votes currently for teamThatInitiated.</param>
    /// <param name="votesAgainst">Number of votes current against teamThatInitiated.</param>
    /// <param name="undecided">Number of votes that remain undecided.</param>
    [RPC]
    protected void ConcedeStatus( int votesFor, int votesAgainst, int undecided )
    {
        if ( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected )
        {
            // Cache all this stuff
            m_ConcedeVotesFor = votesFor;
            m_ConcedeVotesAgainst = votesAgainst;
            m_ConcedeVotesUndecided = undecided;

            // Broadcast vote status so the HUD can see it
            Messenger<int, int, int>.BroadcastToAllListeners( "ConcedeStatus", ref m_ConcedeVotesFor, ref m_ConcedeVotesAgainst, ref m_ConcedeVotesUndecided );

            // Also drop a message in the chat box
            ChatEntry outEntry = new ChatEntry();
            outEntry.Name = "System";
            outEntry.Text = "The votes to surrender are now at '" + votesFor.ToString() + " for', '" + votesAgainst.ToString() + " against', and '" + undecided.ToString() + " undecided'";
            outEntry.Type = ChatManager.MessageType.NOTIFICATION_GENERAL;
            Messenger<ChatEntry>.BroadcastToAllListeners( MsgKeys.LogChatEntryLine, ref outEntry );
        }
    }

    /// <summary>
    /// A message from the server that the concede process has completed.
    /// This lets clients appropriately notify their players that this is now the case.
    /// </summary>
    /// <param name="concedePassed">Whether or not the concede passed or not.</param>
    [RPC]
    protected void ConcedeFinish( bool concedePassed )
    {
        if ( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected )
        {
            // Notify the HUD so it gets rid of the vote display
            Messenger<bool, bool>.BroadcastToAllListeners( "ConcedeFinish", ref m_ConcedeVoteIsForLocalTeam, ref concedePassed );

            // Also drop a message in the chat box
            ChatEntry outEntry = new ChatEntry();
            outEntry.Name = "System";
            if ( concedePassed == true )
            {
                if ( m_ConcedeVoteIsForLocalTeam == true )
                {
                    outEntry.Text = "The vote to surrender has passed.  Defeat imminent...";
                }
                else
                {
                    outEntry.Text = "The vote to surrender has passed.  Victory is yours!";
                }
            }
            else
            {
                outEntry.Text = "The vote to surrender failed.  The match continues as normal.";
            }
            outEntry.Type = ChatManager.MessageType.NOTIFICATION_GENERAL;
            Messenger<ChatEntry>.BroadcastToAllListeners( MsgKeys.LogChatEntryLine, ref outEntry );
        }
    }
    #endregion

    #region message listeners

    /// <summary>
    /// Core function - A new player has appeared and we want to let them know the current state
    /// of the concede progress.  Only sent on the server side for clients to listen to.
    /// </summary>
    /// <param name="netPlayer">The new player being listened for.</param>
    /// <param name="enabled">A flag to indicate whether to start listening for the player or terminate.</param>
    protected void OnListenForPlayer( ref uLink.NetworkPlayerWrapper netPlayer, ref bool Enabled )
    {
        // Ensure this player is being added and there is indeed a vote in progress
        if ( Enabled == true )
        {
            // Only a player who joins while a vote is open needs this catch-up. The reply goes to
            // that one player only.
            if ( m_TeamInConcedeProcess != -1 )
            {
                // We're handling a player being added, must be on the server
                if ( uLink.Network.isServerOrCellServer == true )
                {
                    // Broadcast to that one client only
                    int votesFor = 0;
                    int votesAgainst = 0;
                    int undecided = 0;
                    GetCurrentVoteTallies( out votesFor, out votesAgainst, out undecided );
                    NetworkManager.RPC( networkView, "ConcedeInitiated", netPlayer.np, m_TeamInConcedeProcess, votesFor, votesAgainst, undecided );
                }
            }
        }
    }
    #endregion

    #region RPCs
    // These should only ever be called by the server - if we're playing as
    // a 'host' of a local match, we should still act like a server even
    // though we also are a client

    /// <summary>
    /// Core function - A player has initiated a surrender vote.  This is used to determine all
    /// the things that can possibly go wrong and then to notify all clients that we have a vote.
    /// </summary>
    [RPC]
    protected void RequestConcede( uLink.NetworkMessageInfo info )
    {
        // m_ConcedeCommencing is set once a vote has passed and the match is about to end.
        // Requests in those final seconds are dropped with no error reply.
        if ( uLink.Network.isServerOrCellServer == false || m_ConcedeCommencing == true )
        {
            return;
        }

        // Get our player node reference
        PlayerNode playerNode = m_NetworkObject.GetPlayerNode( info.sender );
        // Senders with no player node are ignored without a reply.
        if ( playerNode == null )
        {
            return;
        }

        // Don't already have a concede in process.
        if ( m_TeamInConcedeProcess != -1 )
        {
            // Send back error code.
            NetworkManager.RPC( networkView, "ConcedeError", info.sender, ConcedeErrors.INIT_ALREADY_IN_PROGRESS );
        }
        else
        {
            // Verify timing should allow us to initiate the vote.
            float currentTime = 0.0f;
            m_NetworkObject.m_GameMode.OnGetGameTimeElapsed( ref currentTime );

            // The minimum match time is waived only when a teammate is disconnected and at least
            // m_ConcedeVoteDisconnectDelay seconds of real time have passed since that disconnect.
            if ( currentTime < m_ConcedeVoteInitialDelay )
            {
                // Can't initiate a vote on time grounds - unless someone on your team
                // disconnected recently
                bool bHasTeamDisconnect = false;

                // Determine if anyone on this team has disconnected recently
                foreach ( PlayerNode player in m_NetworkObject.m_PlayerList )
                {
                    if (    (player.Metrics.Team == playerNode.Metrics.Team)
                         && (player.IsDisconnected() == true)
                         && ((Time.realtimeSinceStartup - player.m_DisconnectTime) >= m_ConcedeVoteDisconnectDelay) )
                    {
                        bHasTeamDisconnect = true;

                        break;
                    }
                }

                // Can't bail out in 'that' situation
                if ( bHasTeamDisconnect == false )
                {
                    // Send back error code - can't make it because of other factors
                    NetworkManager.RPC( networkView, "ConcedeError", info.sender, ConcedeErrors.INIT_NOT_ENOUGH_ELAPSED_TIME );

                    return;
                }
            }

            // This player isn't allowed to call a concede vote too frequently
            float actualTime = Time.time;
            // Per-player cooldown. With the default 180 s, a player who started a vote at 400 s
            // can start another from 580 s onward. The time is recorded even if the vote later
            // fails.
            if ( ( actualTime - playerNode.m_LastConcedeVoteInitiate ) < m_IndividualConcedeInitiateBuffer )
            {
                // Send back error code.
                NetworkManager.RPC( networkView, "ConcedeError", info.sender, ConcedeErrors.INIT_ATTEMPTED_TOO_RECENTLY );
            }
            else
            {
                // This is to mark when the player has called this concede so it can't
                // be spammed
                playerNode.m_LastConcedeVoteInitiate = actualTime;

                // Log what we're doing
                Utilities.LogDate( "Player " + playerNode.Metrics.EndAccountID.ToString() + " has initiated a vote to concede (Team " + playerNode.Metrics.Team.ToString() + ")" );

                // Initiate the concede process
                m_TeamInConcedeProcess = playerNode.Metrics.Team;

                // Mark all votes for this client's team as undecided
                foreach ( PlayerNode player in m_NetworkObject.m_PlayerList )
                {
                    // Every player is reset, not only the initiating team. ConcedeReply relies on
                    // NO_VOTE to detect a second vote, so no vote from an earlier round can carry
                    // over.
                    player.m_ConcedeVote = PlayerNode.ConcedeVoteOptions.NO_VOTE;
                }

                // Set our vote timer
                Invoke( "ConcedeTimeout", m_ConcedeTimeoutLength );

                // Notify all clients so their HUDs will display this information
				// and ask for them to vote
                int votesFor = 0;
                int votesAgainst = 0;
                int undecided = 0;
                GetCurrentVoteTallies( out votesFor, out votesAgainst, out undecided );
                // Others reaches every client, including the opposing team, whose chat only
                // reports that voting is in progress.
                NetworkManager.RPC( networkView, "ConcedeInitiated", uLink.RPCMode.Others, m_TeamInConcedeProcess, votesFor, votesAgainst, undecided );
            }
        }
    }

    /// <summary>
    /// Core function - A player has chosen a response in the attempt to concede the match.
    /// </summary>
    /// <param name="AcceptConcede">True to accept concede, False to vote against concede</param>
    [RPC]
    protected void ConcedeReply( bool AcceptConcede, uLink.NetworkMessageInfo info )
    {
        if ( uLink.Network.isServerOrCellServer == false || m_ConcedeCommencing == true )
        {
            return;
        }

        // Get our player node reference
        PlayerNode playerNode = m_NetworkObject.GetPlayerNode( info.sender );
        if ( playerNode == null )
        {
            return;
        }

        // The order of these checks decides which error the client sees: no vote first, then wrong
        // team, then a duplicate vote.
        if ( m_TeamInConcedeProcess == -1 )
        {
            // Send back error code
            NetworkManager.RPC( networkView, "ConcedeError", info.sender, ConcedeErrors.REPLY_NOT_IN_PROGRESS );
        }
        else if ( m_TeamInConcedeProcess != playerNode.Metrics.Team )
        {
            // Send back error code.
            NetworkManager.RPC( networkView, "ConcedeError", info.sender, ConcedeErrors.REPLY_WRONG_TEAM );
        }
        else if ( playerNode.m_ConcedeVote != PlayerNode.ConcedeVoteOptions.NO_VOTE )
        {
            // Send back error code.
            NetworkManager.RPC( networkView, "ConcedeError", info.sender, ConcedeErrors.REPLY_ALREADY_VOTED );
        }
        else
        {
            // Set the vote status for this player
            playerNode.m_ConcedeVote = ( AcceptConcede == true ) ? PlayerNode.ConcedeVoteOptions.FOR : PlayerNode.ConcedeVoteOptions.AGAINST;

            Utilities.LogDate( "Player " + playerNode.Metrics.EndAccountID.ToString() + " has voted '" + AcceptConcede.ToString() + "' for conceding" );

            // Determine vote totals
            int votesFor = 0;
            int votesAgainst = 0;
            int undecided = 0;
            GetCurrentVoteTallies( out votesFor, out votesAgainst, out undecided );

            // Broadcast to all clients
            NetworkManager.RPC( networkView, "ConcedeStatus", uLink.RPCMode.Others, votesFor, votesAgainst, undecided );

            // If all players have cast their votes from this team, end the process early even though
            // the timer is still ticking down.
            bool bAllVotesIn = true;
            // Bots and disconnected players are not waited on. The vote can close early once every
            // connected human on the team has voted.
            foreach ( PlayerNode player in m_NetworkObject.m_PlayerList )
            {
                if (    ( player.Metrics.Team == m_TeamInConcedeProcess )
                     && ( player.IsDisconnected() == false )
                     && ( player.m_IsBot == false )
                     && ( player.m_ConcedeVote == PlayerNode.ConcedeVoteOptions.NO_VOTE ) )
                {
                    bAllVotesIn = false;

                    break;
                }
            }

            // If all votes have been immediately cast from all players on the initiating team
            // then we just end the concede vote right now
            if ( bAllVotesIn == true )
            {
                // Remove the timeout
                CancelInvoke( "ConcedeTimeout" );

                // Immediately complete the concede process
                CompleteConcedeProcess();
            }
        }
    }

    /// <summary>
    /// Core function - The time limit for voting to surrender has elapsed.
    /// </summary>
    protected void ConcedeTimeout()
    {
        // Complete the process
        CompleteConcedeProcess();
    }
    #endregion

    #region server utilities

    /// <summary>
    /// Called when voting has ended - counts the votes and tells all clients the result.
    /// </summary>
    protected void CompleteConcedeProcess()
    {
        // Runs once per vote, either from the timeout or from the last reply.
        int totalVotes = 0;
        int votesFor = 0;
        int votesAgainst = 0;
        int undecided = 0;

        // Determine the number of votes we require for this to be a successful conceding process
        totalVotes = GetCurrentVoteTallies( out votesFor, out votesAgainst, out undecided );
        bool bConcedePassed = false;

        // If we have at least one vote, count it
        if ( totalVotes > 0 )
        {
            // Undecided voters count in the total, so not voting acts as a no. For example, 3 for
            // and 1 undecided gives 0.75 and passes the default 0.7, while 2 for and 1 against
            // gives about 0.67 and fails. With no eligible voters at all, the vote fails.
            float votesToSucceed = votesFor / (float)totalVotes;

            // Determine success
            bConcedePassed = ( votesToSucceed >= m_RequiredConcedeVoteAcceptance );
        }

        // Debug logging
        if ( bConcedePassed == true )
        {
            Utilities.LogDate( "Team " + m_TeamInConcedeProcess.ToString() + " has conceded match with " + votesFor.ToString() + "/" + totalVotes.ToString() + " votes" );
        }
        else
        {
            Utilities.LogDate( "Team " + m_TeamInConcedeProcess.ToString() + " failed to concede match with " + votesFor.ToString() + "/" + totalVotes.ToString() + " votes" );
        }

        // Broadcast this status to all clients
        NetworkManager.RPC( networkView, "ConcedeFinish", uLink.RPCMode.Others, bConcedePassed );

        // If successful, set the flag to end the match
        if ( bConcedePassed == true )
        {
            // Set the flag saying we want to concede
            m_ConcedeCommencing = true;

            Invoke( "ConcedeComplete", m_ConcedeFinalDelay );
        }
        else
        {
            // Reset this so others can try again
            m_TeamInConcedeProcess = -1;
        }
    }

    /// <summary>
    /// Go through all active players on the team that is currently trying to concede 
    /// and then examine their vote to determine totals for each category for use in
    /// notifying each client.
    /// </summary>
    /// <param name="countFor">Out param to store 'yes' vote total.</param>
    /// <param name="countAgainst">Out param to store 'no' vote total.</param>
    /// <param name="countUndecided">Out param to store 'undecided' vote total.</param>
    /// <returns>Total number of voters on the submitting team.</returns>
    int GetCurrentVoteTallies( out int countFor, out int countAgainst, out int countUndecided )
    {
        // Determine the number of votes we require for this to be a successful conceding process
        countFor = 0;
        countAgainst = 0;
        countUndecided = 0;

        // Iterate through player list to find those that are on the correct team *and* are
        // still connected or have cast votes.
        foreach ( PlayerNode player in m_NetworkObject.m_PlayerList )
        {
            // If they are on the same team
            if ( player.Metrics.Team == m_TeamInConcedeProcess )
            {
                if (    ( player.m_IsBot == false )
                     && ( ( player.IsDisconnected() == false ) || ( player.m_ConcedeVote != PlayerNode.ConcedeVoteOptions.NO_VOTE ) ) )
                {
                    switch ( player.m_ConcedeVote )
                    {
                        case PlayerNode.ConcedeVoteOptions.FOR:
                            {
                                ++countFor;

                                break;
                            }
                        case PlayerNode.ConcedeVoteOptions.AGAINST:
                            {
                                ++countAgainst;

                                break;
                            }
                        case PlayerNode.ConcedeVoteOptions.NO_VOTE:
                            {
                                ++countUndecided;

                                break;
                            }
                    }
                }
            }
        }

        // Tally
        return countFor + countAgainst + countUndecided;
    }

    /// <summary>
    /// Triggered internally - this forces an end to the game now because a team has decided to
    /// concede the match.
    /// </summary>
    void ConcedeComplete()
    {
        // Prevent crashes
        bool gameOver = false;
        // Stays false if no listener answers.
        Messenger<bool>.BroadcastToAllListeners( "IsGameOver", ref gameOver );

        if ( gameOver == true )
        {
            Utilities.LogDateWarning( "ConcedeComplete but game was already over" );

            // No reset necessary - something else cancelled this process.
            m_ConcedeCommencing = false;
        }
        else
        {
            if ( m_TeamInConcedeProcess != -1 )
            {
                // As before, please
                Utilities.LogDate( "Team " + m_TeamInConcedeProcess.ToString() + " has conceded the match" );

                // Set our flag
                m_GameEndedWithConcede = true;
                m_GameEndingTeamThatConceded = m_TeamInConcedeProcess;

                // Reverse the team code and tell the GameMode object to mark the scores
                int winningTeam = ( m_TeamInConcedeProcess == 0 ) ? 1 : 0;
                // The winner is sent before the end request, so the scores are marked before the
                // match ends.
                Messenger<int>.BroadcastToAllListeners( "NotifyWinningTeam", ref winningTeam );
                Messenger.BroadcastToAllListeners( "RequestEndMatch" );

                // Reset this so nobody else tries to surrender
                m_TeamInConcedeProcess = -1;
            }
            else
            {
                Utilities.LogDateWarning( "Inside ConcedeComplete but had no team in concede progress" );
            }

            // No reset necessary - the match will be ending anyway
            m_ConcedeCommencing = false;
        }
    }

    #endregion

    #region accessor methods

    /// <summary>
    /// Called when the server is trying to accept the score blob and match stats.  Allow
    /// it to discern whether a match ended in a concede or not.
    /// </summary>
    /// <param name="gameEndedWithConcede">Out param to show whether this ended with a concede.</param>
    /// <param name="teamThatConceded">Out param to show which team submitted the concede process.</param>
    void OnGetFinalConcedeState( ref bool gameEndedWithConcede, ref int teamThatConceded )
    {
        // These stay false and -1 unless the match ended by concession.
        gameEndedWithConcede = m_GameEndedWithConcede;
        teamThatConceded = m_GameEndingTeamThatConceded;
    }
    #endregion
}
