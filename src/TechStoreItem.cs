/*
 * Shows one tech or dragon-chip option in a store list and handles hovering, dragging and
 * combining it. UpdateDisplay asks listeners over Messenger for the Tech and its used count, then
 * fills the counts, tier numeral, description and either a tech icon or a thumbnail image. Both
 * buttons' input delegates share one hover flag and broadcast MouseOverTech on each change; while
 * the flag is set, FixedUpdate raycasts the tech button's collider until the pointer leaves.
 * Dropping the tech button on an unlocked PanelTechSlot broadcasts a socket request with that
 * slot's index.
 */
using UnityEngine;
using ENDGames.Localization;

public class TechStoreItem : DraroVikStoreItem
{
	public SpriteText m_UsedCount;
	public SpriteText m_UnusedCount;							//full item count
	public SpriteText m_Description;
	public UIButton	m_TechButton;								// can drag
	public UIButton m_InfoButton;								// can click to open tech info popup
	public UIButton m_DragonCombineButton;
	public PackedSprite m_TechIconHolder;
	public WebUIImage m_DragonImgHolder;
	public SpriteText m_TechTierNumeral;
	public TechIconList m_TechIconList;
	/// <summary>
	/// Name of the icon now instantiated, or null after ClearIcon; UpdateDisplay rebuilds the icon
	/// only when the tech's icon name differs from it.
	/// </summary>
	protected string m_IconName;
	protected GameObject m_Icon;
	/// <summary>
	/// Shared by both buttons' handlers and FixedUpdate, so hovering either button counts as one
	/// hover state.
	/// </summary>
	protected bool m_MouseIsOver = false;
    public override void Start()
    {
        base.Start();
		if (null != m_TechButton)
		{
			m_TechButton.AddInputDelegate(new EZInputDelegate(OnInputDelegate));
			m_TechButton.AddDragDropDelegate(new EZDragDropDelegate(OnTechButtonDragDrop));
			m_TechButton.dragOffset = 10.0f;
		}
		if(null != m_InfoButton)
		{
			m_InfoButton.AddInputDelegate(new EZInputDelegate(OnInputDelegateInfo));
			m_InfoButton.dragOffset = 10.0f;
		}
    }
	void FixedUpdate()
	{
		// Polls each physics step while hovered, so the hover state is also cleared by the raycast
		// test and not only by a MOVE_OFF event.
		if (m_MouseIsOver)
		{
			CheckIfMouseExited();
		}
	}
    protected override void UpdateDisplay(int parentOptionID)
    {
      base.UpdateDisplay(parentOptionID);

		QuavaVoAPIModels.Option option = null;
		// The return value is ignored; option stays null when not found, and each branch below
		// checks for that.
		EndGamesAPIUtilities.GetHasOption(m_OptionID, out option);
		
		//--- grab tech for extra data
		Tech tech = null;
		// tech stays null when no listener answers; that case is handled as a dragon chip if an
		// option exists, otherwise the display is reset.
		Messenger<int, Tech>.BroadcastToAllListeners("GetTechByOptionID", ref m_OptionID, ref tech);
		
		if (tech != null)
		{
			string iconName = tech.m_Icon;
			if (m_IconName != iconName)
			{
				CreateIcon(iconName);
			}


			int numInUse = 0;
			Messenger<int, int>.BroadcastToAllListeners("GetUsedTechCount", ref m_OptionID, ref numInUse);
			int numUnused = 0;
			if (option != null && option.UserValues != null)
			{
				// Unused is total copies minus copies in use, e.g. 5 UserValues with 2 in use
				// shows 3. Without option data it stays 0.
				numUnused = option.UserValues.Count - numInUse;
			}
			
			Utilities.UpdateTextOnParentAndChildren(m_UsedCount, numInUse.ToString());
			Utilities.UpdateTextOnParentAndChildren(m_UnusedCount, numUnused.ToString());
			
			Utilities.UpdateTextOnParentAndChildren(m_TechTierNumeral, Utilities.ToRoman(tech.m_Tier));
			
			Utilities.UpdateTextOnParentAndChildren(m_Description, (option != null) ? option.Description : string.Empty);
		}
		else if(option != null)
		{
			//if it's a dragon chip, use the image
			if(m_DragonImgHolder != null && !string.IsNullOrEmpty(option.ThumbnailUrl))
			{
				// Removes any tech icon left from an earlier option before the image is shown in
				// its place.
				ClearIcon();	
				Utilities.HideAllRecursively(m_DragonImgHolder.gameObject, false);	// make sure holder is not hidden
					
				m_DragonImgHolder.LoadImage(option.ThumbnailUrl);
                if (m_DragonCombineButton != null)
                {
                    // Shown only with at least three copies, the same test OnDragonCombinePressed
                    // makes before sending its request.
                    bool isShown = (option != null && option.UserValues != null && option.UserValues.Count >= 3);
                    m_DragonCombineButton.gameObject.SetActive(isShown);
                }
			}
			else if (m_DragonImgHolder != null)
			{
				Utilities.HideAllRecursively(m_DragonImgHolder.gameObject, true);		// make sure holder is hidden
			}
			
			// With no copies held, the labels keep whatever text they already had.
			if (option.UserValues != null && option.UserValues.Count > 0)
			{
				Utilities.UpdateTextOnParentAndChildren(m_UsedCount, "99");
				Utilities.UpdateTextOnParentAndChildren(m_UnusedCount, option.UserValues.Count.ToString());
				Utilities.UpdateTextOnParentAndChildren(m_TechTierNumeral, Utilities.ToRoman(1));	// dragon chips are all tier one
				Utilities.UpdateTextOnParentAndChildren(m_Description, option.Description);
			}
		}
		else
		{
			ClearIcon()	;
			Utilities.UpdateTextOnParentAndChildren(m_UsedCount, "0");
			Utilities.UpdateTextOnParentAndChildren(m_UnusedCount, "0");
			Utilities.UpdateTextOnParentAndChildren(m_TechTierNumeral, string.Empty);
			Utilities.UpdateTextOnParentAndChildren(m_Description, string.Empty);
		}
	}
	
