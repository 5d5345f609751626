using UnityEngine;

/* When we must spawn waves of monsters into the scene, the BatchSpawner comes into play.
 * The batch spawner is able to spawn a certain number of items with a distinct time interval between spawns.
 * The Batch spawner is able to be turned on/off by sending a message to it. This ensures that the spawner is inactive until the
 * appropriate time or trigger occurs.*/
public class BatchSpawner : Spawner
{
	#region Public Member Variables
	/// <summary> How many batches of monsters should we spawn before stopping</summary>
	public int m_NumBatchesToSpawn = 1;
	/// <summary>How many seconds should we wait in between batch spawns? </summary>
	public float m_SpawnTimeInterval;
	
	/// <summary>  How many seconds should we wait before we spawn our first batch </summary>
	public float m_InitialDelay;
		
	/// <summary> How many monsters to spawn in each batch </summary>
	public int m_BatchSize = 1;
	
	/// <summary> How many MORE will be spawned per level after tutorial level offset knocks off a few </summary>
	public int m_BatchSizePerLevel;
	
	/// <summary> Which level at which the batch size becomes over the listed amount </summary>
	public int m_TutorialLevelOffset=4;
	
	/// <summary> Number of seconds remaining before the next batch spawns. </summary>
	public float m_SpawnTimeRemaining;
	
	/// <summary> Should the monsters spawned by this spawner receive AI targeting?</summary>
	public bool m_SpawnsAI;
	
	/// <summary> Should the spawner spawn monsters in a specific way designed for tutorial sections? </summary>
	public bool m_TutorialMode;
	
	public bool m_ActiveAtStart = true;
	
	public string m_MessageSentWhenSpawnerEmpty = string.Empty;
	
	public Transform[] m_Targets;
	public Transform[] m_SecondaryTargets; // Motherships usually target Research, and if possible, the tower also.
	
	public string TagToSpawnWith = string.Empty;
	
	public Transform[] m_Patrols;
	public float m_PatrolDistance;
	
	public SpriteText m_SpriteTextStatus;
	public UIProgressBar m_UIProgressBarStatus;
	
	#endregion
	#region Private Member Variables
	
	private bool m_IsActive = true; 
	private int m_BatchLevelScalar = 0;
	private Timer m_SpawnTimer; //the timer that governs how often enemies spawn in
	
	private bool m_Paused;
	
	private int m_NumberOfSpawnedKilled = 0;
	private int m_TotalNumberToBeKilled = 0;
	
	private Spawnable m_LastSpawned;
	private EnergyPool m_LastSpawnedEnergyPool;
	#endregion
	
	public override void Awake()
	{
		base.Awake();
		
		m_IsActive = m_ActiveAtStart;
		
		// On the server the spawner starts paused and stays paused until OnPlayersConnected
		// reports at least one player.
		if (uLink.Network.isServerOrCellServer)
			m_Paused = true;
			
		// The kill target is fixed here from the editor values, so level scaling added later never
		// changes the denominator. Example: 3 batches of 4 shows "0/12".
		m_TotalNumberToBeKilled = m_NumBatchesToSpawn * m_BatchSize;
		if(m_SpriteTextStatus != null) {
			m_SpriteTextStatus.Text = m_NumberOfSpawnedKilled.ToString() + "/" + m_TotalNumberToBeKilled.ToString();
		}
	}

	public override void Start()
	{
		base.Start();
		
		// Connected clients never create the timer; Update checks the same condition before
		// touching it, and TriggerSpawn checks for null.
		if (!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			m_SpawnTimer = new Timer(m_SpawnTimeInterval, false); 
			m_SpawnTimer.SetRemaining(m_InitialDelay);	//start the timer off with the initial delay
		}
	}
	
	/// <summary>
	/// Extra monsters per batch. Example with 2 per level: tutorial mode with offset 4 at level 6
	/// gives 2*(6-4)=4, at level 4 or below 0; otherwise level 6 gives 12.
	/// </summary>
	public override void OnPlayerLevelUp(ref int Level)
	{
		base.OnPlayerLevelUp(ref Level);
		if(m_TutorialMode)
		{
			if(Level > m_TutorialLevelOffset)
			{
				m_BatchLevelScalar = m_BatchSizePerLevel*(Level-m_TutorialLevelOffset);
			}
			else{
				m_BatchLevelScalar = 0;
			}
		}
		else
		{
			m_BatchLevelScalar = m_BatchSizePerLevel*Level;
		}
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		// Adding and removing both depend on m_SpawnsAI, so each removal matches an add.
		if (m_SpawnsAI)
		{
			Messenger<bool, string>.AddListener(gameObject, "SetAISpawningEnabled", OnSetAISpawningEnabled);
			Messenger<bool>.AddListener(gameObject, "SetTutorialMode", OnSetTutorialMode);
			Messenger<GameObject, GameObject>.AddListener(gameObject, "UpdateSpawnerTarget", OnUpdateSpawnerTarget);
		}
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();
		if (m_SpawnsAI)
		{
			Messenger<bool, string>.RemoveListener(gameObject, "SetAISpawningEnabled", OnSetAISpawningEnabled);
			Messenger<bool>.RemoveListener(gameObject, "SetTutorialMode", OnSetTutorialMode);
			Messenger<GameObject, GameObject>.RemoveListener(gameObject, "UpdateSpawnerTarget", OnUpdateSpawnerTarget);
		}
	}
	
	protected override void OnPlayersConnected(ref int Players)
	{
		base.OnPlayersConnected(ref Players);
		
		// Zero players pauses spawning; any positive count resumes it.
		m_Paused = (Players < 1);
	}
	
