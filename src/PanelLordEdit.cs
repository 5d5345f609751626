/*
 * Lets the player rename their lord. On each bring-in it resets its cached state, pulls the user
 * record through the DrameLor:GetUserInfo broadcast, fills the name field and portrait, and
 * enables editing. Typed text is cleaned by ValidateName through the field's validation delegate.
 * Continue either renames at once (auto-set option or matching mission) or asks for confirmation,
 * checks the balance and broadcasts a purchase whose response triggers the rename. Buttons,
 * message boxes and purchase requests are wired by method-name strings and Messenger event keys,
 * so renaming handlers or keys breaks them with no compile error, and the Facebook checkbox
 * decides whether a feed post follows a rename.
 */
using UnityEngine;
using System;
using static QuavaVoAPIModels;
using QuavaVo.UI;
using QuavaVo.Localization;

/// <summary>
/// Class responsible for managing changes in Lord information such as name, portrait, etc.
/// </summary>
public class PanelLordEdit : PanelUtility
{
#region Data

    /// <summary>
    /// Option looked up through EndGamesAPIUtilities.GetOption for the name-change costs and the
    /// AutoSet flag; it is also the ID that purchase responses are matched against.
    /// </summary>
    [SerializeField]
    public int m_NameChangeOptionID = 4426;

    /// <summary>
    /// Compared with the current mission's option ID in OnContinue; while it keeps the default -1,
    /// the free mission path is taken only for a mission whose option ID is also -1.
    /// </summary>
    protected int m_NameChangeMissionID = -1;

    public int nameChangeMissionID
    {
        get { return m_NameChangeMissionID; }
        set { m_NameChangeMissionID = value; }
    }

    public UIButton m_BtnEditName; // button to enable editing the name (clone of name field)
    public UIButton m_BtnContinue;
    public UIButton m_BtnCancel;
    public UITextField m_EditName;
    public WebUIImage m_CurrentPortrait;
    public UIScrollList m_ImageList;
    public ProfileImageItem m_ImagePrefab;
    public UIStateToggleBtn m_SendToFacebookCheck;
    public int m_FacebookFeedOptionID;
    /// <summary>
    /// Set once a user record has been applied and cleared in OnBringInStart, so each showing loads
    /// the record once and later refresh events change nothing.
    /// </summary>
    protected bool m_InitialInfoSet;
    /// <summary>
    /// Handle as loaded; OnContinue skips validation when the field still equals it.
    /// </summary>
    protected string m_StrName;
    protected string m_StrPortrait;
    /// <summary>
    /// Developer flag from the user record; when true, ValidateName accepts any text unchanged.
    /// </summary>
    protected bool m_IsDev;
    protected double m_DragonBucksBeforePurchase;
    protected bool m_IsChangingName = false;

#endregion // Data

#region MonoBehaviour

    public override void Awake()
    {
        base.Awake();

        if (null != m_BtnEditName)
        {
            // The button invokes its handler by name, so OnEdit, OnContinue and OnCancel must keep
            // these exact names.
            m_BtnEditName.scriptWithMethodToInvoke = this;
            m_BtnEditName.methodToInvoke = "OnEdit";
        }
        if (null != m_BtnContinue)
        {
            m_BtnContinue.scriptWithMethodToInvoke = this;
            m_BtnContinue.methodToInvoke = "OnContinue";
        }
        if (null != m_BtnCancel)
        {
            m_BtnCancel.scriptWithMethodToInvoke = this;
            m_BtnCancel.methodToInvoke = "OnCancel";
        }
        if (null != m_EditName)
        {
            // Runs ValidateName on each edit, so leading non-alphanumeric characters are stripped
            // as the player types.
            m_EditName.AddValidationDelegate(EditNameValidation);
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // The initial load and later refreshes both go to the same handler.
        Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnUserInfoRefreshed);
        Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", OnUserInfoRefreshed);
        Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(gameObject, "DrameLor:PurchaseResponse", OnPurchaseResponse);
    }

