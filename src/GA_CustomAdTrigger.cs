using UnityEngine;

/// <summary>
/// One ad trigger: event category, ad network and event id, editable in the inspector.
/// </summary>
[System.Serializable]
public class GA_CustomAdTrigger
{
    //event category
    [SerializeField]
    public GA_AdSupport.GAEventCat eventCat;

    //ad provider
    [SerializeField]
    public GA_AdSupport.GAAdNetwork AdNetwork;

    //event id
    [SerializeField]
    public string eventID = string.Empty;
}
