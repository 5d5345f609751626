using UnityEngine;

public class RaceNode : MonoBehaviour {

	public RaceNode m_NextNode;
	SphereCollider m_TriggerSphere;
	
	void OnEnable()
	{
		// The collider is looked up on every enable, so a RaceNode without a SphereCollider throws
		// right away.
		m_TriggerSphere = gameObject.GetComponent<SphereCollider>();
		
		if(null == m_TriggerSphere)
		{
			throw new System.Exception("This RaceNode has no SphereCollider!");
		}
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	void OnTriggerEnter(Collider Other)
	{
	}
}
