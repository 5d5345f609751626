/*
 * Destroys its GameObject at Start whenever a tutorial is active.
 */
using UnityEngine;

public class TutorialExcluder : MonoBehaviour 
{
    void Start()
    {
        if (TutorialManager.IsTutorialActive())
        {
            Destroy(gameObject);
        }
    }
}
