/*
 * Inspector data pairing a default and a mobile material under a name; no selection logic lives
 * here.
 */
using UnityEngine;

public class PlatformMaterials : MonoBehaviour
{
	[System.Serializable]
	public class MaterialSwap
	{
		public string 	name;
		public Material m_DefaultMaterial = null;
		public Material m_MobileMaterial = null;
	}
	public MaterialSwap[] m_Materials;
}