    public override void OnDisable()
    {
        base.OnDisable();

        Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnUserInfoRefreshed);
        Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", OnUserInfoRefreshed);
        Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(gameObject, "DrameLor:PurchaseResponse", OnPurchaseResponse);
    }

    // __________
    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);
        
        // Clearing the cached state makes LoadUserInfo below fetch fresh data; the field stays
        // disabled until a user record arrives.
        m_InitialInfoSet = false;
        m_StrName = string.Empty;
        m_StrPortrait = string.Empty;
        m_IsDev = false;

        if (null != m_EditName)
        {
            m_EditName.Text = string.Empty;
            m_EditName.controlIsEnabled = false;
        }
        if (null != m_CurrentPortrait)
        {
            m_CurrentPortrait.EndColor = Color.clear;
        }
        if (null != m_ImageList)
        {
            // The list is emptied so that only the portrait item added by LoadUserInfo shows.
            m_ImageList.prefabItems = new PrefabListItem[0];
            m_ImageList.ClearList(true);
        }

        LoadUserInfo();
        SetShareState();
    }

    public override void OnBringInEnd(EZTransition EZTFinished)
    {
        base.OnBringInEnd(EZTFinished);

        if (null != m_SendToFacebookCheck)
        {
            // Re-applies the checkbox's current state once the transition has ended.
            m_SendToFacebookCheck.SetState(m_SendToFacebookCheck.StateNum);
        }
    }

    
#endregion // MonoBehaviour

