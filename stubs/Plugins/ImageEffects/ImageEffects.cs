// Stand-in for the Unity image effects (Glow, Grayscale, Blur): plain components, as the stand-in engine draws nothing.
using UnityEngine;

public class GlowEffect : MonoBehaviour
{
	// Set by the game while quality settings hold the effect off.
	public bool DisabledBecauseOfQualitySettings = false;

	// The glow is too costly below the "Good" quality level (Fastest is 0).
	public bool ShouldDisableDueToQuality()
	{
		return QualitySettings.GetQualityLevel() < 3;
	}
}

public class GrayscaleEffect : MonoBehaviour
{
}

public class BlurEffect : MonoBehaviour
{
}
