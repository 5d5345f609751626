using UnityEngine;

/// <summary>
/// Builds one entry per resolution at Start. Entries go into the scroll list if one is set,
/// otherwise under the parent.
/// </summary>
public class PanelResolutions : PanelUtility
{
	public PanelResolutionDropdownEntry m_DropdownEntryPrefab = null;
	public GameObject m_DropdownParent = null; //----If list not provided and not using a list--- all objects sequentually, additively spaced on z axis
	public UIScrollList m_DropdownScrollList = null; //----optional----, if provided will display in there
	public UIPanelManager m_DropdownPanelManager = null;
	public SpriteText m_Selected = null;
	public Vector3 m_DropdownInitialOffset = Vector3.zero;
	public Vector3 m_DropdownEntrySpacing = Vector3.zero;

	public override void Awake()
	{
		base.Awake();
	}

	public override void Start ()
	{
		base.Start();
		CreateDropDownElements();
	}

	/// <summary>
	/// Both overrides are empty, so base enable and disable handling does not run.
	/// </summary>
	public override void OnEnable()
	{
	}

	public override void OnDisable()
	{
	}

	//----Create Drowdown Instances----
	private void CreateDropDownElements()
	{
		//----bail if no prefab---
		if(null == m_DropdownEntryPrefab) return;

		//----SET PARENT IF NONE IS SET ----
		if(null == m_DropdownParent) m_DropdownParent = gameObject;

		//----CURRENT VALUE----
		if(null != m_Selected)
		{
			m_Selected.Text = Screen.width.ToString() + "x" + Screen.height.ToString();
		}
		
		//----Clear EXISTING CHILDREN-----
		PanelResolutionDropdownEntry[] entries = m_DropdownParent.GetComponentsInChildren<PanelResolutionDropdownEntry>(true);
		// Old entries are destroyed before the rebuild, so a second build does not leave
		// duplicates.
		for(int i = 0; i < entries.Length; i++)
		{
			Destroy(entries[i].gameObject);
		}

		Resolution[] resolutions = Screen.resolutions;

		//----if editor create dummy resolutions----
		if(Application.isEditor)
		{
			// The editor gets 15 fake sizes of 160*i by 120*i: index 0 is 0x0 and index 14 is
			// 2240x1680.
			resolutions = new Resolution[15];
			for(int i = 0; i < resolutions.Length; i++)
			{
				resolutions[i] = new Resolution(); //----Bizarre NEW operator needed because Unity structs are weird if using editor----
				resolutions[i].width = 160 * i;
				resolutions[i].height = 120 * i;
				resolutions[i].refreshRate = 60;
			}
		}

		// Entry i sits at the parent position plus the initial offset plus spacing*i. With spacing
		// (0,-1,0), entry 3 is three units below entry 0.
		int resCount = resolutions.Length;
		
		//----Loop through resolutions and create an entry for each of them----
		for(int i = 0; i < resCount; i++)
		{
			//----INSTANTIATE ENTRY OBJECT-----
			PanelResolutionDropdownEntry newEntry = (PanelResolutionDropdownEntry)Instantiate(m_DropdownEntryPrefab,
			                                                 m_DropdownParent.transform.position + m_DropdownInitialOffset + (m_DropdownEntrySpacing*i),
			                                                 Quaternion.identity);
			
			//----ADD TO ACTIVE MENU ITEM LIST IF POSSIBLE-----
			if(null != m_DropdownScrollList)
			{
				UIListItemContainer list = newEntry.gameObject.GetComponent<UIListItemContainer>();
				// The scroll list takes UIListItemContainer items, so a bare entry is wrapped in a
				// new container at its own position and rotation.
				if(null == list)
				{
					//----Add a list entry container instead----
					GameObject newContainer = new GameObject("parent-container");
					newContainer.transform.position = newEntry.transform.position;
					newContainer.transform.rotation = newEntry.transform.rotation;
					
					//----Reparent the entry to the container----
					newEntry.transform.parent = newContainer.transform;
					
					list = newContainer.AddComponent<UIListItemContainer>();
				}
				
				// The rescan picks up the reparented entry before the container is added.
				list.ScanChildren();
				
				
				m_DropdownScrollList.AddItem(list);
			}
			else if(null != m_DropdownParent)
			{
				newEntry.transform.parent = m_DropdownParent.transform;
			}
			
			
			//----SET PAGE NAME----
			newEntry.SetPageNumber(i);
			// The page number is the index that OnSelect looks up in Screen.resolutions.
			newEntry.SetPageName(resolutions[i].width.ToString() + "x" + resolutions[i].height.ToString());
			// All entries write to the panel's one selected label.
			newEntry.m_Selected = m_Selected;
			
		}
		
		//----UPDATE scroll list----
		if(null != m_DropdownScrollList) Utilities.ScanChildrenUpward(m_DropdownScrollList.transform);
		
		//----hide the dropdown----
		DismissDropdownPanel();
	}
	
	//----LISTEN FOR ENTRY SELECTION FROM SCROLL LIST-----
	private void OnDropDownItemSelected(ref int newPage)
	{
		DismissDropdownPanel();
	}
	
	//----DISMISS DROPDOWN PANEL----
	private void DismissDropdownPanel()
	{
		
		//----HIDE TOO-----
		if(null != m_DropdownParent)
		{
			UIPanel panel = m_DropdownParent.GetComponent<UIPanel>();
			if(null != panel) panel.Dismiss();
		}
		
		//----try to hide parent manager too----
		if(null != m_DropdownPanelManager && m_DropdownPanelManager.gameObject.activeInHierarchy) m_DropdownPanelManager.Dismiss();
	}
}
