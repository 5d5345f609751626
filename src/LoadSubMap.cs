/*
 * On start, asynchronously and additively loads the scene named by the global sub-map setting; an
 * empty name loads nothing.
 */
using UnityEngine;
using System.Collections;

public class LoadSubMap : MonoBehaviour {

	void Start ()
	{
		StartCoroutine(LoadSubScene());
	}
	
	IEnumerator LoadSubScene()
	{
		if(string.IsNullOrEmpty(GlobalSettings.sSubMapName))
		{
			yield break;
		}
		
		AsyncOperation op = Application.LoadLevelAdditiveAsync(GlobalSettings.sSubMapName);
		if(null == op)
		{
			Debug.LogError("LoadSubMap: Could not load scene: " + GlobalSettings.sSubMapName);
			yield break;
		}
		
		// Yields once per frame until the additive load finishes.
		while(!op.isDone)
		{
			yield return null;
		}
	}
}
