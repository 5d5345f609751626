/*
 * Routes chat text and game notifications between the local chat display, the server and the other
 * peers over uLink RPCs, and runs developer slash commands on both clients and the server. Typed
 * text arrives through the Messenger key ChatInputEntered. A connected client first tries it as a
 * client command and otherwise sends it to the server through ApplyGlobalChatText. The server
 * swaps in the sender's handle, checks the mute, logs the line, strips a /g or /all prefix, runs
 * it as a server command if it is one, and otherwise relays it to teammates or to everyone.
 * Receiving clients store each entry in a capped history and broadcast it on LogChatEntryLine for
 * display. The Messenger listeners added in OnEnable are removed in OnDisable with the same keys
 * and signatures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using uLink;

/// <summary>
/// Derives from uLink.MonoBehaviour so that networkView is available to the NetworkManager.RPC
/// calls and peers can invoke the [RPC] methods below. The same component runs on the server and on
/// clients, and each handler branches on uLink.Network state rather than on a separate class.
/// </summary>
public class ChatManager : uLink.MonoBehaviour
{	
	/// <summary>
	/// Upper bound on chatEntries. AddChatText adds one entry per call and then removes the oldest
	/// entry once the count goes past this value, so the history settles at exactly this many
	/// entries.
	/// </summary>
	public int m_MaxTextQueue = 25;
	
	/// <summary>
	/// Rolling history of ChatEntry objects in arrival order, with the oldest at index 0.
	/// ShowChatWindow and CloseChatWindow replace it with a fresh list, and AddChatText appends to
	/// it and trims it.
	/// </summary>
	private ArrayList chatEntries = new ArrayList();
    /// <summary>
    /// Cached on the server the first time ApplyGlobalChatText runs. It supplies the sender's
    /// PlayerNode and m_PlayerList for relaying team chat.
    /// </summary>
    private NetworkObject m_NetworkObject = null;
    private float LastUnfocusTime = 0f;
	
	private void Start()
	{
	}

    /// <summary>
    /// Every subscription here is scoped to this gameObject and has a counterpart in OnDisable with
    /// the same key and delegate type. A new listener needs both halves, or it stays bound after
    /// the component is disabled.
    /// </summary>
    public virtual void OnEnable()
    {
        Messenger<string>.AddListener(gameObject, MsgKeys.ChatInputEntered, OnChatInputEntered);
        // Lets other components ask whether a piece of text is a client slash command. The answer
        // comes back through the ref bool, and the command runs as a side effect of asking.
        Messenger<string, bool>.AddListener(gameObject, "CheckClientSlashCommand", OnCheckClientSlashCommand);
        Messenger<string>.AddListener(gameObject, "PlayerDestroyedDetails", OnPlayerDestroyedDetails);
        Messenger<string>.AddListener(gameObject, "KillingSpreeAnnounce", OnKillingSpreeAnnounce);
        // The long argument is received but not used by the handler.
        Messenger<string, long, bool>.AddListener(gameObject, "PlayerConnectionAnnounce", OnPlayerConnectionAnnounce);
    }

    public virtual void OnDisable()
    {
        Messenger<string>.RemoveListener(gameObject, MsgKeys.ChatInputEntered, OnChatInputEntered);
        Messenger<string, bool>.RemoveListener(gameObject, "CheckClientSlashCommand", OnCheckClientSlashCommand);
        Messenger<string>.RemoveListener(gameObject, "PlayerDestroyedDetails", OnPlayerDestroyedDetails);
        Messenger<string>.RemoveListener(gameObject, "KillingSpreeAnnounce", OnKillingSpreeAnnounce);
        Messenger<string, long, bool>.RemoveListener(gameObject, "PlayerConnectionAnnounce", OnPlayerConnectionAnnounce);
    }
	
	/// <summary>
	/// uLink invokes these four callbacks by name. Connecting as a client and starting a server
	/// both begin with an empty history, and disconnecting or shutting down discards it.
	/// </summary>
	void uLink_OnConnectedToServer()
	{
		ShowChatWindow();
	}

	void uLink_OnServerInitialized()
	{
		ShowChatWindow();
	}

	void uLink_OnDisconnectedFromServer()
	{
		CloseChatWindow();
	}

	void uLink_OnServerUninitialized()
	{
		CloseChatWindow();
	}

    /// <summary>
    /// The connected flag is forwarded only to the other peers. DisplayConnectionMessage on their
    /// side picks the joined or left wording from that flag. The uid argument is ignored.
    /// </summary>
    void OnPlayerConnectionAnnounce(ref string playerName, ref long uid, ref bool connected)
    {
        addGameChatMessage(playerName + " has joined the game!");
        NetworkManager.RPC(networkView, "DisplayConnectionMessage", RPCMode.Others, playerName, connected);
    }
	
	/// <summary>
	/// Both window methods only reset the history, so for chatEntries opening and closing have the
	/// same effect.
	/// </summary>
	public void CloseChatWindow()
	{
		chatEntries = new ArrayList();
	}
	
	public void ShowChatWindow()
	{
		chatEntries = new ArrayList();
	}

	/// <summary>
	/// Entry point for locally typed text. The server and cell servers broadcast it under the name
	/// "Server". Clients try it as a slash command first and forward only plain chat to the server.
	/// </summary>
	void OnChatInputEntered(ref string textInput)
	{
		if (uLink.Network.isServerOrCellServer)
		{
            // The server's own text is sent only to the other peers with Team false. It is not
            // added to the server's history here.
            NetworkManager.RPC(networkView, "ApplyGlobalChatText", RPCMode.Others, "Server", textInput, false);
		}
		else
		{
            bool bIsConnectedToLobby = false;
            // The flag stays false if no listener answers, which is then treated as not being in
            // the lobby.
            Messenger<bool>.BroadcastToAllListeners(MsgKeys.IsConnectedToLobby, ref bIsConnectedToLobby);

			// Outside the editor this test always passes. Inside the editor the text is handled
			// only while connected in some form or while in the lobby.
			if ((!UnityEngine.Application.isEditor) || (uLink.Network.status != uLink.NetworkStatus.Disconnected)
                || bIsConnectedToLobby)
            {
                // CheckClientSlashCommand is evaluated first, so a command runs even when the text
                // is not sent afterwards. Only non-command text from a connected client reaches
                // the server.
                if (!(CheckClientSlashCommand(textInput)) && (uLink.Network.isClient)
                    && (uLink.Network.status == uLink.NetworkStatus.Connected))
                {
			        // The name is left empty because the server replaces it with the sender's
			        // handle in ApplyGlobalChatText.
			        NetworkManager.RPC(networkView, "ApplyGlobalChatText", RPCMode.Server, string.Empty, textInput, false);
			    }
			}
		}
	}

    void OnPlayerDestroyedDetails(ref string msg)
    {
        // The server relays death details to every peer. A connected client takes neither branch
        // and gets the line through the RPCPlayerDestroyedDetails call from the server instead.
        if (uLink.Network.isServerOrCellServer)
        {
            NetworkManager.RPC(networkView, "RPCPlayerDestroyedDetails", RPCMode.Others, msg);
        }
        else if (!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
        {
            RPCPlayerDestroyedDetails(msg);
        }
    }

    void OnKillingSpreeAnnounce(ref string Message)
    {
        // Only a connected client shows the announcement. Nothing is relayed from here, so each
        // peer raises its own event.
        if ((uLink.Network.isClient) && (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            LogChatLine(string.Empty, Message, MessageType.NOTIFICATION_GENERAL);
        }
    }

    /// <summary>
    /// Sends an already built entry unchanged to whatever display listens on LogChatEntryLine. This
    /// keeps the EndID, Developer and Admin fields the caller filled in.
    /// </summary>
    static void LogChatLine(ChatEntry newChatEntry)
    {
        Messenger<ChatEntry>.BroadcastToAllListeners(MsgKeys.LogChatEntryLine, ref newChatEntry);
    }

    /// <summary>
    /// Convenience form for notifications. It sets only the name, text and type, so fields such as
    /// EndID keep the defaults ChatEntry gives them.
    /// </summary>
    static void LogChatLine(string senderName, string messageText, MessageType messageType)
    {
        ChatEntry newChatEntry = new ChatEntry();
        newChatEntry.Name = senderName;
        newChatEntry.Text = messageText;
        newChatEntry.Type = messageType;
        Messenger<ChatEntry>.BroadcastToAllListeners(MsgKeys.LogChatEntryLine, ref newChatEntry);
    }
	
    [UnityEngine.RPC]
    void RPCPlayerDestroyedDetails(string msg)
    {
        if ((uLink.Network.isClient) && (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            LogChatLine(string.Empty, msg, MessageType.NOTIFICATION_PLAYER_DEATH);
        }
    }

    [UnityEngine.RPC]
    void DisplayConnectionMessage(string playerName, bool connected)
    {
        if ((uLink.Network.isClient) && (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            // For example, playerName "Ann" with connected false gives "Ann has left the game.",
            // and with connected true gives "Ann has joined the game!".
            string message = (connected == false) ? playerName + " has left the game." : playerName + " has joined the game!";
            LogChatLine(string.Empty, message, MessageType.NOTIFICATION_GENERAL);
        }
    }
	
	[UnityEngine.RPC]
	public void ApplyGlobalChatText(string name, string msg, bool Team, uLink.NetworkMessageInfo info)
	{
        // Becomes true only on the server, and only when the sender has a node with a handle and
        // is not muted. It is the sole gate for relaying below.
        bool AddedChatText = false;
        // -1 means relay to everyone. Any other value limits the relay to players on that team.
        int TeamNumber = -1;
        PlayerNode SenderNode = null;

        // If this is a server, we want to massage the incoming chat, also don't send server messages back to the client
        if (uLink.Network.isServerOrCellServer)
		{
			// Lazy lookup, so the component only needs to be on the same object by the time the
			// first chat arrives.
			if (m_NetworkObject == null)
			{
				m_NetworkObject = GetComponent<NetworkObject>();
			}
			
            if (m_NetworkObject != null)
            {
				SenderNode = m_NetworkObject.GetPlayerNode(info.sender);

                // Only respond if we have a player node with valid info
                if ((SenderNode != null) && (SenderNode.Metrics.Handle != null))
				{
                    // Alter chat to have handle attached
                    name = SenderNode.Metrics.Handle;

                    // Check if we are muted, if so return early
                    if ((SenderNode.m_MutedUntil != null) && (SenderNode.m_MutedUntil > System.DateTime.UtcNow))
                    {
                        // A muted line is still written to the server log with a marker. The early
                        // return skips AddChatText and the relay, so no one else sees it.
                        NetworkObject.LogChat(SenderNode.Metrics.EndAccountID, name, "*muted* " + msg);
                        return;
                    }
                    
                    // Logs the Chat to file Server Side
                    NetworkObject.LogChat(SenderNode.Metrics.EndAccountID, name, msg);
					
					// Only the first two or four characters are removed. "/g hello" becomes "
					// hello" with its leading space, and "/ALL hi" matches because of ToLower and
					// becomes " hi". Without a prefix the line is team chat.
					if((msg.StartsWith("/g")) || (msg.StartsWith("/G")))
					{
						msg = msg.Substring(2);
					}
					else if(msg.ToLower().StartsWith("/all"))
					{
						msg = msg.Substring(4);
					}
					else
					{
                        TeamNumber = SenderNode.Metrics.Team;
					}

                    AddedChatText = true;
				}
            }
		}
            
        // AddChatText returns true only when the server ran the text as a slash command, which
        // consumes it. On a client it always returns false, and AddedChatText is false there, so
        // neither branch sends anything.
        if (AddChatText(msg, name, Team, SenderNode))
        {
            // Do nothing at the moment
        }
        else if (AddedChatText)
        {
            // Only send chat to same team
            if (TeamNumber != -1)
            {
                foreach (PlayerNode node in m_NetworkObject.m_PlayerList)
                {
                    // Bots and disconnected nodes are skipped. The sender is not filtered out, so
                    // a human sender on that team also gets the line back.
                    if ((node.m_IsBot == false) && (node.IsDisconnected() == false) && (node.Metrics.Team == TeamNumber))
                    {
                        NetworkManager.RPC(networkView, "ApplyGlobalChatText", node.m_NetworkPlayer, name, msg, true);
                    }
                }
            }
            else	// Otherwise, send it to the whole server
            {
                // Global relay with Team false. If the server could not resolve a sender node,
                // AddedChatText is false and nothing is relayed.
                NetworkManager.RPC(networkView, "ApplyGlobalChatText", RPCMode.Others, name, msg, false);
            }
		}
	}

    /// <summary>
    /// Builds the entry, stores it and reports whether it was consumed. On the server, a recognised
    /// slash command returns true and is not stored. Anything else, including text starting with
    /// "/" that matches no command, is stored and returns false. A client stores every line,
    /// broadcasts it for display and returns false.
    /// </summary>
    bool AddChatText(string Str, string Name, bool Team, PlayerNode Sender)
    {
        ChatEntry newChatEntry = new ChatEntry();
        newChatEntry.Name = Name;
        newChatEntry.Text = Str;
        if (Sender != null)
        {
            // EndID is filled only when the sender is known, which happens only on the server.
            newChatEntry.EndID = Sender.Metrics.EndAccountID;
        }

        if (Team == true)
        {
            newChatEntry.Type = MessageType.CHAT_TEAM;
        }

        // Check if SlashCommand
        bool ReturnedValue = true;

        if (uLink.Network.isServerOrCellServer)
        {
            // Eat chat that is a slashcommand
            if (!CheckServerSlashCommand(Str, Sender))
            {
                chatEntries.Add(newChatEntry);
                ReturnedValue = false;
            }
        }
        else
        {
            ReturnedValue = false;
            chatEntries.Add(newChatEntry);
            ChatManager.LogChatLine(newChatEntry);
        }

        // With the default of 25, adding a 26th entry removes index 0 and leaves 25. Because only
        // one entry is added per call, a single removal is enough.
        if(chatEntries.Count > m_MaxTextQueue)
        {
					chatEntries.RemoveAt(0);
				}

        return ReturnedValue;
    }

    /// <summary>
    /// Messenger adapter for the CheckClientSlashCommand key. It writes the answer into the ref
    /// result.
    /// </summary>
    public void OnCheckClientSlashCommand(ref string textInput, ref bool result)
    {
        result = CheckClientSlashCommand(textInput);
    }

    // Also used when entering chat but is also a slash command.
    public bool CheckClientSlashCommand(string textInput)
    {
        // The user record, the local ship and the ship's PlayerNode are gathered before parsing.
        // Each stays null when no listener answers, and the commands below check the one they
        // need.
        QuavaVoAPIModels.UserRecord userInfo = null;
        Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref userInfo);

        GameObject playerShip = null;
        Messenger<GameObject>.BroadcastToAllListeners("GetPlayerShip", ref playerShip);

        PlayerNode playerNode = null;
        if (playerShip != null)
        {
            // The node is requested from the ship object itself, so it is only available while the
            // local ship exists.
            Messenger<PlayerNode>.Broadcast(playerShip, "GetPlayerNode", ref playerNode);
        }

        string[] split = null;
        // The command is the first space-separated token, lowercased. For "/CCargo 500", command
        // is "/ccargo" and split[1] is "500". Arguments must follow a single space, and numeric
        // ones must parse, because int.Parse and float.Parse throw otherwise.
        split = textInput.Split(new char[] { ' ' });
        string command = split.Length == 0 ? textInput.ToLower() : split[0].ToLower();

        // Available to every player. Returning true stops the text from being sent as chat.
        switch (command)
        {
            case "/concede":
            case "/surrender":
            case "/giveup":
                Messenger.BroadcastToAllListeners("InitiateConcede");
                return true;
            case "/voteyes":
                {
                    bool vote = true;
                    Messenger<bool>.BroadcastToAllListeners("SendConcedeVote", ref vote);
                }
                return true;
            case "/voteno":
                {
                    bool vote = false;
                    Messenger<bool>.BroadcastToAllListeners("SendConcedeVote", ref vote);
                }
                return true;
        }

        // <!--------- DEVELOPER ONLY COMMANDS BELOW THIS POINT -----------!>

        if (!UnityEngine.Application.isEditor && (userInfo == null || !userInfo.IsDeveloper))
        {
            // A missing or non-developer user record outside the editor ends here with false, so the caller
            // sends the text as ordinary chat.
            return false;
        }

        // Reaching here means either the editor or a user record flagged IsDeveloper. Any token
        // matched below returns true even when its precondition, such as having a ship, is not
        // met.
        switch (command)
        {
            case "/objects":
                DebugObjects();
                return true;

            case "/spamlog":
                // With no argument the delay is 0, and all 50 lines go out in one frame. "/spamlog
                // 0.2" spaces them 0.2 seconds apart.
                FillLogWithSpam(userInfo, split.Length <= 1 ? 0f : float.Parse(split[1]));
                return true;

            case "/spamlogslow":
                FillLogWithSpam(userInfo, 0.1f);
                return true;

            case "/spamlogslower":
                FillLogWithSpam(userInfo, 0.5f);
                return true;

            case "/spamlogslowest":
                FillLogWithSpam(userInfo, 1f);
                return true;

            case "/debug":
                {
                    bool showOptions = true;
                    Messenger<bool>.BroadcastToAllListeners(MsgKeys.ShowDebugOptions, ref showOptions);
                }
                return true;

            case "/center":
                if (playerShip != null)
                {
                    // Moves only the local transform to the world origin. Nothing here sends the
                    // change over the network.
                    playerShip.gameObject.transform.position = Vector3.zero;
                }
                return true;

            case "/cinvuln":
            case "/clientinvuln":
                if (playerShip != null)
                {
                    // This is a toggle built as read, flip, write. If no listener reports a value,
                    // Invulnerable stays false and the write sets it to true.
                    bool Invulnerable = false;
                    EnergyPool.Type energyType = EnergyPool.Type.HEALTH;
                    Messenger<EnergyPool.Type, bool>.Broadcast(playerShip, MsgKeys.GetInvulnerable, ref energyType, ref Invulnerable);
                    Invulnerable = (!Invulnerable);
                    Messenger<EnergyPool.Type, bool>.Broadcast(playerShip, MsgKeys.SetInvulnerable, ref energyType, ref Invulnerable);
                }
                return true;

            case "/cdeposit":
            case "/clientdeposit":
                if ((playerShip != null) && (split.Length > 1))
                {
                    // Requires an amount. Without one nothing changes, but the command is still
                    // consumed.
                    int Amount = int.Parse(split[1]);
                    Messenger<int>.Broadcast(playerShip, MsgKeys.AlterDepositedScrap, ref Amount);
                }
                return true;

            case "/ccargo":
            case "/clientcargo":
                if (playerShip != null)
                {
                    // With no argument the default amount is 10000.
                    int Amount = (split.Length <= 1) ? 10000 : int.Parse(split[1]);
                    Messenger<int>.Broadcast(playerShip, MsgKeys.AlterATOMs, ref Amount);
                }
                return true;

            case "/clevelallall":
            case "/clientlevelallall":
                {
                    ArrayList PlayerList = new ArrayList();
                    // The list is filled by whichever component answers GetPlayerList. Players
                    // with a live ship receive 15 GainLevel messages. The others receive 100000000
                    // through NetworkObject.GiveXpToInactivePlayer.
                    Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref PlayerList);

                    foreach (PlayerNode Node in PlayerList)
                    {
                        if ((Node.m_SpawnedObject != null) && (Node.m_SpawnedObject.m_ShipInstance != null))
                        {
                            for (int I = 0; I < 15; I++)
                            {
                                Messenger.Broadcast(Node.m_SpawnedObject.m_ShipInstance.gameObject, "GainLevel");
                            }
                        }
                        else
                        {
                            NetworkObject.GiveXpToInactivePlayer(Node, 100000000);
                        }
                    }
                }
                return true;

            case "/clevelall":
            case "/clientlevelall":
                {
                    if (playerShip != null)
                    {
                        for (int I = 0; I < 15; I++)
                        {
                            Messenger.Broadcast(playerShip, "GainLevel");
                        }
                    }
                }
                return true;

            case "/clevel":
            case "/clientlevel":
                if (playerShip != null)
                {
                    Messenger.Broadcast(playerShip, "GainLevel");
                }
                return true;

            case "/csuicide":
            case "/clientsuicide":
                if (playerShip != null)
                {
                    DoPlayerSuicide(playerShip);
                }
                return true;

            case "/ckt":
            case "/clientkt":
                if (playerNode != null)
                {
                    // Kills at most one bot on the caller's team; see DoTeammateSuicide.
                    DoTeammateSuicide(playerNode);
                }
                return true;
                
            case "/csuicidelevel":
            case "/clientsuicidelevel":
                if ((playerShip != null) && (playerNode != null))
                {
                    DoPlayerSuicide(playerShip);
                    // GiveDelayedAtom waits one second and then passes 2000 to
                    // GiveXpToInactivePlayer, so the grant lands after the suicide broadcast
                    // rather than in the same frame.
                    StartCoroutine(GiveDelayedAtom(playerNode, 1f, 2000));
                }
                return true;

            case "/ctowers":
            case "/clienttowers":
                DestroyAllTowers();
                return true;

            case "/cdrones":
            case "/clientdrones":
                DestroyAllDrones();
                return true;

            case "/cshields":
            case "/clientshields":
                DestroyAllShields(-1);
                return true;

            case "/cai":
            case "/clientai":
            case "/cbots":
            case "/clientbots":
                DestroyAllBots();
                return true;

            case "/cwinmatch":
            case "/clientwinmatch":
                if (playerNode != null)
                {
                    EndMatch(playerNode, true, userInfo);
                }
                return true;

            case "/cdelaywinmatch":
            case "/clientdelaywinmatch":
                if (playerNode != null)
                {
                    // Same as /cwinmatch, but the match ending starts 5 seconds later through
                    // DelayEndMatch.
                    StartCoroutine(DelayEndMatch(playerNode, true, userInfo, 5f));
                }
                return true;

            case "/closematch":
            case "/clientlosematch":
                if (playerNode != null)
                {
                    EndMatch(playerNode, false, userInfo);
                }
                return true;

            case "/cdelaylosematch":
            case "/clientdelaylosematch":
                if (playerNode != null)
                {
                    StartCoroutine(DelayEndMatch(playerNode, false, userInfo, 5f));
                }
                return true;

            case "/ccd":
            case "/ccooldown":
            case "/ccooldowns":
            case "/clientcooldown":
            case "/clientcooldowns":
                if (playerShip != null)
                {
                    ResetCooldowns(playerShip);
                }
                return true;

            case "/chealth":
            case "/clienthealth":
            case "/chp":
            case "/clienthp":
                if (playerShip != null)
                {
                    ResetEnergyPool(playerShip, EnergyPool.Type.HEALTH);
                }
                return true;

            case "/cmana":
            case "/clientmana":
                if (playerShip != null)
                {
                    ResetEnergyPool(playerShip, EnergyPool.Type.MANA);
                }
                return true;
                
            case "/cchaos":
            case "/clientchaos":
                if (playerNode != null)
                {
                    // True targets the caller's own team and false the opposing team. If a chaos
                    // titan already exists, it is destroyed instead; see ToggleChaosTitan.
                    ToggleChaosTitan(playerNode, true);
                }
                return true;

            case "/cchaosenemy":
            case "/clientchaosenemy":
                if (playerNode != null)
                {
                    ToggleChaosTitan(playerNode, false);
                }
                return true;

            case "/cnether":
            case "/cclientnether":
                if (playerNode != null)
                {
                    SpawnNetherTitan(playerNode, true);
                }
                return true;
                
            case "/cnetherenemy":
            case "/clientnetherenemy":
                if (playerNode != null)
                {
                    SpawnNetherTitan(playerNode, false);
                }
                return true;

            case "/ctogglerotation":
            case "/clienttogglerotation":
                // bChanged receives whatever the camera listener reports back. Nothing here reads
                // it.
                bool bIsRotated = false, bChanged = false;
                Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsCameraRotated, ref bIsRotated);
                bIsRotated = !bIsRotated;
                Messenger<bool, bool>.BroadcastToAllListeners(MsgKeys.SetCameraIsRotated, ref bIsRotated, ref bChanged);
                return true;

			case "/alert":
				// broadcast a test alert
				GameObject alertObj = new GameObject("testAlert");
				// Each use creates a new GameObject named testAlert with an Alert on it. The
				// player ship is written straight into the alert's victim field through the ref
				// argument.
				Alert AlertData = alertObj.AddComponent<Alert>();
			    AlertData.displayTextFriendly = "This is a test of the alert broadcast system!";
				Messenger<GameObject>.BroadcastToAllListeners("GetPlayerShip", ref AlertData.victim);
				Messenger<Alert>.BroadcastToAllListeners(MsgKeys.Alert, ref AlertData);
				return true;

            case "/minimap":
                ToggleMinimap();
                return true;

            case "/fow":
                ToggleFogOfWar();
                return true;

		    case "/mobile":
                ToggleMobileControls();
                return true;

            case "/cforge":
            case "/clientforge":
                // Without an argument -1 is passed to ForceSpawnForgeCollectable.
                DropForgeElement(split.Length <= 1 ? -1 : int.Parse(split[1]));
                return true;

            case "/hud":
                Messenger.BroadcastToAllListeners("ToggleUIRender");
                return true;

            case "/stagewin":
                EndAdventureStage();
                return true;

            // Unknown tokens return false, so OnChatInputEntered sends the text to the server as
            // ordinary chat.
            default:
                return false;
        }
    }

    /// <summary>
    /// Server-side command runner called from AddChatText. It acts only on text starting with "/"
    /// from a known sender. It returns true only for a recognised command from a permitted user.
    /// Every false result makes the text ordinary chat that is stored and relayed.
    /// </summary>
    bool CheckServerSlashCommand(string Str, PlayerNode Sender)
    {
        // Check for Slash Commands
        if ((Str != null) && (Str.Length > 0) && (Str[0] == '/') && (Sender != null))
        {
            QuavaVoAPIModels.UserRecord userInfo = null;
            // The record is looked up by the sender's account ID, not by the local user, because
            // the command comes from a remote client.
            Messenger<long, QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners
            (
                "DrameLor:GetSpecificUserInfo", ref Sender.Metrics.EndAccountID, ref userInfo
            );
            // Outside the editor, a missing record is logged and the text falls through as chat.
            if ((!UnityEngine.Application.isEditor) && (userInfo == null))
            {
                UnityEngine.Debug.Log("Could not fetch user info for Slash Command: " + Sender.Metrics.EndAccountID);
                return false;
            }

            string[] split = null;
            split = Str.Split(new char[] { ' ' });
            if (split.Length != 0)
            {
                // In the editor the first test is false, so userInfo, which may be null there, is
                // not dereferenced.
                if ((!UnityEngine.Application.isEditor) && (!userInfo.IsDeveloper))
                {
                    return false;
                }

                // Every attempt by a permitted user is logged before matching, including tokens
                // that turn out to be unknown.
                Utilities.LogDate("GM Command (" + Str + "):" + Sender.Metrics.EndAccountID);

                GameObject obj;
                bool Invulnerable;
                EnergyPool.Type energyType;

                switch (split[0].ToLower())
                {
                    case "/invuln":
                        if ((Sender.m_SpawnedObject != null) && (Sender.m_SpawnedObject.m_ShipInstance != null))
                        {
                            obj = Sender.m_SpawnedObject.m_ShipInstance.gameObject;
                            // Unlike the client toggle, this sets the value directly. "/invuln" or
                            // "/invuln x" turns invulnerability on, and "/invuln OFF" turns it
                            // off.
                            Invulnerable = (((split.Length > 1) && (split[1].ToLower() == "off")) ? false : true);
                            energyType = EnergyPool.Type.HEALTH;
                            Messenger<EnergyPool.Type, bool>.Broadcast(obj, MsgKeys.SetInvulnerable, ref energyType, ref Invulnerable);
                        }
                        return true;

                    case "/suicide":
                        if ((Sender.m_SpawnedObject != null) && (Sender.m_SpawnedObject.m_ShipInstance != null))
                        {
                            DoPlayerSuicide(Sender.m_SpawnedObject.m_ShipInstance.gameObject);
                        }
                        return true;

                    case "/suicidelevel":
                        if ((Sender.m_SpawnedObject != null) && (Sender.m_SpawnedObject.m_ShipInstance != null))
                        {
                            DoPlayerSuicide(Sender.m_SpawnedObject.m_ShipInstance.gameObject);
                            StartCoroutine(GiveDelayedAtom(Sender, 1f, 2000));
                        }
                        return true;

                    case "/kt":
                        // There is no spawn check here. DoTeammateSuicide only needs the sender's
                        // team.
                        DoTeammateSuicide(Sender);
                        return true;

                    case "/deposit":
                        if ((Sender.m_SpawnedObject != null) && (Sender.m_SpawnedObject.m_ShipInstance != null) && (split.Length > 1))
                        {
                            int Amount = int.Parse(split[1]);
                            Messenger<int>.Broadcast(Sender.m_SpawnedObject.m_ShipInstance.gameObject, MsgKeys.AlterDepositedScrap, ref Amount);
                        }
                        return true;

                    case "/cargo":
                        if ((Sender.m_SpawnedObject != null) && (Sender.m_SpawnedObject.m_ShipInstance != null))
                        {
                            int Amount = (split.Length <= 1) ? 10000 : int.Parse(split[1]);
                            Messenger<int>.Broadcast(Sender.m_SpawnedObject.m_ShipInstance.gameObject, MsgKeys.AlterATOMs, ref Amount);
                        }
                        return true;

                    case "/level":
                        if ((Sender.m_SpawnedObject != null) && (Sender.m_SpawnedObject.m_ShipInstance != null))
                        {
                            Messenger.Broadcast(Sender.m_SpawnedObject.m_ShipInstance.gameObject, "GainLevel");
                        }
                        return true;

                    case "/levelall":
                        if ((Sender.m_SpawnedObject != null) && (Sender.m_SpawnedObject.m_ShipInstance != null))
                        {
                            for (int I = 0; I < 15; I++)
                            {
                                Messenger.Broadcast(Sender.m_SpawnedObject.m_ShipInstance.gameObject, "GainLevel");
                            }
                        }
                        return true;

                    case "/levelallall":
                        {
                            ArrayList PlayerList = new ArrayList();
                            Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref PlayerList);

                            foreach (PlayerNode Node in PlayerList)
                            {
                                if ((Node.m_SpawnedObject != null) && (Node.m_SpawnedObject.m_ShipInstance != null))
                                {
                                    for (int I = 0; I < 15; I++)
                                    {
                                        Messenger.Broadcast(Node.m_SpawnedObject.m_ShipInstance.gameObject, "GainLevel");
                                    }
                                }
                                else
                                {
                                    NetworkObject.GiveXpToInactivePlayer(Node, 100000000);
                                }
                            }
                        }
                        return true;

                    case "/towers":
                        DestroyAllTowers();
                        return true;

                    case "/drones":
                        DestroyAllDrones();
                        return true;

                    case "/shields":
                        DestroyAllShields(-1);
                        return true;

                    case "/bots":
                    case "/ai":
                        DestroyAllBots();
                        return true;

                    case "/winmatch":
                        EndMatch(Sender, true, userInfo);
                        return true;

                    case "/delaywinmatch":
                        StartCoroutine(DelayEndMatch(Sender, true, userInfo, 5f));
                        return true;

                    case "/losematch":
                        EndMatch(Sender, false, userInfo);
                        return true;

                    case "/delaylosematch":
                        StartCoroutine(DelayEndMatch(Sender, false, userInfo, 5f));
                        return true;

                    case "/cd":
                    case "/cooldown":
                    case "/cooldowns":
                        if ((Sender.m_SpawnedObject != null) && (Sender.m_SpawnedObject.m_ShipInstance != null))
                        {
                            ResetCooldowns(Sender.m_SpawnedObject.m_ShipInstance.gameObject);
                        }
                        return true;

                    case "/health":
                    case "/hp":
                        if ((Sender.m_SpawnedObject != null) && (Sender.m_SpawnedObject.m_ShipInstance != null))
                        {
                            ResetEnergyPool(Sender.m_SpawnedObject.m_ShipInstance.gameObject, EnergyPool.Type.HEALTH);
                        }
                        return true;

                    case "/mana":
                        if ((Sender.m_SpawnedObject != null) && (Sender.m_SpawnedObject.m_ShipInstance != null))
                        {
                            ResetEnergyPool(Sender.m_SpawnedObject.m_ShipInstance.gameObject, EnergyPool.Type.MANA);
                        }
                        return true;

                    case "/chaos":
                        ToggleChaosTitan(Sender, true);
                        return true;

                    case "/chaosenemy":
                        ToggleChaosTitan(Sender, false);
                        return true;

                    case "/nether":
                        SpawnNetherTitan(Sender, true);
                        return true;

                    case "/netherenemy":
                        SpawnNetherTitan(Sender, false);
                        return true;

                    case "/who":
                        // The NetworkObject on this object sends the result back through chat. It
                        // is looked up each time rather than taken from m_NetworkObject.
                        GetComponent<NetworkObject>().SendPlayerListingOverChat();
                        return true;

                    case "/fps":
                        GetComponent<NetworkObject>().SendFPSOverChat();
                        return true;

                    case "/serverip":
                        GetComponent<NetworkObject>().SendIPAddressOverChat();
                        return true;

                    case "/matchend":
                        Utilities.LogDate("Client used /matchend (" + userInfo.Handle + ") so game is over!");
                        Messenger.BroadcastToAllListeners("RequestEndMatch");
                        UnityEngine.Debug.Log("end match request");
                        return true;

                    case "/serverobjects":
                        ChatManager.DebugObjects();
                        return true;

                    case "/forge":
                        ChatManager.DropForgeElement(split.Length <= 1 ? -1 : int.Parse(split[1]));
                        return true;

                    // An unknown token from a permitted user returns false and is relayed as chat,
                    // as described in the remark on CheckServerSlashCommand.
                    default:
                        return false;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Applies a health delta of -100000 with the ship as its own instigator. Team -1 and the
    /// "Suicide" label go to the AlterEnergy listener on that object.
    /// </summary>
    static void DoPlayerSuicide(GameObject SenderObj)
    {
        EnergyPool.AlterEnergyParams p = new EnergyPool.AlterEnergyParams();
        p.EnergyType = EnergyPool.Type.HEALTH;
        p.EnergyDelta = -100000f;
        p.Instigator = SenderObj;
        p.DamageDisplay = "Suicide";
        p.ProjectileRef = null;
        p.Team = -1;
        p.IsAOE = false;
        p.Destroyed = false;
        Messenger<EnergyPool.AlterEnergyParams>.Broadcast(SenderObj, "AlterEnergy", ref p);
    }

    /// <summary>
    /// Kills only the first bot found that is not the given node, shares its team and has a live
    /// ship. The break stops it at one.
    /// </summary>
    static void DoTeammateSuicide(PlayerNode node)
    {
        ArrayList PlayerList = new ArrayList();
        Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref PlayerList);
        foreach (PlayerNode n in PlayerList)
        {
            if ((n != node) && (n.Metrics.Team == node.Metrics.Team)
                && (n.m_SpawnedObject != null) && (n.m_SpawnedObject.m_ShipInstance != null)
                && (n.m_IsBot == true)
            )
            {
                ChatManager.DoPlayerSuicide(n.m_SpawnedObject.m_ShipInstance.gameObject);
                break;
            }
        }
    }

    static void DestroyAllTowers()
    {
        DestroyAllObjsOfType(KillTag.KillTagType.DotaTower);
    }

    /// <summary>
    /// Creeps whose subtype is ChaosTitan are excluded. The spawners that would recreate the other
    /// creeps are also removed, so drones do not come back.
    /// </summary>
    static void DestroyAllDrones()
    {
        DestroyAllObjsOfType(KillTag.KillTagType.DotaCreep, KillTag.KillTagSubType.ChaosTitan);
        DestroyAllSpawnersOfType(KillTag.KillTagType.DotaCreep, KillTag.KillTagSubType.ChaosTitan);
    }

    /// <summary>
    /// -1 destroys the shields of every team. Any other value limits the call to shields whose
    /// m_TeamID matches, as EndMatchCoroutine does for the losing team.
    /// </summary>
    static void DestroyAllShields(int SpecificTeam = -1)
    {
        CapitalShieldsPool[] Shields = FindObjectsOfType(typeof(CapitalShieldsPool)) as CapitalShieldsPool[];
        foreach (CapitalShieldsPool Shield in Shields)
        {
            if ((SpecificTeam == -1) || (SpecificTeam == Shield.m_TeamID))
            {
                Shield.DestroyShields();
            }
        }
    }

    /// <summary>
    /// Removes every spawned bot ship, marks each bot node to respawn at once, and then switches
    /// off AI spawning on every AIPlayerSpawner so the bots stay gone.
    /// </summary>
    static void DestroyAllBots()
    {
        // Bots are managed by the server so we need to RPC some of this:
        ArrayList PlayerList = new ArrayList();
        Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref PlayerList);
        if (PlayerList != null)
        {
            foreach (PlayerNode Node in PlayerList)
            {
                if (!Node.m_IsBot)
                {
                    continue;
                }

                // If the Player Node is spawned, Kill its Energy Pools
                if ((Node.m_SpawnedObject != null) && (Node.m_SpawnedObject.m_ShipInstance != null))
                {
                    GameObject obj = Node.m_SpawnedObject.m_ShipInstance.gameObject;
                    if (uLink.Network.isServerOrCellServer)
                    {
                        // On the server, peers are told to drop the ship from their energy
                        // tracking before the object is destroyed.
                        NetworkManager.RPC(obj.GetComponent<uLink.NetworkView>(), "RPCPlayerRemoveFromEnergy", RPCMode.Others);
                    }
                    // The node's reference is cleared before the destroy so the node never points
                    // at a destroyed ship.
                    Node.m_SpawnedObject = null;
                    DestroyObjectProperly(obj);
                }

                // Set up time in the Node so it will respawn right away
                Node.m_ReadyForRespawnTime = 0f;
            }
        }

        // Now disable bot spawning:
        AIPlayerSpawner[] Spawners = FindObjectsOfType(typeof(AIPlayerSpawner)) as AIPlayerSpawner[];
        foreach (AIPlayerSpawner Spawner in Spawners)
        {
            // False is the enabled value sent to SetAISpawningEnabled. The empty string is passed
            // through with the call.
            bool disableBotSpawning = false;
            string bWantsDevSettings = string.Empty;
            Messenger<bool, string>.Broadcast(Spawner.gameObject, "SetAISpawningEnabled", ref disableBotSpawning, ref bWantsDevSettings);
        }
    }

    /// <summary>
    /// Unset means nothing is excluded. For example, type DotaCreep with except ChaosTitan destroys
    /// every creep-tagged object whose subtype is anything other than ChaosTitan.
    /// </summary>
    static void DestroyAllObjsOfType(KillTag.KillTagType type, KillTag.KillTagSubType except = KillTag.KillTagSubType.Unset)
    {
        KillTag[] KillTags = FindObjectsOfType(typeof(KillTag)) as KillTag[];
        foreach (KillTag Gob in KillTags)
        {
            if ((Gob.m_KillTagType == type) && ((except == KillTag.KillTagSubType.Unset) || (Gob.m_KillTagSubType != except)))
            {
                DestroyObjectProperly(Gob.gameObject);
            }
        }
    }

    /// <summary>
    /// On the server, a networked object is destroyed through uLink.Network.Destroy so that peers
    /// remove it too. Otherwise only the local Unity object is destroyed.
    /// </summary>
    static void DestroyObjectProperly(GameObject obj)
    {
        if (uLink.Network.isServerOrCellServer && (obj.GetComponent<uLink.NetworkView>() != null))
        {
            uLink.Network.Destroy(obj);
        }
        else
        {
            UnityEngine.Object.DestroyObject(obj);
        }
    }

    /// <summary>
    /// A spawner is destroyed as a whole as soon as any one of its prefabs carries a matching
    /// KillTag. The break prevents a second destroy of the same spawner.
    /// </summary>
    static void DestroyAllSpawnersOfType(KillTag.KillTagType type, KillTag.KillTagSubType except = KillTag.KillTagSubType.Unset)
    {
        Spawner[] Spawners = FindObjectsOfType(typeof(Spawner)) as Spawner[];
        foreach (Spawner Gob in Spawners)
        {
            foreach(Spawnable SpawnnablePrefab in Gob.m_SpawnablePrefabs)
            {
                KillTag tag = SpawnnablePrefab.gameObject.GetComponent<KillTag>();
                if ((tag != null) && (tag.m_KillTagType == type) && ((except == KillTag.KillTagSubType.Unset) || (except != tag.m_KillTagSubType)))
                {
                    DestroyObjectProperly(Gob.gameObject);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Waits the given number of seconds and then starts the normal EndMatch path.
    /// </summary>
    IEnumerator DelayEndMatch(PlayerNode Player, bool Win, QuavaVoAPIModels.UserRecord userInfo, float delay)
    {
        yield return new WaitForSeconds(delay);
        EndMatch(Player, Win, userInfo);
    }

    /// <summary>
    /// Always goes through a coroutine, so the work starts a frame later even without an extra
    /// delay.
    /// </summary>
    void EndMatch(PlayerNode Player, bool Win, QuavaVoAPIModels.UserRecord userInfo)
    {
        StartCoroutine(EndMatchCoroutine(Player, Win, userInfo));
    }

    /// <summary>
    /// Assumes teams 0 and 1. For example, a team 1 player with Win false gives winning team 0 and
    /// losing team 1. A team 3 player with Win true gives winning team 3 and losing team 0.
    /// </summary>
    IEnumerator EndMatchCoroutine(PlayerNode Player, bool Win, QuavaVoAPIModels.UserRecord userInfo)
    {
        yield return null;

        int winningTeam = -1;
        int losingTeam = -1;

        int playerTeam = Player.Metrics.Team;
        if (!Win)
        {
            winningTeam = (playerTeam == 0) ? 1 : 0;
            losingTeam = playerTeam;
        }
        else
        {
            winningTeam = playerTeam;
            losingTeam = (playerTeam == 0) ? 1 : 0;
        }

        if (userInfo != null)
        {
            Utilities.LogDate("Client used /winmatch (" + userInfo.Handle + ") so game is over!");
        }

        // The losing team's shields are removed before the winning team's KillGameOver objects are
        // hit, so the damage below is not blocked by shields.
        ChatManager.DestroyAllShields(losingTeam);

        // Each KillGameOver whose m_WinningTeam equals the winning team has its health
        // invulnerability turned off and then takes 99999 damage. The instigator is the player's
        // ship when it exists, or the object itself.
        KillGameOver[] kgos = FindObjectsOfType(typeof(KillGameOver)) as KillGameOver[];
        foreach (KillGameOver kgo in kgos)
        {
            if (kgo.m_WinningTeam == winningTeam)
            {
                bool Invulnerable = false;
                EnergyPool.Type energyType = EnergyPool.Type.HEALTH;
                EnergyPool.AlterEnergyParams p = new EnergyPool.AlterEnergyParams
                {
                    EnergyType = energyType,
                    EnergyDelta = -99999f,
                    Instigator = ((Player.m_SpawnedObject != null) && (Player.m_SpawnedObject.m_ShipInstance != null)) ? Player.m_SpawnedObject.m_ShipInstance.gameObject : kgo.gameObject,
                    DamageDisplay = "Admin Command",
                    ProjectileRef = null,
                    Team = playerTeam,
                    IsAOE = false,
                    Destroyed = false
                };
                Messenger<EnergyPool.Type, bool>.Broadcast(kgo.gameObject, MsgKeys.SetInvulnerable, ref energyType, ref Invulnerable);
                Messenger<EnergyPool.AlterEnergyParams>.Broadcast(kgo.gameObject, "AlterEnergy", ref p);
            }
        }
    }

    void ResetCooldowns(GameObject playerShip)
    {
        bool reset = true;
        Messenger<bool>.Broadcast(playerShip, "ResetCooldowns", ref reset);
    }

    /// <summary>
    /// Refills a pool by applying the difference as a positive delta. For example, max 500 and
    /// current 120 give +380. If no listener answers, both stay 0 and the delta is 0.
    /// </summary>
    void ResetEnergyPool(GameObject obj, EnergyPool.Type type)
    {
        // Get the current health
        float curEnergy = 0f, maxEnergy = 0f;
        Messenger<EnergyPool.Type, float>.Broadcast(obj, "GetCurrentEnergy", ref type, ref curEnergy);
        Messenger<EnergyPool.Type, float>.Broadcast(obj, "GetMaxEnergy", ref type, ref maxEnergy);

        EnergyPool.AlterEnergyParams p = new EnergyPool.AlterEnergyParams();
        p.EnergyType = type;
        p.EnergyDelta = maxEnergy - curEnergy;
        p.Instigator = obj;
        p.DamageDisplay = "Admin Heal";
        p.ProjectileRef = null;
        p.Team = -1;
        p.IsAOE = false;
        p.Destroyed = false;
        Messenger<EnergyPool.AlterEnergyParams>.Broadcast(obj, "AlterEnergy", ref p);
    }

    /// <summary>
    /// Acts as a toggle. A Spawnable whose name contains both "chaos" and "titan", in any case, is
    /// destroyed and the method returns. Otherwise a 100000 PlayerDepositedScrap event is
    /// broadcast, credited to the first player found on the chosen team.
    /// </summary>
    void ToggleChaosTitan(PlayerNode Player, bool Ally)
    {
        Spawnable[] chaosTitans = FindObjectsOfType(typeof(Spawnable)) as Spawnable[];
        foreach(Spawnable chaosTitan in chaosTitans)
        {
            string lowerName = chaosTitan.name.ToLower();
            if (lowerName.Contains("chaos") && lowerName.Contains("titan"))
            {
                DestroyObjectProperly(chaosTitan.gameObject);
                return;
            }
        }

        // Ally keeps the player's team. Otherwise team 0 maps to 1, and any other team maps to 0.
        int team = Ally ? Player.Metrics.Team : ((Player.Metrics.Team != 0) ? 0 : 1);
        ArrayList PlayerList = new ArrayList();
        Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref PlayerList);
        foreach (PlayerNode p in PlayerList)
        {
            if (p.Metrics.Team == team)
            {
                PlayerNode p2 = p;
                int amount = 100000;
                Messenger<int, PlayerNode>.BroadcastToAllListeners("PlayerDepositedScrap", ref amount, ref p2);
                break;
            }
        }
    }

    void SpawnNetherTitan(PlayerNode Player, bool Ally)
    {
        // Same team choice as ToggleChaosTitan. The chosen team is sent by ref to the
        // ForceSpawnNetherDemon listener.
        int team = Ally ? Player.Metrics.Team : ((Player.Metrics.Team != 0) ? 0 : 1);
        Messenger<int>.BroadcastToAllListeners("ForceSpawnNetherDemon", ref team);
    }

    IEnumerator GiveDelayedAtom(PlayerNode node, float DelayTime, int Amount)
    {
        yield return new WaitForSeconds(DelayTime);
        NetworkObject.GiveXpToInactivePlayer(node, Amount);
    }

    public void addGameChatMessage(string str)
    {
        if (uLink.Network.connections.Length == 0)
        {
        }
    }

    /// <summary>
    /// For each uLink NetworkView it builds "objectName:viewID:x,y" from the observed component. A
    /// ":True" or ":False" local-client flag is appended when NetworkHints is present. The line is
    /// written to the Unity console with its index and shown in chat as a system notification.
    /// </summary>
    public static void DebugObjects()
    {
        UnityEngine.Object[] Views = FindObjectsOfType(typeof(uLink.NetworkView));
        for (int I = 0; I < Views.Length; I++)
        {
            uLink.NetworkView NetView = Views[I] as uLink.NetworkView;
            string Name = NetView.observed.gameObject.name + ":" + NetView.viewID + ":" + NetView.observed.transform.position.x + "," + NetView.observed.transform.position.y;
            NetworkHints Hints = NetView.observed.GetComponent<NetworkHints>();
            if (Hints != null)
            {
                Name = Name + ":" + Hints.GetIsLocalClient().ToString();
            }
            UnityEngine.Debug.Log(I.ToString() + ":" + Name);
            ChatManager.LogChatLine(string.Empty, Name, MessageType.NOTIFICATION_SYSTEM);
        }
    }

    /// <summary>
    /// Runs the spam as a coroutine so the delays between lines do not block the frame.
    /// </summary>
    public void FillLogWithSpam(QuavaVoAPIModels.UserRecord userRecord, float delayBetweenMessages)
    {
        StartCoroutine(FillLogWithSpamDelay(userRecord, delayBetweenMessages));
    }

    /// <summary>
    /// Posts 50 global chat entries under the record's handle and flags. Each text is picked at
    /// random, and Random.Range with int arguments excludes the upper bound, so every index stays
    /// inside the array.
    /// </summary>
    public IEnumerator FillLogWithSpamDelay(QuavaVoAPIModels.UserRecord userRecord, float delayBetweenMessages)
    {
        string[] spamStrings = new string[]
        {
            "ajlk adj",
            "y",
            "abcde fghi jklmnop qrs tuvwxyz.  Q",
            "ABC DE FGG HIJKLMNOPQRS",
            "TUVXYZ. ",
            "1234 5678910",
            "!@#$^%*&%( )(*&&^%$#@!",
            "<>..?/''\";:][}{\\|+_",
            "`~",
            "TastyCakes!  For all your tasty caking needs.  It is best tasting cake.  No cake Better than TastyCake!",
            "who?"
        };
        
        for (int i = 0; i < 50; ++i)
        {
            ChatManager.LogChatLine(new ChatEntry {
                Developer = userRecord.IsDeveloper,
                Admin = userRecord.IsAdmin,
                Name = userRecord.Handle,
                Text = spamStrings[UnityEngine.Random.Range(0, spamStrings.Length)],
                Type = MessageType.CHAT_GLOBAL
            });
            // With a delay of 0 the loop never yields, so all 50 lines are logged in one frame.
            if (delayBetweenMessages > 0f)
            {
                yield return new WaitForSeconds(delayBetweenMessages);
            }
        }
    }

    /// <summary>
    /// Toggles every camera whose culling mask includes the layer named "Minimap Icons". If that
    /// layer does not exist, NameToLayer returns -1, 1 &lt;&lt; -1 is the sign bit, and the masked
    /// value can never be above 0, so no camera changes.
    /// </summary>
    public static void ToggleMinimap()
    {
        int layer = LayerMask.NameToLayer("Minimap Icons");
        int mask = 1 << layer;

        Camera[] cameras = FindObjectsOfType(typeof(Camera)) as Camera[];
        foreach (Camera camera in cameras)
        {
            if ((camera.cullingMask & mask) > 0)
            {
                camera.enabled = !camera.enabled;
            }
        }
    }

    /// <summary>
    /// Uses the "Water" layer. Cameras that render it are toggled. Legacy ParticleEmitters on that
    /// layer have both emit and enabled flipped, so they stop emitting and stop rendering together.
    /// </summary>
    public static void ToggleFogOfWar()
    {
        int layer = LayerMask.NameToLayer("Water");
        int mask = 1 << layer;

        Camera[] cameras = FindObjectsOfType(typeof(Camera)) as Camera[];
        foreach (Camera camera in cameras)
        {
            if ((camera.cullingMask & mask) > 0)
            {
                camera.enabled = !camera.enabled;
            }
        }

        ParticleEmitter[] objects = FindObjectsOfType(typeof(ParticleEmitter)) as ParticleEmitter[];
        foreach (ParticleEmitter particleEmitter in objects)
        {
            if (particleEmitter.gameObject.layer == layer)
            {
                particleEmitter.emit = !particleEmitter.emit;
                particleEmitter.enabled = !particleEmitter.enabled;
            }
        }
    }

    /// <summary>
    /// Read, flip, write. If no listener reports the current state, the flag starts false and the
    /// write turns mobile controls on.
    /// </summary>
    public static void ToggleMobileControls()
    {
        bool bMobileControlsEnabled = false;
        Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetMobileControls, ref bMobileControlsEnabled);
        bMobileControlsEnabled = !bMobileControlsEnabled;
        Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetMobileControls, ref bMobileControlsEnabled);
    }

    public static void DropForgeElement(int elemID)
    {
        Messenger<int>.BroadcastToAllListeners("ForceSpawnForgeCollectable", ref elemID);
    }

    /// <summary>
    /// Only the first TutorialPopup with m_SendAdventureComplete set is triggered. If none exists,
    /// nothing happens.
    /// </summary>
    public static void EndAdventureStage()
    {
        TutorialPopup[] tuts = FindObjectsOfType(typeof(TutorialPopup)) as TutorialPopup[];
        for (int i=0; i<tuts.Length; i++)
        {
            if (tuts[i].m_SendAdventureComplete == true)
            {
                tuts[i].OnActivationEvent();
                break;
            }
        }
    }

    /// <summary>
    /// Numeric values are explicit. GLOBAL and TEAM are aliases with the values 0 and 1, so a
    /// switch that lists both CHAT_GLOBAL and GLOBAL will not compile as duplicate cases.
    /// </summary>
    public enum MessageType
    {
        CHAT_GLOBAL = 0,
        CHAT_TEAM = 1,
        CHAT_WHISPER = 2,
        NOTIFICATION_GENERAL = 3,
        NOTIFICATION_PLAYER_DEATH = 4,
        NOTIFICATION_SYSTEM = 5,
        NOTIFICATION_TEAM_REQUEST  = 6,
        NOTIFICATION_REWARD = 7,
        ANNOUNCEMENT_GM = 8,
        CHAT_NOTIFY = 9,
        CHAT_MATCHFOUND = 10,
        CHAT_GAMESTART = 11,
        CHAT_INVITERECEIVED = 12,
        CHAT_INVITERESPONSE = 13,
        GLOBAL = CHAT_GLOBAL,
        TEAM = CHAT_TEAM,
    };
};
