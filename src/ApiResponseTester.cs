/*
 * Debug button that times an account load request through the messenger and shows the last round
 * trip in seconds.
 */
using UnityEngine;

public class ApiResponseTester : MonoBehaviour 
{
	protected	float	m_LastResponseTime		= 0.0f;
	protected	float	m_ResponseStart			= 0.0f;
	
	private void OnGUI() 
	{
		if (GUI.Button(new Rect(10.0f, 10.0f, 80.0f, 30.0f), "Test"))
		{
			RunTest();
		}
		
		GUI.TextField(new Rect(10.0f, 50.0f, 200.0f, 22.0f), "Response Time: " + m_LastResponseTime.ToString());
	}
	
	private void RunTest()
	{
		// A nonzero start time means a request is still outstanding, so further clicks are
		// ignored.
		if (m_ResponseStart > 0.0f)
		{
			return;
		}
		
		m_ResponseStart		= Time.time;
		Messenger<long>.AddListener(gameObject, "DrameLor:LoadUserInfoCompleteForUser", OnUserInfoLoaded);
		Messenger<long>.AddListener(gameObject, "DrameLor:UserInfoRefreshedForUser", OnUserInfoLoaded);
		
		long						currentUserID	= 1;
		QuavaVoAPIModels.LoadAccountFlags	loadUserInfoFlags 	= new QuavaVoAPIModels.LoadAccountFlags(true, true);
		Messenger<long, QuavaVoAPIModels.LoadAccountFlags>.BroadcastToAllListeners("DrameLor:LoadAccount", ref currentUserID, ref loadUserInfoFlags);
	}
	
	private void OnUserInfoLoaded(ref long userID)
	{
		// Both listeners are removed on the first reply, so only the first of the two completion
		// messages is timed.
		Messenger<long>.RemoveListener(gameObject, "DrameLor:LoadUserInfoCompleteForUser", OnUserInfoLoaded);
		Messenger<long>.RemoveListener(gameObject, "DrameLor:UserInfoRefreshedForUser", OnUserInfoLoaded);
		
		m_LastResponseTime		= Time.time - m_ResponseStart;
		m_ResponseStart			= 0.0f;
	}
}
