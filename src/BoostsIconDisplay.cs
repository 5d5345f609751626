/*
 * Shows the thumbnail of the boost chosen for one slot of the local player's boost selection, and
 * can open the boost select menu for that slot.
 */
using UnityEngine;

public class BoostsIconDisplay : MonoBehaviour
{
	public int m_BoostIndex;
	public WebUIImage m_WebImage;

	protected int lastSelection = -1;

	protected void OnEnable()
	{
		Messenger<int[], bool>.AddListener ( gameObject, MsgKeys.SetBoostsSelection, OnSetBoostsSelection );
	}
	
	protected void OnDisable()
	{
		Messenger<int[], bool>.RemoveListener ( gameObject, MsgKeys.SetBoostsSelection, OnSetBoostsSelection );
	}

	void OnSetBoostsSelection ( ref int[] boosts, ref bool isLocalPlayer )
	{
        if (!isLocalPlayer) { return; }

        // A short array sets the slot to -1 and loads no image. An unchanged ID returns early, so
        // the same thumbnail is not fetched again.
        if ( boosts.Length > m_BoostIndex )
        {
            int boostid = boosts[ m_BoostIndex ];
            if ( boostid == lastSelection) { return; }
		
            lastSelection = boostid;
        } 
        else
        {
            lastSelection = -1;
        }
		
		if(lastSelection != -1){
			
			BoostListUI.SBoostInfo boostInfo = null;
			Messenger<int, BoostListUI.SBoostInfo>.BroadcastToAllListeners( "GetBoostInfoFromIndex", ref lastSelection, ref boostInfo);
		
			if (boostInfo != null && null != m_WebImage)
			{
				m_WebImage.LoadImage ( boostInfo.option.ThumbnailUrl);
			} 
			
		}
	}

	void SetBoostsSelection()
	{
		// Marks this slot as the one being edited before the menu opens.
		PanelBoostThumbnail.SetCurrentSlot( m_BoostIndex );
		
		MainMenuManager.Menu menu = MainMenuManager.Menu.BoostSelect;
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners( MsgKeys.DisplayMenu, ref menu );
	}

}
