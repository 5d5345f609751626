/*
 * Broadcasts its inspector shake settings as a CameraShake message, which CameraMovement handles
 * through DoShake.
 */
using UnityEngine;

/// <summary>
/// A component which handles camera shake effects.
/// </summary>
[RequireComponent(typeof(BasicEffect))]
public class CameraShakeEffect : MonoBehaviour 
{
    public float Intensity = 0.1f;
    public float Frequency = 0.05f;
    public float DurationFadeIn = 0.2f;
    public float DurationFullIntensity = 0.4f;
    public float DurationFadeOut = 0.4f;

    public void Play()
    {
        // The fields are passed by ref, so a listener can change them.
        Messenger<float,float,float,float,float>.BroadcastToAllListeners("CameraShake", ref Intensity, ref Frequency, ref DurationFadeIn, ref DurationFullIntensity, ref DurationFadeOut);        
    }
}
