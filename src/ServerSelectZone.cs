/*
 * Keeps one persistent object that records which zone a server loads. On first Awake it reads
 * key=value lines from the server config and takes the Zone value, keeping the default if the file
 * cannot be read. It answers GetServerZone with that name, and on LoadZoneForMatch it stores the
 * new name and loads it.
 */
using UnityEngine;
using System.IO;

public class ServerSelectZone : MonoBehaviour
{
    public string m_ZoneToLoad = "Zone-MOBA";

    static ServerSelectZone m_This;

    private void Awake()
    {
        // A later instance returns here without persisting or registering listeners.
        if(m_This != null)
        {
            return;
        }

        m_This = this; 

        DontDestroyOnLoad(gameObject);
        Messenger<string>.AddListener(gameObject, "GetServerZone", OnGetServerZone);
        Messenger<string>.AddListener(gameObject, MsgKeys.LoadZoneForMatch, OnLoadServerZone);

        // Marks this process as a server for OfflineListener.
        OfflineListener.sm_IsServer = true;

        string sConfigPath = ConfigHelper.GetServerConfig();
        try
        {
            StreamReader sfile = File.OpenText(sConfigPath);

            if (sfile != null)
            {

                while (sfile.EndOfStream == false)
                {
                    string line = sfile.ReadLine();
                    string[] cfgline;

                    // Lines that do not split into exactly two parts, such as blank lines or
                    // "Zone=a=b", are skipped. Keys other than Zone are ignored, and values are
                    // not trimmed.
                    cfgline = line.Split('=');

                    if (cfgline.Length == 2)
                    {

                        switch (cfgline[0])
                        {
                            case "Zone":
                                {
                                    m_ZoneToLoad = cfgline[1];
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                    }
                }

            }
        }
        catch(System.Exception)
        {
            // Any exception while opening or reading lands here. m_ZoneToLoad keeps its default or
            // the last Zone read before the failure.
            Utilities.LogDate("No server config file found:" + sConfigPath);
        }
        Utilities.LogDate("Zone to load:" + m_ZoneToLoad);

    }

    void Start()
    {

    }

    void OnDestroy()
    {
        // Only the first instance registered, so only it unregisters and clears the static slot.
        if(this == m_This)
        {
            Messenger<string>.RemoveListener(gameObject, "GetServerZone", OnGetServerZone);
            Messenger<string>.RemoveListener(gameObject, MsgKeys.LoadZoneForMatch, OnLoadServerZone);
            m_This = null;
        }
    }

    public void OnGetServerZone(ref string ZoneName)
    {
        ZoneName = m_ZoneToLoad;
    }

    public void OnLoadServerZone(ref string zoneToLoad)
    {
        m_ZoneToLoad = zoneToLoad;

        LoadLevelUtility.LoadLevel(zoneToLoad);
    }
}
