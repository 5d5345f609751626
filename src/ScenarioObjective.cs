using UnityEngine;

/// <summary>
/// Objective data. It is done when m_CurrentCount reaches m_RequiredCount. m_ObjectiveName is the
/// key for unlocking and for HUD entries.
/// </summary>
public class ScenarioObjective : MonoBehaviour
{
	public enum ObjectiveTypeEnum
	{
		Kill,
		Collect,
		Deliver,
		Triggered
	}
	
	public ObjectiveTypeEnum	m_Type;
	/// <summary>
	/// For Kill objectives, its name is compared with the dead ship's prefab name.
	/// </summary>
	public GameObject			m_Target;
	public int					m_CurrentCount;
	public ScenarioObjective[] m_UnlockedObjectives;	// List of objectives to unlock if this is completed
	public bool				  m_Locked = false;
	
	// our stuff
	public string		m_ObjectiveName = string.Empty;
	public string			m_Description = string.Empty;
	public int				m_RequiredCount = 1;
	
}
