using UnityEngine;

public class ShaderBundle : MonoBehaviour
{
	public Shader[] m_WebShaders;
	public Shader[] m_MobileShaders;
	public ShaderBundleLoader m_ShaderBundleLoader;

	/// <summary>
	/// Get the name of this related AssetBundle.
	/// </summary>
	/// <returns>The name.</returns>
	public static string GetBundleName()
	{
		// Combined with the bundle hash to form the file name, e.g. "Shaders_" plus the hash.
		return "Shaders";
	}
}
