/*
 * Holds two option IDs used by the combo pack code, chosen by platform when Init runs. The VK
 * platform gets its own beta pack ID and -1 for the half-off offer.
 */
using UnityEngine;

public static class SurfaceItems 
{
	public static int s_BetaSeasonComboPack;
	public static int s_HalfOffDragonBucks;
	private static bool s_Init = false;
	
	public static void Init()
	{
		if (!s_Init)
		{
			if (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.VK)
			{
				InitForVK();
			}
			else
			{
				InitForDefault();
			}
		}
	}
	
	private static void InitForDefault()
	{
		s_BetaSeasonComboPack = 4377;
		s_HalfOffDragonBucks = 4330; 
	}
	
	private static void InitForVK()
	{
		s_BetaSeasonComboPack = 4417;
		s_HalfOffDragonBucks = -1; 
	}

}
