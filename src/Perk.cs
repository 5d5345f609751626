using UnityEngine;

/// <summary>
/// Data only. Each perk's settings, such as its option ID and consumable flag, are read by other
/// code.
/// </summary>
public class Perk : MonoBehaviour
{
    public GameObject m_IconMicro = null;       // The Perk's icon for use in the TopBarMicroMap buffs
    public bool m_ComingSoon = false;           // Don't setup the perk, just an icon in the perk menu
    public int m_OptionID = 0;					// The DrameLor option that radio button pressing or sliding will modify
    public bool m_IsConsumable = false;         // Does this perk get consumed when activated?
}
