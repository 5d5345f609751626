/*
 * Fills a mission panel from the current mission each time it is brought in, and handles its claim
 * and skip buttons. Start binds both buttons to handler methods by name. OnBringInStart reloads
 * the mission from MissionManager and RefreshControls writes text and button visibility from it.
 * Skipping completes the mission directly in dev builds; otherwise it broadcasts a
 * "PurchaseDialog" message carrying the option ID and PC currency. Every UI reference is optional
 * and is skipped when unassigned.
 */
using UnityEngine;
using System.Text;

public class MissionDialog : PanelUtility
{
    public SpriteText m_HeaderText;
    public SpriteText m_MissionText;
    public SpriteText m_RewardText;
    public UIButton m_ClaimButton;
    public UIButton m_SkipButton;
    public SpriteText m_SkipCostText;
    public SpriteText m_ProgressHeaderText;
    public SpriteText m_ProgressText;

    private MissionManager.Mission m_CurrentMission = null;
    private UIPanel m_ThisPanel;

    public override void Start()
    {
        base.Start();
        m_ThisPanel = gameObject.GetComponent<UIPanel>();
        // The buttons find their handlers by method-name string, so renaming OnClaimReward or
        // OnSkip silently breaks these bindings.
        if (null != m_ClaimButton)
        {
            m_ClaimButton.scriptWithMethodToInvoke = this;
            m_ClaimButton.methodToInvoke = "OnClaimReward";
        }
        if (null != m_SkipButton)
        {
            m_SkipButton.scriptWithMethodToInvoke = this;
            m_SkipButton.methodToInvoke = "OnSkip";
        }
    }

    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);
        // The mission is re-read on every bring-in; if it comes back null, RefreshControls returns
        // early and the controls keep whatever the previous showing set.
        m_CurrentMission = MissionManager.GetCurrentMission();
        RefreshControls();
    }

    public void OnClose()
    {
        // Dismisses only while m_IsVisible is set, so calling this on a hidden panel does nothing.
        if (m_IsVisible)
        {
            m_ThisPanel.Dismiss();
        }
    }

    public void OnClaimReward()
    {
        this.OnClose();
        MissionManager.ClaimCurrentReward();
    }

    public void OnSkip()
    {
        if (null != m_CurrentMission)
        {
            this.OnClose();
            // The dev branch ignores PcCost. Outside dev, a mission with zero PcCost just closes
            // the panel with no further action.
            if (GlobalSettings.IsDev)
            {
                MissionManager.CompleteMission(m_CurrentMission.Option.OptionID);
            }
            else if (m_CurrentMission.Option.PcCost > 0)
            {
                PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.PC;
                Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog",
                                                                                         ref m_CurrentMission.Option.OptionID,
                                                                                         ref currency);
            }
        }
    }

    private void RefreshControls()
    {
        if (null == m_CurrentMission)
        {
            return;
        }

        if (null != m_HeaderText)
        {
            m_HeaderText.Text = m_CurrentMission.Option.LongName;
        }

        if (null != m_MissionText)
        {
            m_MissionText.Text = m_CurrentMission.Option.Description;
        }

        if (null != m_RewardText)
        {
            m_RewardText.Text = GetRewardText();
        }

        if (null != m_SkipCostText)
        {
            m_SkipCostText.Text = m_CurrentMission.Option.PcCost.ToString();
        }

        if (null != m_ClaimButton)
        {
            // Claim appears only for completed missions. Skip appears only for unfinished ones
            // that cost PC or run in dev, matching the branches in OnSkip.
            m_ClaimButton.gameObject.SetActive(m_CurrentMission.Data.Completed);
        }

        if (null != m_SkipButton)
        {
            m_SkipButton.gameObject.SetActive(!m_CurrentMission.Data.Completed &&
                                              (m_CurrentMission.Option.PcCost > 0 || GlobalSettings.IsDev));
        }

        // Progress
        if (null != m_ProgressHeaderText && null != m_ProgressText)
        {
            // Hide the progress controls if the total is one or less.
            bool activemode = false;
            // For example, Total 5 and Progress 2 show "2 / 5". A Total of 1 hides both labels and
            // leaves the old progress text untouched.
            if (m_CurrentMission.Total > 1)
            {
                activemode = true;
                m_ProgressText.Text = string.Format("{0} / {1}", m_CurrentMission.Data.Progress, m_CurrentMission.Total);
            }
            m_ProgressHeaderText.gameObject.SetActive(activemode);
            m_ProgressText.gameObject.SetActive(activemode);
        }
    }

    private string GetRewardText()
    {
        if (null == m_CurrentMission)
        {
            return string.Empty;
        }

        StringBuilder sb = new StringBuilder();
        // A reward of zero or less yields empty text. A reward of 50 yields "50" followed by the
        // translated crystals label.
        if (m_CurrentMission.Option.IgcReward > 0)
        {
            sb.AppendFormat("{0} {1}", m_CurrentMission.Option.IgcReward, LocalizationManager.Translate("UImainmenuassets_Crystals", null, new object[0]));
        }

        return sb.ToString();
    }
}
