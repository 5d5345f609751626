/*
 * Steps through m_Panels one at a time. m_CurrentIndex is -1 when none is shown. Start opens the
 * first panel when m_ShowAtStart is set and the login count is within m_ShowBelowLoginCount; a
 * limit of 0 or less always allows it.
 */
using UnityEngine;

public class HelpManager : MonoBehaviour
{
	public UIPanel[] m_Panels;
	public bool m_ShowAtStart = false;

	public int m_ShowBelowLoginCount = 3;

	private int m_CurrentIndex = -1;

	public void Start()
	{
		if (m_ShowAtStart && (0 >= m_ShowBelowLoginCount || GlobalSettings.PlayerLoginCount <= m_ShowBelowLoginCount))
		{
			Display();
		}
	}

	public void Display()
	{
		Close();
		ShowPanel(0);
	}

	public void ShowNext()
	{
		// Read before Close resets the index. From the last panel, the next index is out of range,
		// so the sequence ends with nothing shown.
		int NextIndex = m_CurrentIndex + 1;
		Close();
		ShowPanel(NextIndex);
	}

	public void Close()
	{
		if (m_CurrentIndex >= 0 && m_CurrentIndex < m_Panels.Length)
		{
			m_Panels[m_CurrentIndex].Dismiss();
			m_CurrentIndex = -1;
		}
	}

	private void ShowPanel(int index)
	{
		if (index >= 0 && index < m_Panels.Length)
		{
			m_CurrentIndex = index;
			m_Panels[index].BringIn();
		}
	}
}
