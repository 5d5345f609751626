using UnityEngine;

/// <summary>
/// Table cell GUI - handles it's UI and abstracts the text/color values from
/// other classes.
/// </summary>
public class UITableCell : MonoBehaviour 
{
	/// <summary>
	/// Must equal a UITableRow.DataColumns value, because the row stores this cell at that index.
	/// </summary>
	public int m_ColumnIndex = 0;
	
	private SpriteText m_MySpriteText = null;
	private PackedSprite m_MySpriteBG = null;

	#region MonoBehaviour Calls
	
	/// <summary>
	/// The setters also initialize, since they may run before Start.
	/// </summary>
	public virtual void Start()
	{
		InitializeIfNeeded();
	}
	
	#endregion
	
	#region Methods
	
	/// <summary>
	/// Setter for text in this cell.
	/// </summary>
	/// <param name="NewText"></param>
	public virtual void SetText(string NewText)
	{
		InitializeIfNeeded();
		
		if (null != m_MySpriteText)
		{
			m_MySpriteText.Text = NewText;	
		}
	}
	
	/// <summary>
	/// Setter for the background color of this cell.
	/// </summary>
	/// <param name="color"></param>
	public virtual void SetBGColor(Color color)
	{
		InitializeIfNeeded();
		
		if (null != m_MySpriteBG)
		{
			m_MySpriteBG.SetColor(color);
		}
	}
	
	/// <summary>
	/// Getter for the column index.
	/// </summary>
	/// <returns></returns>
	public int GetColumnIndex()
	{
		return m_ColumnIndex;	
	}
	
	/// <summary>
	/// Using cached references to my child sprite text and bg sprites..
	/// This really only has to happen once..
	/// </summary>
	private void InitializeIfNeeded()
	{
		// Each reference is looked up only while it is null, so a missing child is searched for
		// again on every call.
		if (null == m_MySpriteText)
		{
			m_MySpriteText = Utilities.GetComponentInChildren<SpriteText>(gameObject, true);
		}
		if (null == m_MySpriteBG)
		{
			m_MySpriteBG = Utilities.GetComponentInChildren<PackedSprite>(gameObject, true);
		}
	}
	
	#endregion
}
