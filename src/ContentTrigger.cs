using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// content trigger.
/// </summary>
public class ContentTrigger : MonoBehaviour
{
	/// <summary>
	/// Serializable so Unity can store and edit the action list in the inspector. Each action reads
	/// only the fields its m_TriggerType uses.
	/// </summary>
	[System.Serializable]
	public class TriggerAction
	{
		public ContentTrigger.TriggerActionType m_TriggerType;						// What did this trigger do?

		// Dialog information
		public string m_DialogPortrait;
		public string m_DialogText;

		// Spawn information
		public List<GameObject> m_TargetGameObjects;								// Target of whatever this does
		public List<GameObject> m_SpawnPrefabs;										// If we're spawning them, then what are we spawning

		// Objective information
		public string m_ObjectiveName;
		public int m_ObjectiveIncrementAmount;

        // Counter Information
        public int m_CounterChangeAmount;

		// Change Team Information
		public int m_NewTeam;														// After the action happens, what team should these new spawned ships be
	}
	
	// What types of things do we want to be able to have a content trigger do?
	public enum TriggerActionType
	{
		/// <summary>
		/// Unity serializes enum fields as their int value, so inserting or reordering members
		/// changes the action of every saved trigger. Add new members at the end.
		/// </summary>
		Spawn = 0,
		Activate,
		Deactivate,
		Dialog,
		ObjectiveIncrement,
		ScenarioComplete,
		ChangeTeam,
		FireTrigger,
		UnlockObjective,
		EndMatch,
        CounterIncrement,
        CounterDecriment
	}
	
	// What are the different ways for a content trigger to be triggered
	public enum TriggerType
	{
		/// <summary>
		/// Stored as ints like the action types, so append new trigger types rather than insert
		/// them.
		/// </summary>
		Collision = 0,
		ObjectiveComplete,
		Remote
	}

	public TriggerType m_Type;														// Type of trigger this is
	public string m_TriggerObjectiveName;											// If an objective complete, what objective triggers this
	public bool m_AnyObjective = true;												// do ANY objectives trigger us.

	public List<TriggerAction> m_TriggerActions;									// Things the trigger does 
	public bool m_OneShotTrigger = true;											// One time triggers only

    public float m_triggerInterval = 5.0f;                                          // how quickly can we trigger
	private bool m_TriggerFired;													// Is the trigger available currently?
	public float m_TriggerDelay;													// Time before we do our actions
	public int m_ValidTeam;															// Team whose spawnables set off a collision trigger

	void OnEnable() 
	{
		// Non-collision triggers switch off their child sphere collider so a passing ship cannot
		// fire them.
		if (m_Type != TriggerType.Collision)
		{
			SphereCollider collider = gameObject.GetComponentInChildren<SphereCollider>();
			if (null != collider)
				collider.gameObject.SetActive(false);
		}

		// Only objective triggers subscribe. OnDisable must remove exactly what was added here, so
		// m_Type should not change while the object is enabled.
		if (m_Type == TriggerType.ObjectiveComplete)
			Messenger<string>.AddListener(gameObject, "ObjectiveComplete", OnObjectiveComplete);
	}

	void OnDisable() 
	{
		if (m_Type == TriggerType.ObjectiveComplete)
			Messenger<string>.RemoveListener(gameObject, "ObjectiveComplete", OnObjectiveComplete);
	}
	
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void FixedUpdate() 
	{
	}
	
	public void OnObjectiveComplete(ref string objName)
	{
		if (m_Type != TriggerType.ObjectiveComplete)
			return;

		bool fireTrigger = true;
		// With m_AnyObjective set, m_TriggerObjectiveName is ignored and every completed objective
		// fires this trigger.
		if (!m_AnyObjective)
		{
			fireTrigger = false;
			if (m_TriggerObjectiveName == objName)
				fireTrigger = true;
		}

		if (fireTrigger && !m_TriggerFired)
			FireTrigger(m_OneShotTrigger);
	}

	
	public void OnTriggered(ref Collider other)
	{
		// Blocks collisions until a repeating trigger re-arms. A one-shot trigger never clears
		// this flag, so even after reactivation it won't fire from collisions again.
		if (m_TriggerFired)
			return;
			
		Spawnable spawnable = other.gameObject.GetComponent<Spawnable>();
		if (null != spawnable)
		{
			 if (m_ValidTeam == spawnable.m_Team)
				 FireTrigger(m_OneShotTrigger);
		}
	}


