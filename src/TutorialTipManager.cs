/*
 * Shows or hides every direct child of this object, following the saved tutorial-tips setting at
 * Start and "TutorialTipsEnabled" messages afterward.
 */
using UnityEngine;

public class TutorialTipManager : MonoBehaviour
{
	void OnEnable()
	{
		Messenger< bool >.AddListener(  gameObject, "TutorialTipsEnabled", OnTutorialTipsEnabled );
	}
	
	void OnDisable()
	{
		Messenger< bool >.RemoveListener(  gameObject, "TutorialTipsEnabled", OnTutorialTipsEnabled );
	}

	void Start()
	{
		SetTipsEnabled( GlobalSettings.GetTutorialTipsEnabled() );
	}
	
	/// <summary>
	/// Deeper descendants follow only through their parent's active state.
	/// </summary>
	private void SetTipsEnabled( bool enabled )
	{
		Transform thisTransform = transform;
		for (int i = 0; i < thisTransform.childCount; ++i) 
		{
			thisTransform.GetChild(i).gameObject.SetActive(enabled);
		}
	}
	
	private void OnTutorialTipsEnabled( ref bool enabled )
	{
		SetTipsEnabled( enabled );
	}	
}
