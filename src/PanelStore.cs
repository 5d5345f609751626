/*
 * Keeps track of which store tabs were open when the panel was dismissed and reopens them on the
 * next bring-in. m_InitialTab seeds that list, and m_BroughtIn makes a dismiss record tabs only
 * after a bring-in has happened. A "ToggleShopPanel" message turns on the child tab whose object
 * has the given name.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This is the Store HUD UI.
/// </summary>
public class PanelStore : PanelUtility
{
    public UIPanelTab m_InitialTab;

	public UIPanelManager m_PanelManager;

	/// <summary>
	/// Holds the tabs to show at the next bring-in. Each dismiss that follows a bring-in replaces
	/// its contents.
	/// </summary>
	protected List<UIPanelTab> m_ActiveTabs = new List<UIPanelTab>();
	protected bool m_BroughtIn = false;
	
	//---------------------------------------------------------------------------------------
	public override void Awake()
	{
		base.Awake();
		
		if(m_InitialTab != null)
		{
			m_ActiveTabs.Add(m_InitialTab);
		}
	}
	//---------------------------------------------------------------------------------------
	public override void OnEnable()
	{
		base.OnEnable();

		Messenger<string>.AddListener(this.gameObject, "ToggleShopPanel", this.OnToggleShopPanel);
	}

	//---------------------------------------------------------------------------------------
	public override void OnDisable()
	{
		base.OnDisable();

		Messenger<string>.RemoveListener(this.gameObject, "ToggleShopPanel", this.OnToggleShopPanel);
	}

	//---------------------------------------------------------------------------------------
	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);

		foreach(UIPanelTab tab in m_ActiveTabs)
		{
			// Ensure they've been started
			if(tab.Started == false)
			{
				tab.Start();
			}

			// Make them visible
			tab.Value = true;
		}

		m_BroughtIn = true;
	}
	
	//---------------------------------------------------------------------------------------
	public override void OnDismissEnd(EZTransition EZTFinished)
	{
		base.OnDismissEnd(EZTFinished);
		
		// A dismiss with no prior bring-in leaves m_ActiveTabs untouched, so the initial tab is
		// not lost.
		if(m_BroughtIn == false)
		{
			return;
		}
		
		// Store off the active tabs and deactivate them.
		m_ActiveTabs.Clear();
		
		// Passing true includes inactive children, so tabs on hidden objects are still found.
		UIPanelTab[] tabs = GetComponentsInChildren<UIPanelTab>(true);
		
		for (int i = 0; i < tabs.Length; i++)
		{
			if(tabs[i] != null)
			{
				if(tabs[i].Value == true)
				{
					m_ActiveTabs.Add(tabs[i]);
					// Each open tab is recorded and then turned off, so the next bring-in restores
					// exactly this set.
					tabs[i].Value = false;
				}
			}
		}

		m_BroughtIn = false;
	}
	//---------------------------------------------------------------------------------------
	private void OnToggleShopPanel(ref string tabName)
	{
		// If no child has this name, tab is null and nothing changes.
		UIPanelTab tab = GameObjectHelpers.GetComponentInSpecificChild<UIPanelTab>(gameObject, tabName);
		
		// Turn on the new page
		if(tab != null)
		{
			// Only turn it on if it is not already on.
			if (!tab.Value)
				tab.Value = true;
		}
	}
	//---------------------------------------------------------------------------------------
	private void GotoAvatarSelect()
	{
		Messenger.BroadcastToAllListeners("ShowAvatarSelect");
	}
}