#region Event handling

    // __________
    private void OnUserInfoRefreshed()
    {
        // Refreshes while hidden are ignored; the next OnBringInStart reloads anyway.
        if (m_IsVisible)
        {
            LoadUserInfo();
        }
    }

    // __________
    private void OnEdit()
    {
        if (UIManager.Exists())
        {
            UIManager.instance.FocusObject = m_EditName;
        }
    }

    // __________
    private void OnContinue()
    {
        if (null != m_EditName)
        {
            string text = m_EditName.Text;
            // Only a name that differs from the loaded handle is validated here.
            if (text != m_StrName && !ValidateName(ref text))
            {
                MonoBehaviour script = this;
                string acceptFunc = string.Empty;
                string cancelFunc = string.Empty;
                string messageBoxName = "MessageBox_YesNo";
                string message = LocalizationManager.Translate("Error_invalidname", null);
                // Button labels are pipe-separated, as in the Yes|No string below; the leading
                // pipe leaves the first label empty.
                string ok = string.Format("|{0}", LocalizationManager.Translate("UImainmenuassets_OK", null));
                Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom",
                    ref messageBoxName, ref script, ref acceptFunc, ref cancelFunc, ref message, ref ok);
                return;
            }
        }
        m_IsChangingName = true;
        QuavaVoAPIModels.Option option = null;
        // Without option data the press does nothing further.
        if (EndGamesAPIUtilities.GetOption(m_NameChangeOptionID, out option))
        {
            MissionManager.Mission mission = MissionManager.GetCurrentMission();
            // Free path: an auto-set option, or a current mission whose option matches
            // m_NameChangeMissionID, renames without a purchase, closes this panel and broadcasts
            // Menu.None.
            if (option.AutoSet || (mission != null && mission.Option.OptionID == m_NameChangeMissionID))
            {
                ChangeName();
                Dismiss();

                MainMenuManager.Menu displayMenu = MainMenuManager.Menu.None;
                Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref displayMenu);
            }
            else
            {
                MonoBehaviour script = this;
                // The message box calls OnConfirmNameChange by name on this script if the player
                // accepts.
                string acceptFunc = "OnConfirmNameChange";
                string cancelFunc = string.Empty;
                string messageBoxName = "MessageBox_YesNo";
                // The quoted price follows the currency: regular PcCost when no TitanPass exists
                // and IgcCost otherwise, the same choice of currency made in OnConfirmNameChange.
                string message = !TitanPassExcluder.DoesTitanPassExist() 
                               ? LocalizationManager.Translate("Purchasing_namechangecostsdragonbucks", null, option.PcCost.ToString())
                               : LocalizationManager.Translate("Purchasing_namechangecostscrystals", null, option.IgcCost.ToString());
                string ok = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes", null), LocalizationManager.Translate("UImainmenuassets_No", null));
                Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom",
                    ref messageBoxName, ref script, ref acceptFunc, ref cancelFunc, ref message, ref ok);
            }
        }
    }

    // __________
    private void OnConfirmNameChange()
    {
        QuavaVoAPIModels.Option option = null;
        if (!EndGamesAPIUtilities.GetOption(m_NameChangeOptionID, out option))
            return;

        QuavaVoAPIModels.UserRecord user = null;
        Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref user);
        // Balance checks run only for an option that is not auto-set and a loaded user; otherwise
        // the purchase is sent without a check.
        if (!option.AutoSet && user != null)
        {
            if (TitanPassExcluder.DoesTitanPassExist())
            {
                if (option.IgcCost > user.IgcBalance)
                {
                    ShowMessageBox(string.Empty, string.Empty, LocalizationManager.Translate("Purchasing_Youdonthaveenoughcrystals", null), LocalizationManager.Translate("UImainmenuassets_OK", null));
                    return;
                }
            }
            else
            {
                // The sale price applies while on sale; for example, PcSaleCost 50 against a
                // PcBalance of 40 stops here and offers Restock, which calls GetMorePc.
                if ((option.IsOnSale ? option.PcSaleCost : option.PcCost) > user.PcBalance)
                {
                    ShowMessageBox("GetMorePc", string.Empty, LocalizationManager.Translate("Purchasing_YoudonthaveenoughDragonBucks", null),
                        string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Restock", null), LocalizationManager.Translate("UImainmenuassets_OK", null)));
                    return;
                }
            }
        }
        // This wait box gets null button text and stays up until OnPurchaseResponse dismisses it.
        ShowMessageBox(string.Empty, string.Empty, LocalizationManager.Translate("Misc_PleaseWait", null), null);

        EndGamesAPI.CurrencyType currency = TitanPassExcluder.DoesTitanPassExist() ? EndGamesAPI.CurrencyType.IGC : EndGamesAPI.CurrencyType.PC;
        // The result comes back later through the DrameLor:PurchaseResponse listener added in
        // OnEnable.
        Messenger<int, int, EndGamesAPI.CurrencyType>.BroadcastToAllListeners("DrameLor:PurchaseOption",
               ref option.OptionID, ref option.ParentOptionID, ref currency);
    }
	
    // __________
    private void OnCancel()
    {}

    // __________
    private void OnPurchaseResponse(ref int optionID, ref EndGamesAPI.PurchaseResponse response, ref string message,
        ref QuavaVoAPIModels.TransactionResult result)
    {
        // Responses for other options are ignored; for this one the wait box is dismissed whatever
        // the outcome, but the rename happens only on SUCCESS.
        if (optionID == m_NameChangeOptionID)
        {
            if (response == EndGamesAPI.PurchaseResponse.SUCCESS)
            {
                ChangeName();
            }
            DismissMessageBox();
        }
    }

#endregion // Event handling

