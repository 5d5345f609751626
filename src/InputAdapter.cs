using UnityEngine;
using System.Collections.Generic;

public class InputAdapter : MonoBehaviour 
{
	public enum InputType
	{
		Input_CTM = 0,
		Input_Legacy,
		Input_Joystick,
		Input_Mouse = Input_Legacy,
		Input_MouseKeyboard = Input_CTM,
	};
	
	//=================================================
	// MEMBERS ========================================
	protected static InputAdapter          sm_This                = null;
	
	// Store Info On Current Input Modes and Mappings
	private static InputType 			   m_CurrentInputType = InputType.Input_CTM;
	protected static Dictionary<Constants.KeyBindID, string> sm_KeyCTMBindIDs = new Dictionary<Constants.KeyBindID, string>();
	protected static Dictionary<Constants.KeyBindID, string> sm_KeyLegacyBindIDs = new Dictionary<Constants.KeyBindID, string>();
	protected static Dictionary<Constants.KeyBindID, string> sm_KeyJoystickBindIDs = new Dictionary<Constants.KeyBindID, string>();
	
    //=================================================
	//=================================================
	
	//=================================================
	// _STATIC_METHODS =================================
	//=================================================
	
	//==============
	// KEYS
	public static void AddKeyName(InputType keyBindType, Constants.KeyBindID keyID, string keyName)
	{
		switch(keyBindType)
		{
		case InputType.Input_CTM:
			sm_KeyCTMBindIDs.Add(keyID, keyName);
			break;
		case InputType.Input_Joystick:
			sm_KeyJoystickBindIDs.Add(keyID, keyName);
			break;
		case InputType.Input_Legacy:
			sm_KeyLegacyBindIDs.Add(keyID, keyName);
			break;
		}
	}
	
	//==========================================
	//==========================================
	public static bool GetKeyDown(Constants.KeyBindID keyID)
	{
		string keyName = string.Empty;
		bool bGetKeyDown = false;
		
		if(sm_KeyJoystickBindIDs.TryGetValue(keyID, out keyName))
		{
			bGetKeyDown = cInput.GetKeyDown(keyName);
		}
		
		if(!bGetKeyDown)
		{
			if(sm_KeyCTMBindIDs.TryGetValue(keyID, out keyName))
			{
				if(m_CurrentInputType == InputType.Input_CTM)
				{
					bGetKeyDown = cInput.GetKeyDown(keyName);
				}
			}
		}
		
		if(!bGetKeyDown)
		{
			if(sm_KeyLegacyBindIDs.TryGetValue(keyID, out keyName))
			{
				if(m_CurrentInputType == InputType.Input_Legacy)
				{
					bGetKeyDown = cInput.GetKeyDown(keyName);
				}
			}
		}
		
		return bGetKeyDown;
	}
	
	//==========================================
	//==========================================
	public static bool GetKeyUp(Constants.KeyBindID keyID)
	{
		string keyName = string.Empty;
		bool bGetKeyUp = false;
		
		if(sm_KeyJoystickBindIDs.TryGetValue(keyID, out keyName))
		{
			bGetKeyUp = cInput.GetKeyUp(keyName);
		}
		
		if(!bGetKeyUp)
		{
			if(sm_KeyCTMBindIDs.TryGetValue(keyID, out keyName))
			{
				if(m_CurrentInputType == InputType.Input_CTM)
				{
					bGetKeyUp = cInput.GetKeyUp(keyName);
				}
			}
		}
		
		if(!bGetKeyUp)
		{
			if(sm_KeyLegacyBindIDs.TryGetValue(keyID, out keyName))
			{
				if(m_CurrentInputType == InputType.Input_Legacy)
				{
					bGetKeyUp = cInput.GetKeyUp(keyName);
				}
			}
		}
		
		return bGetKeyUp;
	}
	
	//==========================================
	//==========================================
	public static bool GetKey(Constants.KeyBindID keyID)
	{
		string keyName = string.Empty;
		bool bGetKey = false;
		
		if(sm_KeyJoystickBindIDs.TryGetValue(keyID, out keyName))
		{
			bGetKey = cInput.GetKey(keyName);
		}
		
		if(!bGetKey)
		{
			if(sm_KeyCTMBindIDs.TryGetValue(keyID, out keyName))
			{
				if(m_CurrentInputType == InputType.Input_CTM)
				{
					bGetKey = cInput.GetKey(keyName);
				}
			}
		}
		
		if(!bGetKey)
		{
			if(sm_KeyLegacyBindIDs.TryGetValue(keyID, out keyName))
			{
				if(m_CurrentInputType == InputType.Input_Legacy)
				{
					bGetKey = cInput.GetKey(keyName);
				}
			}
		}
		
		return bGetKey;
	}
	
	//==========================================
	//==========================================
	public static float GetAxis(Constants.KeyBindID keyID)
	{
		string keyName = string.Empty;
		float fGetAxis = 0.0f;
		
		if(sm_KeyJoystickBindIDs.TryGetValue(keyID, out keyName))
		{
			fGetAxis = cInput.GetAxis(keyName);
		}
		
		if(Mathf.Abs(fGetAxis) < 0.5f)
		{
			if(sm_KeyCTMBindIDs.TryGetValue(keyID, out keyName))
			{
				if(m_CurrentInputType == InputType.Input_CTM)
				{
					fGetAxis = cInput.GetAxis(keyName);
				}
			}
		}
		
		if(Mathf.Abs(fGetAxis) < 0.5f)
		{
			if(sm_KeyLegacyBindIDs.TryGetValue(keyID, out keyName))
			{
				if(m_CurrentInputType == InputType.Input_Legacy)
				{
					fGetAxis = cInput.GetAxis(keyName);
				}
			}
		}
		
		return fGetAxis;
	}
	
	//==========================================
	//==========================================
	public static float GetAxisRaw(Constants.KeyBindID keyID)
	{
		string keyName = string.Empty;
		float fGetAxisRaw =0.0f;
		
		if(sm_KeyJoystickBindIDs.TryGetValue(keyID, out keyName))
		{
			fGetAxisRaw = cInput.GetAxisRaw(keyName);
		}
		
		if(Mathf.Abs(fGetAxisRaw) < 0.5f)
		{
			if(sm_KeyCTMBindIDs.TryGetValue(keyID, out keyName))
			{
				if(m_CurrentInputType == InputType.Input_CTM)
				{
					fGetAxisRaw = cInput.GetAxisRaw(keyName);
				}
			}
		}
	
		if(Mathf.Abs(fGetAxisRaw) < 0.5f)
		{
			if(sm_KeyLegacyBindIDs.TryGetValue(keyID, out keyName))
			{
				if(m_CurrentInputType == InputType.Input_Legacy)
				{
					fGetAxisRaw = cInput.GetAxisRaw(keyName);
				}
			}
		}
		
		return fGetAxisRaw;
	}	
	
	//==========================================
	//==========================================
	public static void SetCurrentInputMode(InputType inputType)
	{
		m_CurrentInputType = inputType;
	}
	
	//=================================================
	// INSTANCE_METHODS ================================
	//=================================================	
	//==========================================
	void Awake()
	{
        if (null != sm_This)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            sm_This = this;
            DontDestroyOnLoad(gameObject);
        }
	}
}
