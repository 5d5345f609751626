/*
 * Turns this object's Renderer on or off from the state of one team's shield batteries. It
 * rechecks whenever a battery is created, destroyed or gets its ID, and when the local team
 * changes. The team is either absolute or relative to the local team. Visibility comes either from
 * a battery count or from whether one battery with a given ID exists.
 */
using UnityEngine;

/// <summary>
/// Shows or hides the renderer depending on the shield batteries of a team.
/// </summary>
public class ShieldBatteryKeeper : MonoBehaviour
{
	public int m_TeamID;

	public int m_RequiredBatteriesForVisible = 1;

	public bool m_TeamIsRelative;

	public bool m_CorrespondsToSpecificBattery;

	/// <summary>
	/// Stays -1 until GetLocalTeam is answered in Start or a SetLocalTeam message arrives.
	/// </summary>
	protected int m_LocalTeamID = -1;

	public void OnEnable()
	{
		Messenger<int, float>.AddListener(base.gameObject, MsgKeys.ShieldBatteryDestroyed, OnShieldBatteryDestroyed);
		Messenger<int>.AddListener(base.gameObject, MsgKeys.ShieldBatteryCreated, OnShieldBatteryCreated);
		Messenger<int>.AddListener(base.gameObject, MsgKeys.ShieldBatteryUpdated, OnShieldBatteryUpdated);
		Messenger<int>.AddListener(base.gameObject, "SetLocalTeam", OnSetLocalTeam);
	}

	public void OnDisable()
	{
		Messenger<int, float>.RemoveListener(base.gameObject, MsgKeys.ShieldBatteryDestroyed, OnShieldBatteryDestroyed);
		Messenger<int>.RemoveListener(base.gameObject, MsgKeys.ShieldBatteryCreated, OnShieldBatteryCreated);
		Messenger<int>.RemoveListener(base.gameObject, MsgKeys.ShieldBatteryUpdated, OnShieldBatteryUpdated);
		Messenger<int>.RemoveListener(base.gameObject, "SetLocalTeam", OnSetLocalTeam);
	}

	public void Start()
	{
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_LocalTeamID);
		UpdateDisplay();
	}

	private void OnShieldBatteryDestroyed(ref int teamID, ref float change)
	{
		if (TeamIsApplicable(teamID))
		{
			UpdateDisplay();
		}
	}

	private void OnShieldBatteryCreated(ref int teamID)
	{
		if (TeamIsApplicable(teamID))
		{
			UpdateDisplay();
		}
	}

	private void OnShieldBatteryUpdated(ref int teamID)
	{
		if (TeamIsApplicable(teamID))
		{
			UpdateDisplay();
		}
	}

	private void OnSetLocalTeam(ref int LocalTeam)
	{
		if (m_LocalTeamID != LocalTeam)
		{
			m_LocalTeamID = LocalTeam;
			// Only a relative target depends on the local team, so absolute keepers skip the
			// refresh.
			if (m_TeamIsRelative)
			{
				UpdateDisplay();
			}
		}
	}

	private bool TeamIsApplicable(int teamID)
	{
		// Returns true for an absolute match, for relative 0 when teamID is the local team, and
		// for relative 1 when teamID is any other team; any other relative value gives false.
		// Example: with local team 1 and relative 1, an event for team 0 returns true.
		if ((m_TeamIsRelative || m_TeamID != teamID) && (!m_TeamIsRelative || m_TeamID != 0 || m_LocalTeamID != teamID))
		{
			if (m_TeamIsRelative && m_TeamID == 1)
			{
				return m_LocalTeamID != teamID;
			}
			return false;
		}
		return true;
	}

	private void UpdateDisplay()
	{
		if (null != GetComponent<Renderer>())
		{
			int testTeamID = m_TeamID;
			if (m_TeamIsRelative)
			{
				// Relative 0 means the local team; any other relative value means team 1 when the
				// local team is 0, and team 0 otherwise.
				testTeamID = ((m_TeamID != 0) ? ((m_LocalTeamID != 0) ? 0 : 1) : m_LocalTeamID);
			}
			if (m_CorrespondsToSpecificBattery)
			{
				ShieldBattery battery = null;
				// In this mode m_RequiredBatteriesForVisible is used as the battery ID to look
				// for, and the object is shown only if that battery answers.
				Messenger<int, int, ShieldBattery>.BroadcastToAllListeners(MsgKeys.GetShieldBatteryByID, ref testTeamID, ref m_RequiredBatteriesForVisible, ref battery);
				ShowKeeper(null != battery);
			}
			else
			{
				int Count = 0;
				Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShieldBatteryCount, ref testTeamID, ref Count);
				// Example: with the default requirement of 1, the object hides as soon as the
				// team's count drops to 0.
				ShowKeeper(Count >= m_RequiredBatteriesForVisible);
			}
		}
	}

	private void ShowKeeper(bool show)
	{
		GetComponent<Renderer>().enabled = show;
	}
}
