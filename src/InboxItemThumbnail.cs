using UnityEngine;
using System.Collections.Generic;

public class InboxItemThumbnail : MonoBehaviour 
{
	public SpriteText		m_TextFrom;
	public SpriteText		m_TextTitle;
	public SpriteText		m_TextMessage;
	public SpriteText		m_TextGiftAmount;
	public WebUIImage		m_SenderPortrait;
	public WebUIImage		m_ItemImage;
	public UIButton			m_AcceptAndSendButton;
	public UIButton			m_AcceptOnlyButton;
	public UIButton			m_CancelButton;
	
	protected string m_RequestID;
	protected JavaScriptCommunicator.SocialRequest	m_MyRequest;
	protected QuavaVoAPIModels.FriendRecord		m_MyFriend;
	protected int m_MyOptionID = -1;
	
	public delegate void ButtonPressDelegate(string requestID);
	protected ButtonPressDelegate m_ButtonDelegate;
	
	//=========================================
	//=========================================
	void Awake()
	{
		if (null != m_AcceptAndSendButton)
		{
			m_AcceptAndSendButton.scriptWithMethodToInvoke = this;
			m_AcceptAndSendButton.methodToInvoke = "OnAcceptAndSendButton";
		}
		if (null != m_AcceptOnlyButton)
		{
			m_AcceptOnlyButton.scriptWithMethodToInvoke = this;
			m_AcceptOnlyButton.methodToInvoke = "OnAcceptOnlyButton";
		}
		if (null != m_CancelButton)
		{
			m_CancelButton.scriptWithMethodToInvoke = this;
			m_CancelButton.methodToInvoke = "OnCancelButton";
		}
		
	}
	
	//=========================================
	//=========================================
	void OnEnable()
	{
		Messenger.AddListener(gameObject, MsgKeys.LoadFriendsComplete, OnLoadFriendsComplete);
		Messenger.AddListener(gameObject, MsgKeys.LoadOptionsComplete, OnLoadOptionsComplete);
	}
	void OnDisable()
	{
		Messenger.RemoveListener(gameObject, MsgKeys.LoadFriendsComplete, OnLoadFriendsComplete);
		Messenger.RemoveListener(gameObject, MsgKeys.LoadOptionsComplete, OnLoadOptionsComplete);
	}
	
	void OnLoadFriendsComplete()
	{
		if (m_MyRequest != null && m_MyFriend == null)
			SetFromSocialRequest(m_RequestID, m_MyRequest);
		
	}
	
	void OnLoadOptionsComplete()
	{
		if (m_MyOptionID < 0)
			return;
		
		UpdateFromOption();		
	}
	
