using UnityEngine;

/// <summary>
/// Gamepad focus links for one control: scroll list stepping, explicit neighbours, then the parent
/// compass as a fallback.
/// </summary>
public class UIGamepadCompass : MonoBehaviour
{
	public GameObject nextUp;
	public GameObject nextLeft;
	public GameObject nextRight;
	public GameObject nextDown;
	public bool startHovered = false;
	public string hotkey;
	
	private UIGamepadCompass _parentCompass;
	public UIGamepadCompass parentCompass
	{
		get { return _parentCompass; }
		set { _parentCompass = value; }
	}
	private UIScrollList _scrollList;
	public UIScrollList scrollList
	{
		get { return _scrollList; }
		set { _scrollList = value; }
	}	
	private bool isListItem;
	
	/// <summary>
	/// Sets the link opposite to the move back to the sender, so the reverse move returns. Moving
	/// DOWN from A to B sets B.nextUp to A. List items are never changed.
	/// </summary>
	public virtual void MirrorSender(GameObject sendingObject, UIGamepadManager.GAMEPAD_DIRECTION sendingDirection)
	{
		if(!isListItem && UIGamepadManager.instance.mirrorCompasses)
		{
			switch(sendingDirection)
			{
				case UIGamepadManager.GAMEPAD_DIRECTION.DOWN:
					nextUp=sendingObject;
					break;
				case UIGamepadManager.GAMEPAD_DIRECTION.UP:
					nextDown=sendingObject;
					break;
				case UIGamepadManager.GAMEPAD_DIRECTION.LEFT:
					nextRight=sendingObject;
					break;
				case UIGamepadManager.GAMEPAD_DIRECTION.RIGHT:
					nextLeft=sendingObject;
					break;
			}
		}
	}
	
	private GameObject GetNextListItem(int dir)
	{
		if(scrollList != null)
		{
			UIGamepadManager.UIGamepadInfo info = UIGamepadManager.instance.GetUIGamepadInfo(gameObject);
			// Steps from the last hovered list button by dir (-1 previous, +1 next).
			IUIListObject nextItem = scrollList.GetItem(info.lastHoveredListButton.Index + dir);
			//If we found a valid list object we use that as our new hover target
			if(nextItem != null)
			{
				return nextItem.gameObject;
			}
		}
		return null;
	}
	
	public GameObject GetNext(UIGamepadManager.GAMEPAD_DIRECTION dir)
	{
		GameObject toReturn = null;
		if(scrollList != null)
		{
			if(scrollList.orientation == UIScrollList.ORIENTATION.HORIZONTAL)
			{
				switch(dir)
				{
					// In horizontal lists RIGHT goes to the next index and LEFT to the previous.
					case UIGamepadManager.GAMEPAD_DIRECTION.RIGHT:
						toReturn = GetNextListItem(1);
						break;
					case UIGamepadManager.GAMEPAD_DIRECTION.LEFT:
						toReturn = GetNextListItem(-1);
						break;
				}
			}
				
			if(scrollList.orientation == UIScrollList.ORIENTATION.VERTICAL)
			{
				switch(dir)
				{
					case UIGamepadManager.GAMEPAD_DIRECTION.UP:
						toReturn = GetNextListItem(-1);
						break;
					case UIGamepadManager.GAMEPAD_DIRECTION.DOWN:
						toReturn = GetNextListItem(1);
						break;
				}
			}
		}
		bool wentFromList = false;
		if(toReturn != null)
		{
			wentFromList = true;
		}
		
		//If we didn't get a list item, grab based on our manual explicit mappings
		if(toReturn == null)
		{
			switch(dir)
			{
				case UIGamepadManager.GAMEPAD_DIRECTION.UP:
					toReturn = nextUp;
					break;
				case UIGamepadManager.GAMEPAD_DIRECTION.DOWN:
					toReturn = nextDown;
					break;
				case UIGamepadManager.GAMEPAD_DIRECTION.LEFT:
					toReturn = nextLeft;
					break;
				case UIGamepadManager.GAMEPAD_DIRECTION.RIGHT:
					toReturn = nextRight;
					break;
			}
		}
		
		//Still nothing found, try to grab the explicit mappings from our parent compass
		if(toReturn == null && parentCompass != null)
		{
			// The parent's result is returned as is, so no mirroring happens at this level.
			return parentCompass.GetNext(dir);
		}
		
		//Give our target our compass info
		if(toReturn != null && !wentFromList)
		{
			// Every explicit neighbour reached here must carry a UIGamepadCompass, or this throws.
			toReturn.GetComponent<UIGamepadCompass>().MirrorSender(gameObject, dir);
		}
		
		return toReturn;
	}
	
	void Start()
	{
		scrollList = gameObject.GetComponent<UIScrollList>();
		isListItem = null!=gameObject.GetComponent<UIListItem>();
		
		Transform parent = gameObject.transform.parent;
		if(parent != null)
		{
			// Only the parent and grandparent are searched for a compass.
			parentCompass = parent.gameObject.GetComponent<UIGamepadCompass>();
			//See if we have list item parent
			if(parentCompass == null)
			{
				Transform grandParent = parent.parent;
				if(grandParent != null)
				{
					parentCompass = grandParent.gameObject.GetComponent<UIGamepadCompass>();
				}
			}
		}
		
		//Register any hotkey we may have
		if(hotkey != null && hotkey.Length > 0)
		{
			UIGamepadManager.instance.RegisterHotkey(hotkey, gameObject.GetComponent<AutoSpriteControlBase>());
		}
		
		if(startHovered)
		{
			UIGamepadManager.instance.HoverFocusTo(gameObject);
		}
	}
}
