/*
 * Applies inspector-set fog color, ambient light, fog density and linear fog start and end
 * distances to RenderSettings once at Start. It does not set the fog mode, so the scene's current
 * mode decides whether density or the linear distances take effect.
 */
using UnityEngine;

public class ChangeFogColor : MonoBehaviour
{
    public float FogDensity = 0.05f;
    public float LinearFogStart = 250;
    public float LinearFogEnd = 1300;
    public Color FogColor;
    public Color AmbientLightColor;

    // Use this for initialization
    void Start()
    {
        RenderSettings.fogColor                     = FogColor;
        RenderSettings.ambientLight                 = AmbientLightColor;

        RenderSettings.fogDensity                   = FogDensity;
        RenderSettings.fogStartDistance             = LinearFogStart;
        RenderSettings.fogEndDistance               = LinearFogEnd;
    }
}
