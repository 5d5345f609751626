using UnityEngine;

public class ScenarioHelperEntry : MonoBehaviour {

	public	string			m_HelperObjectiveName = "new!";
	public	string			m_HelperDesc;
	public	SpriteText		m_HelperValue;
	public  bool			m_Complete = false;
	
	
	/// <summary>
	/// Always returns true. The entry starts at 0 whatever count the objective already has.
	/// </summary>
	public bool InitializeHelperEntry(ref string Name, ref string Desc, ref int MaxValue)
	{
		bool ok = true;
		
		m_HelperObjectiveName = Name;
		m_HelperDesc = Desc;
		m_HelperValue.Text = "* - "+Desc+" [#FFFFFF#][[#FE2E2E#]0[#FFFFFF#]/[#04B404#]"+MaxValue.ToString()+"[#FFFFFF#]]";

		return ok;
	}


	// Event Functions
	void OnCompleteObjective(ref string Name, ref int MaxValue)
	{
		// m_Complete makes the done text apply only once per entry.
		if(Name == m_HelperObjectiveName && !m_Complete)
		{
			m_HelperValue.Text = "[#04B404#](Done!) [#585858#] * - "+m_HelperDesc+" [[#04B404#]"+MaxValue.ToString()+"[#585858#]/[#04B404#]"+MaxValue.ToString()+"[#585858#]]";
			m_Complete = true;
		}
	}
	
	
	// Use this for initialization
	void OnEnable()
	{
		// Register functions to events
		// we hold completed functions because we dont want to complete things we care less about that the user may click on accidentally
		// we do want to help the user remind him of the things he has started and completed so that he can click on more of those which we care
		// more about
		Messenger<string, int>.AddListener( this.gameObject, "CompleteObjective", OnCompleteObjective);
	}
	
	void OnDisable()
	{
		Messenger<string, int>.RemoveListener( this.gameObject, "CompleteObjective", OnCompleteObjective);
	}
	
	void Start () 
	{
		// Register function Callbacks to Event Functions here
		Messenger<string, int>.RemoveListener( this.gameObject, "CompleteObjective", OnCompleteObjective);
		Messenger<string, int>.AddListener( this.gameObject, "CompleteObjective", OnCompleteObjective);
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
