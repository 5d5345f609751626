using UnityEngine;

/// <summary>
/// Unity keeps only root objects across loads with DontDestroyOnLoad, which is why Awake unparents
/// this object first.
/// </summary>
public class Persistent : MonoBehaviour
{
    // Turn UI in a persistent thing.
    public void Awake()
	{
		// First, cannot be a child of another object.
		this.gameObject.transform.parent = null;
		
		// Make the root object persistent
        DontDestroyOnLoad(this.gameObject);

        // Fix the SpriteText objects
        SpriteText[] texts = this.GetComponentsInChildren<SpriteText>();
        foreach (SpriteText text in texts)
        {
            text.Persistent = true;	// Handles it's own children
        }

        // Progress bars have to set themselves.
        UIProgressBar[] prog = this.GetComponentsInChildren<UIProgressBar>();
        // Children are gathered once in Awake, so UI added later is not flagged.
        foreach (UIProgressBar pr in prog)
        {
            pr.persistent = true;
        }

        // UIButton's don't.
        UIButton[] buttons = this.GetComponentsInChildren<UIButton>();
        foreach (UIButton button in buttons)
        {
            button.persistent = true;
        }
	}
};
