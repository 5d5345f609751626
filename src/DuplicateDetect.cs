/*
 * Destroys its own object in Awake when another active DuplicateDetect with the same m_Identifier
 * already exists, so the first object with an identifier survives later arrivals. A static list
 * tracks instances from Awake to OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class DuplicateDetect : MonoBehaviour {
	public string m_Identifier = "UniqueID";
	
	protected bool m_Enabled = false;
	protected static List<DuplicateDetect> sm_DuplicateDetectList = new List<DuplicateDetect>();
	
	void Awake()
	{
		sm_DuplicateDetectList.Add(this);
	
		// FindObjectsOfType returns only active objects, so an inactive holder of the same
		// identifier does not count.
		DuplicateDetect[] olderDuplicates = FindObjectsOfType(typeof(DuplicateDetect)) as DuplicateDetect[];
	
		for (int iter = 0; iter < olderDuplicates.Length; ++iter)
		{
			if (olderDuplicates[iter] != this && olderDuplicates[iter].m_Identifier == m_Identifier)
			{
				// DestroyImmediate removes the newer duplicate at once rather than at the end of
				// the frame.
				DestroyImmediate(gameObject);
				return;
			}
		}		
	}
	
	void OnDestroy()
	{
		sm_DuplicateDetectList.Remove(this);
	}
	
	void OnEnable()
	{	
		if (!m_Enabled)
			m_Enabled = true;	
	}
	
	void OnDisable()
	{	
		if (m_Enabled)
			m_Enabled = false;				
	}
}
