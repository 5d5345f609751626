/*
 * Sorts achievements with locked ones before unlocked ones and, when the lock state is equal,
 * non-repeatable before repeatable; otherwise it returns 0. Both arguments are cast to
 * Achievement, so passing any other type throws InvalidCastException.
 */
using System.Collections;
using static QuavaVoAPIModels;

/// <summary>
/// Sorting comparer for achievement thumbnails based on unlocked and repeatable status.
/// </summary>
public class NearestAchievementThumbnailSortComparer : IComparer
{
    public int Compare(object x, object y)
    {
        QuavaVoAPIModels.Achievement X = (QuavaVoAPIModels.Achievement)x;
        QuavaVoAPIModels.Achievement Y = (QuavaVoAPIModels.Achievement)y;

        // Example: X unlocked and Y locked returns 1, so X sorts after Y.
        if ((X.IsUnlocked) && (!(Y.IsUnlocked)))
        {
            return 1;
        }
        if ((Y.IsUnlocked) && (!(X.IsUnlocked)))
        {
            return -1;
        }

        if ((X.IsRepeatable) && (!(Y.IsRepeatable)))
        {
            return 1;
        }
        if ((Y.IsRepeatable) && (!(X.IsRepeatable)))
        {
            return -1;
        }

        return 0;
    }
}
