/*
 * A GUI list entry that toggles its own selection on each tap and announces it by Messenger. It
 * also tracks a locked state set by lock and unlock broadcasts that carry its m_OptionID.
 */
using UnityEngine;

/// <summary>
/// A component which represents a
/// clickable campaign entry in the
/// GUI.
/// </summary>
public class CampaignEntry : MonoBehaviour 
{
	public GameObject m_TitleText;
	public GameObject m_DetailsText;
	public GameObject m_Icons;
    public GameObject m_SelectionBackground;
    public GameObject m_LockIcon;
    public GameObject m_SelectionButton;

    public int m_OptionID;
    public bool m_Selected;
    public bool m_Locked;

	private void Start()
	{
        // Requires m_SelectionButton to carry a UIButton component.
        UIButton clickyClicky = m_SelectionButton.GetComponent<UIButton>();
        clickyClicky.AddInputDelegate(new EZInputDelegate(OnSelectionButtonPressed));
    }

	private void OnEnable()
	{
        Messenger<int>.AddListener(this.gameObject, "UnlockCampaign", OnUnlockCampaign);
        Messenger<int>.AddListener(this.gameObject, "LockCampaign", OnLockCampaign);
	}

	private void OnDisable()
	{
        Messenger<int>.RemoveListener(this.gameObject, "UnlockCampaign", OnUnlockCampaign);
        Messenger<int>.RemoveListener(this.gameObject, "LockCampaign", OnLockCampaign);
    }

    private void OnUnlockCampaign(ref int campaignID)
    {
        // Lock and unlock broadcasts reach every entry, so each entry compares the ID with its
        // own.
        if (campaignID == this.m_OptionID)
        {
            m_LockIcon.SetActive(false);
            m_Locked = false;
        }
    }

    private void OnLockCampaign(ref int campaignID)
    {
        if (campaignID == this.m_OptionID)
        {
            m_Locked = true;
            m_LockIcon.SetActive(true);
        }
    }

    private void OnSelectionButtonPressed(ref POINTER_INFO ptr)
    {
		// Only taps count. Each tap alternates between selected and deselected, broadcasting this
		// entry's ID and lock state; other entries are not deselected here.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			if (!this.m_Selected)
			{
				Messenger<int, bool>.BroadcastToAllListeners("CampaignEntrySelected", ref m_OptionID, ref m_Locked);
				m_Selected = true;
				m_SelectionBackground.SetActive(true);        
			}
			else
			{
				Messenger<int, bool>.BroadcastToAllListeners("CampaignEntryDeSelected", ref m_OptionID, ref m_Locked);
				m_Selected = false;
				m_SelectionBackground.SetActive(false);
			}
		}
    }
}
