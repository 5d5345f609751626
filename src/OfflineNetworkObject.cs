/*
 * Runs an offline match locally through Messenger broadcasts. On Start, or once user info has
 * loaded, it asks for an offline match to start if the register policy allows it. It then answers
 * player-list and match-active queries, applies upgrades for the offline player, shares out team
 * bounties, and runs end-of-match achievements. When the reward response arrives, it reports the
 * result. m_DidRegisterForOfflineMatch ties the start request to the final report, and
 * m_MatchOverPlayer carries the local player from match over to that report.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OfflineNetworkObject : MonoBehaviour
{
    /************************************************************************/
    /* Controls whether we should start new matches or tutorial matches
     * offline
     */
    public enum RegisterOffline
    {
        /// <summary>
        /// ALWAYS falls to the default case of ShouldRegisterOfflineMatch and so always allows
        /// registration.
        /// </summary>
        ALWAYS,
        NEVER,
        NOT_IF_TUTORIAL,
        ONLY_TUTORIAL_FIRST_TIME
    };
    public RegisterOffline m_RegisterOfflineMatch = RegisterOffline.NOT_IF_TUTORIAL;

    /************************************************************************/
    /* Private Members
     */
    protected bool m_DidRegisterForOfflineMatch = false;
    // The local player's node at the match's end: the game over then wipes the spawners, its LivesSpawner among them.
    protected PlayerNode m_MatchOverPlayer = null;

    /************************************************************************/
    /* Methods
     */
    public void Awake()
    {
        // These uLink settings are static, so they apply to all uLink use in the process, not just
        // this object.
        uLink.NetworkTime.timeMeasurementFunction = uLink.NetworkTimeMeasurementFunction.DeltaTime;
        uLink.NetworkLog.minLevel = uLink.NetworkLogLevel.Off;
        uLink.NetworkLog.SetLevel(uLink.NetworkLogFlags.All, NetworkObject.sm_NetworkLogLevel);
    }

    public void OnEnable()
    {
        // Every listener added here is removed in OnDisable with the same signature and key; a
        // handler added to one list must be added to the other as well.
        Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo);
        Messenger<int>.AddListener(gameObject, "SendLoadoutUpgraded", OnLoadoutUpgraded);
        Messenger.AddListener(gameObject, "SendShipUpgraded", OnShipUpgraded);
        Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, List<AggroList.DamagerInfo>>.AddListener(gameObject, "PlayerDestroyedEvent", OnPlayerDestroyedEvent);
        Messenger<BountyOnDeath.BountyParams>.AddListener(gameObject, MsgKeys.RewardTeamBounty, OnRewardTeamBounty);
        Messenger.AddListener(gameObject, "MatchOver", OnMatchOver);
        Messenger<bool>.AddListener(gameObject, "IsOfflineMatchActive", OnIsOfflineMatchActive);
        Messenger<ArrayList>.AddListener(gameObject, "GetPlayerList", OnGetPlayerList);
        Messenger<int, float>.AddListener(gameObject, MsgKeys.SendMatchRewardResponse, OnSendMatchRewardResponse);
    }

    public void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo);
        Messenger<int>.RemoveListener(gameObject, "SendLoadoutUpgraded", OnLoadoutUpgraded);
        Messenger.RemoveListener(gameObject, "SendShipUpgraded", OnShipUpgraded);
        Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, List<AggroList.DamagerInfo>>.RemoveListener(gameObject, "PlayerDestroyedEvent", OnPlayerDestroyedEvent);
        Messenger<BountyOnDeath.BountyParams>.RemoveListener(gameObject, MsgKeys.RewardTeamBounty, OnRewardTeamBounty);
        Messenger.RemoveListener(gameObject, "MatchOver", OnMatchOver);
        Messenger<bool>.RemoveListener(gameObject, "IsOfflineMatchActive", OnIsOfflineMatchActive);
        Messenger<ArrayList>.RemoveListener(gameObject, "GetPlayerList", OnGetPlayerList);
        Messenger<int, float>.RemoveListener(gameObject, MsgKeys.SendMatchRewardResponse, OnSendMatchRewardResponse);
    }

    // On Start, see if we were loaded with an account active
    // If we were, then start an offline match
    protected void Start()
    {
        bool isActive = false;
        // Starts as false and stays false unless some listener reports a loaded user; in that case
        // the LoadUserInfoComplete handler can still start the match later.
        Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref isActive);
        if (isActive &&
            ShouldRegisterOfflineMatch())
        {
            Messenger.BroadcastToAllListeners("DrameLor:RequestOfflineMatchStart");
            m_DidRegisterForOfflineMatch = true;
        }
    }

    /// <summary>
    /// Starts from true, so ALWAYS and any unlisted value allow registration. With
    /// ONLY_TUTORIAL_FIRST_TIME, holding either the tutorial-complete option or the Proven
    /// achievement returns false.
    /// </summary>
    protected bool ShouldRegisterOfflineMatch()
    {
        bool retVal = true;

        switch (m_RegisterOfflineMatch)
        {
            case RegisterOffline.ONLY_TUTORIAL_FIRST_TIME:
                // This isn't the first time we've played the tutorial
                if (EndGamesAPIUtilities.GetHasOption((int)Constants.Options.BasicTutorialComplete) ||
                    EndGamesAPIUtilities.GetHasOption((int)Constants.Achievements.Proven))
                {
                    retVal = false;
                }
                break;

            case RegisterOffline.NOT_IF_TUTORIAL:
                // Allows registration only while no tutorial is active.
                retVal = !TutorialManager.IsTutorialActive();
                break;

            case RegisterOffline.NEVER:
                retVal = false;
                break;

            default:
                break;
        }

        return retVal;
    }

    // If a user can only start an offline match at certain times
    // this function gets hit as soon as we upgrade from initial to loaded
    // so we can start the offline match now that we're loaded
    protected void OnLoadUserInfo()
    {
        if (ShouldRegisterOfflineMatch())
        {
            Messenger.BroadcastToAllListeners("DrameLor:RequestOfflineMatchStart");
            m_DidRegisterForOfflineMatch = true;
        }
    }

    /// <summary>
    /// The offline player must exist and hold at least one upgrade point. With no ship spawned,
    /// this method spends the point itself, updates the metrics, and pushes the change out through
    /// local messages, while aiPos stays at zero. With a ship, the Hardpoints component decides
    /// whether to proceed and nothing is deducted here; if the ship has no Hardpoints, nothing
    /// happens.
    /// </summary>
    protected void OnLoadoutUpgraded(ref int Loadout)
    {
        PlayerNode other = null;
        Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref other);
        
        if (other == null)
        {
            return;
        }

        if (other.Metrics.UpgradePoints <= 0)
        {
            return;
        }

        Vector3 aiPos = Vector3.zero;
        bool proceed = false;
        bool sendLocalMessages = false;

        if (other.m_SpawnedObject == null ||
            null == other.m_SpawnedObject.m_ShipInstance)

        {
            proceed = true;
            sendLocalMessages = true;
            other.Metrics.UpgradePoints -= 1;
        }
        else
        {
            aiPos = other.m_SpawnedObject.m_ShipInstance.gameObject.transform.position;
            Hardpoints hp = other.m_SpawnedObject.m_ShipInstance.GetComponent<Hardpoints>();
            if (null != hp)
            {
                if (hp.UpgradeLoadout(Loadout, true))
                {
                    proceed = true;
                }
            }
        }

        if (proceed)
        {
            // Only need automatic upgrades as we're adding loadout successes
            other.Metrics.UpgradeLoadout(Loadout, aiPos);

            if (sendLocalMessages)
            {
                // Key point: We've spent our upgrade on loadout, and we don't have a ship
                // sitting around for AI: This means we need to apply it to current variables
                NetworkObject.SendLocalLoadoutUpgradeMessages(other);
            }
        }
    }

    /// <summary>
    /// Mirrors OnLoadoutUpgraded with the branches swapped: a spawned ship with Hardpoints decides
    /// through UpgradeShipUpgradePackage, and otherwise one point is spent here and local messages
    /// are sent.
    /// </summary>
    protected void OnShipUpgraded()
    {
        PlayerNode other = null;
        Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref other);

        if (other == null)
        {
            return;
        }

        if (other.Metrics.UpgradePoints <= 0)
        {
            return;
        }

        Vector3 aiPos = Vector3.zero;
        bool proceed = false;
        bool sendLocalMessages = false;

        if (other.m_SpawnedObject != null &&
            null != other.m_SpawnedObject.m_ShipInstance)
        {
            aiPos = other.m_SpawnedObject.m_ShipInstance.gameObject.transform.position;
            Hardpoints hp = other.m_SpawnedObject.m_ShipInstance.GetComponent<Hardpoints>();
            if (null != hp)
            {
                proceed = hp.UpgradeShipUpgradePackage(true);
            }
        }
        else
        {
            other.Metrics.UpgradePoints -= 1;
            proceed = true;
            sendLocalMessages = true;
        }

        // Passes the fixed value 10 where the loadout handler passes the received loadout.
        if (proceed)
        {
            // Only perform automatic upgrades as we didn't add through the hardpoints
            other.Metrics.UpgradeLoadout(10, aiPos);

            if (sendLocalMessages)
            {
                // Key point: We've spent our upgrade on ship, and we don't have a ship
                // sitting around for AI: This means we need to apply it to current variables
                NetworkObject.SendLocalLoadoutUpgradeMessages(other);
            }
        }
    }

    protected void OnPlayerDestroyedEvent(ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Destroyed, ref PlayerNode DestroyedPlayerNode, ref string DamageDisplay, ref List<AggroList.DamagerInfo> assists)
    {
        // Shared destruction handling runs first, before this node's spawned object is cleared
        // below.
        NetworkObject.HandlePlayerDestroyedEvent(Instigator, InstigatorPlayerNode, Destroyed, DestroyedPlayerNode, DamageDisplay, assists);

        if (DestroyedPlayerNode != null)
        {
            // Clearing a non-local node's spawned object makes IsPlayerAlive report it as dead.
            // The local player keeps its object and instead gets the dead-input broadcast with its
            // team.
            if (!DestroyedPlayerNode.m_IsMe)
            {
                DestroyedPlayerNode.m_SpawnedObject = null;
            }
            else
            {
                Messenger<int>.BroadcastToAllListeners("StartDeadInput", ref DestroyedPlayerNode.Metrics.Team);
            }
        }
    }


    /************************************************************************/
    /* Bounties
     */
    protected void OnRewardTeamBounty(ref BountyOnDeath.BountyParams p)
    {
        // Unpacks the message struct into the parameters of the worker method.
        RewardTeamBounty_Actual(p.DestroyedObject, p.BountyAmount, p.BountyRadius, p.ReceivingTeam, p.DestroyingPlayer, p.DestroyingPlayerNode, p.DestroyingAssists);
    }

    /// <summary>
    /// The killer receives the full amount. Other live teammates on the receiving team share a
    /// reduced amount if they are within BountyRadius of the destroyed object or have assisted. A
    /// negative radius gives every teammate the full amount instead.
    /// </summary>
    private void RewardTeamBounty_Actual(GameObject DestroyedObject, int BountyAmount, float BountyRadius, int ReceivingTeam, GameObject DestroyingPlayer, PlayerNode DestroyingPlayerNode, List<AggroList.DamagerInfo> DestroyingAssists)
    {
        if (null == DestroyedObject)
        {
            Debug.LogError("Had Invalid (null) Object In OnRewardTeamBounty");
            return;
        }

        // Ensure that the killer is the person that gets the big prize.
        // This is because _someone_ looks out and collects the assists
        if (DestroyingPlayerNode == null && DestroyingAssists != null)
        {
            // With no killer given, the assist with the latest LastHitTime that has a player node
            // becomes the killer; on equal times the earlier entry is kept.
            AggroList.DamagerInfo lastDamager = null;
            foreach (AggroList.DamagerInfo info in DestroyingAssists)
            {
                if (info.DamagerPlayer != null &&
                    (lastDamager == null || info.LastHitTime > lastDamager.LastHitTime))
                {
                    lastDamager = info;
                }
            }

            if (lastDamager != null)
            {
                DestroyingPlayer = lastDamager.Damager;
                DestroyingPlayerNode = lastDamager.DamagerPlayer;
            }
        }

        // Assisting players other than the killer; these share the bounty even when outside the
        // radius.
        HashSet<PlayerNode> killAssistsSet = new HashSet<PlayerNode>();
        if (DestroyingAssists != null)
        {
            foreach (AggroList.DamagerInfo info in DestroyingAssists)
            {
                if (info.DamagerPlayer != null && DestroyingPlayerNode != info.DamagerPlayer)
                {
                    killAssistsSet.Add(info.DamagerPlayer);
                }
            }
        }

        List<PlayerNode> primaryReceivers = new List<PlayerNode>();
        List<PlayerNode> secondaryReceivers = new List<PlayerNode>();

        ArrayList players = new ArrayList();
        // This object answers GetPlayerList itself (see OnGetPlayerList), so the list holds the
        // offline player followed by the offline AI.
        Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref players);

        foreach (PlayerNode pn in players)
        {
            if (pn.Metrics.Team != ReceivingTeam)
                continue;

            // If the killer is not on ReceivingTeam, no one on that team matches here and only the
            // other branches apply.
            if (DestroyingPlayerNode == pn)
            {
                primaryReceivers.Add(pn);
            }
            else if (BountyRadius < 0f)
            {
                primaryReceivers.Add(pn);
            }
            else
            {
                bool IsSecondaryReceiver = true;

                // Dead teammates never share, even if they assisted; the killer is handled above
                // and is paid even when dead.
                if (false == IsPlayerAlive(pn))
                {
                    IsSecondaryReceiver = false;
                }
                else
                {
                    float dist = Vector3.Distance(DestroyedObject.transform.position, pn.m_SpawnedObject.m_ShipInstance.transform.position);
                    // A distance exactly equal to BountyRadius still counts as inside.
                    if (dist > BountyRadius)
                    {
                        if (killAssistsSet.Contains(pn))
                        {
                            // Do nothing: Assists get it regardless
                        }
                        else
                        {
                            IsSecondaryReceiver = false;
                        }
                    }
                }
                
                if (IsSecondaryReceiver)
                {
                    secondaryReceivers.Add(pn);
                }
            }
        }

        // Dole out the primary receivers
        foreach (PlayerNode pn in primaryReceivers)
        {
            AwardPlayerBounty(pn, BountyAmount);
        }

        // Split up the secondary receivers
        foreach (PlayerNode pn in secondaryReceivers)
        {
            // Integer division: a bounty of 100 with 3 sharers gives 100 / 6 = 16 each, 48 in all.
            // The list is non-empty inside this loop, so the divisor is never zero.
            AwardPlayerBounty(pn, BountyAmount / (secondaryReceivers.Count * 2));
        }
    }

    private bool IsPlayerAlive(PlayerNode player)
    {
        // Alive means the node has a spawned object that still holds a ship instance.
        return null != player.m_SpawnedObject &&
               null != player.m_SpawnedObject.m_ShipInstance;
    }

    private void AwardPlayerBounty(PlayerNode player, int amount)
    {
        // Live players get the amount as scrap sent to their ship; others receive it through
        // NetworkObject as XP.
        if (IsPlayerAlive(player))
        {
            Messenger<int>.Broadcast(player.m_SpawnedObject.m_ShipInstance.gameObject, MsgKeys.AlterDepositedScrap, ref amount);
        }
        else
        {
            NetworkObject.GiveXpToInactivePlayer(player, amount);
        }
    }

    /************************************************************************/
    /* Match
     */
    private void OnMatchOver()
    {
        // Stays at -1 if no listener names a winner.
        int winningTeam = -1;
        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetWinningTeam, ref winningTeam);

        ArrayList players = new ArrayList();

        PlayerNode offlinePlayer = null;
        Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref offlinePlayer);
        m_MatchOverPlayer = offlinePlayer;
        if (offlinePlayer != null)
        {
            players.Add(offlinePlayer);
        }

        Messenger<ArrayList>.BroadcastToAllListeners("GetOfflineAI", ref players);

        // Clone the array
        int count = 0;
        // Iterating a copy keeps this loop valid if a callee changes the ArrayList, whose
        // enumerator would otherwise throw.
        PlayerNode[] clonedPlayers = new PlayerNode[players.Count];
        foreach (PlayerNode pn in players)
        {
            clonedPlayers[count++] = pn;
        }

        foreach (PlayerNode pn in clonedPlayers)
        {
            // Nodes without an achievement listener are logged by handle and skipped, while the
            // rest still process.
            if (null == pn.Achievements.Listener)
            {
                Debug.LogError("Had NULL Achievement Listener: " + pn.Metrics.Handle);
                continue;
            }

            pn.Metrics.DoMatchEndAchievements(winningTeam, pn.Achievements.Listener, players, false, false);
        }
    }

    private void SendOfflineMatchFinish(int rewardResponse, float elapsedTime)
    {
        // Nothing is reported unless this object sent the start request.
        if (!m_DidRegisterForOfflineMatch)
            return;

        int winningTeam = -1;
        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetWinningTeam, ref winningTeam);

        // Seeded with the node saved at match over, so that node is reported if no listener
        // supplies another.
        PlayerNode playerNode = m_MatchOverPlayer;
        Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref playerNode);

        if (playerNode != null)
        {
            bool didWin = false;

            // A winning team of -1 never matches a team, so the result is a loss.
            if (playerNode.Metrics.Team == winningTeam)
            {
                didWin = true;
            }

            Messenger<bool, int, int, float, int, int>.BroadcastToAllListeners(  "DrameLor:RequestOfflineMatchFinish",
                                                                                 ref didWin, 
                                                                                 ref playerNode.Metrics.Score,
                                                                                 ref rewardResponse,
                                                                                 ref elapsedTime,
                                                                                 ref playerNode.Metrics.ShipOptionID,
                                                                                 ref playerNode.Metrics.WeaponOptionID);
        }
    }

    private void OnIsOfflineMatchActive(ref bool isActive)
    {
        // Reports true only if this object requested the offline match.
        isActive = m_DidRegisterForOfflineMatch;
    }

    private void OnGetPlayerList(ref ArrayList List)
    {
        // Replaces the caller's list, so anything already in it is dropped; the offline player
        // comes first, then GetOfflineAI listeners append the AI.
        List = new ArrayList();

        PlayerNode offlinePlayer = null;
        Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref offlinePlayer);
        if (offlinePlayer != null)
        {
            List.Add(offlinePlayer);
        }

        Messenger<ArrayList>.BroadcastToAllListeners("GetOfflineAI", ref List);
    }

    private void OnSendMatchRewardResponse(ref int response, ref float elapsedTime)
    {
        // The reward response is what triggers the finish report, using the reward and elapsed
        // time it carries.
        SendOfflineMatchFinish(response, elapsedTime);
    }
}