#region Internal methods

    // __________
    private void ChangeName()
    {
        bool shareToFeedFlag = false;

        // Post Name to User Info
        string name = m_EditName.Text;
        // Sends the field's current text, which EditNameValidation has already cleaned during
        // typing; m_EditName must be non-null here.
        Messenger<string>.BroadcastToAllListeners("DrameLor:SetUserHandle", ref name);

        // The feed post needs the checkbox set to True and a nonzero feed option ID.
        if (null != m_SendToFacebookCheck &&
            m_SendToFacebookCheck.StateNum == (int)FacebookPanel.FacebookEnabled.True &&
            m_FacebookFeedOptionID != 0)
        {
            JavaScriptCommunicator.PostToFeed(m_FacebookFeedOptionID);
        }
    }

    // __________
    string EditNameValidation(UITextField field, string text, ref int insertionPoint)
    {
        // The bool result is discarded and only the stripped text is kept, so an invalid name can
        // still sit in the field until OnContinue rejects it.
        ValidateName(ref text);
        return text;
    }

    // __________
    private void LoadUserInfo()
    {
        if (m_InitialInfoSet)
            return;

        QuavaVoAPIModels.UserRecord user = null;
        Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref user);
        if (null == user)
            return;

        // Name
        m_InitialInfoSet = true;
        m_StrName = user.Handle;
        m_StrPortrait = user.ImageUrl;
        m_IsDev = user.IsDeveloper;

        if (null != m_EditName)
        {
            m_EditName.Text = m_StrName;
            m_EditName.controlIsEnabled = true;
        }
        // The large portrait is shown only for a non-empty URL; the list item below loads the URL
        // regardless.
        if (null != m_CurrentPortrait && !string.IsNullOrEmpty(m_StrPortrait))
        {
            m_CurrentPortrait.EndColor = Color.white;
            m_CurrentPortrait.LoadImage(m_StrPortrait);
        }
        if (null != m_ImageList && null != m_ImagePrefab)
        {
            // One item holding the current portrait is added per successful load.
            ProfileImageItem image = Instantiate(m_ImagePrefab) as ProfileImageItem;
            if (null != image.m_Image)
            {
                image.m_Image.LoadImage(m_StrPortrait);
            }
            m_ImageList.AddItem(image.gameObject);
        }
    }

    // __________
    bool ValidateName(ref string name)
    {
        // Developers skip every check, stripping included.
        if (m_IsDev)
        {
            return true;
        }
        else
        {
            if (string.IsNullOrEmpty(name))
                return false;

            int startPos = 0;
            // Skips leading characters that are not letters or digits and keeps the rest: "--Ann_"
            // becomes "Ann_", while "!!!" becomes empty and fails.
            while (startPos < name.Length && !System.Char.IsLetterOrDigit(name[startPos]))
            {
                ++startPos;
            }
            if (startPos > 0)
            {
                name = name.Substring(startPos);
            }
            if (string.IsNullOrEmpty(name))
                return false;

            // The profanity check runs on the stripped name.
            return (!ProfanityFilter.ContainsProfanity(name, false));
        }
    }

#region Helpers

    // __________
    private void ShowMessageBox(string acceptFunc, string cancelFunc, string message, string buttonText)
    {
        // Shared wrapper for the MessageBox_YesNo broadcast; acceptFunc and cancelFunc are method
        // names invoked on this script.
        MonoBehaviour script = this;
        string messageBoxName = "MessageBox_YesNo";
        Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref messageBoxName,
                                                                               ref script, ref acceptFunc, ref cancelFunc,
                                                                               ref message, ref buttonText);
    }

    // __________
    private void DismissMessageBox()
    {
        string messageBoxName = "MessageBox_YesNo";
        // Closes the box by the same name, which includes the please-wait box from
        // OnConfirmNameChange.
        Messenger<string>.BroadcastToAllListeners("DismissMessageBox", ref messageBoxName);
    }

    // __________
    private void GetMorePc()
    {
        // Accept handler for the Restock button; it opens the Dragonbucks menu.
        MainMenuManager.Menu mainTab = MainMenuManager.Menu.Dragonbucks;
        Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref mainTab);
    }

    // __________
    private void SetShareState()
    {
        if (null != m_SendToFacebookCheck)
        {
            int state = 0;
            // If posting is not allowed, the checkbox is hidden and forced off; otherwise it is
            // shown and starts on only in the web player.
            if (!EndGamesAPIUtilities.GetCanPostStream(-1L, m_FacebookFeedOptionID))
            {
                state = (int)FacebookPanel.FacebookEnabled.False;
                Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, true);
            }
            else
            {
                state = (int)(Application.isWebPlayer ? FacebookPanel.FacebookEnabled.True : FacebookPanel.FacebookEnabled.False);
                Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, false);
            }
            m_SendToFacebookCheck.SetState(state);
        }
    }

#endregion // Helpers

#endregion // Internal methods
}
