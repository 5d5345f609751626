// Stand-in for CodeStage Anti-Cheat Toolkit's detectors: detection starts and never reports a cheat.
using System;

namespace CodeStage.AntiCheat.Detectors
{
	public static class ObscuredCheatingDetector
	{
		public static void StartDetection(Action callback)
		{
		}
	}

	public static class SpeedHackDetector
	{
		public static void StartDetection(Action callback)
		{
		}
	}
}
