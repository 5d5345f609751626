/*
 * References that one map vote row fills: image, title, description and zone dropdown entry.
 */
using UnityEngine;

public class MapVoteItemContainer : UIListItemContainer
{
	public WebUIImage m_MapImage;
	public SpriteText m_MapTitle;
	public SpriteText m_MapDescription;
	public PanelZoneDropdownEntry m_DropDownEntry;
}