	void UpdateFromOption()
	{
		QuavaVoAPIModels.Option panelOption;
		if (EndGamesAPIUtilities.GetOption(m_MyOptionID, out panelOption))
		{
			if (null != m_ItemImage)
			{
				m_ItemImage.EndColor = Color.white;
				m_ItemImage.LoadImage(panelOption.ImageUrl);
			}
		}
		else
		{
			if (null != m_ItemImage)
			{
				m_ItemImage.EndColor = Color.clear;
			}
		}
	}	
	//=========================================
	//=========================================
	public void SetFromSocialRequest(string requestID, JavaScriptCommunicator.SocialRequest request)
	{
		m_RequestID =requestID;
		m_MyRequest = request;
		m_MyFriend = null;
		
		m_MyOptionID = (int)(request.data["id"]);
		UpdateFromOption();
		
		
		
		FriendsManager.AllFriendInfo allFriendData = null;
		Messenger<FriendsManager.AllFriendInfo>.BroadcastToAllListeners("GetAllFriendInfo", ref allFriendData);
		if (allFriendData != null)
		{
			foreach (KeyValuePair<string,FriendsManager.FriendInfo> kvp in allFriendData.List)
			{
				if (kvp.Value.Record.PlatformUserID == request.from)
				{
					m_MyFriend = kvp.Value.Record;
					break;
				}
			}
			
		}
		
		if (m_MyFriend != null)		// sending friend is one of ours, so their data is here
		{
			if (null != m_TextFrom)
				m_TextFrom.Text = m_MyFriend.Handle;
			
			if (null != m_SenderPortrait)
			{
				m_SenderPortrait.EndColor = Color.white;
				m_SenderPortrait.LoadImage(m_MyFriend.ImageUrl);
			}
		}
		else
		{
			if (null != m_TextFrom)
				m_TextFrom.Text = string.Empty;
			
			
			if (null != m_SenderPortrait)
			{
				if (request.data.ContainsKey("img"))
				{
					m_SenderPortrait.EndColor = Color.white;
					m_SenderPortrait.LoadImage((string)(request.data["img"]));
					
				}
				else
					m_SenderPortrait.EndColor = Color.clear;
			}
			
					
		}
		
		if (null != m_TextTitle)
			m_TextTitle.Text = m_MyRequest.title;
		
		if (null != m_TextMessage)
			m_TextMessage.Text = m_MyRequest.message;
		
		
		// setup buttons based on type
		m_AcceptOnlyButton.Hide(true);
		switch(m_MyRequest.type)
		{
			case Constants.SocialRequestType.help:
				m_AcceptAndSendButton.Text = LocalizationManager.Translate("UImainmenuassets_help");
				break;
			case Constants.SocialRequestType.ask:
				m_AcceptAndSendButton.Text = LocalizationManager.Translate("UImainmenuassets_AskFriends");
				break;
			case Constants.SocialRequestType.science:
			default:
				if (m_MyRequest.data.ContainsKey("reply"))
				{
					m_AcceptAndSendButton.Text = LocalizationManager.Translate("UImainmenuassets_AcceptAndSend");
					m_AcceptOnlyButton.Hide(false);
				}
				else
					m_AcceptAndSendButton.Text = LocalizationManager.Translate("UImainmenuassets_Accept");
				break;
		}
		
	}
	//=========================================
	//=========================================
	public string GetRequestID()
	{
		return m_RequestID;
	}
	
	//=========================================
	//=========================================
	public void SetButtonDelegate(ButtonPressDelegate callback)
	{
		m_ButtonDelegate = callback;
	}

	//=========================================
	//=========================================
	void OnButton(EndGamesAPI.SocialRequestAction action)
	{
		if (m_MyRequest == null)
			return;
		
		
		if (m_MyRequest.type == Constants.SocialRequestType.ask)
		{
			if (action != EndGamesAPI.SocialRequestAction.Ignore)
			{
				int optionID;
				if (int.TryParse(m_MyRequest.data["optionid"].ToString(), out optionID))
					Messenger<int>.BroadcastToAllListeners(MsgKeys.OpenSendRequestMenu, ref optionID);
			}
		}
		else
		{
			JavaScriptCommunicator.SocialRequest request = null;
			int replyOptionID;
			if (action == EndGamesAPI.SocialRequestAction.AcceptAndSend && m_MyRequest.data.ContainsKey("reply") && int.TryParse(m_MyRequest.data["reply"].ToString(), out replyOptionID))
				request = JavaScriptCommunicator.GetSocialRequest(replyOptionID);
			
			
			JavaScriptCommunicator.ProcessRequest(m_RequestID, action, m_MyRequest.from, EndGamesAPI.SocialRequestSource.Inbox, request);
		}
		
		
		
		
		if (m_ButtonDelegate != null)
			m_ButtonDelegate(m_RequestID);
		
	}
	
	//=========================================
	//=========================================
	void OnAcceptAndSendButton()
	{
		if (m_MyRequest.data.ContainsKey("reply"))
			OnButton(EndGamesAPI.SocialRequestAction.AcceptAndSend);
		else
			OnButton(EndGamesAPI.SocialRequestAction.Accept);
	}
	
	//=========================================
	//=========================================
	void OnAcceptOnlyButton()
	{
		OnButton(EndGamesAPI.SocialRequestAction.Accept);
	}
	
	//=========================================
	//=========================================
	void OnCancelButton()
	{
		OnButton(EndGamesAPI.SocialRequestAction.Ignore);
	}
}
