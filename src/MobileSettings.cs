/*
 * Disables scene fog at startup when running on a mobile platform.
 */
using UnityEngine;

public class MobileSettings : MonoBehaviour 
{
    private void Start()
    {
        if (PlatformExtraInfo.IsMobile(true))
        {
            RenderSettings.fog = false;
        }
    }
}