	void ClearIcon()
	{
		if (null != m_Icon)
		{
			// Destroy takes effect later in the frame, so the icon is unparented first so the
			// following ScanChildrenUpward no longer finds it under the holder.
			m_Icon.transform.parent = null;
			GameObject.DestroyObject(m_Icon);
			m_Icon = null;
			
            Utilities.ScanChildrenUpward((m_TechIconHolder != null) ? m_TechIconHolder.transform : transform);
		}
		
		m_IconName = null;
	}
	
	void CreateIcon(string name)
	{
		// Clearing first keeps at most one icon instance under the holder.
		ClearIcon();
		
		if (null != m_TechIconHolder && null != m_TechIconList)
		{
			PackedSprite spriteIcon = m_TechIconList.GetIconPrefab(name);
			if (null != spriteIcon)
			{
				Vector3 pos = m_TechIconHolder.transform.position;
				pos.z += -0.1f;

				m_Icon = GameObject.Instantiate(spriteIcon.gameObject, pos, m_TechIconHolder.transform.rotation) as GameObject;
				
				if (null != m_Icon)
                {
                    m_Icon.transform.parent = m_TechIconHolder.transform;

                    // A new icon takes on the holder's hidden state so it doesn't show on a hidden
                    // item.
                    if (m_TechIconHolder.IsHidden())
                    {
                        Utilities.HideParentAndChildrenButtonsSpritesAndText(m_Icon, true);
                    }

					Utilities.ScanChildrenUpward(m_TechIconHolder.transform);
				}
			}
		}
		
		// Recorded even when no prefab or holder was found, so UpdateDisplay does not retry the
		// same name every refresh.
		m_IconName = name;

	}
	
