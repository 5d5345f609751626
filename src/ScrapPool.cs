/*
 * Holds a player's scrap in two stores: cargo capped at a capacity, and a depot deposit that
 * raises the player's level when it reaches the depot capacity for the current level. Messenger
 * messages on this object feed changes in. AlterATOMs and AlterDepositedScrap apply them and
 * broadcast ScrapAltered or DepositedScrapAltered, and the deposit path also checks for level-ups.
 * While the player is inside a matching depot, a repeating DepositScrap moves a share of cargo
 * into the deposit. Level-ups and depot deposits run only when this instance is not a connected
 * client; connected clients take values from SubSerializeNetworkView or RPCUpdateScrap and
 * rebroadcast them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScrapPool : uLink.MonoBehaviour
{
    // Exposed (NetworkView)
    public int m_Capacity = 1000;
    public int m_LevelThreshold = 1000; // Depot Capacity
    /// <summary>
    /// Each level's depot capacity is the previous one times this, rounded; see
    /// CalculateDepotCapacity.
    /// </summary>
    public float m_LevelThresholdMultiplier = 2.0f;
    public float m_DepositPercentagePerTick = 0.2f;     // 1f = 100% of Cargo is deposited every tick, 0.5f is 50%
    /// <summary>
    /// Seconds between deposits while inside a depot; also the minimum gap between deposits across
    /// exits and re-entries.
    /// </summary>
    public float m_DepositTick = 1.0f;
    public int m_Deposited = 0;
    /// <summary>
    /// Added to the deposit every m_ScrapUpdateRate seconds by AutoUpdateScrap, which is started
    /// only in Capture mode.
    /// </summary>
    public int m_ScrapPerTick = 25;
    public float m_ScrapUpdateRate = 1.0f;              // sec

    // Protected
    protected int m_DepotCapacity;

    /// <summary>
    /// Time of the last DepositScrap call, so entering a depot again waits out the rest of the
    /// current tick.
    /// </summary>
    protected float m_LastDepositTime;
    protected int m_CurrentScrapInCargo = 0;

    protected int m_CurrentLevel;
    /// <summary>
    /// Taken from Stats in Awake; zero or less means no level cap.
    /// </summary>
    protected int m_MaxLevel;

    //  Network send message throttling
    private int m_LastSentOwnerCurrent;
    /// <summary>
    /// Values last sent by UpdateScrap's RPC, so unchanged values are not sent again.
    /// </summary>
    private int m_LastSentOwnerDeposit;

    /// <summary>
    /// Stays false until SetDoNetworkUpdates is called; until then UpdateScrap sends nothing.
    /// </summary>
    private bool m_DoNetworkUpdates = false;
    /// <summary>
    /// Values last written by SubSerializeNetworkView, used to skip unforced writes when nothing
    /// changed.
    /// </summary>
    private int m_LastSerializedCurrent = 0;
    private int m_LastSerializedDeposit = 0;
    
    private PlayerNode m_PlayerStats = null;
    /// <summary>
    /// Cargo recorded when this object's own energy pool is depleted; read through
    /// GetScrapInCargoAtDeath.
    /// </summary>
    private int m_ScrapInCargoAtDeath = 0;

    /// <summary>
    /// Summed AddATOMGain bonuses; a positive cargo gain is multiplied by one plus this.
    /// </summary>
    private float m_CurrentATOMGainAmountAdd = 0.0f;
    /// <summary>
    /// Summed, rounded AddCargoSize amounts, added on top of m_Capacity by GetCapacity.
    /// </summary>
    private int m_CurrentCapacityAdd = 0;

    /// <summary>
    /// Time accumulated by AutoUpdateScrap since its last deposit.
    /// </summary>
    private float m_TimeSinceLastScrapUpdate = 0.0f;

    public void Awake()
    {        
        m_CurrentScrapInCargo = 0;

        m_Capacity = Mathf.Max(m_Capacity, 0);
        
        // Threshold and multiplier of at least 1 keep every capacity from CalculateDepotCapacity
        // at 1 or more, which lets the level-up loop finish.
        m_LevelThreshold = Mathf.Max(m_LevelThreshold, 1);
        m_LevelThresholdMultiplier = Mathf.Max(m_LevelThresholdMultiplier, 1);
        m_DepotCapacity = m_LevelThreshold;

        // Without a Stats component m_MaxLevel stays 0, which AlterDepositedScrap treats as no
        // cap.
        Stats playerStats = this.GetComponent<Stats>();

		if(null != playerStats)
        {        
            m_MaxLevel = playerStats.m_MaxLevel;
        }
    }

    public IEnumerator Start()
    {
        // Waits one frame, then runs the level check and broadcasts both values once.
        yield return null;
     // Handle any initial overage from better stats
        CheckForAndHandleLevelUp();

        SendScrapAlteredNotification();
        SendDepositedScrapAlteredNotification();

		StartCoroutine(UpdateScrap());

        // GameMode listeners write the mode into currentGameType; if none answers, it stays All
        // and AutoUpdateScrap is not started.
        GameMode.GameModeEnum currentGameType = GameMode.GameModeEnum.All;
        Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetGameMode", ref currentGameType);
        if(currentGameType == GameMode.GameModeEnum.Capture)
        {
            StartCoroutine(AutoUpdateScrap());
        }

    }

    public void OnEnable()
    {
        // message
        Messenger<int>.AddListener(gameObject, MsgKeys.AlterATOMs, OnAlterATOMs);

        // message
        Messenger<int>.AddListener(gameObject, MsgKeys.AlterDepositedScrap, OnAlterDepositedScrap);

        // message
        Messenger<int>.AddListener(gameObject, "SetDepositedScrap", OnSetDepositedScrap);

        // message
        Messenger<Depot.DepotDefinition, int, int>.AddListener(gameObject, "DepotEntered", OnDepotEntered);

        // message
        Messenger<Depot.DepotDefinition, int, int>.AddListener(gameObject, "DepotExited", OnDepotExited);

        // message
        Messenger.AddListener(gameObject, "GainLevel", OnGainLevel);

        // message
        Messenger<PlayerNode>.AddListener(gameObject, "SetPlayerNode", OnSetPlayerNode);

        // message
        Messenger<PlayerNode>.AddListener(gameObject, "RestoreStats", OnRestoreStats);

        // message
        Messenger<int>.AddListener(gameObject, "LevelAltered", OnLevelAltered);

        // message
        Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(gameObject, MsgKeys.PreEnergyPoolDepleted, OnPreEnergyPoolDepleted);

        // message
        Messenger<float>.AddListener(gameObject, "AddATOMGain", OnAddATOMGain);

        // message
        Messenger<float>.AddListener(gameObject, "AddCargoSize", OnAddCargoSize);

        // message
        Messenger<float>.AddListener(gameObject, "GetScrapPercent", OnGetScrapPercent);

        // message
        Messenger<int, int>.AddListener(gameObject, "GetDepositedScrap", OnGetDepositedScrap);
    }

    public void OnDisable()
    {
        // message
        Messenger<int>.RemoveListener(gameObject, MsgKeys.AlterATOMs, OnAlterATOMs);

        // message
        Messenger<int>.RemoveListener(gameObject, MsgKeys.AlterDepositedScrap, OnAlterDepositedScrap);

        // message
        Messenger<int>.RemoveListener(gameObject, "SetDepositedScrap", OnSetDepositedScrap);

        // message
        Messenger<Depot.DepotDefinition, int, int>.RemoveListener(gameObject, "DepotEntered", OnDepotEntered);

        // message
        Messenger<Depot.DepotDefinition, int, int>.RemoveListener(gameObject, "DepotExited", OnDepotExited);

        // message
        Messenger.RemoveListener(gameObject, "GainLevel", OnGainLevel);

        // message
        Messenger<PlayerNode>.RemoveListener(gameObject, "SetPlayerNode", OnSetPlayerNode);

        // message
        Messenger<PlayerNode>.RemoveListener(gameObject, "RestoreStats", OnRestoreStats);

        // message
        Messenger<int>.RemoveListener(gameObject, "LevelAltered", OnLevelAltered);

        // message
        Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(gameObject, MsgKeys.PreEnergyPoolDepleted, OnPreEnergyPoolDepleted);

        // message
        Messenger<float>.RemoveListener(gameObject, "AddATOMGain", OnAddATOMGain);

        // message
        Messenger<float>.RemoveListener(gameObject, "AddCargoSize", OnAddCargoSize);

        // message
        Messenger<float>.RemoveListener(gameObject, "GetScrapPercent", OnGetScrapPercent);

        // message
        Messenger<int, int>.RemoveListener(gameObject, "GetDepositedScrap", OnGetDepositedScrap);
    }

    private void OnGetScrapPercent(ref float percent)
    {
        // Fraction of cargo used against the full capacity including bonuses; 250 of 1000 gives
        // 0.25.
        percent = (float)m_CurrentScrapInCargo / (float)GetCapacity();
    }

    private void OnGetDepositedScrap(ref int current, ref int capacity)
    {
        current = m_Deposited;
        capacity = m_DepotCapacity;
    }
    
    private IEnumerator UpdateScrap()
    {
        while(true)
        {
            // Sends only on a server or cell server with a network view, and only after
            // SetDoNetworkUpdates.
            if((true == m_DoNetworkUpdates) &&  true == uLink.Network.isServerOrCellServer && null != this.networkView)
            {
 
                if((m_CurrentScrapInCargo != m_LastSentOwnerCurrent) || (m_Deposited != m_LastSentOwnerDeposit))
                {
                    m_LastSentOwnerCurrent = m_CurrentScrapInCargo;
                    m_LastSentOwnerDeposit = m_Deposited;

                    NetworkHints networkHints = GetComponent<NetworkHints>();
                    uLink.NetworkPlayer serverPlayer;
                    // The RPC goes only to the player NetworkHints names. Without one, the values
                    // are still recorded as sent and are not tried again until they change.
                    if(null != networkHints && networkHints.TryGetNetworkPlayer(out serverPlayer))
                    {
                        NetworkManager.RPC(networkView, "RPCUpdateScrap", serverPlayer, m_CurrentScrapInCargo, m_Deposited);
                    }

                }

            }

            // This gives at most five checks a second.
            yield return new WaitForSeconds(0.2f); // don't spam
        }
    }    
    
    
    
    /// <summary>
	/// Automated ScrapPool Update
	/// </summary>
    private IEnumerator AutoUpdateScrap()
    {

        while (true)
        {
            m_TimeSinceLastScrapUpdate += Time.deltaTime;
            if (m_TimeSinceLastScrapUpdate > m_ScrapUpdateRate)
            {
                // Resetting to zero drops any overshoot: with 0.3 s frames and a 1 s rate, the sum
                // passes 1.0 at 1.2 s, so deposits come every 1.2 s.
                m_TimeSinceLastScrapUpdate = 0.0f;
                AlterDepositedScrap(m_ScrapPerTick);
            }
            yield return null;
        }
    }

    private void SetLevelDepot(int Level)
    {
        m_CurrentLevel = Level;
        m_DepotCapacity = this.CalculateDepotCapacity(Level);
    }

    public int CalculateDepotCapacity(int Level)
    {
        return CalculateDepotCapacity(Level, m_LevelThreshold, m_LevelThresholdMultiplier);
    }

    public static int CalculateDepotCapacity(int Level, int LevelThreshold, float LevelThresholdMultiplier)
    {
        int depotCapacity = LevelThreshold;
        // Level 1 or below returns LevelThreshold, and each further level multiplies and rounds. A
        // threshold of 1000 with multiplier 2 gives 1000, 2000 and 4000 for levels 1 to 3.
        for(int index = 1; index < Level; ++index)
        {
            depotCapacity = Mathf.RoundToInt(LevelThresholdMultiplier * depotCapacity);
        }
        return depotCapacity;
    }

    public void OnSetPlayerNode(ref PlayerNode PlayerStats)
    {
        m_PlayerStats = PlayerStats;
    }

    public void OnRestoreStats(ref PlayerNode PlayerStats)
    {
        // Restores level and deposit from the saved player metrics, then handles a deposit already
        // at or over the restored capacity.
        SetLevelDepot(PlayerStats.Metrics.Level);

        m_Deposited = PlayerStats.Metrics.Totals.AtomAtDepot;

        SendDepositedScrapAlteredNotification();

        CheckForAndHandleLevelUp();
    }

    public void OnLevelAltered(ref int Level)
    {
        SetLevelDepot(Level);

        // At or above the cap the deposit is emptied, and AlterDepositedScrap then ignores further
        // deposits.
        if(m_MaxLevel > 0 && m_CurrentLevel >= m_MaxLevel)
        {            
            if(m_Deposited > 0)
            {
                m_Deposited = 0;
            }
        }

        SendDepositedScrapAlteredNotification();
        
        if(false == uLink.Network.isServerOrCellServer)
        {
            Messenger<PlayerNode>.BroadcastToAllListeners("PlayerLevelAltered", ref m_PlayerStats);
        }
    }

    public void OnPreEnergyPoolDepleted(ref GameObject DepletedGameObject, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Projectile)
    {
        // Acts only when this instance is not a connected client, and only for this object's own
        // depletion, matched by instance ID.
        if(false == (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected) && null != DepletedGameObject)
        {
            if(DepletedGameObject.GetInstanceID() == gameObject.GetInstanceID())
            {
                m_ScrapInCargoAtDeath = GetCurrentScrapInCargo();
            }
        }
    }

    public void OnAddATOMGain(ref float Amount)
    {
        // Bonuses add up: 0.25 and 0.25 give 0.5, so a gain of 10 becomes 15.
        m_CurrentATOMGainAmountAdd += Amount;
    }

    public void OnAddCargoSize(ref float Amount)
    {
        // Each amount is rounded before it is summed, so 12.6 adds 13.
        m_CurrentCapacityAdd += Mathf.RoundToInt(Amount);
    }

    public void OnDestroy()
    {
        if(null != m_PlayerStats)
        {
            // Writes the deposit into the same field OnRestoreStats reads back.
            m_PlayerStats.Metrics.Totals.AtomAtDepot = m_Deposited;
        }
    }

    private void OnAlterATOMs(ref int ATOMsDelta)
    {
        AlterATOMs(ATOMsDelta);
    }

    private void OnAlterDepositedScrap(ref int DepositedScrapDelta)
    {
        AlterDepositedScrap(DepositedScrapDelta);
    }

    private void OnSetDepositedScrap(ref int TotalDepot)
    {
        // Goes through AlterDepositedScrap, so the level cap and level-up check still apply.
        SetDeposited(TotalDepot);
    }

    private void OnGainLevel()
    {
        if(uLink.Network.isServerOrCellServer)
        {
            // Other peers receive RPCLvlUp. Their clients rebroadcast GainLevel locally and so
            // reach the else branch below.
            NetworkManager.RPC(networkView, "RPCLvlUp", uLink.RPCMode.Others);
        }
        else
        {
            Messenger<PlayerNode>.BroadcastToAllListeners("PlayerLevelAltered", ref m_PlayerStats);
        }
    }

    private void OnDepotEntered(ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam) 
    {
        if (false == DepotDef.collectsScrap)
            return;

        // Only scrap-collecting depots of this team, or with team -1, start deposits.
        if (DepotTeam == MyTeam || DepotTeam == -1)
        {
            // This is the time left until the next tick. With a 1 s tick and a deposit 0.3 s ago,
            // the first deposit comes after 0.7 s.
            float timeSinceLastDeposit = m_DepositTick - (Time.time - m_LastDepositTime);

            if (timeSinceLastDeposit < 0.0f)
            {
                timeSinceLastDeposit = 0.0f;
            }

            // Connected clients never deposit; the deposits reach them through serialization or
            // RPC.
            if(false == (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected))
            {
                InvokeRepeating("DepositScrap", timeSinceLastDeposit, m_DepositTick);
            }
        }
    }

    private void OnDepotExited(ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam)
    {
        // Uses the same conditions as entry, so it cancels only a repeat that entry could have
        // started.
        if (DepotDef.collectsScrap && (DepotTeam == MyTeam || DepotTeam == -1) && (false == (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)))
        {
            CancelInvoke("DepositScrap");
        }
    }

    public void SetDoNetworkUpdates()
    {
        m_DoNetworkUpdates = true;
    }

    public bool SubSerializeNetworkView(ref uLink.BitStream stream, ref uLink.NetworkMessageInfo info, bool forceUpdate)
    {
        // An unforced write whose values equal the last written ones writes nothing and returns
        // false; otherwise the last-written values are updated first.
        if(stream.isWriting && false == forceUpdate)
        {
            if(m_LastSerializedCurrent == m_CurrentScrapInCargo && m_LastSerializedDeposit == m_Deposited)
            {
                return false;
            }

            m_LastSerializedCurrent = m_CurrentScrapInCargo;
            m_LastSerializedDeposit = m_Deposited;
        }

        // Kept so a reading client broadcasts only the values that changed.
        int previousCurrent = m_CurrentScrapInCargo;
        int previousDeposited = m_Deposited;

        // The cargo travels as a 16-bit short, so it must stay within -32768..32767 to arrive
        // unchanged; the deposit, which a high level's depot takes past that, travels as an int.
        short current = (short)m_CurrentScrapInCargo;
        int deposited = m_Deposited;
        
        stream.Serialize(ref current);
        stream.Serialize(ref deposited);

        // Only a connected client applies values it reads; any other reader still takes both
        // values off the stream but keeps its own.
        if(stream.isReading && uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            m_CurrentScrapInCargo = current;
            m_Deposited = deposited;

            if(previousCurrent != m_CurrentScrapInCargo)
            {
                SendScrapAlteredNotification();
            }

            if(previousDeposited != m_Deposited)
            {
                SendDepositedScrapAlteredNotification();
            }
        }

        return true;
    }

    public int GetCurrentScrapInCargo()
    {
        return m_CurrentScrapInCargo;
    }

    public int GetCapacity()
    {
        // Base capacity plus AddCargoSize bonuses; InstallUpgrade replaces only the base part.
        return m_Capacity + m_CurrentCapacityAdd;
    }

    public int GetScrapInCargoAtDeath()
    {
        return m_ScrapInCargoAtDeath;
    }

    public void SetCurrent(int Current) 
    {
        // Goes through AlterATOMs, so the result is clamped to capacity and a rise is scaled by
        // the gain bonus: from 0 with a 0.5 bonus, SetCurrent(10) leaves 15.
        int diff = Current - m_CurrentScrapInCargo;

        if(diff != 0)
        {
            AlterATOMs(diff);
        }

    }

    public int GetDeposited()
    {
        return m_Deposited;
    }

    public void SetDeposited(int Deposited) 
    {
        // Goes through AlterDepositedScrap, so at the level cap the new total is ignored.
        int diff = Deposited - m_Deposited;

        if (diff != 0)
        {
            AlterDepositedScrap(diff);
        }

    }

    public void InstallUpgrade(ScrapPool NewValues)
    {
        if(null != NewValues)
        {
            // Cargo already held is not clamped to a smaller capacity until the next AlterATOMs.
            m_Capacity = NewValues.m_Capacity;
            m_DepositPercentagePerTick = NewValues.m_DepositPercentagePerTick;
            m_DepositTick = NewValues.m_DepositTick;

            SendScrapAlteredNotification();
        }
    }

    private void DepositScrap() 
    {
        m_LastDepositTime = Time.time;

        // A share of capacity, not of current cargo. 0.2 of 1000 is 200 per tick, cut to what the
        // cargo holds, so 150 in cargo deposits 150.
        int scrapDepotDelta = (int)(m_DepositPercentagePerTick * GetCapacity());

        if (scrapDepotDelta > m_CurrentScrapInCargo)
        {
            scrapDepotDelta = m_CurrentScrapInCargo;
        }

        if (0 != scrapDepotDelta)
        {
            // Position, achievement and player events go out only once SetPlayerNode has supplied
            // a PlayerNode.
            if(null != m_PlayerStats)
            {
                float worldPosX = this.transform.position.x;
                float worldPosY = this.transform.position.y;
                Messenger<float, float>.BroadcastToAllListeners("ScrapDepoted", ref worldPosX, ref worldPosY);

                Messenger<int>.Broadcast(m_PlayerStats.Achievements.GetListener(gameObject), "AchieveDepositATOM", ref scrapDepotDelta);
                Messenger<int, PlayerNode>.BroadcastToAllListeners("PlayerDepositedScrap", ref scrapDepotDelta, ref m_PlayerStats);
            }
            // The negative delta skips the gain bonus, so cargo drops by exactly the deposited
            // amount. At the level cap the deposit side is ignored.
            AlterATOMs(-scrapDepotDelta);
            AlterDepositedScrap(scrapDepotDelta);
        }
    }
         
	[RPC]
	protected void RPCUpdateScrap(int Current, int Deposited)
	{
		// Applies values sent by UpdateScrap on a connected client and broadcasts only those that
		// changed.
		if(uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected))
		{
            int previousCurrent = m_CurrentScrapInCargo;
            int previousDeposited = m_Deposited;
            
			m_CurrentScrapInCargo = Current;
            m_Deposited = Deposited;

			if(previousCurrent != m_CurrentScrapInCargo)
			{
				SendScrapAlteredNotification();
			}
			
			if(previousDeposited != m_Deposited)
			{
				SendDepositedScrapAlteredNotification();
			}
		}
		
	}	
	
	
    private void AlterATOMs(int ATOMsDelta)
    {
        if(ATOMsDelta > 0)
        {
            // Only gains are scaled: 10 with a 0.5 bonus becomes 15.
            ATOMsDelta = Mathf.RoundToInt(ATOMsDelta * (1 + m_CurrentATOMGainAmountAdd));
        }
        
        // Cargo always ends between 0 and the full capacity; a loss larger than the cargo leaves
        // 0.
        m_CurrentScrapInCargo = Mathf.Clamp(m_CurrentScrapInCargo + ATOMsDelta, 0, GetCapacity());                       
        
        SendScrapAlteredNotification();
    }

    private void AlterDepositedScrap(int DepositedDelta) 
    {
        // At or above m_MaxLevel the delta is dropped and nothing is broadcast.
        if(m_MaxLevel <= 0 || m_CurrentLevel < m_MaxLevel) // Zero is unlimited levels
        {
            m_Deposited += DepositedDelta;
         
            SendDepositedScrapAlteredNotification();

            CheckForAndHandleLevelUp();
        }
    }

    private void CheckForAndHandleLevelUp() 
    {
        // Connected clients get their level-ups through RPCLvlUp instead.
        if (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            return;
        }

        if(m_Deposited < m_DepotCapacity)
        {
            return;
        }
        
        // Handle Level cap
        int playerMaxLevel = TutorialPopup.sm_PlayerMaxLevel;
        // With the tutorial cap reached, the deposit is held one short of capacity so it never
        // triggers a level.
        if(playerMaxLevel > 0 && m_CurrentLevel >= playerMaxLevel)
        {
            m_Deposited = m_DepotCapacity-1;
            return;
        }        

        // Each pass spends one capacity and broadcasts GainLevel. Capacity 1000 and deposit 2500
        // give two level-ups and leave 500, if capacity stays the same between passes.
        while (m_Deposited >= m_DepotCapacity)
        {
            m_Deposited -= m_DepotCapacity;

            Messenger.Broadcast(gameObject, "GainLevel");
        }
    }

    private void SendScrapAlteredNotification()
    {
        int capacity = GetCapacity();
        // The capacity is a local copy, while the cargo field is passed by reference.
        Messenger<int, int>.Broadcast(gameObject, "ScrapAltered", ref m_CurrentScrapInCargo, ref capacity);
    }

    private void SendDepositedScrapAlteredNotification()
    {
        // Both fields are passed by reference, so a listener that writes to them changes this
        // pool's values.
        Messenger<int, int>.Broadcast(gameObject, "DepositedScrapAltered", ref m_Deposited, ref m_DepotCapacity);
    }

    [RPC]
    private void RPCLvlUp()
    {
        // Only connected clients act, turning the server's RPC into a local GainLevel.
        if(uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            Messenger.Broadcast(gameObject, "GainLevel");
        }
    }
}
