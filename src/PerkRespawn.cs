using UnityEngine;
using System.Collections.Generic;

public class PerkRespawn : MonoBehaviour 
{
    public int m_PerkOptionID = -1;     // ID of the perk we're monitoring
    public float m_CooldownTime = 180.0f;

    protected QuavaVoAPIModels.Option m_PerkOption = null;
    protected Timer m_CooldownTimer = null;
    protected UIGaugeTime m_GaugeTimer = null;			// Timer Gauge 

    // Use this for initialization
    void Start()
    {
        m_GaugeTimer = GetComponentInChildren<UIGaugeTime>();

        m_CooldownTimer = new Timer(m_CooldownTime, true);  // Start out as just elapsed so a player can respawn if they died before the perk was activated.

        // Get the perk's option
        string typeKey = "perk";
        Dictionary<int, QuavaVoAPIModels.Option> options = null;
        Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref typeKey, ref options);
        // No options or an unknown ID leaves m_PerkOption null, and DoInstantRespawn then always
        // returns early.
        if (options != null && options.Count > 0 && options.ContainsKey(m_PerkOptionID))
            m_PerkOption = options[m_PerkOptionID];
    }

    // Update is called once per frame
    public virtual void Update()
    {
        UpdateCooldown();
    }

    public void DoInstantRespawn()
    {
        // Each failed check returns before any currency is spent or the cooldown restarts.
        if (m_CooldownTimer.GetIsElapsed() == false)
            return;  // Must be elapsed...

        if (m_PerkOption == null)
            return;  // No Perk registered/setup...

        if (m_PerkOptionID == -1)
            return;  // Invalid perk Option ID 

        // Check if enough bang
        int currentBang = 0;
        Messenger<int>.BroadcastToAllListeners("GetCurrentBang", ref currentBang);
        // With no listener answering, currentBang stays 0, so any perk with a positive cost is
        // refused.
        if (currentBang < m_PerkOption.IgcCost)
            return;

        // Purchase the perk
        float value = QuavaVoAPIModels.UserOption.s_ProgressCompleted; // Start the Progress at 100%
        int optionValue = 61;
        string errorMsg = null;
        Messenger<int, int, float, string>.BroadcastToAllListeners("DrameLor:SetOption", ref m_PerkOptionID, ref optionValue, ref value, ref errorMsg);

		Messenger.BroadcastToAllListeners("DoInstantRespawn");

        // The cooldown restarts only after the respawn has been broadcast. A refused attempt
        // leaves the timer as it was.
        m_CooldownTimer.Reset();
    }

    protected void UpdateCooldown()
    {
        // The timer advances every frame, even without a gauge, so the cooldown still runs out.
        m_CooldownTimer.Update(Time.deltaTime);
        if (m_GaugeTimer != null)
        {
            float length = m_CooldownTimer.GetLength();
            float currentValue = m_CooldownTimer.GetRemaining();

            // Add in the extra buffer value...
            if (currentValue > 0.0f)
            {
                // While cooling down, the gauge shows an extra tenth of the length, clamped to the
                // length. With 180 s and 30 s left it shows 48 s, and with 1 s left it shows 19 s.
                // It reads empty only once the timer hits zero.
                currentValue = currentValue + (m_CooldownTimer.GetLength() * 0.1f);
                currentValue = Mathf.Clamp(currentValue, 0.0f, length);
            }

            m_GaugeTimer.SetValue(currentValue, length);
        }
    }
}
