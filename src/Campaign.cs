/*
 * Serializable campaign data for the Unity inspector: campaigns with their steps, and
 * prerequisites given as option IDs with a minimum progress.
 */
using UnityEngine;

[System.Serializable]
public class CampaignPreReq
{
    public int m_OptionID;
    public float m_MinProgress;
}


[System.Serializable]
public class CampaignStep
{
    public int m_OptionID;
    public string m_Scenario;
    public string m_BriefingText;
    public string m_SummaryText;
    public GameObject m_SummaryImagePrefab;
    public string m_ScenarioScene;
    public bool m_Locked;
    /// <summary>
    /// Prerequisites for a single step, separate from the campaign-level m_PreReqs.
    /// </summary>
    public CampaignPreReq[] m_ScenarioPrereqs;
}

[System.Serializable]
public class Campaign
{
    public int m_OptionID;
    public int m_ParentID;
    public string m_Name;
    public GameObject m_SummaryImagePrefab;
    public CampaignType m_Type;
    public string m_SummaryText;
    public string m_BriefingText;
    public CampaignStep[] m_CampaignSteps;
    public CampaignPreReq[] m_PreReqs;
}
