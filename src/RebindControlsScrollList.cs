/*
 * Fills a scroll list with one rebind row per cInput entry. Each row shows the localized binding
 * name and its primary and secondary keys. Rows are filtered by the click-to-move setting, and the
 * list is rebuilt whenever that setting is toggled.
 */
using UnityEngine;

public class RebindControlsScrollList : MonoBehaviour 
{
	public UIScrollList				m_KeysScrollList = null;
	public RebindControlsItemContainer	m_ItemPrefab = null;

	void Start () 
	{
		PopulateKeys();
	}

	void OnEnable()
	{
		Messenger<bool>.AddListener(gameObject, "ToggleClickToMove", OnToggleClickToMove);
	}

	void OnDisable()
	{
		Messenger<bool>.RemoveListener(gameObject, "ToggleClickToMove", OnToggleClickToMove);
	}

	void PopulateKeys()
	{
		bool isClickToMove = GlobalSettings.GetClickToMove();
		for (int i=0; i<cInput.length; i++)
		{
			// Every entry gets an instance; rows that fail the filter below are destroyed straight
			// away.
			var newContainer = Instantiate(m_ItemPrefab) as RebindControlsItemContainer;
			if (newContainer != null)
			{
				newContainer.m_KeyNameText.Text = GetLocalizedBindingName(i);
				newContainer.m_PrimaryKeyNameText.Text = cInput.GetText(i, 1);
				newContainer.m_SecondaryKeyNameText.Text = cInput.GetText(i, 2);
				
				//save off the input index, so we can find
				//the corresponding control
				newContainer.inputIndex = i;
				// A binding whose name ends in "CTM" belongs to the click-to-move scheme.
				newContainer.clickToMove = cInput.GetText(i, 0).EndsWith("CTM");
				// A row is kept when its CTM flag matches the current setting; bindings ending in
				// "JOY" are kept in either mode.
				if ((m_KeysScrollList != null && isClickToMove == newContainer.clickToMove)
					|| cInput.GetText(i, 0).EndsWith("JOY"))
				{
					m_KeysScrollList.AddItem(newContainer);
				}
				else
				{
					Destroy(newContainer.gameObject);
				}
			}
		}
	}

	string GetLocalizedBindingName(int index)
	{
		string binding = cInput.GetText(index, 0);

		return LocalizationManager.Translate(binding);
	}

	void OnToggleClickToMove(ref bool isClickToMove)
	{
		if (m_KeysScrollList != null)
		{
			// The list is cleared first so repopulating does not duplicate rows; the new setting
			// is read back from GlobalSettings rather than taken from the message.
			m_KeysScrollList.ClearList(false);
		}
		PopulateKeys();
	}

}
