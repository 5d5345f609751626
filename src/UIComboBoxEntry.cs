/*
 * On selection, broadcasts its index to all listeners of the configured message.
 */
using UnityEngine;

public class UIComboBoxEntry : MonoBehaviour {
	public int m_Index;
	public string m_SelectMessage = "ComboBoxEntrySelected";
	
	void OnSelect () {
		Messenger<int>.BroadcastToAllListeners(m_SelectMessage, ref m_Index);
	}
}
