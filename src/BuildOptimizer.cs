/*
 * Holds serialized references to bundle, audio, scene, material, version, shader, platform, API
 * and lobby-settings components, with two lobby-settings slots, and has no methods of its own.
 */
using UnityEngine;


public class BuildOptimizer : MonoBehaviour
{
	public UsesAssetBundle[] m_UsesAssetBundle;
	public AudioAssetManager m_AudioAssetManager;	
	public SceneBundleManager m_SceneBundleManager;
	public PlatformMaterials m_PlatformMaterials;
	public VersionNumber[] m_VersionNumber;
	public ShaderBundle m_ShaderBundle;
	public PlatformExtraInfo m_PlatformExtraInfo;
	public EndGamesAPI m_EndGamesAPI;
	public Kochava m_Kochava;
	public AssetBundleList m_AssetBundleList;
	public NetworkLobbySettings m_NetworkLobbySettings;
	public NetworkLobbySettings m_NetworkLobbySettingsMobile;
}
