using UnityEngine;

/// <summary>
/// Names the option the player must own for the UI it sits on to be shown.
/// </summary>
public class OptionOwnedUIToggle : MonoBehaviour
{
	public int m_OptionID;
}
