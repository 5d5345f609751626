/*
 * Base for a scrolling stats table: subclasses build the rows, while DestroyRows empties the
 * scroll list if one is assigned.
 */
using UnityEngine;
using System.Collections;

public class StatsTable : MonoBehaviour {
	public UIButton 		m_ButtonScrollUp;
	public UIButton 		m_ButtonScrollDown;
	public UIScrollList		m_RowsScrollList;
	public UISlider			m_RowsSlider;
	public GameObject		m_DataRowTemplatePrefab;
	
	/// <summary>
	/// Empty here, so a table that isn't subclassed shows no rows.
	/// </summary>
	public virtual void CreateRows(ArrayList Stats, string Gamedata){}
	
	public virtual void DestroyRows() {
		if (null != m_RowsScrollList) {
			m_RowsScrollList.ClearList(true);
		}
	}
}