	protected void UpdateTechTierNumeral(Tech tech)
	{
		if (null != m_TechTierNumeral && tech == null)
		{
		}
	}
	void OnTechButtonDragDrop(EZDragDropParams parms)
	{
		switch (parms.evt)
		{
			case EZDragDropEvent.Drop:
				// Only a drop whose target is, or sits under, an unlocked PanelTechSlot acts; the
				// drag is cancelled instantly and the slot index sent. All other drag events are
				// ignored.
				if (null != parms.dragObj.DropTarget)
				{
					PanelTechSlot slot = Utilities.GetComponentInParents<PanelTechSlot>(parms.dragObj.DropTarget);
					if (null != slot && !slot.IsLocked())
					{
						Utilities.CancelDragInstant(parms.dragObj);
						Messenger<int, int>.BroadcastToAllListeners("AttemptToSocketTech", ref m_OptionID, ref slot.m_SlotIndex);
					}
				}
				
				break;

			case EZDragDropEvent.Dragging:
				break;

			case EZDragDropEvent.PreStart:
				break;

			case EZDragDropEvent.Start:
				break;

			case EZDragDropEvent.Abort:
				break;
		}
	}
	
	void MouseOver()
	{
		m_MouseIsOver = true;
		SendMouseOverMessage(true);
	}
	
	void MouseOff()
	{
		m_MouseIsOver = false;
		SendMouseOverMessage(false);
	}

	void SendMouseOverMessage(bool MouseIsOver)
	{
		PanelTechDetails.MouseOverTechParams pDetails = new PanelTechDetails.MouseOverTechParams();
		pDetails.Enable = MouseIsOver;
		pDetails.TechID = m_OptionID;

		Messenger<PanelTechDetails.MouseOverTechParams>.BroadcastToAllListeners("MouseOverTech", ref pDetails);
	}

	void CheckIfMouseExited()
	{
		// Casts a ray from the stereoscopic mouse position against this button's collider alone; a
		// miss means the pointer has left.
		if (null != m_TechButton && null != m_TechButton.GetComponent<Collider>())
		{
			Vector3 screenPos = RealDUtilities.GetStereoscopicCameraMousePosition();

			Ray ray = m_TechButton.RenderCamera.ScreenPointToRay(screenPos);
			RaycastHit hit;
			if (!(m_TechButton.GetComponent<Collider>()).Raycast(ray, out hit, Mathf.Infinity))
			{
				MouseOff();
			}
		}
	}
	void CheckIfMouseExitedInfo()
	{
		if (null != m_InfoButton && null != m_InfoButton.GetComponent<Collider>())
		{
			Vector3 screenPos = RealDUtilities.GetStereoscopicCameraMousePosition();

			Ray ray = m_InfoButton.RenderCamera.ScreenPointToRay(screenPos);
			RaycastHit hit;
			// Same test for the info button; a miss clears the same shared hover flag.
			if (!(m_InfoButton.GetComponent<Collider>()).Raycast(ray, out hit, Mathf.Infinity))
			{
				MouseOff();
			}
		}
	}
	public void OnInputDelegate(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE || ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE)
		{
			// MouseOver runs only on the change from not hovered, so MouseOverTech is broadcast
			// once per entry, not on every move.
			if (!m_MouseIsOver)
			{
				MouseOver();
			}
		}
		else if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
		{
			// MOVE_OFF does not clear hover by itself; the raycast must confirm the pointer is
			// really off the collider.
			if (m_MouseIsOver)
			{
				CheckIfMouseExited();
			}
		}
	}
	public void OnInputDelegateInfo(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE || ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE)
		{
			if (!m_MouseIsOver)
			{
				MouseOver();
			}
		}
		else if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
		{
			if (m_MouseIsOver)
			{
				CheckIfMouseExitedInfo();
			}
		}
	}

	void OnTechSelected()
	{
		// Selection is only sent while the pointer is over one of this item's buttons.
		if(m_MouseIsOver)
		{
			Messenger<int>.BroadcastToAllListeners("SelectedTechForEquip", ref m_OptionID);
		}
	}

    void OnDragonCombinePressed()
    {
        QuavaVoAPIModels.Option option = null;
        if (EndGamesAPIUtilities.GetHasOption(m_OptionID, out option))
        {
            if (option != null && option.UserValues != null && option.UserValues.Count >= 3)
            {
                // The combine request names the same option three times, one entry per copy
                // consumed.
                int[] techs = new int[3] { option.OptionID, option.OptionID, option.OptionID };
                Messenger<int[]>.BroadcastToAllListeners("DrameLor:RequestCombineTech", ref techs);
            }
        }
    }
}
