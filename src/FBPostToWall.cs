using System.Collections;
using UnityEngine;

/// <summary>
/// Posts a wall post (an option describing the post) to the player's feed on the hosting page,
/// with optional data filled into its text.
/// </summary>
public class FBPostToWall : MonoBehaviour
{
	private int m_WallPostID = 0;
	private string m_Data = null;

	public void SetWallPostID(int wallPostID)
	{
		m_WallPostID = wallPostID;
	}

	public void SetData(string data)
	{
		m_Data = data;
	}

	/// <summary>
	/// Posts once; the data, when set, fills the post's {data} tag.
	/// </summary>
	public void DoPost()
	{
		if (m_WallPostID <= 0)
		{
			return;
		}
		Hashtable extras = null;
		if (!string.IsNullOrEmpty(m_Data))
		{
			extras = new Hashtable();
			extras.Add("data", m_Data);
		}
		JavaScriptCommunicator.PostToFeed(m_WallPostID, extras);
	}
}
