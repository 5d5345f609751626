/*
 * One entry in a resolution list. It holds an index and a label. On selection it applies the
 * screen resolution at that index and copies its label into a shared selected-value text.
 */
using UnityEngine;

public class PanelResolutionDropdownEntry : PanelUtility
{
	public int m_PageNumber = 0;
	public string m_PageCustomName = string.Empty;
	public SpriteText m_PageName = null;
	public SpriteText m_Selected = null;

	private void OnSelect()
	{
		Resolution[] resolutions = Screen.resolutions;
		
		// An index past the end of the list is ignored, but the label is still copied.
		if(resolutions.Length > m_PageNumber)
		{
			Screen.SetResolution(resolutions[m_PageNumber].width, resolutions[m_PageNumber].height, Screen.fullScreen);
		}

		if(null != m_Selected)
		{
			m_Selected.Text = m_PageCustomName;
		}
	}

	//----Set the page number to switch to on selection----
	public void SetPageNumber(int number)
	{
		m_PageNumber = number;
	}

	//----SET PAGE NAME ------
	public void SetPageName(string name)
	{
		m_PageCustomName = name;

		//----Set Name Text-----
		if(null != m_PageName && m_PageName.Text != m_PageCustomName)
		{
			Utilities.UpdateTextOnParentAndChildren(m_PageName, m_PageCustomName, false);
		}
	}
}
