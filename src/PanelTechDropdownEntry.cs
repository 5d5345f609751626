/*
 * One row of the tech-page dropdown: selecting it broadcasts TechPageSelected with its page index,
 * and SetPageName stores the name and shows it.
 */
using UnityEngine;

public class PanelTechDropdownEntry : PanelUtility 
{
    public int	m_PageNumber;
    public SpriteText m_PageName;

	public string m_PageCustomName = string.Empty;

    void OnSelect()
    {
		Messenger<int>.BroadcastToAllListeners( "TechPageSelected", ref m_PageNumber );
    }

	public void SetPageNumber(int number)
	{
		m_PageNumber = number;
	}

	public void SetPageName( string name )
	{
		m_PageCustomName = name;

		if( m_PageName != null && m_PageName.Text != m_PageCustomName )
		{
			Utilities.UpdateTextOnParentAndChildren(m_PageName, m_PageCustomName);
		}
	}
}
