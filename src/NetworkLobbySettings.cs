/*
 * Holds default lobby host, port and version as inspector-editable values.
 */
using UnityEngine;

public class NetworkLobbySettings : MonoBehaviour
{
    public string m_DefaultLobbyServerIP = "127.0.0.1";
    public int m_DefaultLobbyPort = 4520;

    public string m_LobbyVersion = "1.0.0.1";
}
