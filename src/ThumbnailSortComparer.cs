/*
 * Orders ship thumbnail values for a non-generic sort by walking a list of sort criteria in
 * priority order. The first criterion on which the two ships differ decides the result, and later
 * criteria only break ties. Each criterion's Descending flag flips the sign of that result. When
 * every criterion ties, or the list is empty, the two ships compare equal.
 */
using UnityEngine;
using System.Collections;

public class ThumbnailSortComparer : IComparer
{
	/// <summary>
	/// Criteria in priority order, with index 0 checked first; it is read on every Compare call, so
	/// replacing it between sorts changes the order.
	/// </summary>
	public ShipThumbnailContainer.ThumbnailSortParams[] SortingOrder;
	
	public ThumbnailSortComparer(ShipThumbnailContainer.ThumbnailSortParams[] parms) 
	{
		SortingOrder = parms;
	}
	
	public int Compare(object x, object y)
	{
        // Both arguments must be ShipValues, because any other object makes the cast throw.
        ShipThumbnailContainer.ShipValues lhs = (ShipThumbnailContainer.ShipValues)x;
        ShipThumbnailContainer.ShipValues rhs = (ShipThumbnailContainer.ShipValues)y;
		
		foreach(ShipThumbnailContainer.ThumbnailSortParams parm in SortingOrder)
		{
			// With Descending false, lhs before rhs gives -1 and lhs after rhs gives 1; Descending
			// true swaps these to 1 and -1.
			int lhLess = (parm.Descending) ? 1 : -1;
			int lhMore = (!parm.Descending) ? 1 : -1;

            // store these separately in case the comparisons short-circuit. Some comparisons
            // need to reverse lh and rh for a second comparison method at the secondary sort.
            int lhLess2 = lhLess;
            int lhMore2 = lhMore;
            
            // SortType values with no case here fall through the switch and count as a tie, so the
            // next criterion decides.
            switch (parm.SortType)
            {
                case ShipThumbnailContainer.ThumbnailSortOptions.OPTION_ID:
                    if (lhs.optionID < rhs.optionID)
						return lhLess;
                    if (rhs.optionID < lhs.optionID)
						return lhMore;
                    break;
                    
                case ShipThumbnailContainer.ThumbnailSortOptions.SHIP_LIST_PREFAB_ORDER:
                    if (lhs.index < rhs.index)
						return lhLess;
                    if (rhs.index < lhs.index)
						return lhMore;
                    break;

                // For flag criteria the ship that has the flag counts as the smaller one, so
                // ascending puts flagged ships first: lhs.free true, rhs.free false and Descending
                // false returns -1.
                case ShipThumbnailContainer.ThumbnailSortOptions.IS_FREE:
                    if (lhs.free && !rhs.free)
						return lhLess2;
                    if (rhs.free && !lhs.free)
						return lhMore2;
                    break;

                case ShipThumbnailContainer.ThumbnailSortOptions.IS_FREE_NOT_OWNED:
                    bool lhsFreeAndNotOwned = lhs.free && !lhs.owned;
                    bool rhsFreeAndNotOwned = rhs.free && !rhs.owned;
                    if (lhsFreeAndNotOwned && !rhsFreeAndNotOwned)
						return lhLess2;
                    if (rhsFreeAndNotOwned && !lhsFreeAndNotOwned)
						return lhMore2;
                    break;

                case ShipThumbnailContainer.ThumbnailSortOptions.IS_OWNED:
                    if (lhs.owned && !rhs.owned)
						return lhLess2;
                    if (rhs.owned && !lhs.owned)
						return lhMore2;
                    break;

                case ShipThumbnailContainer.ThumbnailSortOptions.IS_OWNED_NOT_FREE:
                    bool lhsOwnedAndNotFree = lhs.owned && !lhs.free;
                    bool rhsOwnedAndNotFree = rhs.owned && !rhs.free;
                    if (lhsOwnedAndNotFree && !rhsOwnedAndNotFree)
						return lhLess2;
                    if (rhsOwnedAndNotFree && !lhsOwnedAndNotFree)
						return lhMore2;
                    break;

                // Playable here means owned or free, so an owned ship and a free ship tie on this
                // criterion.
                case ShipThumbnailContainer.ThumbnailSortOptions.IS_PLAYABLE:
                    bool lhsIsPlayable = lhs.owned || lhs.free;
                    bool rhsIsPlayable = rhs.owned || rhs.free;
                    if (lhsIsPlayable && !rhsIsPlayable)
						return lhLess2;
                    if (rhsIsPlayable && !lhsIsPlayable)
						return lhMore2;
                    break;

                case ShipThumbnailContainer.ThumbnailSortOptions.IS_BUYABLE:
                    // Buyable means not owned and not coming soon; the free flag plays no part.
                    bool lhsIsBuyable = !lhs.owned && !lhs.comingSoon;
                    bool rhsIsBuyable = !rhs.owned && !rhs.comingSoon;
                    if (lhsIsBuyable && !rhsIsBuyable)
						return lhLess2;
                    if (rhsIsBuyable && !lhsIsBuyable)
						return lhMore2;
                    break;
					
				case ShipThumbnailContainer.ThumbnailSortOptions.IS_COMING_SOON:
					if (lhs.comingSoon && !rhs.comingSoon)
						return lhLess2;
                    if (rhs.comingSoon && !lhs.comingSoon)
						return lhMore2;
					break;

                case ShipThumbnailContainer.ThumbnailSortOptions.SHIP_NAME:
                    // Only the sign of CompareTo is used, so name order is still reduced to -1 or
                    // 1 and then flipped by Descending like the other criteria.
                    int nameResult = lhs.name.CompareTo(rhs.name);
                    if (nameResult < 0)
						return lhLess;
                    if (nameResult > 0)
						return lhMore;
                    break;
                    
                case ShipThumbnailContainer.ThumbnailSortOptions.IS_ON_SALE:
                    if (lhs.onSale && !rhs.onSale)
						return lhLess2;
                    if (rhs.onSale && !lhs.onSale)
						return lhMore2;
                    break;
                    
                case ShipThumbnailContainer.ThumbnailSortOptions.RECOMMENDED:
                    if (lhs.recommended && !rhs.recommended)
				        return lhLess2;
                    if (rhs.recommended && !lhs.recommended)
						return lhMore2;
                    break;
            }
        }

        return 0;
    }
}
