using System;
using UnityEngine;

/// <summary>
/// Add this to any object you want to use the tagging system on, add desired tags in the inspector
/// this component piggybacks on the message system and shouldn't portray any significant performance hits.
/// </summary>
public class ENDTags : MonoBehaviour
{
	/// <summary>
	/// Listens only while enabled, so a disabled object leaves the caller's isA unchanged.
	/// </summary>
	void OnEnable()
	{
		Messenger<bool, string>.AddListener(gameObject, MsgKeys.ENDTagIsA, OnENDTagIsA);
	}
	
	void OnDisable()
	{
		Messenger<bool, string>.RemoveListener(gameObject, MsgKeys.ENDTagIsA, OnENDTagIsA);
	}
	
	public String[] m_Tags;
	
	/// <summary>
	/// A null name never matches; the comparison is ordinal and case-sensitive.
	/// </summary>
	public bool IsA(String TagName)
	{
		if (null == TagName)
		{
			return false;
		}
		
		foreach (String tag in m_Tags)
		{
			if (tag.Equals(TagName))
				return true;
		}
		
		return false;
	}
	
	private void OnENDTagIsA(ref bool isA, ref string tagName)
	{
		isA = IsA(tagName);
	}
}
