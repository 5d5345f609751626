/*
 * At start, copies the inspector license key into uLink and the lobby token into a static field;
 * null or empty values change nothing.
 */
using UnityEngine;
using uLink;

public class NetworkLicense : UnityEngine.MonoBehaviour
{
    public string m_NetworkLicense = string.Empty;
    public string m_NetworkLobbyToken = string.Empty;
   
    void Start()
    {
        if ( m_NetworkLicense != null && m_NetworkLicense.Length > 0 )
		{
	        uLink.Network.licenseKey = m_NetworkLicense;
        }

		if ( m_NetworkLobbyToken != null && m_NetworkLobbyToken.Length > 0 )
		{
			NetworkLobbyToken = m_NetworkLobbyToken;
		}
    }

    public static string NetworkLobbyToken = string.Empty;
}
