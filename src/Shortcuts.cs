/*
 * Holds an editor-assigned array of GameObjects; it has no behaviour.
 */
using UnityEngine;

public class Shortcuts : MonoBehaviour
{
	public GameObject[] m_Shortcutlist;
}
