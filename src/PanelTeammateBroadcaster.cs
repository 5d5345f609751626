/*
 * Broadcasts its teammate panels with its team number under AddTeammatePanels once in Start,
 * skipping an empty array.
 */
using UnityEngine;

public class PanelTeammateBroadcaster : MonoBehaviour
{
	public PanelTeammate[] m_teammatePanels;
	public int m_team;

	void Start()
	{
		SendTeamMatePanels();
	}

	public void OnEnable()
	{
	}

	public void OnDisable()
	{
	}

	private void SendTeamMatePanels()
	{
		if(m_teammatePanels.Length > 0)
		{
			Messenger<int, PanelTeammate[]>.BroadcastToAllListeners("AddTeammatePanels", ref m_team, ref m_teammatePanels);
		}		
	}
}
