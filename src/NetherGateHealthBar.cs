/*
 * Shows one team's Nether Gate health on a bar and gauge, and hides its panel while health is zero
 * or less. At start it asks the gate for its max with "GetNetherGateMax" and shows full health.
 * After that it follows "NetherGateInitialized" and "NetherGateTookDamage" messages for its own
 * team.
 */
using UnityEngine;

public class NetherGateHealthBar : MonoBehaviour
{
	public int m_TeamID = -1;
	public UIGaugeNumber m_UIGaugeNumber;
	public UIProgressBar m_UIProgressBar;
	public UIPanel m_UIPanel;
	/// <summary>
	/// Tracks whether the panel is shown, so BringIn and Dismiss each run once per change.
	/// </summary>
	private bool m_PanelEnabled = true;

	public void Start()
	{
		// If no gate of this team answers, this stays -1. The display then draws -1/-1: the bar
		// reads 1, but the panel is dismissed because current is not above 0.
		float networkMax = -1.0f;
		Messenger<int, float>.BroadcastToAllListeners("GetNetherGateMax", ref m_TeamID, ref networkMax);
		UpdateDisplay(networkMax, networkMax);
	}
	
	public void OnEnable()
	{
		Messenger<int, float, float>.AddListener(gameObject, "NetherGateTookDamage", OnNetherGateTookDamage);
		Messenger<int, float>.AddListener(gameObject, "NetherGateInitialized", OnNetherGateInitialized);
	}
	
	public void OnDisable()
	{
		Messenger<int, float, float>.RemoveListener(gameObject, "NetherGateTookDamage", OnNetherGateTookDamage);
		Messenger<int, float>.RemoveListener(gameObject, "NetherGateInitialized", OnNetherGateInitialized);
	}
	
	private void OnNetherGateTookDamage(ref int gateTeamID, ref float currentGateHP, ref float maxGateHP)
	{
		if (m_TeamID != (int)TEAM.ID.NONE && gateTeamID == m_TeamID)
		{
			UpdateDisplay(currentGateHP, maxGateHP);
			// NetherGate's OnDestroy reports health as minus its max, so this also catches a
			// destroyed gate. The copies let the shield message take refs without touching the
			// caller's values.
			if(currentGateHP <= 0.0f)
			{
				float tempCurrentHealth = currentGateHP;
				float tempMaxHealth = maxGateHP;
				// Do this to update progress bars one last time
				Messenger<int, float, float>.BroadcastToAllListeners(MsgKeys.CapitalShieldsAltered, ref m_TeamID, ref tempCurrentHealth, ref tempMaxHealth);
			}
		}
	}

	private void OnNetherGateInitialized(ref int teamID, ref float maxHP)
	{
		if (m_TeamID != (int)TEAM.ID.NONE && teamID == m_TeamID)
		{
			UpdateDisplay(maxHP, maxHP);
		}
	}
	
	private void UpdateDisplay(float currentGateHP, float maxGateHP)
	{
		if (null != m_UIProgressBar)
		{
			m_UIProgressBar.Value = currentGateHP / maxGateHP;
		}
		
		if (null != m_UIGaugeNumber)
		{
			m_UIGaugeNumber.SetValue(currentGateHP, maxGateHP);
		}

		// Hide from hud if gate dies.
		if(null != m_UIPanel)
		{
			if(currentGateHP > 0.0f)
			{
				if(!m_PanelEnabled)
				{
					m_UIPanel.BringIn();
					m_PanelEnabled = true;
				}
			}
			else
			{
				// panel is enabled so dismiss
				if(m_PanelEnabled)
				{
					m_UIPanel.Dismiss();
					m_PanelEnabled = false;
				}
			}
		}
	}
}
