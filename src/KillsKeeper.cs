/*
 * Keeps kill totals for two teams and shows each one on that team's gauge whenever a KillsScored
 * message adds to it.
 */
using UnityEngine;

public class KillsKeeper : MonoBehaviour
{    
    public UIGaugeNumber[] m_GaugesByTeam;

    private int[] kills = new int[2];

    public void OnEnable()
    {
        Messenger<int, int>.AddListener(gameObject, MsgKeys.KillsScored, OnKillsScored);
    }

    public void OnDisable()
    {
        Messenger<int, int>.RemoveListener(gameObject, MsgKeys.KillsScored, OnKillsScored);
    }

    private void OnKillsScored(ref int teamID, ref int newKillsToAdd)
    {         
        if (teamID >= 0 && teamID < kills.Length)
        {
            // A negative count subtracts, and team IDs outside 0 to 1 are ignored here and in
            // UpdateDisplay.
            kills[teamID] += newKillsToAdd;
        }
        UpdateDisplay(teamID);
    }

    private void UpdateDisplay(int teamID) {       
        // Gauges beyond the two tracked teams are never set.
        if (m_GaugesByTeam != null && teamID >= 0 && teamID < kills.Length && teamID < m_GaugesByTeam.Length)
            m_GaugesByTeam[teamID].SetValue(kills[teamID]);
    }
}
