/*
 * Orders Leader objects by ascending rank for sorting non-generic collections, and equal ranks
 * compare as 0.
 */
using System.Collections;
using static QuavaVoAPIModels;
using UnityEngine;

public class LeaderboardEntrySortComparer : IComparer
{
    #region IComparer implementation

    public int Compare(object x, object y)
    {
        Leader a = (Leader)x;
        Leader b = (Leader)y;
        
        if (a.Rank < b.Rank)
            return -1;
        else if (b.Rank < a.Rank)
            return 1;

        return 0;
    }

    #endregion
}
