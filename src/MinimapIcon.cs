using UnityEngine;

/// <summary>
/// Class to attach to an object that we want to display on the minimap.
/// </summary>
public class MinimapIcon : MonoBehaviour
{
	void OnEnable()
	{
		MinimapIcon thisObj = this;
	    bool adding = true;
		// The handler multiplies this icon's scale on add and divides on remove, so enable and
		// disable must stay paired.
		Messenger<MinimapIcon, bool>.BroadcastToAllListeners("RegisterMinimapIcon", ref thisObj, ref adding);
	}
	
	void OnDisable()
	{
		MinimapIcon thisObj = this;
    	bool adding = false;
		Messenger<MinimapIcon, bool>.BroadcastToAllListeners("RegisterMinimapIcon", ref thisObj, ref adding);
	}
}
