/*
 * Runs one pack panel for a single pack type. It shows the remaining count and prices, starts a
 * purchase or an open, and reveals the unlocked items into numbered slots. Every step goes through
 * Messenger events, and each pack-type message is ignored unless it matches m_PackType. A
 * successful purchase response for this panel's option either opens the bought pack or, when it
 * carries unlocked items, fills slots; OnOpenedPackItem then counts those slots down until the
 * done button appears. m_CurrentState is DEFAULT, PURCHASING or OPENING and is reported to
 * GetRandomPackState queries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RandomPackReveal : PanelUtility
{
    public enum RandomPackState
    {
        DEFAULT,
        PURCHASING,
        OPENING,
    }

    /// <summary>
    /// -1 marks an option ID that is not set; the dragon ID is used only when m_PackType is SHIP.
    /// </summary>
    public int m_DragonPackOptionID = -1;
    public SpriteText m_DragonPackRemainingCount;
    /// <summary>
    /// Used only when m_PackType is WEAPON, both for opening and for price and count lookups.
    /// </summary>
    public int m_WeaponPackOptionID = -1;
    public SpriteText m_WeaponPackRemainingCount;
    /// <summary>
    /// Picks which option ID and count label the panel uses, and filters every pack-type message it
    /// receives.
    /// </summary>
    public PanelPackThumbnail.PackType m_PackType = PanelPackThumbnail.PackType.SHIP;
    public SpriteText m_ClickToOpenText;

    /// <summary>
    /// Its length caps how many items one open can reveal; extra unlocked items are dropped.
    /// </summary>
    public RandomPackItem[] m_Slots;

    public GameObject[] m_HideableUI;
    public GameObject[] m_HideWhenHatchingAvailable;
    public GameObject m_UnopenedPackGraphic;
    /// <summary>
    /// Looked up in Start only when m_UnopenedPackGraphic was not assigned and this handle is not
    /// empty.
    /// </summary>
    public string    m_UnopenedPackObjectHandle = "DragonEggClump";
    public SpriteText m_PackCostIgc;
    public SpriteText m_PackCostIap;
    public SpriteText m_PackCostPc;

	// Help
    public UIButton m_HatchButton;
    public UIButton m_DoneHatchingButton;

    RandomPackState m_CurrentState = RandomPackState.DEFAULT;
    /// <summary>
    /// Number of slots filled by the current open that the player has not yet revealed; it reaches
    /// zero when the done button is due.
    /// </summary>
    int m_PackItemsRemainingForOpen;
    /// <summary>
    /// Lets OnShowPackPanel run Start early without a second run when Unity calls Start later.
    /// </summary>
    bool m_Started = false;

    public override void OnEnable()
    {
        base.OnEnable();
        // These listeners exist only while the object is enabled, and OnDisable removes the same
        // five, so a disabled panel ignores all pack traffic.
        Messenger<PanelPackThumbnail.PackType>.AddListener(gameObject, "ShowPackPanel", OnShowPackPanel);
        Messenger<PanelPackThumbnail.PackType>.AddListener(gameObject, "HideAllPackPanels", OnHidePackPanel);
        Messenger<PanelPackThumbnail.PackType>.AddListener(gameObject, "OnOpenedPackItem", OnOpenedPackItem);
        Messenger<RandomPackState>.AddListener(gameObject, "GetRandomPackState", OnGetRandomPackState);
        Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(gameObject, "DrameLor:PurchaseResponse", OnPurchaseResponse);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        Messenger<PanelPackThumbnail.PackType>.RemoveListener(gameObject, "ShowPackPanel", OnShowPackPanel);
        Messenger<PanelPackThumbnail.PackType>.RemoveListener(gameObject, "HideAllPackPanels", OnHidePackPanel);
        Messenger<PanelPackThumbnail.PackType>.RemoveListener(gameObject, "OnOpenedPackItem", OnOpenedPackItem);
        Messenger<RandomPackState>.RemoveListener(gameObject, "GetRandomPackState", OnGetRandomPackState);
        Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(gameObject, "DrameLor:PurchaseResponse", OnPurchaseResponse);
}

    public override void Start()
    {
        // OnShowPackPanel can call Start before Unity does, so this guard keeps setup to a single
        // run.
        if (!m_Started) {
            m_Started = true;
            base.Start();

            if (null == m_UnopenedPackGraphic && !String.IsNullOrEmpty(m_UnopenedPackObjectHandle))
            {
                m_UnopenedPackGraphic = ObjectFetcher.Fetch(m_UnopenedPackObjectHandle);
            }

            // Both hatch buttons start hidden; OnShowPackPanel and OnOpenedPackItem decide when
            // each is shown.
            if (null != m_DoneHatchingButton)
            {
                Utilities.HideAllRecursively(m_DoneHatchingButton.gameObject, true);
            }
            if (null != m_HatchButton)
            {
                Utilities.HideAllRecursively(m_HatchButton.gameObject, true);
            }

            UpdateCount(GetPackRemainingCount());

            // Retries itself on a later frame until the option info is available.
            UpdatePackPrices();
        }
    }

    void CloseButtonPressed()
    {
        Dismiss();
    }

    void OnDismiss()
    {
        Dismiss();
    }

    public override void OnDismissStart(EZTransition EZTFinished)
    {
        base.OnDismissStart(EZTFinished);

        // Dismissal returns the panel to idle and clears every reveal item ("all") for this pack
        // type.
        m_CurrentState = RandomPackState.DEFAULT;
        string keyName = "all";
        Messenger<string, PanelPackThumbnail.PackType>.BroadcastToAllListeners("OnClearRandomPackItem", ref keyName, ref m_PackType);

        if (m_PackType == PanelPackThumbnail.PackType.WEAPON)
        {
            bool heph = true;
            Messenger<bool>.BroadcastToAllListeners("HephIsShowing", ref heph);
        }

        ShowUnopenedPackGraphic(false);
    }

    void OnOpenDragonPack()
    {
        OnOpenRandomPack(m_DragonPackOptionID);
    }

    void OnOpenWeaponPack()
    {
        OnOpenRandomPack(m_WeaponPackOptionID);
    }

    void OnOpenRandomPack(int optionID)
    {
        // No items have been unveiled at this point
        m_PackItemsRemainingForOpen = 0;

        m_CurrentState = RandomPackState.OPENING;
        // this should be from pressing "UNLOCK" button
        // Hide hatch button
        if (m_HatchButton != null)
            Hide( m_HatchButton.gameObject, true /*hide*/ );

        //UI is HIDDEN... covered by animations
        ShowUnopenedPackGraphic(false);

        // Open a option (but not with an unlock index)
        int unlockedIndex = 0; // NA
        Messenger<int, int>.BroadcastToAllListeners("DrameLor:UseOption", ref optionID, ref unlockedIndex);
    }

    void OnPurchaseDragonsPressed_IGC() { DoPurchaseDialog(m_DragonPackOptionID, PurchaseDialogListener.Currency.IGC); }
    void OnPurchaseDragonsPressed_IAP() { DoPurchaseDialog(m_DragonPackOptionID, PurchaseDialogListener.Currency.IAP); }
    void OnPurchaseDragonsPressed_PC() { DoPurchaseDialog(m_DragonPackOptionID, PurchaseDialogListener.Currency.PC); }
    void OnPurchaseWeaponsPressed_IGC() { DoPurchaseDialog(m_WeaponPackOptionID, PurchaseDialogListener.Currency.IGC); }
    void OnPurchaseWeaponsPressed_IAP() { DoPurchaseDialog(m_WeaponPackOptionID, PurchaseDialogListener.Currency.IAP); }
    void OnPurchaseWeaponsPressed_PC() { DoPurchaseDialog(m_WeaponPackOptionID, PurchaseDialogListener.Currency.PC); }

    void DoPurchaseDialog(int OptionID, PurchaseDialogListener.Currency currency)
    {
        Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref OptionID, ref currency);
        // The state changes only after the dialog request goes out, and it stays PURCHASING until
        // an open, a done press or a dismiss changes it.
        m_CurrentState = RandomPackState.PURCHASING;
    }

    void OnDoneHatchingPressed()
    {
        // Brings back the UI that a successful purchase response hid.
        HideHideableUI(false);

        // Show the same random pack once more
        OnShowPackPanel(ref m_PackType);

        // Put the animations away
        Messenger<PanelPackThumbnail.PackType>.BroadcastToAllListeners("OnDoneHatching", ref m_PackType);
        m_CurrentState = RandomPackState.DEFAULT;
    }

    void OnPurchaseResponse(ref int optionID, ref EndGamesAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result)
    {
        // Failed or cancelled purchases leave the panel unchanged.
        if (response != EndGamesAPI.PurchaseResponse.SUCCESS)
            return;

        // Only responses for this panel's own option count; a response for the other pack type's
        // option is ignored.
        if ((m_PackType == PanelPackThumbnail.PackType.SHIP && optionID == m_DragonPackOptionID) ||
            (m_PackType == PanelPackThumbnail.PackType.WEAPON && optionID == m_WeaponPackOptionID))
        {
            // Hide UI
            HideHideableUI(true);
            // Passing false shows the click-to-open prompt.
            if (m_ClickToOpenText != null)
                Hide(m_ClickToOpenText.gameObject, false);

            // If we got unlocked pieces, that means we're opening a pack
            if (result.CurrencyType == EndGamesAPI.CurrencyType.NONE)
            {
                Debug.Log("PACK OPENED");
                ProcessOpenedPack(result.Unlocked);
            }
            else
            {
                Debug.Log("PACK BOUGHT");
                // A pack that was just bought is opened at once by sending the use request for the
                // same option.
                if (m_PackType == PanelPackThumbnail.PackType.SHIP)
                    OnOpenDragonPack();
                else if (m_PackType == PanelPackThumbnail.PackType.WEAPON)
                    OnOpenWeaponPack();
            }
        }
    }

    void ProcessOpenedPack(Dictionary<string, int> pack)
    {
        // Each key holds two integers joined by ':' or, failing that, '#'; the value is how many
        // of that item were unlocked. For example, key "3:7" with value 2 on a SHIP panel starting
        // at 0 broadcasts "dragonspot1" then "dragonspot2", each with 3 and 7.
        foreach (KeyValuePair<string, int> kvp in pack)
        {
            // Zero or negative counts add nothing.
            if (kvp.Value <= 0)
                continue;

            string[] split;
            if (kvp.Key.Contains(":"))
                split = kvp.Key.Split(':');
            else
                split = kvp.Key.Split('#');
            // A key with no separator splits into one part and is skipped.
            if (split.Length < 2)
                continue;

            // int.Parse throws on a part that is not a whole number.
            int pickerID = int.Parse(split[0]);
            int pickarname = int.Parse(split[1]);

            for (int j = 0; j < kvp.Value; j++)
            {
                // Stops once every slot is filled, even if more items remain.
                if (m_PackItemsRemainingForOpen >= m_Slots.Length)
                    break;

                bool success = false;
                // Slot names are 1-based: the filled-slot count plus one.
                string pickerName = (m_PackType == PanelPackThumbnail.PackType.SHIP) ? "dragonspot" : "weaponspot";
                pickerName += (m_PackItemsRemainingForOpen + 1).ToString();
                Messenger<string, int, int, bool>.BroadcastToAllListeners("OnInitRandomPackItem", ref pickerName, ref pickerID, ref pickarname, ref success);

                // If there's a slot available give it the RPIC
                if (success)
                    m_PackItemsRemainingForOpen++;
                else
                    break; // can't find any more slots
            }
        }
    }

    void OnGetRandomPackState(ref RandomPackState state)
    {
        // While idle it leaves the caller's value alone, so idle panels never overwrite a state
        // written by a busy one.
        if (m_CurrentState != RandomPackState.DEFAULT)
        {
            state = m_CurrentState;
        }
    }

    void OnShowPackPanel(ref PanelPackThumbnail.PackType type)
    {
        // The show broadcast reaches every pack panel; only the matching type responds.
        if (type != m_PackType) return;

        if (!m_Started)
        {
            Start();
        }

        if (type == PanelPackThumbnail.PackType.WEAPON)
        {
            bool heph = false;
            Messenger<bool>.BroadcastToAllListeners("HephIsShowing", ref heph);
        }

        string keyName = "all";
        Messenger<string, PanelPackThumbnail.PackType>.BroadcastToAllListeners("OnClearRandomPackItem", ref keyName, ref type);

        // Prompt and done button stay hidden until a pack is opened and its items revealed.
        if (m_ClickToOpenText != null)
            Hide(m_ClickToOpenText.gameObject, true);

        if (m_DoneHatchingButton != null)
            Hide(m_DoneHatchingButton.gameObject, true);

        // The hatch button shows only when at least one pack is owned, and the
        // m_HideWhenHatchingAvailable objects show only when none are.
        int PackRemainingCount = GetPackRemainingCount();

        if (m_HatchButton != null)
            Hide( m_HatchButton.gameObject, PackRemainingCount <= 0 );

        if (m_HideWhenHatchingAvailable != null)
            for (int i = 0; i < m_HideWhenHatchingAvailable.Length; i++)
                Hide(m_HideWhenHatchingAvailable[i], PackRemainingCount > 0);

        UpdateCount(PackRemainingCount);
        // The pack graphic's children are switched on before the panel transition starts.
        ShowUnopenedPackGraphic(true);
        BringIn();
    }

	void OnHidePackPanel(ref PanelPackThumbnail.PackType type)
	{
        if (type != m_PackType) return;

        // The click-to-open prompt is hidden here as well as in the dismiss path.
        Dismiss();

        if (m_ClickToOpenText != null)
            Hide(m_ClickToOpenText.gameObject, true);
    }

    void OnOpenedPackItem(ref PanelPackThumbnail.PackType type)
    {
        if (type != m_PackType) return;

        // Each revealed item counts down; at zero or below the count is pinned to 0, the done
        // button shows and the prompt hides.
        --m_PackItemsRemainingForOpen;
        if (m_PackItemsRemainingForOpen <= 0)
        {
            m_PackItemsRemainingForOpen = 0;

            if (m_DoneHatchingButton != null)
                Hide(m_DoneHatchingButton.gameObject, false);
            if (m_ClickToOpenText != null)
                Hide(m_ClickToOpenText.gameObject, true);
        }
    }

    /// <summary>
    /// Null-safe wrapper; hide=false shows the object and its children.
    /// </summary>
    void Hide(GameObject go, bool hide)
    {
        if (go != null)
            Utilities.HideAllRecursively(go, hide);
    }

    void HideHideableUI(bool hide)
    {
        if (m_HideableUI != null)
            for (int i = 0; i < m_HideableUI.Length; i++)
                Hide(m_HideableUI[i], hide);
    }

    void ShowUnopenedPackGraphic(bool show)
    {
        // Toggles only the children, so the graphic's root object keeps its own active state.
        if (null != m_UnopenedPackGraphic)
        {
            for (int childIndex = 0; childIndex < m_UnopenedPackGraphic.transform.childCount; ++childIndex)
            {
                m_UnopenedPackGraphic.transform.GetChild(childIndex).gameObject.SetActive(show);
            }
        }
    }

    int GetPackRemainingCount()
    {
        // Stays null if no listener fills it in, and then the count is 0.
        QuavaVoAPIModels.UserOption option = null;

        if (m_PackType == PanelPackThumbnail.PackType.SHIP)
        {
            Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetUserOption", ref m_DragonPackOptionID, ref option);
        }
        else if (m_PackType == PanelPackThumbnail.PackType.WEAPON)
        {
            Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetUserOption", ref m_WeaponPackOptionID, ref option);
        }

        if (option == null)
            return 0;
        return option.Count;
    }

    void UpdateCount(int packsRemaining)
    {
        // Only the label that matches the pack type is written; a missing label is skipped.
        if (m_PackType == PanelPackThumbnail.PackType.SHIP && m_DragonPackRemainingCount != null)
        {
            m_DragonPackRemainingCount.Text = packsRemaining.ToString();
        }
        else if (m_PackType == PanelPackThumbnail.PackType.WEAPON && m_WeaponPackRemainingCount != null)
        {
            m_WeaponPackRemainingCount.Text = packsRemaining.ToString();
        }
    }

    void UpdatePackPrices()
    {
        QuavaVoAPIModels.Option OptionInfo = null;
        // Uses the option ID that matches the pack type, the same choice GetPackRemainingCount
        // makes.
        if (!EndGamesAPIUtilities.GetOption(m_PackType == PanelPackThumbnail.PackType.SHIP ? m_DragonPackOptionID : m_WeaponPackOptionID, out OptionInfo))
        {
            // Not a big deal if they don't have it
            Invoke("UpdatePackPrices", 0f);
            return;
        }

        // The PC price uses the sale cost while the option is on sale.
        double pc = OptionInfo.IsOnSale ? OptionInfo.PcSaleCost : OptionInfo.PcCost;

        Utilities.UpdateTextOnParentAndChildren(m_PackCostIap, LocalizationManager.GetLocalizedPrice(OptionInfo.IapCost), false);
        // "N0" prints whole numbers with group separators in the current culture, e.g. 12500 as
        // "12,500" under en-US.
        Utilities.UpdateTextOnParentAndChildren(m_PackCostIgc, OptionInfo.IgcCost.ToString("N0"), false);
        Utilities.UpdateTextOnParentAndChildren(m_PackCostPc, pc.ToString("N0"), false);
    }
}
