using UnityEngine;
using static QuavaVoAPIModels;

public class GetUserData : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		UserRecord userInfo = null;
		// userInfo is passed by ref as null so that a listener of "DrameLor:GetUserInfo" can fill it
		// in before Handle is read.
		Messenger<UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", 
													  ref userInfo);	
		if( null != userInfo )
			SetText(userInfo.Handle);
	}

	void SetText(string Text)
	{
		UITextField theUI = gameObject.GetComponent<UITextField>();
		
		if( null != theUI )
			theUI.Text = Text;
			
	}

	void OnEnable()
	{
		Messenger<string, string, string>.AddListener(this.gameObject, 
													  MsgKeys.SetLoginInfo, 
													  OnSetLoginInfo);
	}

	void OnDisable()
	{
		Messenger<string, string, string>.RemoveListener(this.gameObject, 
														  MsgKeys.SetLoginInfo, 
														  OnSetLoginInfo);
	}

	/// <summary>
	/// An empty name is ignored, so the label keeps its previous text.
	/// </summary>
	void OnSetLoginInfo(ref string ID, ref string Token, ref string Name)
	{
		if( Name.Length > 0 )
			SetText(Name);
	}
}
