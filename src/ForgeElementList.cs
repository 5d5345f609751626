/*
 * Start can force one state onto every listed ForgeElement, redrawing only those that are active
 * and enabled; the others show the state once their own Start runs.
 */
using UnityEngine;

public class ForgeElementList : MonoBehaviour
{
	public ForgeElement[] m_ElementList;
	public bool m_ForceState;
	public ForgeElement.State m_ElementState;

	void Start()
	{
		if(!m_ForceState)
		{
			return;
		}

		foreach(ForgeElement element in m_ElementList)
		{
			element.ElementState = m_ElementState;
			if(element.gameObject.activeInHierarchy && element.enabled)
			{
				element.UpdateVisualState();
			}
		}
	}
}
