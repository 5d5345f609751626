using UnityEngine;

public class Weapon : MonoBehaviour
{
    public string m_WeaponName;
 	public bool botsCanSelect;

    public bool botsCanSelect_TutorialAllies;
    public bool botsCanSelect_TutorialEnemies;

    //extra per-weapon suffix that gets swapped in to a bot's name - example
    //  Starstream (Explosive) when there are multiple explosive weapons
    public string botNameSuffix = string.Empty;

	/// <summary>
	/// Holds two loadout slots unless the inspector sets another size.
	/// </summary>
	public Loadout[] m_Loadouts = new Loadout[2];
}
