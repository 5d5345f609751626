using UnityEngine;
using System.Collections;
using static PanelLord;

/// <summary>
/// Orders mastery entries: unfinished ones with some XP come first, then the closest to the next
/// level, and ties go to the higher XP.
/// </summary>
public class NearestMasteryThumbnailSortComparer : IComparer
{
	public int Compare(object x, object y)
	{
		MasterySortInfo t1 = (MasterySortInfo)x;
		MasterySortInfo t2 = (MasterySortInfo)y;
		// Cleared mastery levels go to the back
		if (t1.MasteryNextXP == 0 && t2.MasteryNextXP > 0)
			return 1;
		if (t2.MasteryNextXP == 0 && t1.MasteryNextXP > 0)
			return -1;
		// Mastery levels with no XP yet go to the back
		if(t1.MasteryXP == 0 && t2.MasteryXP > 0)
			return 1;
		if(t2.MasteryXP == 0 && t1.MasteryXP > 0)
			return -1;
		// What's left to get
		int t1Need = (t1.MasteryNextXP > 0) ? t1.MasteryNextXP - t1.MasteryXP : 0;
		int t2Need = (t2.MasteryNextXP > 0) ? t2.MasteryNextXP - t2.MasteryXP : 0;
		if (t1Need > t2Need)
			return 1;
		if (t2Need > t1Need)
			return -1;
		if (t1.MasteryXP < t2.MasteryXP)
			return 1;
		if (t2.MasteryXP < t1.MasteryXP)
			return -1;
		return 0;
	}
}
