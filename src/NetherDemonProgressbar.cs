/*
 * Shows one team's progress toward a Nether Demon on a gauge and a bar, and raises an alert when a
 * higher threshold is crossed. Updates arrive as "NetherDemonProgressUpdate" messages carrying
 * team, current and max, and only those matching m_TeamID redraw.
 */
using UnityEngine;

public class NetherDemonProgressbar : MonoBehaviour
{
	public int m_TeamID = -1;
	public UIGaugeNumber m_UIGaugeNumber;
	public UIProgressBar m_UIProgressBar;
	
	[System.Serializable]
	public class AlertPercent { public Alert alert; public float percentFull; }
	/// <summary>
	/// Thresholds are fractions compared against Current/Max. Their order in the array does not
	/// matter, since the lookup keeps the highest one reached.
	/// </summary>
	public AlertPercent[] m_AlertAtPercentages;
	/// <summary>
	/// Fraction from the previous update, starting at 0; it tells which threshold was already
	/// reached.
	/// </summary>
	protected float m_PrevPercent;
	
	
	public void OnEnable()
	{
		Messenger<int, float, float>.AddListener(gameObject, "NetherDemonProgressUpdate", OnNetherDemonProgressUpdate);
	}
	
	public void OnDisable()
	{
		Messenger<int, float, float>.RemoveListener(gameObject, "NetherDemonProgressUpdate", OnNetherDemonProgressUpdate);
	}
	
	private void UpdateDisplay(float Current, float Max)
	{
		float percent = Current / Max;
		if (null != m_UIGaugeNumber)
		{
			m_UIGaugeNumber.SetValue(Current, Max);
		}
		if (null != m_UIProgressBar)
		{
			m_UIProgressBar.Value = percent;
		}
		if (Mathf.Abs(percent - m_PrevPercent) > Mathf.Epsilon)
		{
			CheckAlerts(m_PrevPercent, percent);
		}
		m_PrevPercent = percent;
	}
	
	private void CheckAlerts(float prevPercent, float curPercent)
	{
		// Servers skip alerts, so alerts are only raised on clients.
		if (!uLink.Network.isServerOrCellServer && m_AlertAtPercentages != null && m_AlertAtPercentages.Length > 0)
		{
			int oldAlert = GetAlertIndex(prevPercent);
			int curAlert = GetAlertIndex(curPercent);
			// Only a rise fires. With thresholds 0.5 and 0.9, going from 0.4 to 0.95 moves the
			// index from -1 to the 0.9 entry and raises just that alert. A drop back to 0 fires
			// nothing.
			if (curAlert > oldAlert)
			{
				Alert alert = m_AlertAtPercentages[curAlert].alert;
				if (null != alert)
				{
					Alert alertInst = Instantiate(alert) as Alert;
					alertInst.victim = gameObject;
					alertInst.teamID = m_TeamID;
					Messenger<Alert>.BroadcastToAllListeners(MsgKeys.Alert, ref alertInst);
				}
			}
		}
	}
	
	private int GetAlertIndex(float percent)
	{
		int alertIndex = -1;
		float oldAlertFull = 0.0f;
		for (int i = 0; i < m_AlertAtPercentages.Length; ++i)
		{
			// Get the highest threshold reached
			if (percent >= m_AlertAtPercentages[i].percentFull && m_AlertAtPercentages[i].percentFull >= oldAlertFull)
			{
				alertIndex = i;
				oldAlertFull = m_AlertAtPercentages[i].percentFull;
			}
		}
		return alertIndex;
	}
	
	// Messages
	private void OnNetherDemonProgressUpdate(ref int teamID, ref float currentValue, ref float maxValue)
	{
		if (m_TeamID == teamID)
		{
			UpdateDisplay(currentValue, maxValue);
		}
	}
}
