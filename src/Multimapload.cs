/// <summary>
/// Holds data set in the inspector and nothing else: a menu manager reference and two map strings.
/// </summary>
public class Multimapload : UnityEngine.MonoBehaviour
{
	public MainMenuManager m_MainMenuManager;
	public string MapBackGround = string.Empty;
	public string MapSubAct = string.Empty;
}
