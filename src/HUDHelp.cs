/*
 * Shows network ping and frame-rate readouts on a HUD panel. A "ToggleHUDHelp" message brings the
 * panel in and refreshes both texts at once, and FixedUpdate then refreshes them each time the
 * timer created in Start elapses. Both values come from listeners that fill in a string passed by
 * reference.
 */
using UnityEngine;

public class HUDHelp : MonoBehaviour
{
	public SpriteText m_NetworkPingDisplay;
	public SpriteText m_FPSDisplay;
	
	public float m_SecondsToRefreshDisplays = 1.0f;

	private UIPanel m_MyPanel;
	protected Timer m_RefreshDisplaysTimer;
	
	public virtual void OnEnable()
	{
		Messenger.AddListener(this.gameObject, "ToggleHUDHelp", OnTAP);
	}

	public virtual void OnDisable()
	{
		Messenger.RemoveListener(this.gameObject, "ToggleHUDHelp", OnTAP);
	}

	public void Start()
	{
		m_MyPanel = this.GetComponent<UIPanel>();
		// Created here rather than in Awake, so the interval is read once and later edits to
		// m_SecondsToRefreshDisplays have no effect.
		m_RefreshDisplaysTimer = new Timer(m_SecondsToRefreshDisplays, true);
	}

	public void FixedUpdate()
	{
		m_RefreshDisplaysTimer.Update(Time.deltaTime);
		if (m_RefreshDisplaysTimer.GetIsElapsed())
		{
			UpdateNetworkPingDisplay();
			UpdateFPSDisplay();
			// Restarting the timer after the refresh gives one refresh per interval.
			m_RefreshDisplaysTimer.Reset();
		}
	}
	
	public void OnTAP()
	{
		if (null != m_MyPanel)
		{
			m_MyPanel.BringIn();
		}

		if ((null != m_NetworkPingDisplay) )
		{
			UpdateNetworkPingDisplay();
		}
		if (null != m_FPSDisplay)
		{
			UpdateFPSDisplay();
		}
	}
	
	private void UpdateNetworkPingDisplay()
	{
		if ((null != m_NetworkPingDisplay) && ! m_NetworkPingDisplay.IsHidden())
		{
			string newText = null;
			Messenger<string>.BroadcastToAllListeners("GetAveragePingString", ref newText);
			m_NetworkPingDisplay.Text = newText;
		}
	}

	private void UpdateFPSDisplay()
	{
		if ((null != m_FPSDisplay) && ! m_FPSDisplay.IsHidden())
		{
			string newText = string.Empty;
			Messenger<string>.BroadcastToAllListeners("GetAverageFPSString", ref newText);
			// When no listener supplies a string, the instantaneous rate is used instead, e.g. a
			// deltaTime of 0.02 gives "50". A deltaTime of 0, as when timeScale is 0, is skipped
			// so no Infinity is shown.
			if (newText == string.Empty && Time.deltaTime != 0)
			{
				newText = (1 / Time.deltaTime).ToString();
			}
			m_FPSDisplay.Text = newText;
		}
	}
}
