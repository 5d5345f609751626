/*
 * Panel whose defaults action resets all input bindings and whose dismiss action closes its panel.
 */
using UnityEngine;

public class PanelRebindControls : PanelUtility
{
	public override void Start()
	{
	}

	private void DefaultsButtonPressed()
	{
		cInput.ResetInputs();
	}

	//----OnDismissPressed-----
	private void OnDismissPressed()
	{
		if(m_MyUIPanel != null) m_MyUIPanel.Dismiss();
	}

}
