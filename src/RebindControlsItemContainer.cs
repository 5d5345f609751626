using UnityEngine;
using System.Collections;

/// <summary>
/// hold other data like what nubmer id, in this case what input index that
/// this container was created with so it knows what controls to rebind...
/// </summary>
public class RebindControlsItemContainer : UIListItemContainer
{
	public SpriteText	m_KeyNameText = null;
	public SpriteText	m_PrimaryKeyNameText = null;
	public SpriteText	m_SecondaryKeyNameText = null;
	public UIButton		m_PrimaryButton = null;
	public UIButton		m_SecondaryButton = null;
	
	// input index of the control
	// input index is used to look up
	// the values from the cInput object
	private int m_InputIndex = -1;
	/// <summary>
	/// Write-only. The value -1 means unassigned, and rebind requests are then ignored.
	/// </summary>
	public int inputIndex
	{
		set																								
		
		{																								
			m_InputIndex = value;																		
		}																								
	}																									
	
	private bool m_IsClickToMoveBinding = false;
	public bool clickToMove
	{
		get																								
		
		{																								
			return m_IsClickToMoveBinding;
		}
		set 
		{
			m_IsClickToMoveBinding = value;
		}
	}
	
	private void OnRequestRebindPrimaryKey()
	{
		if (m_InputIndex != -1)
		{
			// Slot 1 is the primary key and slot 2 the secondary, while slot 0 of GetText is the
			// action name.
			cInput.ChangeKey(m_InputIndex, 1);
			SetText(m_PrimaryKeyNameText, cInput.GetText(m_InputIndex, 1));

			//Hide the primary button while we wait for the new key
			m_PrimaryButton.gameObject.SetActive(false);
			
			// Restarting by name keeps a single watcher running, even if both buttons are pressed
			// in turn.
			StopCoroutine("CheckScanning");
			StartCoroutine("CheckScanning");
		}
	}

	private void OnRequestRebindSecondaryKey()
	{
		if (m_InputIndex != -1)
		{
			cInput.ChangeKey(m_InputIndex, 2);
			SetText(m_SecondaryKeyNameText, cInput.GetText(m_InputIndex, 2));

			//Hide the secondary button while we wait for the new key
			m_SecondaryButton.gameObject.SetActive(false);
			
			StopCoroutine("CheckScanning");
			StartCoroutine("CheckScanning");
		}
	}

	/// <summary>
	/// Either rebind request may have started this watcher, so once cInput stops scanning both
	/// texts are refreshed and both buttons shown.
	/// </summary>
	IEnumerator CheckScanning()
	{
		while (cInput.scanning)
		{
			yield return null;
		}
		
		//When we are finished, update the text again
		SetText(m_PrimaryKeyNameText, cInput.GetText(m_InputIndex, 1));
		SetText(m_SecondaryKeyNameText, cInput.GetText(m_InputIndex, 2));
	
		//Show both buttons again
		m_PrimaryButton.gameObject.SetActive(true);
		m_SecondaryButton.gameObject.SetActive(true);
	}
	
	// Simple function to avoid actually changing the text in the sprite
	// every frame -- this sort of thing is not great for performace.
	void SetText(SpriteText sprite, string text)
	{
		if (sprite.Text != text)
		{
			sprite.Text = text;
		}
	}
}
