using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class IAPInterface : MonoBehaviour
{
    public EndGamesAPI.LogLevel m_LogLevel = EndGamesAPI.LogLevel.NOTIFICATION;
    public bool m_ForceDisabled = false;
    
    private static bool _ItemsQueried = false;
    private static string _itemIDPrefix = null;
    private static bool _ForceDisabled = false;
    private static EndGamesAPI.LogLevel _LogLevel;

	//==========================================================
	//==========================================================
    public static string ItemIDPrefix
    {
        get
        {
            if (_itemIDPrefix == null)
                _itemIDPrefix = PlatformExtraInfo.GetBundleID() + ".";

            return _itemIDPrefix;
        }
    }
    
    //==========================================================
	//==========================================================

    void Awake()
    {
        _ForceDisabled = m_ForceDisabled;
        _LogLevel = m_LogLevel;
        
        if (m_ForceDisabled)
            return;
    }
    void OnEnable()
    {
        Messenger.AddListener(gameObject, MsgKeys.PreloadComplete, OnOptionsFinished);
    }
    void OnDisable()
    {
        Messenger.RemoveListener(gameObject, MsgKeys.PreloadComplete, OnOptionsFinished);
    }

	//==========================================================
	//==========================================================
    void OnOptionsFinished()
    {
        QueryIAPItems();
    }

	//==========================================================
	//==========================================================
    static void QueryIAPItems()
    {
        if(_ItemsQueried)
            return;
            
        Log(EndGamesAPI.LogLevel.DEBUG, "IAP QueryItems");

        ///// populate products
		
		Dictionary<int, QuavaVoAPIModels.Option> options = null;
		Messenger<Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetAllOptions", ref options);	// ask MainMenu for an options list
		
        if (options == null || options.Count <= 0)
            return;

        List<string> products = new List<string>();
        foreach (QuavaVoAPIModels.Option option in options.Values)
        {
            if (option.IapCost > 0)
            {
                products.Add( GetProductIDFromOptionID(option.OptionID) );
            }
        }
        if (products.Count > 0)
            _ItemsQueried = true;
    }

	//==========================================================
	//==========================================================
    public static bool CanMakePayments()
    {
		if (_ForceDisabled)
            return false;
        
        
        return (false);
    }

	//==========================================================
	//==========================================================	
    public static void Purchase(string productID) 
    {    	
		if (!Application.isEditor && !CanMakePayments()) {
            OnPurchaseFail("Billing is not available.");
            return;
        }
		
		Log(EndGamesAPI.LogLevel.NOTIFICATION, "IAP Purchase: " + productID);
			
		
        OnPurchaseFail("Billing is not available.");
        
    }

	
	//==========================================================
	//==========================================================	
	public static void Purchase(int optionID)
    {
        Purchase(GetProductIDFromOptionID(optionID));
    }


	
	//==========================================================
	//==========================================================	
    static void OnPurchaseSuccess(QuavaVoAPIModels.IapFinalizeRequest purchase)
    {
		QuavaVoAPIModels.IapFinalizeRequest details = purchase;
        Messenger<QuavaVoAPIModels.IapFinalizeRequest>.BroadcastToAllListeners("DrameLor:FinalizePurchase", ref details);
    }
    static void OnPurchaseFail(string error)
    {
        Log(EndGamesAPI.LogLevel.ERROR, "IAP Purchase Failed: " + error);
    }
    static void OnPurchaseCancelled(string error)
    {
        Log(EndGamesAPI.LogLevel.WARNING, "IAP Purchase Cancelled: " + error);
    }

	//==========================================================
	//==========================================================	
    static string GetProductIDFromOptionID(int optionID)
    {
        return ItemIDPrefix + optionID;
    }
	
	//==========================================================
	//==========================================================	
    static int GetOptionIDFromProductID(string productID)
    {
        if (string.IsNullOrEmpty(productID))
            throw new System.Exception("ProductID not valid");

        int id = -1;

        string convert = productID.Replace(ItemIDPrefix, string.Empty);
        if (!int.TryParse(convert, out id))
            throw new System.Exception("ProductID not valid");

        return id;
    }
	
	//==========================================================
	//==========================================================	
    static void Log(EndGamesAPI.LogLevel lvl, object message)
    {
        if (lvl > _LogLevel)
            return;
        switch (lvl)
        {
            case EndGamesAPI.LogLevel.IMPORTANT:
            case EndGamesAPI.LogLevel.NOTIFICATION:
            case EndGamesAPI.LogLevel.DEBUG:
                Debug.Log(message);
                break;
            case EndGamesAPI.LogLevel.WARNING:
                Debug.LogWarning(message);
                break;
            case EndGamesAPI.LogLevel.ERROR:
                Debug.LogError(message);
                break;
        }
    }
}
