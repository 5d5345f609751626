/// 
/// This class acts as a container class to object that agregates objectives
/// and keeps track of completion status
/// Also Scenario script includes events that have to do with the Scenario helper script
/// 
using UnityEngine;
using System.Collections;

/// <summary>
/// Holds the scenario's objectives and tracks progress. The scenario counts as won only when every
/// objective in m_Objectives has reached its required count, and that includes objectives that are
/// still locked.
/// </summary>
public class Scenario : MonoBehaviour
{
	
	/// <summary>
	/// ///////////////////////////////////////////////////////////////////////////////////////////////////////
	/// 
	/// NOTE: YOU SHOULD BE LOOKING IN THE INSPECTOR UNDER THE TALKBOX SCRIPT FOR DIALOGUES AND PORTRAITS
	/// 
	/// ///////////////////////////////////////////////////////////////////////////////////////////////////////
	/// </summary>
	
	public ScenarioHelper	m_Scenariohelper;
	public string			m_ScenarioName = "New Scenario";
	public TalkBox			m_TalkBox;
	public ScenarioObjective[] m_Objectives;		// List of objectives the player must complete to beat the scenario
	public bool				m_EndsMatch		= true;
	public int				m_ScenarioOptionID;
	
	/// <summary>
	/// These flags stop Start from activating the helper or talk box a second time if either was
	/// already brought up.
	/// </summary>
	private bool			m_ScenarioHelperActive = false;
	private bool			m_TalkBoxActive	= false;
	/// <summary>
	/// These count the objectives that are unlocked and not yet completed, by type. Unlocking
	/// raises a count and completing lowers it. A handler returns early while its count is zero or
	/// less.
	/// </summary>
	private int				m_NumKillObjs;
	private int				m_NumCollectAtomObjs;
	private int				m_NumDeliverAtomObjs;
	private int				m_NumTriggeredObjs;
	
	private int				m_PlayerScrapCollected;
	/// <summary>
	/// Last scrap level seen. Only the rise since this value counts as collected: last 10 and
	/// Current 25 adds 15.
	/// </summary>
	private int				m_PlayerLastScrapLevel;
	private int				m_PlayerScrapDeposited;
	private int				m_PlayerLastScrapDeposit;
	private Timer			m_TalkBoxTimer;
	
	private GameObject		m_MyPlayerReference;
	
	void OnEnable()
	{
		Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(this.gameObject, MsgKeys.EnergyPoolDepleted, OnShipDied);
		Messenger<int, int>.AddListener( this.gameObject, "LocalPlayerScrapAltered",						OnPlayerScrapAltered );
		Messenger<int, int>.AddListener( this.gameObject, "LocalPlayerDepositedScrapAltered",				OnPlayerDepositedScrapAltered );
		Messenger<GameObject>.AddListener( this.gameObject, "RegisterScenarioHelper",						OnScenarioHelperRegistrationRequest );
		Messenger<GameObject, int>.AddListener( this.gameObject, "IncrementObjective",					OnIncrementObjectiveRequest );
		Messenger<string>.AddListener(this.gameObject, "UnlockObjective",									UnlockObjective);
		
		Messenger.AddListener(this.gameObject, "CompleteScenarioRequested",	OnScenarioCompleteRequest );
	}
	
	void OnDisable()
	{
		Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(this.gameObject, MsgKeys.EnergyPoolDepleted, OnShipDied);
		Messenger<int, int>.RemoveListener( this.gameObject, "LocalPlayerScrapAltered",							OnPlayerScrapAltered );
		Messenger<int, int>.RemoveListener( this.gameObject, "LocalPlayerDepositedScrapAltered",					OnPlayerDepositedScrapAltered );
		Messenger<GameObject>.RemoveListener( this.gameObject, "RegisterScenarioHelper",							OnScenarioHelperRegistrationRequest );
		Messenger<GameObject, int>.RemoveListener( this.gameObject, "IncrementObjective",							OnIncrementObjectiveRequest );
		Messenger<string>.RemoveListener(this.gameObject, "UnlockObjective",										UnlockObjective);
		
		Messenger.RemoveListener(this.gameObject, "CompleteScenarioRequested",	OnScenarioCompleteRequest );
		
	}

