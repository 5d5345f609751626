/*
 * Sorts PanelLord.MasterySortInfo entries by MasteryXP from most to least; equal XP compares as 0.
 */
using System.Collections;
using static QuavaVoAPIModels;

public class MasteryThumbnailSortComparer : IComparer
{
	public int Compare(object x, object y)
	{
		PanelLord.MasterySortInfo a = (PanelLord.MasterySortInfo)x;
		PanelLord.MasterySortInfo b = (PanelLord.MasterySortInfo)y;

		// This is sorted backwards (big to small);

		if (a.MasteryXP < b.MasteryXP)
		{
			return 1;
		}
		else if (b.MasteryXP < a.MasteryXP)
		{
			return -1;
		}
		else return 0;
	}
}
