/*
 * Asset that holds an array of RaceNode references.
 */
using UnityEngine;

public class RaceLine : ScriptableObject{
	public RaceNode[] m_RaceNodeList;
}