	// Use this for initialization
	IEnumerator Start () 
	{
		// First count all unlocked objectives by type
		foreach(ScenarioObjective objective in m_Objectives)
		{
			// Locked objectives are left out here. UnlockObjective counts them when they open up.
			if(!objective.m_Locked)
			{
				switch(objective.m_Type)
				{
					case ScenarioObjective.ObjectiveTypeEnum.Collect:
					{
						++m_NumCollectAtomObjs;
						break;
					}
					case ScenarioObjective.ObjectiveTypeEnum.Deliver:
					{
						++m_NumDeliverAtomObjs;
						break;
					}
					case ScenarioObjective.ObjectiveTypeEnum.Kill:
					{
						++m_NumKillObjs;
						break;
					}
					case ScenarioObjective.ObjectiveTypeEnum.Triggered:
					{
						++m_NumTriggeredObjs;
						break;
					}
				}
			}
		}
		
		// Wait for everything to startup
		yield return new WaitForSeconds(0.5f);
		
		// Then activate the scenario helper and register with it
		if(null != m_Scenariohelper && !m_ScenarioHelperActive)
		{
			// The helper is enabled before registering, so its OnEnable can add the "NewScenario"
			// listener before that message is broadcast.
			m_Scenariohelper.gameObject.SetActive(true);
			GameObject helper = m_Scenariohelper.gameObject;
			OnScenarioHelperRegistrationRequest(ref helper);
			m_ScenarioHelperActive = true;
		}
		if(null != m_TalkBox && !m_TalkBoxActive)
		{
			m_TalkBox.gameObject.SetActive(true);
			m_TalkBoxActive = true;
		}
		
		// Until this reply arrives, m_MyPlayerReference is null and OnShipDied ignores every kill.
		Messenger<GameObject>.BroadcastToAllListeners("GetPlayerShip", ref m_MyPlayerReference);
	}
	
	/// <summary>
	/// Calling this has side effects. When the check passes, it broadcasts ScenarioComplete and may
	/// end the match. An empty objective array counts as complete.
	/// </summary>
	protected bool IsScenarioComplete()
	{
		// For now, all objectives must be complete in order to win
		bool scenariocomplete = true;
		foreach(ScenarioObjective myObjective in m_Objectives)
		{
			if(myObjective.m_CurrentCount < myObjective.m_RequiredCount)
			{
				scenariocomplete = false;
				break;
			}
		}
		
		if(scenariocomplete)
		{
			Messenger<int>.BroadcastToAllListeners("ScenarioComplete", ref m_ScenarioOptionID);
			if(m_EndsMatch)
			{
				Utilities.LogDate("ScenarioComplete - "+gameObject.name+" ends match so game is over!");
				Messenger.BroadcastToAllListeners("RequestEndMatch");
			}
		}
		
		return scenariocomplete;
	}
	
	/// <summary>
	/// A kill counts only when this player's ship is the killer. It is matched by comparing the
	/// objective target's name with the dead ship's prefab name. Kill objectives that are already
	/// full are skipped.
	/// </summary>
	void OnShipDied(ref GameObject Ship, ref GameObject Killer, ref PlayerNode InstigatorPlayerNode, ref GameObject bullet)
	{
		if(
			// Its this players Ship that did the killing
			null != m_MyPlayerReference && Killer == m_MyPlayerReference && 
			// And the Player has kill objectives we need to keep count for
			(m_NumKillObjs >0))
		{
			// Convert to Prefab Pointer to get its prefab name equavilent
			PrefabPointer killee = Ship.GetComponent<PrefabPointer>();
			foreach(ScenarioObjective oObjective in m_Objectives)
			{
				// If this is a kill objective for a specific ship and this specific ship was killed by the player
				if(ScenarioObjective.ObjectiveTypeEnum.Kill == oObjective.m_Type && 
					oObjective.m_CurrentCount < oObjective.m_RequiredCount &&
						null != oObjective.m_Target &&
							oObjective.m_Target.name == killee.GetPrefabName())
				{
					UpdateObjectiveStatus(oObjective, 1);
				}
			}
		}
	}
	
