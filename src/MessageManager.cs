using UnityEngine;

/// <summary>
/// Owns the chat messages shown on screen; old ones fade, and UnFadeAllMessages brings them back
/// (when the player scrolls the chat).
/// </summary>
public class MessageManager : MonoBehaviour
{
	/// <summary>
	/// Makes every message object with the tag fully opaque again.
	/// </summary>
	public void UnFadeAllMessages(string messageTag)
	{
		foreach (GameObject message in GameObject.FindGameObjectsWithTag(messageTag))
		{
			Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(message, 1f);
		}
	}
}
