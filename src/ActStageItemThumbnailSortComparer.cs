/*
 * Orders ActStageList.ItemValues entries by ascending stage index, for non-generic sorting; both
 * arguments must be that type.
 */
using UnityEngine;
using System.Collections;

public class ActStageItemThumbnailSortComparer : IComparer
{
	#region IComparer
	public int Compare(object x, object y)
	{
		ActStageList.ItemValues xValue = (ActStageList.ItemValues)x;
		ActStageList.ItemValues yValue = (ActStageList.ItemValues)y;
		
		return xValue.stageIndex.CompareTo(yValue.stageIndex);
	}
	#endregion // IComparer
}