	/// <summary>
	/// Actions run in list order after m_TriggerDelay. If this object is deactivated during the
	/// delay, the coroutine stops and no action runs.
	/// </summary>
	IEnumerator ExecuteTriggerActions()
	{
		yield return new WaitForSeconds(m_TriggerDelay);

		// Process trigger Actions
		foreach (TriggerAction action in m_TriggerActions)
		{
			switch(action.m_TriggerType)
			{
				case TriggerActionType.Activate:
				{
					foreach(GameObject Target in action.m_TargetGameObjects)
					{
						Target.SetActive(true);
					}				   					
				}
				break;

				case TriggerActionType.Deactivate:
				{
					foreach(GameObject Target in action.m_TargetGameObjects)
					{
						Target.SetActive( false );
					}				   					
				}
				break;

				case TriggerActionType.Dialog:
				{
					Messenger<string, string>.BroadcastToAllListeners("DisplayDialog", ref action.m_DialogPortrait, ref action.m_DialogText);
				}
				break;

				case TriggerActionType.ObjectiveIncrement:
				{
					foreach(GameObject Target in action.m_TargetGameObjects)
					{
						// The foreach variable cannot be passed by ref, so it is copied to a local
						// first.
						GameObject target = Target;
						Messenger<GameObject, int>.BroadcastToAllListeners("IncrementObjective", ref target, ref action.m_ObjectiveIncrementAmount);
					}
				}
				break;

				case TriggerActionType.ScenarioComplete:
				{
					Messenger.BroadcastToAllListeners("CompleteScenarioRequested");
				}
				break;

				case TriggerActionType.ChangeTeam:
				{
					foreach(GameObject Target in action.m_TargetGameObjects)
					{
						Spawnable spawnable = Target.GetComponent<Spawnable>();
						if (null != spawnable)
							spawnable.m_Team = action.m_NewTeam;
					}
				}
				break;
            
				case TriggerActionType.Spawn:
				{
					DoSpawns(action);
				}
				break;

				case TriggerActionType.FireTrigger:
				{
					FireRemoteTriggers(action);
				}
				break;

				case TriggerActionType.UnlockObjective:
				{
					Messenger<string>.BroadcastToAllListeners("UnlockObjective", ref action.m_ObjectiveName);
				}
				break;

				case TriggerActionType.EndMatch:
				{
					Utilities.LogDate("ContentTrigger::EndMatch trigger was triggered so game is over!");
					Messenger.BroadcastToAllListeners("RequestEndMatch");
				}
				break;

                case TriggerActionType.CounterIncrement:
                    {
                        foreach (GameObject Target in action.m_TargetGameObjects)
                        {
                            SimpleCounter counter = Target.GetComponent<SimpleCounter>();
                            if (null != counter)
                                counter.IncrementSpawner(action.m_CounterChangeAmount);
                        }
                   }
                    break;

                case TriggerActionType.CounterDecriment:
                    {
                        foreach (GameObject Target in action.m_TargetGameObjects)
                        {
                            SimpleCounter counter = Target.GetComponent<SimpleCounter>();
                            if (null != counter)
                                counter.DecrementSpawner(action.m_CounterChangeAmount);
                        }
                    }
                    break;
			}
		}
		
		// This trigger now goes away
		if (m_OneShotTrigger)
			gameObject.SetActive(false);
	}

    /// <summary>
    /// There will always be as many spawn prefabs as there are target gameObjects
    /// </summary>
    /// <param name="action"></param>
    private void DoSpawns(TriggerAction action)
	{
        if (action.m_SpawnPrefabs == null || action.m_TargetGameObjects == null)
            return;

		// Spawn random things in the designated locations
		int appearances = action.m_TargetGameObjects.Count;
		// Starting at Count, an index Random.Range never returns, lets the first prefab take any
		// target.
		int lastLocation = appearances;

		// Each prefab goes to a random target, never the same one as the prefab before it. With
		// targets 0..2 and prefabs A and B, A lands anywhere and B anywhere but A's spot. Prefab
		// count and target count are independent.
		foreach(GameObject I in action.m_SpawnPrefabs)
		{
			int location = lastLocation;
			int safetyValve = 0;
			while (location == lastLocation)
			{
				location = UnityEngine.Random.Range(0, appearances);
				safetyValve += 1;
				// With a single target every draw repeats, so after 301 tries the loop gives up
				// and reuses that target.
				if (safetyValve > 300)
				{
					UnityEngine.Debug.Log("You've created an infinite loop with your content trigger's spawn action, you idiot.");
					break;
				}

			}
			Transform spawn = action.m_TargetGameObjects[location].transform;
			lastLocation = location;
			
			GameObject.Instantiate(I, spawn.position, spawn.rotation);
		}
	}
	
	
	
	private void FireRemoteTriggers(TriggerAction _action)
	{
		foreach(GameObject target in _action.m_TargetGameObjects) 
		{
			ContentTrigger trigger = target.GetComponent<ContentTrigger>();
			// Inactive targets are skipped, and each remote trigger uses its own one-shot setting.
			if(null != trigger && target.activeInHierarchy) 
			{
				trigger.FireTrigger(trigger.m_OneShotTrigger);
			}
		}
	}


	public void FireTrigger(bool OneShot)
	{
		// An inactive object cannot start coroutines, so a firing while hidden is dropped.
		if (!gameObject.activeInHierarchy)
			return;

		m_TriggerFired = true;

		StartCoroutine(ExecuteTriggerActions());

        if (!m_OneShotTrigger)
            StartCoroutine(CheckTimer());
	}

    IEnumerator CheckTimer()
    {
        // The interval counts from the moment of firing, not from when the delayed actions finish.
        // With delay 8 and interval 5, a second firing can start before the first one's actions
        // run.
        yield return new WaitForSeconds(m_triggerInterval);
        m_TriggerFired = false;
    }
}
