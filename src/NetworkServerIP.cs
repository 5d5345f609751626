/*
 * Returns the fixed loopback address as the server IP.
 */
using UnityEngine;

public class NetworkServerIP : uLink.MonoBehaviour
{
    private string m_ServerIP = "127.0.0.1";

    public string GetServerIP()
    {
        return m_ServerIP;
    }
}
