using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Component for scrolling a UIScrollList when the attached button is tapped.
/// </summary>
[RequireComponent(typeof(UIButton))]
public class UIScrollListButton : MonoBehaviour 
{
	/// <summary>
	/// Direction of the scroll
	/// </summary>
	public enum Direction
	{
		Forward,
		Backward,
	}
	
	/// <summary>
	/// What type of scroll should be performed
	/// </summary>
	public enum Type
	{
		Item,
		Distance,
		Percent,
	}
	
	/// <summary>
	/// reference to the scroll list 
	/// </summary>
	public UIScrollList m_ScrollList = null;
	
	/// <summary>
	/// The length of time to perform a scroll.
	/// </summary>
	public float m_ScrollTime = .5f;
	
	/// <summary>
	/// The minimum item index the button should scroll to
	/// </summary>
	public int m_MinScrollListItemIndex = -1;
	
	/// <summary>
	/// The maximum item index the button should scroll to
	/// </summary>
	public int m_MaxScrollListItemIndex = -1;
	
	/// <summary>
	/// The type of scroll this button should perform
	/// </summary>
	public Type m_ScrollBy = Type.Item;
	
	/// <summary>
	/// If m_ScrollBy is equal to Distance, this is the amount to scroll by
	/// </summary>
	public float m_Distance = 10f;
	
	/// <summary>
	/// If m_ScrollBy is equal to Percent, this is the percent to scroll by
	/// </summary>
	public float m_Percent = 0.1f;
	
	/// <summary>
	/// The direction this button should scroll
	/// </summary>
	public Direction m_Direction = Direction.Forward;
	
	private UIButton m_Button = null;
	
	//--------------------------------------------------------------------------------------
	/// <summary>
	/// Implements a Monobehavior method for setting up initial state and dependencies.
	/// </summary>
	public void Awake()
	{
		m_Button = gameObject.GetComponent<UIButton>();
		
		if (null != m_Button)
		{
			// The button calls OnTap by name, so renaming OnTap silently breaks tapping.
			m_Button.scriptWithMethodToInvoke = this;
			m_Button.methodToInvoke = "OnTap";
		}
		
		// Keeps the scroll time positive, so 0 becomes 0.0001 seconds.
		m_ScrollTime = Mathf.Max(m_ScrollTime, 0.0001f);
	}
	
	/// <summary>
	/// Implements a Monobehavior method to be called by Unity Engine before the first fram is rendered.
	/// </summary>
	public IEnumerator Start()
	{
		// Waits one frame so the list can be filled before Count is read.
		yield return null;
		
		// at this point the list should (ideally) be built 
		if (null != m_ScrollList)
		{
			// if the current item index is < 0 for the min / max values, set them to the min / max list item indices
			if (m_MinScrollListItemIndex < 0)
				m_MinScrollListItemIndex = 0;
			
			// A negative max means the last item, so 5 items give 4. An empty list gives -1, which
			// the next line raises to the min.
			if (m_MaxScrollListItemIndex < 0)
				m_MaxScrollListItemIndex = m_ScrollList.Count - 1;
			
			// Make sure that the max is greater than the min
			m_MaxScrollListItemIndex = Mathf.Max(m_MaxScrollListItemIndex, m_MinScrollListItemIndex);
		}

		// Runs even without a list, because ScrollListToItemIndex ignores a null list.
		ScrollListToItemIndex(m_MinScrollListItemIndex);
		
		UpdateButtonState();
	}
	
	/// <summary>
	/// Implements a Monobehavior method to be called by Unity Engine to perform a tick of it's frame.
	/// </summary>
	public void Update() 
	{
		UpdateButtonState();
	}
	
	#region Button Methods
	
	/// <summary>
	/// Called when the button has been pressed.
	/// </summary>
	public void OnTap()
	{
		AttemptToScroll();
	}
	
	#endregion
	
	#region ScrollList Methods
	
	private int GetScrollListCurrentItemIndex()
	{
		// Reports index 0 when nothing is snapped.
		int itemIndex = 0;
		
		if ((null != m_ScrollList) && (null != m_ScrollList.SnappedItem))
		{
			itemIndex = m_ScrollList.SnappedItem.Index;
		}
		
		return itemIndex;
	}
	
	private void ScrollListToItemIndex(int ItemIndex)
	{
		if (null != m_ScrollList)
		{
			m_ScrollList.ScrollToItem(ItemIndex, m_ScrollTime);
		}
	}
	
	private void ScrollListByAmount(float Amount)
	{
		// Converts a distance into a fraction of the content, so 10 units over 200 extents scrolls
		// 0.05. Skipped at zero extents to avoid dividing by zero.
		if ((null != m_ScrollList) && (m_ScrollList.ContentExtents > 0))
		{
			ScrollListByPercent(Amount / m_ScrollList.ContentExtents);
		}
	}
	
	private void ScrollListByPercent(float Percent)
	{
		if (null != m_ScrollList)
		{
			// The target is clamped to 0..1, so position 0.95 plus 0.1 scrolls to 1.
			float percent = Mathf.Clamp01(m_ScrollList.ScrollPosition + Percent);
			m_ScrollList.ScrollToPos(percent, m_ScrollTime);
		}
	}
	
	private void AttemptToScroll()
	{
		// An empty list or a missing list makes a tap do nothing.
		if ((null == m_ScrollList) || (0 == m_ScrollList.Count))
			return;
		
		if (m_ScrollBy == Type.Item)
		{
			int currentScrollListItemIndex = GetScrollListCurrentItemIndex();
			int newScrollListItemIndex = 0;
			
			switch(m_Direction)
			{
				case Direction.Forward:
					// Item steps are clamped to the min and max indices fixed in Start.
					newScrollListItemIndex = Mathf.Min(currentScrollListItemIndex + 1, m_MaxScrollListItemIndex);
					break;
				case Direction.Backward:
					newScrollListItemIndex = Mathf.Max(currentScrollListItemIndex - 1, m_MinScrollListItemIndex);
					break;
			}
			
			ScrollListToItemIndex(newScrollListItemIndex);
		}
		else if (m_ScrollBy == Type.Distance)
		{
			ScrollListByAmount(m_Direction == Direction.Backward ? 0 - m_Distance: m_Distance);
		}
		else if (m_ScrollBy == Type.Percent)
		{
			ScrollListByPercent(m_Direction == Direction.Backward ? 0 - m_Percent: m_Percent);
		}
	}
	
	private void UpdateButtonState()
	{
		if (null != m_ScrollList)
		{
			int currentScrollListItemIndex = GetScrollListCurrentItemIndex();
			bool showButton = true;
			
			if ((m_MinScrollListItemIndex == currentScrollListItemIndex) && (m_Direction == Direction.Backward))
				showButton = false;
			else if ((m_MaxScrollListItemIndex == currentScrollListItemIndex) && (m_Direction == Direction.Forward))
				showButton = false;
			
			// Hide is only called when the visible state actually changes.
			if (showButton == m_Button.IsHidden())
			{
				m_Button.Hide(!showButton);
			}
		}
	}
	
	#endregion
}
