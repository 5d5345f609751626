using UnityEngine;

/// <summary>
/// Used for the Skins_pnl
/// </summary>
public class SkinsPanelHelper : PanelUtility
{
	public bool m_DeselectSkinOnClose = false; // if set, unselect a skin when panel is dismissed
	
	public override void OnDismissStart(EZTransition EZTFinished) 
	{
		base.OnDismissStart(EZTFinished);
		
		if (m_DeselectSkinOnClose)
		{
			// When set, sends -1 as the selected skin to all listeners as soon as the dismiss
			// starts.
			int DontDisplayInGame = -1;
			Messenger<int>.BroadcastToAllListeners("StoreSkinSelected", ref DontDisplayInGame);
		}
	}
	
}
