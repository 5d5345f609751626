/*
 * Shows a panel for an offer whose option ID arrives with the show message, keeps that ID, and
 * prompts an in-app purchase for it when confirmed.
 */
using UnityEngine;

public class SurfaceDragonbuckSpecial : MonoBehaviour
{
	private int m_optionIDShowing = -1;

	public void OnEnable()
	{
		Messenger<int>.AddListener( gameObject, "ShowDragonBucksHalfOffOffer", ShowPanel );
	}	
	
	public void OnDisable()
	{
		Messenger<int>.RemoveListener( gameObject, "ShowDragonBucksHalfOffOffer", ShowPanel );
	}

	private void ShowPanel(ref int optionIDToShow)
	{
		// Kept so that a confirm press buys the ID from the most recent show message.
		m_optionIDShowing = optionIDToShow;
		UIPanel panel = GetComponent<UIPanel>();
		
		if( panel )
		{
			panel.BringIn();
		}
	}
	
	private void OnConfirmButtonPress()
	{
		JavaScriptCommunicator.PromptIapPurchase(m_optionIDShowing);
	}

	private void HidePanel()
	{
		UIPanel panel = GetComponent<UIPanel>();
		
		if( panel )
		{
			panel.Dismiss();
		}
	}
}
