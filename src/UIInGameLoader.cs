using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class UIInGameLoader : MonoBehaviour
{
	/// <summary>
	/// What scene to grab
	/// </summary>
	public string m_UIInGameScene = null;
	
	public string m_UIInGameMobileScene = null;

	//--------------------------------------------------------------------------------------
	/// <summary>
	/// Implements a Monobehavior method for setting up initial state and dependencies.
	/// </summary>
	public void Awake()
	{
		// Mobile platforms use the mobile scene. A null or empty name means nothing is loaded.
		string desiredScene = !PlatformExtraInfo.IsMobile(true)? m_UIInGameScene: m_UIInGameMobileScene;
		
		if (!String.IsNullOrEmpty(desiredScene))
			StartCoroutine("StartTryingToLoad", desiredScene);
	}
	
	IEnumerator StartTryingToLoad(string scene)
	{
		// Polls once per frame until the scene is streamed in, then adds it without replacing the
		// current scene.
		while (!Application.CanStreamedLevelBeLoaded(scene)) {
			yield return null;
		}
	
		Application.LoadLevelAdditiveAsync(scene);
	}
	
}