	/// <summary>
	/// Each rise in scrap is added in full to every unlocked Collect objective. A drop or no change
	/// only resets the baseline.
	/// </summary>
	void OnPlayerScrapAltered(ref int Current, ref int Capacity )
	{
		// If the player doesnt have collect objectives, then skip all this mess
		if(m_NumCollectAtomObjs <= 0) return;
		
		int ScrapChanged = 0;
		// did the player gain scrap?
		if(m_PlayerLastScrapLevel < Current)
		{
			// yea, keep track
			ScrapChanged = Current - m_PlayerLastScrapLevel;
			m_PlayerScrapCollected += ScrapChanged;
			m_PlayerLastScrapLevel = Current;
		}
		else
		{
			// doesnt matter
			m_PlayerLastScrapLevel = Current;
		}

		if(ScrapChanged <= 0) return;
		
		// Lets look for a collect objective to update
		foreach(ScenarioObjective so in m_Objectives)
		{
			if( !so.m_Locked && ScenarioObjective.ObjectiveTypeEnum.Collect == so.m_Type && so.m_CurrentCount < so.m_RequiredCount)
			{
				UpdateObjectiveStatus(so, ScrapChanged);
			}
		}

	}
	                      
	/// <summary>
	/// Works like OnPlayerScrapAltered, but for deposited scrap and Deliver objectives.
	/// </summary>
	public void OnPlayerDepositedScrapAltered(ref int Deposited, ref int LevelThreshold)
	{
		// If the player doesnt have deliver objectives, then skip all this mess
		if(m_NumDeliverAtomObjs <= 0) return;
	
		int ScrapChanged = 0;
		// did the player deposit scrap?
		if(m_PlayerLastScrapDeposit < Deposited)
		{
			// yea, keep track
			ScrapChanged = Deposited - m_PlayerLastScrapDeposit;
			m_PlayerScrapDeposited += ScrapChanged;
			m_PlayerLastScrapDeposit = Deposited;
		}
		else
		{
			// doesnt matter, we just failed back to previous level state, so no scrap was deposited
			m_PlayerLastScrapDeposit = Deposited;
		}

		if(ScrapChanged <= 0) return;
		// Lets look for a deliver objective to update
		foreach(ScenarioObjective so in m_Objectives)
		{
			if(!so.m_Locked && ScenarioObjective.ObjectiveTypeEnum.Deliver == so.m_Type && so.m_CurrentCount < so.m_RequiredCount)
			{
				UpdateObjectiveStatus(so, ScrapChanged);
			}
		}
	}
	
	/// <summary>
	/// Locked objectives and null ignore increments. The count is not clamped: current 3 + 4
	/// against required 5 gives 7 and completes.
	/// </summary>
	protected void UpdateObjectiveStatus(ScenarioObjective so, int CountIncrement)
	{
		if(null == so || so.m_Locked)
		{
			// if there is no objective to update or the player doesnt first unlock this objective then forget about it
			return;
		}
		
		so.m_CurrentCount += CountIncrement;
		// Do we need to brag about a completed objective?
		if(so.m_CurrentCount >= so.m_RequiredCount)
		{
			
			// Unlock objectives that our completion may have triggered
			if(so.m_UnlockedObjectives.Length > 0)
			{
				// Follow-ups are unlocked before the completion check. Their AddObjective entry
				// reaches the HUD before this objective's RemoveObjective.
				foreach(ScenarioObjective newObj in so.m_UnlockedObjectives)
				{
					// unlock and register this objective
					UnlockObjective(ref newObj.m_ObjectiveName);
				}
			}
			// We currently update what type of objective a target objective is so that our count of remaining objectives doesnt stay up if
			// we've met that objective
			switch(so.m_Type)
			{
				case ScenarioObjective.ObjectiveTypeEnum.Kill:
					{
						--m_NumKillObjs;
						break;
					}
				case ScenarioObjective.ObjectiveTypeEnum.Collect:
					{
						--m_NumCollectAtomObjs;
						break;
					}
				case ScenarioObjective.ObjectiveTypeEnum.Deliver:
					{
						--m_NumDeliverAtomObjs;
						break;
					}
				case ScenarioObjective.ObjectiveTypeEnum.Triggered:
					{
						--m_NumTriggeredObjs;
						break;
					}
			}

			// The HUD entry is marked done, not removed. IsScenarioComplete then runs before
			// ObjectiveComplete is sent.
			Messenger<string, int>.BroadcastToAllListeners("RemoveObjective", ref so.m_ObjectiveName, ref so.m_RequiredCount);
			IsScenarioComplete();
			
			Messenger<string>.BroadcastToAllListeners("ObjectiveComplete", ref so.m_ObjectiveName);
		}
		else
		{
			// lets update the scenario helper gui
			Messenger<string, int, int>.BroadcastToAllListeners("UpdateObjective", ref so.m_ObjectiveName, ref so.m_CurrentCount, ref so.m_RequiredCount);
		}
	}
	
