/*
 * Shows a tutorial panel while the local player's collider is inside this trigger, and plays
 * optional enter and exit effects. PanelBeingDisplayed keeps repeated enters or exits from acting
 * twice. Disabling the component hides the panel without the exit effect.
 */
using UnityEngine;

public class ShowTutorialTipInGame : MonoBehaviour 
{
	public UIPanel PanelToDisplay;
	public BasicEffect EffectOnEnter;
	public BasicEffect EffectOnExit;
	
	protected bool PanelBeingDisplayed = false;
	
	void OnDisable()
	{
		if (PanelBeingDisplayed)
		{
			HidePanel(false);
		}
	}
	
	void OnTriggerEnter(Collider other)
	{
		if (!PanelBeingDisplayed)
		{
			bool IsLocalPlayer = false;
			// Colliders that do not report themselves as the local player are ignored, so other
			// ships entering the trigger do nothing.
			Messenger<bool>.Broadcast (other.gameObject, "GetIsLocalPlayer", ref IsLocalPlayer, true);
			if (IsLocalPlayer)
			{
				ShowPanel ();
			}
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		if (PanelBeingDisplayed)
		{
			bool IsLocalPlayer = false;
			Messenger<bool>.Broadcast (other.gameObject, "GetIsLocalPlayer", ref IsLocalPlayer, true);
			if (IsLocalPlayer)
			{
				HidePanel (true);
			}
		}
	}
	
	void ShowPanel ()
	{
		if (null != PanelToDisplay)
		{
			PanelToDisplay.BringIn ();
		}
		if (null != EffectOnEnter)
		{
			BasicEffect.PlayEffect (this.gameObject, EffectOnEnter);
		}
		PanelBeingDisplayed = true;
	}
	
	void HidePanel (bool PlayEffect)
	{
		if (null != PanelToDisplay)
		{
			PanelToDisplay.Dismiss ();
		}
		// The exit effect plays only when requested. OnDisable passes false, so the effect is
		// skipped while the object is being turned off.
		if (null != EffectOnExit && PlayEffect)
		{
			BasicEffect.PlayEffect (this.gameObject, EffectOnExit);
		}
		PanelBeingDisplayed = false;
	}
	
}
