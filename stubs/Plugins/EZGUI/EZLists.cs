// Stand-in for the EZ GUI library (AnBSoft): scroll lists and list item containers. A list keeps its items in
// order (parented under it), numbers them, and keeps a scroll position from 0 to 1; nothing is laid out or drawn.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PrefabListItem
{
}

public class UIScrollList : MonoBehaviour
{
	public enum ORIENTATION { HORIZONTAL, VERTICAL }

	public delegate void ItemSnappedDelegate(IUIListObject item);

	public ORIENTATION orientation = ORIENTATION.VERTICAL;
	public bool snap;
	public bool repositionOnEnable = true;
	public Vector2 viewableArea;
	public Camera renderCamera;
	public PrefabListItem[] prefabItems = new PrefabListItem[0];
	public bool controlIsEnabled = true;
	protected List<IUIListObject> m_items = new List<IUIListObject>();
	protected float m_scrollPos;
	protected ItemSnappedDelegate m_autoscrollDelegate;

	public IUIListObject SnappedItem { get; protected set; }
	public IUIListObject SelectedItem { get; set; }
	public IUIObject LastClickedControl { get; set; }

	public int Count { get { return m_items.Count; } }

	public float ScrollPosition
	{
		get { return m_scrollPos; }
		set { m_scrollPos = Mathf.Clamp01(value); }
	}

	/// <summary>The length of the items along the list: the sprite sizes of those that are sprites.</summary>
	public float ContentExtents
	{
		get
		{
			float total = 0f;
			foreach (IUIListObject item in m_items)
			{
				SpriteRoot s = item as SpriteRoot;
				if (s != null) total += (orientation == ORIENTATION.VERTICAL) ? s.height : s.width;
			}
			return total;
		}
	}

	/// <summary>The nearest scroll list at or above t.</summary>
	public static UIScrollList FindAbove(Transform t)
	{
		for (; t != null; t = t.parent)
		{
			UIScrollList list = t.GetComponent<UIScrollList>();
			if (list != null) return list;
		}
		return null;
	}

	public IUIListObject GetItem(int index)
	{
		return (index >= 0 && index < m_items.Count) ? m_items[index] : null;
	}

	public void AddItem(GameObject go) { AddItem(ListObjectOn(go)); }

	public void AddItem(IUIListObject item) { InsertItem(item, m_items.Count, null, false); }

	public void InsertItem(IUIListObject item, int position) { InsertItem(item, position, null, false); }

	public void InsertItem(IUIListObject item, int position, bool doEaseIn) { InsertItem(item, position, null, doEaseIn); }

	public void InsertItem(IUIListObject item, int position, string text, bool doEaseIn)
	{
		if (item == null) return;
		m_items.Remove(item);
		position = Mathf.Clamp(position, 0, m_items.Count);
		m_items.Insert(position, item);
		item.transform.parent = transform;
		item.SetList(this);
		if (text != null)
		{
			AutoSpriteControlBase control = item as AutoSpriteControlBase;
			if (control != null) control.Text = text;
		}
		RenumberItems();
	}

	/// <summary>Makes a copy of the prefab and adds it at the end.</summary>
	public IUIListObject CreateItem(GameObject prefab)
	{
		if (prefab == null) return null;
		GameObject go = (GameObject)Object.Instantiate(prefab);
		IUIListObject item = ListObjectOn(go);
		AddItem(item);
		return item;
	}

	public void RemoveItem(int index, bool destroy)
	{
		if (index < 0 || index >= m_items.Count) return;
		IUIListObject item = m_items[index];
		m_items.RemoveAt(index);
		ForgetItem(item, destroy);
		RenumberItems();
	}

	public void RemoveItem(IUIListObject item, bool destroy)
	{
		int index = m_items.IndexOf(item);
		if (index >= 0) RemoveItem(index, destroy);
	}

