/*
 * Sends account social-request calls and option and purchase calls for the local user as
 * coroutines, then turns the replies into local state and broadcasts. Each public or On-prefixed
 * entry point passes its arguments to a private IEnumerator. That coroutine builds a Hashtable of
 * parameters (and sometimes post data), yields on ApiGet or ApiPost, then deserializes the reply
 * inside a try block. Transaction replies go through ProcessPurchaseResponse, which stores the
 * returned user options, reloads the account, logs metrics and broadcasts
 * "DrameLor:PurchaseResponse"; most failures end in a warning log, some also in a FAILED broadcast
 * on that event. InitPurchaseAsync and FinalizePurchaseAsync share m_PendingPaymentOptionID, so
 * init is meant to run before finalize. LoadOptionsAsync rebuilds the m_Options catalogue, joins
 * it to the local user's options and links parents to children.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using static QuavaVoAPIModels;
using ENDGames.Localization;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public partial class EndGamesAPI : MonoBehaviour
{

	#region ACCOUNTS

    /// <summary>
    /// Posts a record of a social request: the sender's platform ID (marked as PlatformUserID),
    /// type, option and source go in the parameters, and the serialized recipient map plus optional
    /// data, title and message go in the post data. No callback or broadcast follows; a failed
    /// reply is only logged.
    /// </summary>
    private IEnumerator LogSocialRequest(JavaScriptCommunicator.SocialRequest request, string platformUserID, Dictionary<string, string> to, SocialRequestSource source )
    {
        Hashtable paramList = new Hashtable
		{
			{ "PlayerID", platformUserID },
			{ "IdType", PlayerIDType.PlatformUserID.ToString() },
            { "Type", request.type.ToString() },
            { "OptionID", request.OptionID.ToString() },
            { "Source", source.ToString() }
		};

        Hashtable postData = new Hashtable
        {
            { "Requests", JsonWrapper.Serialize(to) }
        };

        // Data is serialized only when present and non-empty, so an empty dictionary sends no Data
        // field at all.
        if (request.data != null && request.data.Count > 0)
        {
            postData.Add("Data", JsonWrapper.Serialize(request.data));
        }
        // Title and Message each take at most one value: the replacement text wins over the plain
        // text, and if both are null or empty the field is left out.
        if(!string.IsNullOrEmpty(request.titleReplacements))
        {
            postData.Add("Title", request.titleReplacements);
        }
        else if (!string.IsNullOrEmpty(request.title))
        {
            postData.Add("Title", request.title);
        }
        if (!string.IsNullOrEmpty(request.messageReplacements))
        {
            postData.Add("Message", request.messageReplacements);
        }
        else if (!string.IsNullOrEmpty(request.message))
        {
            postData.Add("Message", request.message);
        }


        DrameLorRequest apiReq = new DrameLorRequest("account/logsocialrequest".ToString(), paramList, postData)
        {
            MaxTries = 1
        };

        // Execution resumes here only after the ApiPost coroutine completes, so apiReq holds the
        // reply when it is read below.
        yield return StartCoroutine(ApiPost(apiReq));

        try
        {
            var response = apiReq.Deserialize<DrameLorResponse>();

            // An unsuccessful reply is turned into an exception so it reaches the same warning log
            // as a deserialization failure, formatted as error code, colon, description.
            if (!response.success)
            {
                throw new Exception(response.error.ToString() + ":" + response.error_description);
            }
        }
        catch (Exception e)
        {
            ApiLog(LogLevel.WARNING, "DrameLor:LogSocialRequestError: " + e.Message);
        }
    }

    /// <summary>
    /// Iterator methods cannot take ref parameters, so the ref values are read here and passed by
    /// value; the account ID is always the local user's.
    /// </summary>
    public void OnAcceptSocialRequest(ref string requestID, ref SocialRequestAction action, ref ResponseDelegate callback)
    {
        StartCoroutine(AcceptSocialRequest(requestID, m_LocalUserID, action, callback));
    }
    
    private IEnumerator AcceptSocialRequest(string requestID, long endAccountID, SocialRequestAction action, ResponseDelegate callback = null)
    {
        Hashtable paramList = new Hashtable
		{
			{ "ID", endAccountID.ToString() },
            { "RequestID", requestID },
            { "sAction", action.ToString() },
		};

        DrameLorRequest apiReq = new DrameLorRequest("account/acceptsocialrequest".ToString(), paramList)
        {
            MaxTries = 1
        };

        // The callback is optional; without it the request still runs and only errors are
        // observed, through the warning log.
        if(callback != null) { apiReq.Callback += callback; }

        yield return StartCoroutine(ApiGet(apiReq));

        try
        {            
            // Any exception thrown while deserializing or invoking the callback is caught and
            // logged, so the coroutine ends normally.
            apiReq.DoCallback<DrameLorResponse>();            
        }
        catch (Exception e)
        {
            ApiLog(LogLevel.WARNING, "DrameLor:AcceptSocialRequestError: " + e.Message);
        }    
    }
			
	#endregion

	#region LOAD

	public void OnPurchaseOption(ref int optionID, ref int parentOptionID, ref CurrencyType currencyType)
	{
		// Nothing is sent, and nothing is broadcast, unless the local user ID is above zero; the
		// token is read from m_LocalUser at this point and that value is what the request carries.
		if(m_LocalUserID > 0) { StartCoroutine(PurchaseOptionAsync(m_LocalUserID, optionID, parentOptionID, currencyType, m_LocalUser.m_UserToken));}
	}
	private IEnumerator PurchaseOptionAsync(long EndAccountID, int optionID, int parentOptionID, CurrencyType currencyType, string UserToken)
	{
		// An ID of zero or below ends the coroutine before any request is built.
		if(EndAccountID <= 0) { yield break; }
		
		Hashtable parameters = new Hashtable
		{
			{ "ID", EndAccountID.ToString() },
			{ "UserToken", UserToken },
            { "OptionID", optionID },
            { "ParentOptionID", parentOptionID }
		};
        // pAgent names the store: PC maps to PcStore and IGC to IgcStore; any other currency type
        // adds no pAgent parameter.
        switch (currencyType) 
        {
            case CurrencyType.PC:
                {
                    parameters.Add("pAgent", Agent.PcStore.ToString());
                }
                break;
            case CurrencyType.IGC:
                {
                    parameters.Add("pAgent", Agent.IgcStore.ToString());
                }
                break;
        }
        // Encrypt is true only when m_RequestEncryption is SENSITIVE_REQUESTS; the other iap calls
        // below derive it the same way.
        bool UseSafeCall = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
        DrameLorRequest apiReq = new DrameLorRequest("iap/purchase".ToString(), parameters) { MaxTries = 1, Encrypt=UseSafeCall };

		yield return StartCoroutine(ApiPost(apiReq));

		try
		{
			var response = apiReq.Deserialize<UserOptionsTransactionResponse>();
            
            // ProcessPurchaseResponse throws on a failed or empty reply, so server errors and
            // parse errors both reach the catch below and become a FAILED broadcast.
            ProcessPurchaseResponse(EndAccountID, optionID, currencyType, response);			
		}
		catch (Exception e)
		{
			string err = e.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:PurchaseOptionError: [accountID: " + EndAccountID.ToString() + "] (optionID: " + optionID.ToString() + ") " + err );
			// Listeners of DrameLor:PurchaseResponse get the option ID, FAILED, the exception
			// message and a null transaction, so they must handle a null TransactionResult.
			var purchaseResponse = PurchaseResponse.FAILED;
            TransactionResult transactionResult = null;
			Messenger<int, PurchaseResponse, string, TransactionResult>.BroadcastToAllListeners("DrameLor:PurchaseResponse", ref optionID, ref purchaseResponse, ref err, ref transactionResult);			
		}
	}

    public void OnSellbackOption(ref int optionID, ref int parentOptionID)
	{
		if (m_LocalUserID > 0) { StartCoroutine(SellbackOptionAsync(m_LocalUserID, optionID, parentOptionID, m_LocalUser.m_UserToken)); }
	}
    /// <summary>
    /// Same request shape as PurchaseOptionAsync but against iap/sellback and with no pAgent; the
    /// reply is processed as IGC, so a success is logged to metrics as an in-game purchase of this
    /// option.
    /// </summary>
    private IEnumerator SellbackOptionAsync(long EndAccountID, int optionID, int parentOptionID, string UserToken)
	{
		if(EndAccountID <= 0) { yield break; }
		
		Hashtable parameters = new Hashtable
		{
			{ "ID", EndAccountID.ToString() },
			{ "UserToken", UserToken },
            { "OptionID", optionID },
            { "ParentOptionID", parentOptionID }
		};

        bool UseSafeCall = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
        DrameLorRequest apiReq = new DrameLorRequest("iap/sellback".ToString(), parameters) { MaxTries = 1, Encrypt = UseSafeCall };

		yield return StartCoroutine(ApiPost(apiReq));

		try
		{
			var response = apiReq.Deserialize<UserOptionsTransactionResponse>();
			
			ProcessPurchaseResponse(EndAccountID, optionID, CurrencyType.IGC, response);
		}
		catch (Exception e)
		{
			string err = e.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:SellbackOptionError: [accountID: " + EndAccountID.ToString() + "] (optionID: " + optionID.ToString() + ") " + err );
            var purchaseResponse = PurchaseResponse.FAILED;
            TransactionResult transactionResult = null;
            Messenger<int, PurchaseResponse, string, TransactionResult>.BroadcastToAllListeners("DrameLor:PurchaseResponse", ref optionID, ref purchaseResponse, ref err, ref transactionResult);
		}
	}

    public void OnUseOption(ref int optionID, ref int parentOptionID)
	{
		if (m_LocalUserID > 0) { StartCoroutine(UseOptionAsync(m_LocalUserID, optionID, parentOptionID, m_LocalUser.m_UserToken)); }
	}
    /// <summary>
    /// Same request shape against iap/use; the reply is processed with CurrencyType.NONE, so no
    /// metrics are logged, and a failure only writes a warning with no FAILED broadcast.
    /// </summary>
    private IEnumerator UseOptionAsync(long EndAccountID, int optionID, int parentOptionID, string UserToken)
	{
		if(EndAccountID <= 0) { yield break; }
		
		Hashtable parameters = new Hashtable
		{
			{ "ID", EndAccountID.ToString() },
			{ "UserToken", UserToken },
            { "OptionID", optionID },
            { "ParentOptionID", parentOptionID }
		};

        bool UseSafeCall = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
        DrameLorRequest apiReq = new DrameLorRequest("iap/use".ToString(), parameters) { MaxTries = 1, Encrypt = UseSafeCall };

		yield return StartCoroutine(ApiPost(apiReq));

		try
		{
			var response = apiReq.Deserialize<UserOptionsTransactionResponse>();
			
			ProcessPurchaseResponse(EndAccountID, optionID, CurrencyType.NONE, response);
		}
		catch (Exception e)
		{
			string err = e.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:UseOptionError: [accountID: " + EndAccountID.ToString() + "] (optionID: " + optionID.ToString() + ") " + err );
		}
	}
		
	/// <summary>
	/// Guards on m_LocalUser rather than m_LocalUserID; the ID itself is checked later in
	/// InitPurchaseAsync.
	/// </summary>
	private void OnInitPurchase(ref int optionID)
	{
		if(m_LocalUser == null)
		{
			ApiLog(LogLevel.WARNING, "DrameLor: Trying to InitPurchase before setting Account ID");
			return;
		}
		
		InitPurchase( m_LocalUserID,  optionID);
	}	
	
	/// <summary>
	/// Public entry that skips the m_LocalUser check; EndAccountID is still checked inside the
	/// coroutine.
	/// </summary>
	public void InitPurchase(long EndAccountID, int optionID)
	{
		StartCoroutine(InitPurchaseAsync(EndAccountID, optionID));
	}
	private IEnumerator InitPurchaseAsync(long EndAccountID, int optionID)
	{
		if(EndAccountID <= 0) { yield break; }
        // Stored before the request so FinalizePurchaseAsync can report against this option later;
        // it stays set even if the init call fails. Only one pending option is held, so a second
        // init before finalize replaces the first.
        m_PendingPaymentOptionID = optionID;
        Hashtable parameters = new Hashtable
		{
			{ "ID", EndAccountID.ToString() },
			{ "OptionID", optionID }
		};

        bool UseSafeCall = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
        DrameLorRequest apiReq = new DrameLorRequest("iap/init".ToString(), parameters) { Encrypt = UseSafeCall, MaxTries = 1 };

		yield return StartCoroutine(ApiPost(apiReq));

		try
		{
			var response = apiReq.Deserialize<DrameLorResponse>();
            // A successful init produces no broadcast; listeners hear of this step only when it
            // fails.
            if (!response.success)
            {
                throw new Exception(response.error + ": " + response.error_description);
            }
		}
		catch (Exception e)
		{
			string err = e.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:InitPurchaseError:" + EndAccountID.ToString() + " " + err );

			var purchaseResponse = PurchaseResponse.FAILED;
            TransactionResult transactionResult = null;
			Messenger<int, PurchaseResponse, string, TransactionResult>.BroadcastToAllListeners("DrameLor:PurchaseResponse", ref optionID, ref purchaseResponse, ref err, ref transactionResult);
		}
	}
	
	/// <summary>
	/// Logged as a notification on every call, even before the account check below.
	/// </summary>
	private void OnFinalizePurchase(ref IapFinalizeRequest request)
	{
		ApiLog(LogLevel.NOTIFICATION, "DrameLor: OnFinalizePurchase" );

		if(m_LocalUser == null)
		{
			ApiLog(LogLevel.WARNING, "DrameLor: Trying to FinalizePurchase before setting Account ID");
			return;
		}
		
		FinalizePurchase(m_LocalUserID, request);
	}	
	
	public void FinalizePurchase(long EndAccountID, IapFinalizeRequest request)
	{
		StartCoroutine(FinalizePurchaseAsync(EndAccountID, request));
	}	
	
	private IEnumerator FinalizePurchaseAsync(long EndAccountID, IapFinalizeRequest request)
	{
		// With an ID of zero or below nothing is sent and m_PendingPaymentOptionID is left
		// untouched.
		if(EndAccountID > 0)
		{
			Hashtable parameters = new Hashtable
			{
				{ "ID", EndAccountID.ToString() }
			};
            // OrderID, OptionID and Data go in the post body; Timestamp is added only when the
            // nullable has a value.
            Hashtable postData = new Hashtable
			{
				{ "OrderID", request.OrderID }, 
				{ "OptionID", request.OptionID }, 
				{ "Data", request.Data }
			};
			if(request.Timestamp.HasValue)
			{
                postData.Add("Timestamp", request.Timestamp.Value);				
			}

            bool UseSafeCall = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
			DrameLorRequest apiReq = new DrameLorRequest("iap/finalize".ToString(), parameters, postData) { Encrypt = UseSafeCall, MaxTries = 1 };
			
			yield return StartCoroutine(ApiPost(apiReq));

			try
			{
				var response = apiReq.Deserialize<UserOptionsTransactionResponse>();
                // Reports against the option saved by InitPurchaseAsync, not request.OptionID; if
                // no init ran since the last finalize, that value is -1.
                ProcessPurchaseResponse(EndAccountID, m_PendingPaymentOptionID, CurrencyType.IAP, response);
			}
			catch (Exception e)
			{
				string err = e.Message;
				ApiLog(LogLevel.WARNING, "DrameLor:FinalizePurchaseError:" + request.OrderID + " " + err );
				
				var purchaseResponse = PurchaseResponse.FAILED;
                TransactionResult transactionResult = null;
				// The field itself is passed by ref, so a listener could change it, but it is
				// reset right after.
				Messenger<int, PurchaseResponse, string, TransactionResult>.BroadcastToAllListeners("DrameLor:PurchaseResponse", ref m_PendingPaymentOptionID, ref purchaseResponse, ref err, ref transactionResult);
			}

            // Reset after both success and failure so a later finalize cannot reuse this option
            // ID.
            m_PendingPaymentOptionID = -1;
		}
	}
		
	/// <summary>
	/// Requires m_LocalUser; an empty token only logs a warning and the verify request is still
	/// sent with it.
	/// </summary>
	private void OnVerifyPurchase(ref int optionID, ref string data)
	{
		if(m_LocalUser == null)
		{
			ApiLog(LogLevel.WARNING, "DrameLor: Trying to VerifyPurchase before setting Account ID");
			return;
		}
		
		if(m_LocalUser.m_UserToken.Length == 0)
		{
			ApiLog(LogLevel.WARNING, "DrameLor: Trying to VerifyPurchase without User Token");
		}
		
		VerifyPurchase( m_LocalUserID, m_LocalUser.m_UserToken, optionID, data );
	}	
	
	public void VerifyPurchase(long EndAccountID, string UserToken, int optionID, string data)
	{
		StartCoroutine(VerifyPurchaseAsync(EndAccountID, UserToken, optionID, data));
	}	
	
	private IEnumerator VerifyPurchaseAsync(long EndAccountID, string UserToken, int optionID, string data)
	{
		if(EndAccountID <= 0) { yield break; }
		
		Hashtable parameters = new Hashtable
		{
			{ "ID", EndAccountID.ToString() },
            { "UserToken", UserToken }, 
			{ "OptionID", optionID }, 
		};
		// The post body stays empty; Data travels in the parameters table together with ID,
		// UserToken and OptionID.
		Hashtable postData = new Hashtable();
        parameters.Add("Data", data);


        bool UseSafeCall = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
		DrameLorRequest apiReq = new DrameLorRequest("iap/verify".ToString(), parameters, postData) { Encrypt = UseSafeCall, MaxTries = 1 };
		
		yield return StartCoroutine(ApiPost(apiReq));
        
        try
        {
            var response = apiReq.Deserialize<UserOptionsTransactionResponse>();
            // Processed as IAP, so a success logs an IAP purchase of optionID to metrics.
            ProcessPurchaseResponse(EndAccountID, optionID, CurrencyType.IAP, response);
        }
        catch (Exception e)
        {
            string err = e.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:VerifyPurchaseError:" + EndAccountID.ToString() + " " + err );

            var purchaseResponse = PurchaseResponse.FAILED;
            TransactionResult transactionResult = null;
            Messenger<int, PurchaseResponse, string, TransactionResult>.BroadcastToAllListeners("DrameLor:PurchaseResponse", ref optionID, ref purchaseResponse, ref err, ref transactionResult);
        }
	}
	
	/// <summary>
	/// Same checks as OnVerifyPurchase: m_LocalUser must be set, while an empty token only warns.
	/// </summary>
	private void OnRefreshPurchases()
	{
		if(m_LocalUser == null)
		{
			ApiLog(LogLevel.WARNING, "DrameLor: Trying to RefreshPurchases before setting Account ID");
			return;
		}		
		if(m_LocalUser.m_UserToken.Length == 0)
		{
			ApiLog(LogLevel.WARNING, "DrameLor: Trying to RefreshPurchases without User Token");
		}
		
		RefreshPurchases( m_LocalUserID, m_LocalUser.m_UserToken );
	}	
	
	public void RefreshPurchases(long EndAccountID, string UserToken)
	{
		StartCoroutine(RefreshPurchasesAsync(EndAccountID, UserToken));
	}	
	
	/// <summary>
	/// Fetches the account's current user options with a GET; the reply goes through
	/// ProcessPurchaseResponse with option ID -1 and NONE, so no metrics are logged and a success
	/// broadcast carries -1.
	/// </summary>
	private IEnumerator RefreshPurchasesAsync(long EndAccountID, string UserToken)
	{
		if(EndAccountID <= 0) { yield break; }
		
		Hashtable parameters = new Hashtable
		{
			{ "ID", EndAccountID.ToString() },
			{ "UserToken", UserToken }, 
		};


        bool UseSafeCall = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
		DrameLorRequest apiReq = new DrameLorRequest("iap/refresh".ToString(), parameters) { Encrypt = UseSafeCall, MaxTries = 1 };
		
		yield return StartCoroutine(ApiGet(apiReq));

		try
		{
			var response = apiReq.Deserialize<UserOptionsTransactionResponse>();
			
			ProcessPurchaseResponse(EndAccountID, -1, CurrencyType.NONE, response);
		}
		catch (Exception e)
		{
			string err = e.Message;
			// Failures here are only logged; unlike the purchase calls, no FAILED broadcast is
			// sent.
			ApiLog(LogLevel.WARNING, "DrameLor:RefreshPurchasesError:" + EndAccountID.ToString() + " " + err );
		}
	}
		
	/// <summary>
	/// Requires m_LocalUser; an empty token only warns and the code is still submitted.
	/// </summary>
	private void OnUsePromoCode(ref string promoCode)
	{
		if(m_LocalUser == null)
		{
			ApiLog(LogLevel.WARNING, "DrameLor: Trying to UsePromoCode before setting Account ID");
			return;
		}		
		if(m_LocalUser.m_UserToken.Length == 0)
		{
			ApiLog(LogLevel.WARNING, "DrameLor: Trying to UsePromoCode without User Token");
		}
		
		UsePromoCode( m_LocalUserID, m_LocalUser.m_UserToken, promoCode );
	}	
	
	public void UsePromoCode(long EndAccountID, string UserToken, string promoCode)
	{
		StartCoroutine(UsePromoCodeAsync(EndAccountID, UserToken, promoCode));
	}	
	
	private IEnumerator UsePromoCodeAsync(long EndAccountID, string UserToken, string PromoCode)
	{
		if(EndAccountID <= 0) { yield break; }
		
		Hashtable parameters = new Hashtable
		{
			{ "ID", EndAccountID.ToString() },
			{ "UserToken", UserToken }, 
			{ "PromoCode", PromoCode },
			{ "GetUserOptions", "true" }
		};


        bool UseSafeCall = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
        DrameLorRequest apiReq = new DrameLorRequest("iap/usepromocode".ToString(), parameters) { Encrypt = UseSafeCall, MaxTries = 1 };

		yield return StartCoroutine(ApiGet(apiReq));

		try
		{
			var response = apiReq.Deserialize<UserOptionsTransactionResponse>();
			
			// A promo code is not tied to one known option here, so -1 is reported both on success
			// and, below, on failure.
			ProcessPurchaseResponse(EndAccountID, -1, CurrencyType.NONE, response);
		}
		catch (Exception e)
		{
			string err = e.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:UsePromoCodeError:" + EndAccountID.ToString() + " " + err );

			var purchaseResponse = PurchaseResponse.FAILED;
            TransactionResult transactionResult = null;
			var optionID = -1;
			Messenger<int, PurchaseResponse, string, TransactionResult>.BroadcastToAllListeners("DrameLor:PurchaseResponse", ref optionID, ref purchaseResponse, ref err, ref transactionResult);
		}
	}

    /// <summary>
    /// Shared finish step for transaction replies. It throws when success is false or when
    /// UserOptions is null or empty (code -10001), leaving each caller's catch to log and decide
    /// whether to broadcast FAILED. On success it stores the options, calls LoadAccount, logs
    /// metrics by currency type, stamps the currency on the transaction and broadcasts SUCCESS with
    /// an empty error string.
    /// </summary>
    void ProcessPurchaseResponse(long EndAccountID, int optionID, CurrencyType currencyType, UserOptionsTransactionResponse response)
	{
		if (!response.success)
		{
            throw new Exception(response.error.ToString() + ": " + response.error_description);
		}
		
		if (response.UserOptions == null || response.UserOptions.Count == 0)
		{
            throw new Exception("-10001: No User Options returned");
		}
		
        // Options are stored before LoadAccount is called and before listeners are told of
        // success.
        SetUserOptions(EndAccountID, response.UserOptions);
        LoadAccount(EndAccountID);

        // IAP logs an IAP purchase, NONE logs nothing, and every other type (PC, IGC) logs an
        // in-game purchase with its currency.
        switch (currencyType)
        {
            case CurrencyType.IAP:
                MetricsAPI.LogIapPurchase(optionID);
                break;
            case CurrencyType.NONE:
                break;
            default:
                MetricsAPI.LogInGamePurchase(optionID, currencyType);
                break;
        }

        // Listeners receive the transaction with the caller's currency type, e.g. IGC for a
        // sellback and IAP for finalize or verify.
        response.Transaction.CurrencyType = currencyType;

        PurchaseResponse purchaseResponse = PurchaseResponse.SUCCESS;
        string err = string.Empty;
        // response.Transaction is passed by ref, so a listener that assigns to it changes the
        // response object's field.
        Messenger<int, PurchaseResponse, string, TransactionResult>.BroadcastToAllListeners("DrameLor:PurchaseResponse", ref optionID, ref purchaseResponse, ref err, ref response.Transaction);	
	}
	
	public void LoadOptions()
	{
		StartCoroutine(LoadOptionsAsync());
	}
		
	private IEnumerator LoadOptionsAsync()
	{
        // Only one OPTIONS load runs at a time; a call made while one is in progress returns at
        // once without queuing another.
        if(IsLoading(LoadType.OPTIONS))
        {
            yield break;
        }

        LoadStarted(LoadType.OPTIONS);
		
		Hashtable getParams = new Hashtable();
        // The currency code is sent only when the local user and its currency info exist;
        // otherwise the request has no parameters.
        if (m_LocalUser != null && m_LocalUser.m_UserInfo.CurrencyInfo != null)
        {
            getParams.Add("currency", m_LocalUser.m_UserInfo.CurrencyInfo.Code);
        }
		// The fourth argument is 86400 when m_CacheOptions is true and 0 otherwise;
		// LoadOptionsLocalAsync passes m_CacheMaxSeconds instead.
		DrameLorRequest apiReq = new DrameLorRequest("options".ToString(), getParams, null, (float)(m_CacheOptions?86400:0));
		
		yield return StartCoroutine(ApiGet(apiReq));

		try
		{
			var response = apiReq.Deserialize<OptionList>();
			
			if (!response.success)
			{
				throw new Exception(response.error.ToString() + ":" + response.error_description);
			}
			
			if (response.Options == null || response.Options.Length == 0)
			{
				throw new Exception("-10002:No options returned");
			}
			
			// Both maps are replaced, not cleared, so code holding the old dictionaries keeps the
			// previous catalogue. A duplicate OptionID in the reply makes Add throw, which sends
			// the load to the catch and reports it as failed.
			m_Options = new Dictionary<int, Option>();
            m_OptionsByType = new Dictionary<string, Dictionary<int, Option>>();
			
			foreach(Option option in response.Options)
			{
                m_Options.Add(option.OptionID, option);
			}

            // Joins the catalogue to user state: an existing UserOption is shared by reference
            // between option.UserValues and m_LocalUser.m_UserOptions, and a missing one is
            // created from the option ID and added. After this, every option has UserValues
            // whenever a local user exists.
            if (m_LocalUser != null)
            {
                if (m_LocalUser.m_UserOptions == null)
                {
                    m_LocalUser.m_UserOptions = new Dictionary<int, UserOption>();
                }
                
                foreach (Option option in response.Options)
                {
                    if (m_LocalUser.m_UserOptions.ContainsKey(option.OptionID))
                    {
                        option.UserValues = m_LocalUser.m_UserOptions[option.OptionID];
                    }
                    else
                    {
                        option.UserValues = new UserOption(option.OptionID);
                        m_LocalUser.m_UserOptions.Add(option.OptionID, option.UserValues);
                    }
                }
            }

			// Parent links are made in a separate pass after m_Options is complete, so a child
			// listed before its parent is still linked. A ParentOptionID of zero or below, or a
			// parent absent from the reply, leaves Parent unset; a repeated child ID replaces the
			// earlier entry.
			foreach(Option option in response.Options)
			{
				// associate parent
				if(option.ParentOptionID > 0 && m_Options.ContainsKey(option.ParentOptionID))
				{
					option.Parent = m_Options[option.ParentOptionID];
					if(option.Parent.Children == null) 
					{ 
						option.Parent.Children = new Dictionary<int, Option>(); 
					}
					if(option.Parent.Children.ContainsKey(option.OptionID))
					{
                        option.Parent.Children[option.OptionID] = option;
					}
					else
					{
                        option.Parent.Children.Add(option.OptionID, option);
					}
				}
			}
			
			// Once options exist, the local account is loaded if its USER_INFO has not been loaded
			// yet, passing true and m_LoadForgeLoadouts as flags.
			if(m_LocalUserID > 0 && HasLoaded(m_LocalUserID, LoadType.USER_INFO) == false)
			{
				LoadAccount(m_LocalUserID, new LoadAccountFlags( true, m_LoadForgeLoadouts));
			}
            // LoadFinished is reached on success here and on failure in the catch, so the OPTIONS
            // load opened by LoadStarted is closed either way.
            LoadFinished(LoadType.OPTIONS, true, null);
		}
		catch (Exception e)
		{
			string err = e.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:LoadOptionsError: " + err );
            LoadFinished(LoadType.OPTIONS, false, err);
		}
	}

    public void LoadOptionsLocal(ref string type, ref Locale locale)
    {
        StartCoroutine(LoadOptionsLocalAsync(type, locale));
    }

    /// <summary>
    /// Fetches the options of one category in one locale and merges them into m_OptionsLocal, keyed
    /// by locale then OptionID. Unlike LoadOptionsAsync it neither touches m_Options nor uses the
    /// load flags, and errors are only logged.
    /// </summary>
    private IEnumerator LoadOptionsLocalAsync(string type, Locale locale)
    {
		Hashtable getParams = new Hashtable
		{
			{ "Category", type },
			{ "Lang", locale.ToString() }
		};
	
		DrameLorRequest apiReq = new DrameLorRequest("options".ToString(), getParams, null, m_CacheOptions ? m_CacheMaxSeconds : 0);

		yield return StartCoroutine(ApiGet(apiReq));

		try
		{
			var response = apiReq.Deserialize<OptionList>();

			if (!response.success)
			{
				throw new Exception(response.error.ToString() + ":" + response.error_description);
			}

			if (response.Options == null || response.Options.Length == 0 )
			{
				throw new Exception("-10002:No options returned");
			}

            if (m_OptionsLocal == null)
            {
                m_OptionsLocal = new Dictionary<Locale, Dictionary<int, Option>>();
            }

            foreach (var option in response.Options)
            {
                if (!m_OptionsLocal.ContainsKey(locale))
                {
                    m_OptionsLocal.Add(locale, new Dictionary<int, Option>());
                }
                // An OptionID already cached for this locale is kept and the new one ignored, so
                // repeated loads, even for other categories, never replace cached entries.
                if (!m_OptionsLocal[locale].ContainsKey(option.OptionID))
                {
                    m_OptionsLocal[locale].Add(option.OptionID, option);
                }
            }
		}
		catch (Exception e)
		{
            ApiLog(LogLevel.WARNING, "DrameLor:LoadOptionsLocalError: " + e.Message );
		}		
    }

    /// <summary>
    /// With no catalogue loaded the caller's option is left as passed; otherwise TryGetValue sets
    /// it to the match, or to null when the ID is unknown.
    /// </summary>
    private void OnGetOption(ref int optionID, ref Option option)
    {
        if (m_Options != null)
        {
            m_Options.TryGetValue(optionID, out option);
        }
    }

    private void OnGetUserOption(ref int optionID, ref QuavaVoAPIModels.UserOption uOption)
    {
        if (m_LocalUser == null)
        {
            ApiLog(LogLevel.WARNING, "DrameLor: Trying to get UserOption before setting Account ID");
            return;
        }

        // Sets uOption to the local user's entry, or to null when the ID has no entry.
        m_LocalUser.m_UserOptions.TryGetValue(optionID, out uOption);
    }

    /// <summary>
    /// Reads from whichever UserInfo GetUserInfo returns for the given account, not from
    /// m_LocalUser, and sets uOption to null when the ID has no entry.
    /// </summary>
    private void OnGetSpecificUserOption(ref long EndAccountID, ref int optionID, ref QuavaVoAPIModels.UserOption uOption)
    {
        UserInfo userToQuery = GetUserInfo(EndAccountID);

        userToQuery.m_UserOptions.TryGetValue(optionID, out uOption);
    }

	#endregion	
}
