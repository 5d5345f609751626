/*
 * Sorts options in ascending OptionID order for ArrayList.Sort; both arguments must be Option.
 */
using System;
using System.Collections;
using static QuavaVoAPIModels;

public class MapVoteSortComparer : IComparer
{
	public int Compare(object x, object y)
	{
		Option a = (Option)x;
		Option b = (Option)y;
		return a.OptionID.CompareTo(b.OptionID);
	}
}
