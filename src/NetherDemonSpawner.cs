using UnityEngine;

public class NetherDemonSpawner : uLink.MonoBehaviour
{
	public float m_Current = 0.0f;
	public float m_Max = 1000.0f;
	public int m_TeamID = -1;
	public int m_SpawnerTickPerSecond = 1;
	public int m_TickScalarPerPointOwned = 10;
	private float m_TickIntervalSeconds = 1.0f;
	public BatchSpawner m_DemonSpawner = null;

	/// <summary>
	/// Stays 0 until the first capture point update, so nothing fills before then.
	/// </summary>
	private float m_TickAmount;
	private Timer m_TickerTimer;


	private void Start()
	{
		// Init the timer
		m_TickerTimer = new Timer(m_TickIntervalSeconds, false);
	}
	
	public void OnEnable()
	{
		Messenger<int, int>.AddListener(gameObject, MsgKeys.CapturePointUpdate, OnCapturePointUpdate);
		Messenger<int>.AddListener(gameObject, "ForceSpawnNetherDemon", OnForceSpawnNetherDemon);
	}
	
	public void OnDisable()
	{
		Messenger<int, int>.RemoveListener(gameObject, MsgKeys.CapturePointUpdate, OnCapturePointUpdate);
		Messenger<int>.RemoveListener(gameObject, "ForceSpawnNetherDemon", OnForceSpawnNetherDemon);
	}
	
	void Update()
	{
		// Fills on the server or when not connected. Connected clients only receive progress.
		if (!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			// Update the ticker
			m_TickerTimer.Update(Time.deltaTime);
			// Is the ticker complete?
			if (m_TickerTimer.GetIsElapsed())
			{
				// Tick the spawner
				AddCount(m_TickAmount);
				// Reset for next time
				m_TickerTimer.Reset();
			}
		}
	}

	public void OnCapturePointUpdate(ref int team0Owned, ref int team1Owned)
	{
		// Find out how many points there are in the lead.
		int teamLead = Mathf.Abs(team0Owned - team1Owned);

		// My team has the lead so fill faster based on the lead
		if (m_TeamID == (int)TEAM.ID.TEAM_1 && team0Owned < team1Owned)
		{
			// Reward the scalar amount the time based on lead
			m_TickAmount = teamLead * m_TickScalarPerPointOwned;
		}
		else if(m_TeamID == (int)TEAM.ID.TEAM_0 && team0Owned > team1Owned)
		{
			m_TickAmount = teamLead * m_TickScalarPerPointOwned;
		}
		else
		{
			// A tied or trailing team falls back to the flat per-tick amount.
			m_TickAmount = m_SpawnerTickPerSecond;
		}
	}

	public void OnForceSpawnNetherDemon(ref int team)
	{
		// Check if receiving force spawn message and for the correct team.
		if(m_TeamID == team)
		{
			// Adding m_Max always reaches the cap, whatever the current fill.
			AddCount(m_Max);
		}
	}

	//helper function
	private void NDPU(int teamID, float current, float max)
	{
		if(uLink.Network.isServerOrCellServer)
		{
			// The server also forwards progress to clients. The local broadcast runs on every
			// peer.
			NetworkObject.sm_Self.SendNetherDemonProgressupdate(teamID, current, max);
		}
		Messenger<int, float, float>.BroadcastToAllListeners("NetherDemonProgressUpdate", ref teamID, ref current, ref max);
	}

	private void AddCount(float amount)
	{
		m_Current = Mathf.Min (m_Current + amount, m_Max);
		// The full value is broadcast before the reset, so bars show full and then empty.
		NDPU(m_TeamID, m_Current, m_Max);
		if (m_Current >= m_Max)
		{
			// Spawn the Nether Demon
			if(m_DemonSpawner != null)
			{
				Debug.Log("Spawning Nether Demon for Team: " + m_TeamID);
				m_DemonSpawner.Spawn();
			}
			m_Current = 0.0f;
			NDPU(m_TeamID, m_Current, m_Max);
		}
	}
}
