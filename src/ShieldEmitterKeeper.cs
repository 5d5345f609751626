/*
 * Turns this object's Renderer on or off from the state of one team's shield emitters. It
 * refreshes on emitter creation, destruction and ID updates, and when the local team changes. The
 * target team is either absolute or relative to the local team. Visibility depends either on a
 * minimum emitter count or on one emitter with a given ID existing.
 */
using UnityEngine;

/// <summary>
/// Shows or hides the renderer depending on the shield emitters of a team.
/// </summary>
public class ShieldEmitterKeeper : MonoBehaviour
{
	public int m_TeamID;

	public int m_RequiredEmittersForVisible = 1;

	public bool m_TeamIsRelative;

	public bool m_CorrespondsToSpecificEmitter;

	/// <summary>
	/// Holds -1 until Start's GetLocalTeam query or a later SetLocalTeam message supplies the local
	/// team.
	/// </summary>
	protected int m_LocalTeamID = -1;

	public void OnEnable()
	{
		Messenger<int, float>.AddListener(base.gameObject, MsgKeys.ShieldEmitterDestroyed, OnShieldEmitterDestroyed);
		Messenger<int>.AddListener(base.gameObject, MsgKeys.ShieldEmitterCreated, OnShieldEmitterCreated);
		Messenger<int>.AddListener(base.gameObject, MsgKeys.ShieldEmitterUpdated, OnShieldEmitterUpdated);
		Messenger<int>.AddListener(base.gameObject, "SetLocalTeam", OnSetLocalTeam);
	}

	public void OnDisable()
	{
		Messenger<int, float>.RemoveListener(base.gameObject, MsgKeys.ShieldEmitterDestroyed, OnShieldEmitterDestroyed);
		Messenger<int>.RemoveListener(base.gameObject, MsgKeys.ShieldEmitterCreated, OnShieldEmitterCreated);
		Messenger<int>.RemoveListener(base.gameObject, MsgKeys.ShieldEmitterUpdated, OnShieldEmitterUpdated);
		Messenger<int>.RemoveListener(base.gameObject, "SetLocalTeam", OnSetLocalTeam);
	}

	public void Start()
	{
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_LocalTeamID);
		UpdateDisplay();
	}

	private void OnShieldEmitterDestroyed(ref int teamID, ref float change)
	{
		if (TeamIsApplicable(teamID))
		{
			UpdateDisplay();
		}
	}

	private void OnShieldEmitterCreated(ref int teamID)
	{
		if (TeamIsApplicable(teamID))
		{
			UpdateDisplay();
		}
	}

	private void OnShieldEmitterUpdated(ref int teamID)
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
			// An absolute target does not depend on the local team, so only relative keepers
			// redraw.
			if (m_TeamIsRelative)
			{
				UpdateDisplay();
			}
		}
	}

	private bool TeamIsApplicable(int teamID)
	{
		// Absolute targets match only their own team. Relative 0 matches the local team, relative
		// 1 matches every other team, and any other relative value matches nothing. Example: with
		// local team 0 and relative 1, an event for team 1 passes.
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
				// Relative 0 resolves to the local team; any other relative value resolves to 1
				// when the local team is 0 and to 0 otherwise.
				testTeamID = ((m_TeamID != 0) ? ((m_LocalTeamID != 0) ? 0 : 1) : m_LocalTeamID);
			}
			if (m_CorrespondsToSpecificEmitter)
			{
				ShieldEmitter emitter = null;
				// Here m_RequiredEmittersForVisible is used as the emitter ID to find, and
				// visibility depends only on whether that emitter answers.
				Messenger<int, int, ShieldEmitter>.BroadcastToAllListeners(MsgKeys.GetShieldEmitterByID, ref testTeamID, ref m_RequiredEmittersForVisible, ref emitter);
				ShowKeeper(null != emitter);
			}
			else
			{
				int Count = 0;
				Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShieldEmitterCount, ref testTeamID, ref Count);
				// Example: with a requirement of 2 and one surviving emitter, the renderer is
				// disabled.
				ShowKeeper(Count >= m_RequiredEmittersForVisible);
			}
		}
	}

	private void ShowKeeper(bool show)
	{
		GetComponent<Renderer>().enabled = show;
	}
}
