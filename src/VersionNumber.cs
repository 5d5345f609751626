/*
 * Shows a version string on the attached SpriteText once, at Start, appending the connector and
 * build number only when the build number is non-empty.
 */
using UnityEngine;

public class VersionNumber : MonoBehaviour
{
	public string m_VersionNumber;
	public string m_BuildNumber;
	public string m_Connector = ".";
	public SpriteText m_Text;
	
	// Use this for initialization
	void Awake()
	{
		if (null == m_Text)
			m_Text = GetComponent<SpriteText>();
	}
	
	void Start()
	{
		if (null != m_Text)
			m_Text.Text = m_VersionNumber + (m_BuildNumber.Length <= 0 ? string.Empty : m_Connector + m_BuildNumber);
	}
}
