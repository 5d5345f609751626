/*
 * Shows a loadout's name and icon in a panel, then brings the panel in. The panel is dismissed one
 * frame later by a coroutine.
 */
using System.Collections;
using UnityEngine;

public class PanelUpgradeLoadoutEffect : MonoBehaviour
{
	#region Public Variables
	public UIPanel				m_MyPanel;
	public SpriteText			m_TextUpgraded;
	public SpriteText			m_TextUnlocked;
	public SpriteText			m_LoadoutName;
	public WebUIImage			m_LoadoutIcon;
	#endregion

	public void SetFromLoadout(string loadoutName, string imageURL)
	{
		if (null != m_LoadoutIcon && m_LoadoutIcon.m_URL != imageURL)
		{
			m_LoadoutIcon.LoadImage(imageURL);
		}

		if( null != m_LoadoutName && m_LoadoutName.Text != loadoutName) 
		{
			m_LoadoutName.Text = loadoutName;
		}
	}

	public void PlayEffect(bool isFirstPoint)
	{
		if (null != m_TextUpgraded)
		{
			// A first point shows only the unlocked text, and any later point shows only the
			// upgraded text.
			m_TextUpgraded.gameObject.SetActive(!isFirstPoint);
		}

		if (null != m_TextUnlocked)
		{
			m_TextUnlocked.gameObject.SetActive(isFirstPoint);
		}

		if (null == m_MyPanel)
		{
			return;
		}

		// Display panel
		m_MyPanel.BringIn();

		// Start timer to shut down.
		StopCoroutine("DismissUpgradePanel");
		// Stopping by name first means a repeated call restarts the one-frame dismiss instead of
		// running two at once.
		StartCoroutine("DismissUpgradePanel");
	}

	private IEnumerator DismissUpgradePanel()
	{
		// Reset position to stop drilldown animation.
		m_MyPanel.transform.position = Vector3.zero;
		// The panel is reset to the origin both before and after this one-frame wait, then
		// dismissed.
		yield return null;

		// Reset position to stop drilldown animation.
		m_MyPanel.transform.position = Vector3.zero;
		m_MyPanel.Dismiss();
    }
}
