using UnityEngine;

using System.Collections.Generic;

// This class defines behavior for a table of achievment data records.
// The table contains a buttons to scroll through the achievement data records,
// and will position them accordingly automatically.
public class AchievementTable : MonoBehaviour 
{
	// The 'scroll up' button, to scroll up the list of table rows.
	public UIButton m_ButtonScrollUp;
	
	// The 'scroll down' button, to scroll down the list of table rows.
	public UIButton m_ButtonScrollDown;
	
	// The rows scroll list.
	public UIScrollList m_RowsScrollList;
	
	// The rows slider.
	public UISlider m_RowsSlider;
	
	// The title to display the ship's name.
	public SpriteText m_TextShipName;
	
	// The prefab to use when processing achievement data entries.
	public GameObject m_DataRowTemplatePrefab;

	// Called to create all of the achievement data rows of this table.
	public void CreateRows(Dictionary<string, MetricsManager.UnlockedAchievement> AchievementList, int shipOptionID)
	{
		// Without a scroll list or prefab nothing is built, and the ship title is left unset too.
		if (null == m_RowsScrollList || null == m_DataRowTemplatePrefab)
		{
			return;
		}
		
		Ship ship = null;
		Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromID, ref shipOptionID, ref ship);
		
		if (null != ship && null != m_TextShipName)
		{	// Set the ship title.
			m_TextShipName.Text = ship.shipShortName;
		}
		
		// Process each data entry.
		foreach (MetricsManager.UnlockedAchievement entry in AchievementList.Values)
		{
			// Instantiate a template row.
			GameObject rowObj = Object.Instantiate(m_DataRowTemplatePrefab) as GameObject;
			AchievementTableRow row = rowObj.GetComponent<AchievementTableRow>();
			if (null != row)
			{
				// Entries with a zero count are still added. SetData returns early for them, so
				// those rows keep the prefab's default content.
				row.SetData(entry.OptionID, entry.Count, entry.IgcValue, shipOptionID);
				
				// Add to our rows scroll list.
				m_RowsScrollList.AddItem(rowObj);
			}
			else
			{
				Debug.LogError("Missing AchievementTableRow component in AchievementTable template prefab.");
			}
		}
	}
	
	// Called to destroy all of the achievement data rows of this table.
	public void DestroyRows()
	{
		if (null != m_RowsScrollList)
		{	// Delete all list items.
			m_RowsScrollList.ClearList(true);
		}
	}
	
	// Gets the scroll list position.
	public float GetScrollListPosition()
	{
		if (null == m_RowsScrollList)
		{
			// Reports position 0 when there is no scroll list.
			return 0;
		}
		
		return m_RowsScrollList.ScrollPosition;
	}
	
	// Scrolls the scroll list to a given position.
	public void ScrollListToPosition(float ScrollListPosition)
	{
		if (null != m_RowsScrollList)
		{
			m_RowsScrollList.ScrollListTo(ScrollListPosition);
		}
	}
}
