/*
 * Shows lobby error status strings sent to this object by writing each one into its required
 * SpriteText through a utility call, listening only while enabled.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteText))]
public class LobbyStatusDisplay : MonoBehaviour
{
	protected SpriteText _LobbyStatusText;
	
	/// <summary>
	/// Caches the text component here because Awake runs before OnEnable can deliver any message.
	/// </summary>
	public void Awake()
	{
		_LobbyStatusText = GetComponent<SpriteText>();
	}
	
	public void OnEnable()
	{
		Messenger<string>.AddListener(gameObject, MsgKeys.LobbyErrorStatus, OnLobbyErrorStatus);
	}
	
	public void OnDisable()
	{
		Messenger<string>.RemoveListener(gameObject, MsgKeys.LobbyErrorStatus, OnLobbyErrorStatus);
	}
	
	public void OnLobbyErrorStatus(ref string error)
	{
		SetLobbyErrorMessage(error);
	}
	
	public void SetLobbyErrorMessage(string message)
	{
		Utilities.UpdateTextOnParentAndChildren(_LobbyStatusText, message, false);
	}
}
