/*
 * Fills the dragon and weapon thumbnail arrays, in order, with options of type ship and weapon
 * that are flagged AutoSet. Each option ID is turned into a ship or weapon index by message, and
 * each thumbnail is set to display only.
 */
using UnityEngine;

public class SurfaceFreeRotation : MonoBehaviour
{
	public PanelShipThumbnail[] m_Dragons;
	public PanelShipThumbnail[] m_Weapons;
	
	public void Start()
	{
		PopulateThumbnails(m_Dragons, "ship");
		PopulateThumbnails(m_Weapons, "weapon");
	} 
	
	private void PopulateThumbnails(PanelShipThumbnail[] thumbnails, string type)
	{
		QuavaVoAPIModels.Option[] options = EndGamesAPIUtilities.GetOptionsByType(type);
		int thumbNail = 0;
		
		//Since we just request this once, no need to cache this for this.
		foreach (QuavaVoAPIModels.Option option in options)
		{
			if (!option.AutoSet)
			{
				continue;
			}
			
			PanelShipThumbnail thumb = thumbnails[thumbNail];
			// Stays -1 if no listener supplies an index.
			int shipType = -1;
			
			if ("ship" == type)
			{
				Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref option.OptionID, ref shipType);
			}
			else if ("weapon" == type)
			{
				Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref option.OptionID, ref shipType);
			}
			
			thumb.ChangeShipType(shipType);
			thumb.SetForDisplayOnly(true);
			++thumbNail;
			
			// Stops once every thumbnail is filled, so any remaining AutoSet options get none.
			if (thumbNail == thumbnails.Length)
			{
				break;
			}
		}
	}
}