	/// <summary>
	/// Only the first objective with this name is affected. Unlocking an objective that is already
	/// unlocked does nothing, so repeated requests never count twice.
	/// </summary>
	void	UnlockObjective(ref string Objective)
	{
		foreach(ScenarioObjective so in m_Objectives)
		{
			if(so.m_ObjectiveName == Objective)
			{
				if(so.m_Locked)
				{
					// do all this required stuff
					Messenger<string, string, int, int>.BroadcastToAllListeners("AddObjective", ref so.m_ObjectiveName, ref so.m_Description, ref so.m_CurrentCount, ref so.m_RequiredCount);
					so.m_Locked = false;
					
					// count the newly unlocked objective by type
					switch(so.m_Type)
					{
						case ScenarioObjective.ObjectiveTypeEnum.Collect:
						{
							++m_NumCollectAtomObjs;
							break;
						}
						case ScenarioObjective.ObjectiveTypeEnum.Deliver:
						{
							++m_NumDeliverAtomObjs;
							break;
						}
						case ScenarioObjective.ObjectiveTypeEnum.Kill:
						{
							++m_NumKillObjs;
							break;
						}
						case ScenarioObjective.ObjectiveTypeEnum.Triggered:
						{
							++m_NumTriggeredObjs;
							break;
						}
					}
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Adopts the helper only if the object carries a ScenarioHelper. It then sends this scenario
	/// so the helper can list the unlocked objectives.
	/// </summary>
	void OnScenarioHelperRegistrationRequest(ref GameObject Scenariohelper)
	{
		ScenarioHelper ActiveScenarioHelper = Scenariohelper.GetComponent<ScenarioHelper>();
		if(null != ActiveScenarioHelper)
		{
			m_Scenariohelper = ActiveScenarioHelper;
			Scenario thisScenario = gameObject.GetComponent<Scenario>();
			if(null != thisScenario)
			{
				Messenger<Scenario>.BroadcastToAllListeners("NewScenario", ref thisScenario);
			}
		}
	}
	
	/// <summary>
	/// Matched by GameObject, so every objective on that object gets the increment.
	/// </summary>
	void	OnIncrementObjectiveRequest(ref GameObject TargetObjective, ref int IncrementAmount)
	{
		foreach(ScenarioObjective so in m_Objectives)
		{
			if(so.gameObject == TargetObjective)
			{
				UpdateObjectiveStatus(so, IncrementAmount);
			}
		}
	}
	
	/// <summary>
	/// Ends the scenario without looking at the objectives.
	/// </summary>
	void	OnScenarioCompleteRequest()
	{
		Messenger<int>.BroadcastToAllListeners("ScenarioComplete", ref m_ScenarioOptionID);
		if(m_EndsMatch)
		{
			Messenger.BroadcastToAllListeners("RequestEndMatch");
		}
	}
}