	public void ClearList(bool destroy)
	{
		List<IUIListObject> old = new List<IUIListObject>(m_items);
		m_items.Clear();
		foreach (IUIListObject item in old) ForgetItem(item, destroy);
		m_scrollPos = 0f;
	}

	public void BeginBatch() {}

	public void EndBatch() { RenumberItems(); }

	public void RepositionItems() { RenumberItems(); }

	public void PositionItems() { RenumberItems(); }

	public void CalcClippingRect() {}

	public void ScrollListTo(float pos) { ScrollPosition = pos; }

	/// <summary>
	/// scrollTime is ignored and the position is set at once, whereas the library scrolls over that
	/// time.
	/// </summary>
	public void ScrollToPos(float pos, float scrollTime) { ScrollPosition = pos; }

	public void ScrollToItem(int index, float scrollTime) { ScrollToItem(GetItem(index), scrollTime); }

	public void ScrollToItem(IUIListObject item, float scrollTime, EZAnimation.EASING_TYPE easing) { ScrollToItem(item, scrollTime); }

	/// <summary>Scrolling ends at once: the item becomes the snapped one and the autoscroll delegate hears of it.</summary>
	public void ScrollToItem(IUIListObject item, float scrollTime)
	{
		int index = m_items.IndexOf(item);
		if (index < 0) return;
		ScrollPosition = (m_items.Count > 1) ? (float)index / (m_items.Count - 1) : 0f;
		SnappedItem = item;
		if (m_autoscrollDelegate != null) m_autoscrollDelegate(item);
	}

	public void AddFinishedAutoscrollingDelegate(ItemSnappedDelegate del) { m_autoscrollDelegate += del; }

	protected static IUIListObject ListObjectOn(GameObject go)
	{
		return (go == null) ? null : go.GetComponent(typeof(IUIListObject)) as IUIListObject;
	}

	protected void RenumberItems()
	{
		for (int i = 0; i < m_items.Count; ++i) m_items[i].Index = i;
	}

	protected void ForgetItem(IUIListObject item, bool destroy)
	{
		if (item == SnappedItem) SnappedItem = null;
		if (item == SelectedItem) SelectedItem = null;
		item.SetList(null);
		if (destroy) Object.Destroy(item.gameObject);
		else item.transform.parent = null;
	}
}

/// <summary>A list item made of child controls: ScanChildren makes it their container.</summary>
public class UIListItemContainer : MonoBehaviour, IUIContainer, IUIListObject
{
	public bool includeTextInAutoCollider;
	public bool m_controlIsEnabled = true;
	protected int m_index;
	protected UIScrollList m_list;
	protected IUIContainer m_container;
	protected List<IUIObject> m_children = new List<IUIObject>();

	protected virtual void Awake() {}

	public virtual void Start() { ScanChildren(); }

	public virtual void OnEnable() {}

	public virtual void OnDisable() {}

	public bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set
		{
			m_controlIsEnabled = value;
			foreach (IUIObject child in m_children) child.controlIsEnabled = value;
		}
	}

	public IUIContainer Container
	{
		get { return m_container; }
		set { m_container = value; }
	}

	public int Index { get { return m_index; } set { m_index = value; } }

	public GameObject DropTarget { get; set; }

	public void SetList(UIScrollList list) { m_list = list; }

	public UIScrollList GetScrollList() { return m_list; }

	public void ScanChildren()
	{
		m_children.Clear();
		foreach (Component c in GetComponentsInChildren(typeof(AutoSpriteControlBase), true))
		{
			IUIObject obj = (IUIObject)c;
			obj.Container = this;
			m_children.Add(obj);
		}
	}

	public void AddChild(GameObject go)
	{
		go.transform.parent = transform;
		ScanChildren();
	}

	public void FindOuterEdges() {}

	/// <summary>A tap on the item selects it in its list.</summary>
	public void OnInput(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && m_list != null)
		{
			m_list.SelectedItem = this;
			m_list.LastClickedControl = this;
		}
	}

	public void OnInput(POINTER_INFO ptr) { OnInput(ref ptr); }
}
