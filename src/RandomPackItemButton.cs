/*
 * Sends OpenRandomPackItem with m_Identifier so the RandomPackItem with the same identifier opens;
 * an empty identifier sends nothing.
 */
using UnityEngine;

public class RandomPackItemButton : MonoBehaviour {
	public string m_Identifier = string.Empty;
	
	// Use this for initialization
	void Start () {
	
	}
	
	private void OnButtonPress()
	{
		if(!string.IsNullOrEmpty(m_Identifier))
		{
			Messenger<string>.BroadcastToAllListeners("OpenRandomPackItem", ref m_Identifier);
		}
	}
}