	/// <summary>
	/// Hides the base Update rather than overriding it.
	/// </summary>
	new public void Update()
	{
		if ((!(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)))
		{
			// A batch count of -1 means no limit; it is only decremented while positive, so -1
			// never changes.
			if  (!m_Paused  && m_IsActive && (m_NumBatchesToSpawn == -1 || m_NumBatchesToSpawn > 0)) // if the spawner is paused skip the loop.
			{
				m_SpawnTimer.Update(Time.deltaTime);
				
			  	if(m_SpawnTimer.GetIsElapsed())
				{
			    	// Each batch spawns the base size plus the current level scalar.
			    	for(int i = 0; i < m_BatchSize+m_BatchLevelScalar; i++)
			      		Spawn(); ///spawn at the locations of the spawn points
			    	
			    	if(m_NumBatchesToSpawn > 0)
			        	m_NumBatchesToSpawn--;

					m_SpawnTimer.Reset();
			  }
			}
		}
		// Runs on every peer, outside the network check. The m_Max test keeps the bar from
		// dividing by zero.
		if (m_UIProgressBarStatus != null && m_LastSpawned != null && m_LastSpawnedEnergyPool != null &&  m_LastSpawnedEnergyPool.m_Max != 0)
		{
			m_UIProgressBarStatus.Value = m_LastSpawnedEnergyPool.m_Current/m_LastSpawnedEnergyPool.m_Max;
		}
	}
	
	public void OnSetAISpawningEnabled(ref bool IsEnabled, ref string SpawnerTag)
	{
		// An empty tag addresses every spawner; otherwise only the one whose m_SpawnerTag matches.
		if (	SpawnerTag != string.Empty
			 && SpawnerTag != m_SpawnerTag
			 )
			return;

		m_IsActive = IsEnabled;
		
	}
	
	public void OnSetTutorialMode(ref bool IsTutorial)
	{
		m_TutorialMode = IsTutorial;
	}
	
	protected override void OnSpawnableSpawned(GameObject NewObject)
	{
		base.OnSpawnableSpawned(NewObject);
		
		if (TagToSpawnWith != string.Empty)
			NewObject.tag = TagToSpawnWith;
		
		m_LastSpawned = NewObject.GetComponent<Spawnable>();
		if (m_LastSpawned != null)
			m_LastSpawnedEnergyPool = m_LastSpawned.GetComponent<EnergyPool>();
		
		// m_Targets, m_SecondaryTargets and m_Patrols must be assigned, at least as empty arrays,
		// because Length is read directly.
		if (m_Targets.Length > 0)
			Messenger<Transform[]>.Broadcast(NewObject, "SetTargets", ref m_Targets, true); // Give it to the unit and every child object
			
		if (m_SecondaryTargets.Length > 0 )
			Messenger<Transform[]>.Broadcast(NewObject, "SetSecondaryTargets", ref m_SecondaryTargets, true); // Give it to the unit and every child object

		if (m_Patrols.Length > 0 )
			Messenger<Transform[], float>.Broadcast(NewObject, "SetPatrols", ref m_Patrols, ref m_PatrolDistance, true); // Give it to the unit and every child object
	}
	/// <summary>
	/// Swaps every reference to OldObj in the three lists for NewObj's transform; null slots are
	/// skipped.
	/// </summary>
	protected void OnUpdateSpawnerTarget(ref GameObject OldObj, ref GameObject NewObj)
	{
		for (int i=0; i < m_Targets.Length; ++i)
			if (null != m_Targets[i] && m_Targets[i].gameObject == (OldObj))
				m_Targets[i] = NewObj.transform;
		
		for (int i=0; i < m_SecondaryTargets.Length; ++i)
			if (null != m_SecondaryTargets[i] && m_SecondaryTargets[i].gameObject == (OldObj))
				m_SecondaryTargets[i] = NewObj.transform;
		
		for (int i=0; i < m_Patrols.Length; ++i)
			if (null != m_Patrols[i] && m_Patrols[i].gameObject == (OldObj))
				m_Patrols[i] = NewObj.transform;
	}
	
	protected override void OnSpawnableDestroyed(ref GameObject Spawnable)
	{
		m_NumberOfSpawnedKilled++;
		if(m_SpriteTextStatus != null) {
			m_SpriteTextStatus.Text = m_NumberOfSpawnedKilled.ToString() + "/" + m_TotalNumberToBeKilled.ToString();
		}
		// The completion message goes out only when nothing is alive and no batches remain. An
		// empty message name turns it off.
		if (    m_NumSpawnablesAlive <= 0
		     && m_NumBatchesToSpawn <= 0
		     && m_NumBatchesToSpawn != -1
		     && m_MessageSentWhenSpawnerEmpty != null
		     && m_MessageSentWhenSpawnerEmpty.Length > 0
		     )
			Invoke("DelayedSpawnerDestroyMessage", 0.001f);
		
		
	}
	
	private void DelayedSpawnerDestroyMessage()
	{
		Messenger.BroadcastToAllListeners(m_MessageSentWhenSpawnerEmpty);
	}
	
	/*  here we can turn the spawner off or on. Passing true turns it on and makes the next batch
	 *  spawn right away. Passing false turns it off.
	 * */
	public void TriggerSpawn(bool TriggerStatus)
	{
		m_IsActive = TriggerStatus;

        // Zero remaining time makes the next Update spawn a batch straight away.
        if ( TriggerStatus && m_SpawnTimer != null )
            m_SpawnTimer.SetRemaining( 0f );
	}
}
