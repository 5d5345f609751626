using UnityEngine;
using System.Collections;

public class TestForTutorialLoad : MonoBehaviour {

  public string m_TutorialLevelToLoad; //holds the tutorial level that we need to load additively

  // Use this for initialization
  void Start()
  {
    // The scene is loaded additively only when a tutorial is active and a scene name is set.
    if (m_TutorialLevelToLoad != null && TutorialManager.IsTutorialActive())
    {
      StartCoroutine(LoadSubScene());
    }
  }

  IEnumerator LoadSubScene()
  {
    // create async to have it load

    AsyncOperation async = Application.LoadLevelAdditiveAsync(m_TutorialLevelToLoad);

    // A null operation is logged and the coroutine stops.
    if (async == null)
    {
      Debug.LogError("TestForTutorialLoad: Could not load scene: " + m_TutorialLevelToLoad);
      yield break;
    }

    // Waits until loading finishes. Nothing runs after it.
    while (!async.isDone)
      yield return null;


  }
}
