/*
 * Shows the current user's handle in this object's SpriteText, falling back to "Anonymous" when no
 * user record answers. The name is read in Start and again whenever user info finishes loading.
 * Other code may also push any text through SetPilotName or hide the label with TurnOffPilotName.
 */
using static QuavaVoAPIModels;
using UnityEngine;

public class SetPilotName : MonoBehaviour
{
	public void OnEnable()
	{
		Messenger<string>.AddListener(base.gameObject, "SetPilotName", OnSetPilotName);
		Messenger.AddListener(base.gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfoComplete);
		Messenger.AddListener(base.gameObject, "TurnOffPilotName", OnTurnOffPilotName);
	}

	public void OnDisable()
	{
		Messenger<string>.RemoveListener(base.gameObject, "SetPilotName", OnSetPilotName);
		Messenger.RemoveListener(base.gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfoComplete);
		Messenger.RemoveListener(base.gameObject, "TurnOffPilotName", OnTurnOffPilotName);
	}

	public void Start()
	{
		FetchAndSetPilotName();
	}

	private void FetchAndSetPilotName()
	{
		string PilotName = "Anonymous";
		UserRecord userInfo = null;
		// Any listener holding the user record fills userInfo; if none does, it stays null.
		Messenger<UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref userInfo);
		if (userInfo == null)
		{
			Debug.LogWarning("userInfo not found, anonymous user.");
		}
		else
		{
			PilotName = userInfo.Handle;
		}
		OnSetPilotName(ref PilotName);
	}

	private void OnSetPilotName(ref string PilotName)
	{
		// Without a SpriteText on this object, the text is dropped.
		SpriteText spriteText = GetComponent<SpriteText>();
		if (null != spriteText)
		{
			spriteText.Text = PilotName;
		}
	}

	private void OnLoadUserInfoComplete()
	{
		FetchAndSetPilotName();
	}

	private void OnTurnOffPilotName()
	{
		SpriteText spriteText = GetComponent<SpriteText>();
		if (null != spriteText)
		{
			spriteText.Hide(true);
		}
	}
}
