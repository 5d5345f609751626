using UnityEngine;

/// <summary>
/// Component for monitoring and updating the UI
/// using messages from the app.
/// </summary>
public class CapitalShieldsKeeper : MonoBehaviour
{
	public int m_TeamID; //the team we are watching, is ignored if m_TeamIsRelative is true
	public bool m_TeamIsRelative; //if true, will use 0 for local and 1 for opponent
	
	public UIGaugeNumber m_UIGaugeNumber;
	public UIProgressBar m_UIProgressBar;
	public UIPanel m_UIPanel;
    public bool m_PanelEnabled = true;
    /// <summary>
    /// This is -1 until the local team is known. In relative mode that makes team 1 resolve to 0.
    /// </summary>
    protected int m_LocalTeamID = -1;

    /// <summary>
    /// Register for messages.
    /// </summary>
    public void OnEnable()
    {
        Messenger<int, float, float>.AddListener(gameObject, MsgKeys.CapitalShieldsAltered, OnCapitalShieldsAltered);
		Messenger<int>.AddListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
		Messenger<int>.AddListener(gameObject, MsgKeys.CapitalShieldsCreated, OnCapitalShieldsCreated);
    }

    /// <summary>
    /// Deregister for messages.
    /// </summary>
    public void OnDisable()
    {
        Messenger<int, float, float>.RemoveListener(gameObject, MsgKeys.CapitalShieldsAltered, OnCapitalShieldsAltered);
		Messenger<int>.RemoveListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
		Messenger<int>.RemoveListener(gameObject, MsgKeys.CapitalShieldsCreated, OnCapitalShieldsCreated);
    }

    public void Start()
    {
		// Queries the local team once. If nobody answers, it stays -1 until SetLocalTeam arrives.
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_LocalTeamID);
		float curShieldValue, maxShieldValue;
		GetCapitalShieldValues(out curShieldValue, out maxShieldValue);
		UpdateDisplay(curShieldValue, maxShieldValue);
    }

	/// <summary>
	/// Handles the CaptialShieldsAltered event, which occurs whenever a Captial ship's shields are modified.
	/// </summary>
	/// <param name="teamID">team whose captial ship was altered</param>
	/// <param name="Current">current value of the captial ship's shields</param>
	/// <param name="Max">max value of the captial ship's shields</param>
    private void OnCapitalShieldsAltered(ref int teamID, ref float Current, ref float Max)
    {
        // In relative mode, 0 matches the local team and 1 matches any team other than the local
        // one.
        if((!m_TeamIsRelative && m_TeamID == teamID) ||
			(m_TeamIsRelative && m_TeamID == 0 && m_LocalTeamID == teamID) ||
			(m_TeamIsRelative && m_TeamID == 1 && m_LocalTeamID != teamID))
		{
			UpdateDisplay(Current, Max);
		}
    }

    /// <summary>
    /// Update to account for local team changing.
    /// </summary>
    private void OnSetLocalTeam(ref int LocalTeam)
    {
        if (m_LocalTeamID != LocalTeam)
        {
            m_LocalTeamID = LocalTeam;

            if (m_TeamIsRelative)
            {
                float curShieldValue, maxShieldValue;
                GetCapitalShieldValues(out curShieldValue, out maxShieldValue);
                UpdateDisplay(curShieldValue, maxShieldValue);
            }
        }
    }

	/// <summary>
	/// Any team's creation triggers a refresh. The values are re-queried for this keeper's own
	/// team.
	/// </summary>
	private void OnCapitalShieldsCreated(ref int Team)
	{
		float Current, Max; 
		GetCapitalShieldValues(out Current, out Max);
		UpdateDisplay(Current, Max);
		
	}

	private void GetCapitalShieldValues(out float Current,out float Max)
	{
		int ShieldsToDispalyTeamID = m_TeamID;
		if(m_TeamIsRelative)
		{
			// Assumes teams 0 and 1. For the opponent, local 0 gives 1 and any other local ID
			// gives 0; e.g. local 1 shows team 0.
			ShieldsToDispalyTeamID = (m_TeamID == 0 ? m_LocalTeamID : ( m_LocalTeamID == 0 ? 1 : 0));
		}

		Current = 0.0f;
		// If no listener answers, Current stays 0 and Max is the gauge maximum or 1500, so the
		// panel is dismissed.
		Max = m_UIGaugeNumber == null ? 1500.0f : m_UIGaugeNumber.m_MaxValue;
		
		Messenger<int, float, float>.BroadcastToAllListeners(MsgKeys.GetCapitalShields, ref ShieldsToDispalyTeamID, ref Current, ref Max);
		
	}

	/// <summary>
	/// Update the GUI display with the new Capital Ship shield values
	/// </summary>
	private void UpdateDisplay(float Current, float Max)
	{
		if(null != m_UIGaugeNumber)
		{
			m_UIGaugeNumber.SetValue(Current, 0.0f);
		}
		
		if(null != m_UIProgressBar)
		{
			// A fraction of the maximum, e.g. 750/1500 gives 0.5.
			m_UIProgressBar.Value = Current/Max;
		}

        if (null != m_UIPanel)
        {
            // The panel shows while shields are above zero and is dismissed at zero or below.
            // m_PanelEnabled starts true and makes BringIn/Dismiss fire only on a change.
            if (Current > 0)
            {
                if (!this.m_PanelEnabled)
                {
                    this.m_UIPanel.BringIn();
                    this.m_PanelEnabled = true;
                }
            }
            else
            {
                if (this.m_PanelEnabled)
                {
                    this.m_UIPanel.Dismiss();
                    this.m_PanelEnabled = false;
                }
            }
        }
	}

}
