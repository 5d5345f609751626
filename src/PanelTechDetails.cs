/*
 * Shows the name and description of the tech slot the pointer most recently entered. Each
 * MouseOverTech broadcast removes any earlier entry with the same SlotIndex and, if Enable is set,
 * appends the new one, so the list acts as a stack keyed by slot. The last entry decides what
 * UpdateMouseOver shows, and the panel is brought in or dismissed only when its visibility
 * changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelTechDetails : PanelUtility
{
	/// <summary>
	/// Payload of MouseOverTech broadcasts: Enable false removes the slot's entry, and Locked shows
	/// the locked text with RequiredLevel.
	/// </summary>
	public class MouseOverTechParams
	{
		public bool Enable = true;
		public int TechID = 0;
		public int SlotIndex = -1;
		public bool Locked = false;
		public int RequiredLevel = 0;
	}

	public SpriteText textName;
	public SpriteText textDescription;

	/// <summary>
	/// objIsEnabled keeps listener adds and removes paired; panelActive records whether the panel
	/// was last brought in or dismissed.
	/// </summary>
	bool objIsEnabled = false;
	bool panelActive = false;

	// track which things we have moused over
	protected MouseOverTechParams curMouseOverParam = null;
	protected List<MouseOverTechParams> mouseOverList = new List<MouseOverTechParams>();

	public override void OnEnable()
	{
		if (!objIsEnabled)
		{
			objIsEnabled = true;

			base.OnEnable();

			Messenger<MouseOverTechParams>.AddListener(gameObject, "MouseOverTech", OnMouseOverTech);
		}
	}

	public override void OnDisable()
	{
		if (objIsEnabled)
		{
			objIsEnabled = false;

			base.OnDisable();

			Messenger<MouseOverTechParams>.RemoveListener(gameObject, "MouseOverTech", OnMouseOverTech);
		}
	}

	public void OnMouseOverTech(ref MouseOverTechParams param)
	{
		// first, find something with the parameter
		MouseOverTechParams match = null;
		foreach (MouseOverTechParams p in mouseOverList)
		{
			// Entries are matched by SlotIndex alone, so a new param for the same slot replaces
			// the old one whatever its TechID.
			if (p.SlotIndex == param.SlotIndex)
			{
				match = p;
				break;
			}
		}
		if (match != null)
		{
			mouseOverList.Remove(match);
		}
		if (param.Enable)
		{
			mouseOverList.Add(param);
		}

		// now figure out whether we've changed the currently top element
		MouseOverTechParams top = mouseOverList.Count > 0 ? mouseOverList[mouseOverList.Count - 1] : null;
		// Compares references, so a new param object for the same slot still triggers an update.
		if (top != curMouseOverParam)
		{
			UpdateMouseOver(top);
		}
	}

	public void UpdateMouseOver(MouseOverTechParams param)
	{
		bool visible = false;
		if (param != null && param.Enable)
		{
			if (param.Locked)
			{
				Utilities.UpdateTextOnParentAndChildren(textName, LocalizationManager.Translate("UImainmenuassets_LockedRuneSocket"),false);
				Utilities.UpdateTextOnParentAndChildren(textDescription, LocalizationManager.Translate("UImainmenuassets_YourDragonLordRank", null, param.RequiredLevel), false);
				visible = true;
			}
			else
			{
				Tech tech = null;
				// A TechID of 0 or less skips the lookup. A slot index of 0 or more then shows the
				// empty-socket text, while a negative slot with no tech hides the panel.
				if (param.TechID > 0)
				{
					Messenger<int, Tech>.BroadcastToAllListeners("GetTechByOptionID", ref param.TechID, ref tech);
				}
				if (tech != null)
				{
					Utilities.UpdateTextOnParentAndChildren( textName, tech.m_Name, false );
					Utilities.UpdateTextOnParentAndChildren( textDescription, tech.m_Description, false );
					visible = true;
				}
				else if (param.SlotIndex >= 0)
				{
					Utilities.UpdateTextOnParentAndChildren(textName, LocalizationManager.Translate("UImainmenuassets_EmptyRuneSocket"), false);
					Utilities.UpdateTextOnParentAndChildren(textDescription, LocalizationManager.Translate("UImainmenuassets_Dragrunesherefromthelist"), false);
					visible = true;
				}
			}
		}

		curMouseOverParam = param;

		if (panelActive != visible)
		{
			if (visible)
			{
				BringIn();
			}
			else
			{
				Dismiss();
			}
			panelActive = visible;
		}
	}

}
