using UnityEngine;

//Hides objects on dismiss and shows it when coming in.

public class PanelObjectControl : PanelUtility
{
	public GameObject[] m_ObjectsToHideOnDismiss; //objects to hide - this is for things like the nebula background that get inactive after the exposition is over and we don't want to re-create at in that place in the sequence
	
	//quick n dirty. get Destruction sequence panel to turn on / off things that get active after the intro sequence.
	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);
		// Null entries are skipped. Bringing the panel in passes false, and dismissing it hides
		// the objects again.
		for (int i = 0; i < m_ObjectsToHideOnDismiss.Length; i++) {
			if (null != m_ObjectsToHideOnDismiss[i]) {
				Utilities.HideAllRecursively(m_ObjectsToHideOnDismiss[i],false); 							
			}
		}
	}
	public override void OnDismissStart(EZTransition EZTFinished)
	{		
		base.OnDismissStart(EZTFinished);
		for (int i = 0; i < m_ObjectsToHideOnDismiss.Length; i++) {
			if (null != m_ObjectsToHideOnDismiss[i]) { //do this in case the next scene isn't open on the 2d scene
				Utilities.HideAllRecursively(m_ObjectsToHideOnDismiss[i]); 			
			}
		}
	}
	
}
