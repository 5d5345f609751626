/*
 * Orders the ItemValues entries that the thumbnail container builds, for use with ArrayList.Sort.
 * Compare walks the configured sort rules in priority order, and the first rule under which the
 * two items differ decides the result. Later rules only break ties. If every rule ties, or the
 * rule list is empty, the items compare as equal.
 */
using System.Collections;

using static QuavaVoAPIModels; //Option
using UnityEngine;

public class StoreItemThumbnailSortComparer: IComparer
{
    /// <summary>
    /// The sort rules, held as the same array the container passes in. It must not be null, because
    /// the foreach in Compare would throw on a null array.
    /// </summary>
    public StoreItemThumbnailContainer.ThumbnailSortParams[] SortingOrder; 

    public StoreItemThumbnailSortComparer(StoreItemThumbnailContainer.ThumbnailSortParams[] parms)
    {
        SortingOrder = parms;
    }
    
	public int Compare(object x, object y)
    {
	    // Both arguments must be ItemValues; any other type in the sorted list makes these casts
	    // throw InvalidCastException.
	    StoreItemThumbnailContainer.ItemValues X = (StoreItemThumbnailContainer.ItemValues)x;
	    StoreItemThumbnailContainer.ItemValues Y = (StoreItemThumbnailContainer.ItemValues)y;
	    
        //iterate thru our sort rules
        foreach (StoreItemThumbnailContainer.ThumbnailSortParams param in SortingOrder)
        {
            // For an ascending rule (Descending false), AisBetter is -1 and BisBetter is 1, so the
            // smaller value sorts first. Descending swaps the signs. Example: optionIDs 3 and 7
            // return -1 when ascending, so 3 comes first, and 1 when descending, so 7 comes first.
            int AisBetter = (param.Descending) ? 1: -1;
            int BisBetter = (!param.Descending) ? 1: -1;

            switch (param.SortType)
            {
                case StoreItemThumbnailContainer.ThumbnailSortOptions.OPTION_ID:
                    if (X.optionID < Y.optionID)
                    {
                        return AisBetter;
                    }
                    else if (Y.optionID < X.optionID)
                    {
                        return BisBetter;
                    }
                    break;
                case StoreItemThumbnailContainer.ThumbnailSortOptions.NAME:
                    // Uses string.CompareTo, which compares with the current culture rather than
                    // ordinally.
                    int comp = X.name.CompareTo(Y.name);
                    if (comp < 0)
                    {
                        return AisBetter;
                    }
                    else if (comp > 0)
                    {
                        return BisBetter;
                    }
                    break;
                case StoreItemThumbnailContainer.ThumbnailSortOptions.IAP_COST:
                    if (X.iapCost < Y.iapCost)
                    {
                        return AisBetter;
                    }
                    else if (Y.iapCost < X.iapCost)
                    {
                        return BisBetter;
                    }
                    break;
                case StoreItemThumbnailContainer.ThumbnailSortOptions.IGC_COST:
                    if (X.igcCost < Y.igcCost)
                    {
                        return AisBetter;
                    }
                    else if (Y.igcCost < X.igcCost)
                    {
                        return BisBetter;
                    }
                    break;
                case StoreItemThumbnailContainer.ThumbnailSortOptions.PC_COST:
                    if (X.pcCost < Y.pcCost)
                    {
                        return AisBetter;
                    }
                    else if (Y.pcCost < X.pcCost)
                    {
                        return BisBetter;
                    }
                    break;
                case StoreItemThumbnailContainer.ThumbnailSortOptions.IS_ON_SALE:
                    // For flag rules, an item with the flag set counts as the "smaller" one. An
                    // ascending rule therefore puts on-sale items first, and a descending rule
                    // puts them last.
                    if (X.onSale && !Y.onSale)
                    {
                        return AisBetter;
                    }
                    else if (Y.onSale && !X.onSale)
                    {
                        return BisBetter;
                    }
                    break;
                case StoreItemThumbnailContainer.ThumbnailSortOptions.PARENT_OPTION_ID:
                    if (X.parentOptionID < Y.parentOptionID)
                    {
                        return AisBetter;
                    }
                    else if (Y.parentOptionID < X.parentOptionID)
                    {
                        return BisBetter;
                    }
                    break;
                case StoreItemThumbnailContainer.ThumbnailSortOptions.IS_OWNED:
                    if (X.owned && !Y.owned)
                    {
                        return AisBetter;
                    }
                    else if (Y.owned && !X.owned)
                    {
                        return BisBetter;
                    }
                    break;
                case StoreItemThumbnailContainer.ThumbnailSortOptions.IS_FREE:
                    if (X.free && !Y.free)
                    {
                        return AisBetter;
                    }
                    else if (Y.free && !X.free)
                    {
                        return BisBetter;
                    }
                    break;
                case StoreItemThumbnailContainer.ThumbnailSortOptions.IS_OWNED_OR_FREE:
                    // Decides only when exactly one side is owned or free. If one item is owned
                    // and the other is free, this rule ties and falls through to the next rule.
                    if ((X.owned || X.free) && !Y.owned && !Y.free)
                    {
                        return AisBetter;
                    }
                    else if ((Y.owned || Y.free) && !X.owned && !X.free)
                    {
                        return BisBetter;
                    }
                    break;
                case StoreItemThumbnailContainer.ThumbnailSortOptions.CATEGORY_NAME:
                    int comp2 = X.category.CompareTo(Y.category);
                    if (comp2 < 0)
                    {
                        return AisBetter;
                    }
                    else if (comp2 > 0)
                    {
                        return BisBetter;
                    }
                    break;

                case StoreItemThumbnailContainer.ThumbnailSortOptions.CATEGORY_INDEX:
                    // categoryIndex is the item type's position in the container's m_Categories,
                    // or -1 when the type is not listed. An ascending rule therefore places
                    // unlisted types before all listed ones.
                    if (X.categoryIndex < Y.categoryIndex)
                    {
                        return AisBetter;
                    }
                    else if (Y.categoryIndex < X.categoryIndex)
                    {
                        return BisBetter;
                    }
                    break;
                
            // An unknown sort type decides nothing, so comparison moves on to the next rule.
            default:
                    break;
            }
        }

        // All rules tied. ArrayList.Sort is not stable, so the relative order of fully tied items
        // is not guaranteed.
        return 0;
    }

}
