/*
 * Loads the scene named by GlobalSettings.sAdventureMapName asynchronously, yielding each frame
 * until done; a null name loads nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ENDGames.Localization;

public class LoadAdventureMap : MonoBehaviour
{
	IEnumerator LoadScenes()
	{
        if (null != GlobalSettings.sAdventureMapName)
        {
            AsyncOperation op = Application.LoadLevelAsync(GlobalSettings.sAdventureMapName);
            while (!op.isDone)
            {
                yield return null;
            }
        }
	}
}
