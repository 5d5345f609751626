/*
 * When pressed, looks for a tutorial popup among this object's parents and dismisses it if one is
 * found.
 */
using UnityEngine;

public class UserPressedTutorialTipClose : MonoBehaviour 
{
	public void OnPress()
	{
		TutorialPopup TutorialPopup = Utilities.GetComponentInParents<TutorialPopup>( gameObject );
		if ( null != TutorialPopup )
		{
			TutorialPopup.OnDismissEvent();
		}
	}
}
