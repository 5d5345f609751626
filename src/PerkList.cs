/*
 * Answers two messages sent to this game object, giving the number of perk loadouts or the loadout
 * at a given index, and writes each answer back through a ref argument. Listeners exist only while
 * the component is enabled.
 */
using UnityEngine;

public class PerkList : MonoBehaviour 
{
	public Loadout[] m_Perks;       // Perks player might have
    public Loadout m_HomePerk;      // Perk before picking one.

    protected void OnEnable()
    {
        Messenger<int>.AddListener(gameObject, "GetPerkCount", OnGetPerkCount);
        Messenger<int, Loadout>.AddListener(gameObject, "GetPerkFromIndex", OnGetPerkFromIndex);
    }

    protected void OnDisable()
    {
        Messenger<int>.RemoveListener(gameObject, "GetPerkCount", OnGetPerkCount);
        Messenger<int, Loadout>.RemoveListener(gameObject, "GetPerkFromIndex", OnGetPerkFromIndex);
    }

    public void OnGetPerkCount(ref int PerkCount)
    {
        PerkCount = m_Perks.Length;
    }

    public void OnGetPerkFromIndex(ref int PerkIndex, ref Loadout NewLoadout)
    {
        NewLoadout = GetLoadoutByIndex(PerkIndex);
    }

    /// <summary>
    /// Index -1 gives m_HomePerk, 0 to Length-1 gives an entry of m_Perks, and any other index (say
    /// 5 with three perks) gives null.
    /// </summary>
    protected Loadout GetLoadoutByIndex(int index)
    {
        if (index == -1)
            return m_HomePerk;
        else if (index >= 0 && m_Perks.Length > index)
            return m_Perks[index];

        return null;
    }

}
