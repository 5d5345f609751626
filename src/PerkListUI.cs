using UnityEngine;

public class PerkListUI : MonoBehaviour 
{
    [System.Serializable]
    public class SPerkInfo
    {
        public int optionID;                // Option ID to store information in 
        public QuavaVoAPIModels.Option option;    // Cache the quavavo ID
        public int minUpgradeLevel;         // Needs to be at least this level before selecting it is allowed
        public float cooldown;              // The cooldown of this perk
		public float duration = 0.0f;		// If this perk has a duration instead of being consumed as it's used. (0.0f == no duration).
	}

	public SPerkInfo[] m_PerkInfo;			// Perks player might have

    protected void OnEnable()
    {
        Messenger<int>.AddListener(gameObject, "GetPerkCount", OnGetPerkCount);
        Messenger<int, SPerkInfo>.AddListener(gameObject, "GetPerkInfoFromIndex", OnGetPerkFromIndex);
    }

    protected void OnDisable()
    {
        Messenger<int>.RemoveListener(gameObject, "GetPerkCount", OnGetPerkCount);
        Messenger<int, SPerkInfo>.RemoveListener(gameObject, "GetPerkInfoFromIndex", OnGetPerkFromIndex);
    }

    public void OnGetPerkCount(ref int PerkCount)
    {
        PerkCount = m_PerkInfo.Length;
    }

    public void OnGetPerkFromIndex(ref int PerkIndex, ref SPerkInfo Perk)
    {
        Perk = ByIndex(PerkIndex);
    }

    /// <summary>
    /// The option is looked up on first use and cached on the shared SPerkInfo, so later calls skip
    /// the lookup. If the lookup fails, null is returned and nothing is cached, so the next call
    /// tries again.
    /// </summary>
    protected SPerkInfo ByIndex(int index)
    {
        SPerkInfo perk = null;

        // Negative or too-large indexes give null. Unlike PerkList, -1 has no special meaning
        // here.
        if (index >= 0 && m_PerkInfo.Length > index)
        {
            perk = m_PerkInfo[index];

            if (perk.option == null)
            {
                // Get the endgame option for that ID
                if (!EndGamesAPIUtilities.GetOption(perk.optionID, out perk.option, ENDGames.Localization.Locale.xx))
                    return null;
            }
        }

        return perk;
    }
}
