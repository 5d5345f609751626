/*
 * Scroll-list item holding the text label for one map vote entry.
 */
using UnityEngine;

public class LobbyVoteStatusContainer : UIListItemContainer
{
	public SpriteText m_VoteStatusText;
	
	public LobbyVoteStatusContainer()
	{
		
	}
}
