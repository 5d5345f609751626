/*
 * Inspector data pairing each default shader with a WiiU replacement; holds no logic.
 */
using UnityEngine;

public class PlatformShaders : MonoBehaviour
{
	[System.Serializable]
	public class ShaderSwap
	{
		public Shader m_DefaultShader = null;
		public Shader m_WiiUShader = null;
	}
	public ShaderSwap[] m_Shaders;
}
