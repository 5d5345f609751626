/*
 * Orders cached friends for the list: online before offline, then teammates, then invitable
 * friends.
 */
using System.Collections;

public class FriendListSortComparer : IComparer
{
	public int Compare( object x, object y )
	{
		FriendItemListGenerator.FriendInfo X = ( FriendItemListGenerator.FriendInfo )x;
		FriendItemListGenerator.FriendInfo Y = ( FriendItemListGenerator.FriendInfo )y;

		if( X.Info.Online && !Y.Info.Online )
		{
			return -1;
		}
		else if( Y.Info.Online && !X.Info.Online )
		{
			return 1;
		}
		else if( X.Info.OnTeam && !Y.Info.OnTeam )
		{
			return -1;
		}
		else if( Y.Info.OnTeam && !X.Info.OnTeam )
		{
			return 1;
		}
		else if( X.Info.CanBeInvited && !Y.Info.CanBeInvited )
		{
			return -1;
		}
		else if( Y.Info.CanBeInvited && !X.Info.CanBeInvited )
		{
			return 1;
		}

		// Ties return 0, and ArrayList.Sort is not stable, so equal friends may change order
		// between rebuilds.
		return 0;
	}
}
