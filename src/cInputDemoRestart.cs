/*
 * Hides the reset text at start and reloads the main scene when clicked.
 */
using UnityEngine;

public class cInputDemoRestart : MonoBehaviour {
	public GUIText resetText;
// Use this for initialization
	void Start () {
		resetText.enabled = false;
	}

	void OnMouseDown()
	{
		LoadLevelUtility.LoadLevel("Main (C#)");
	}
}
