/*
 * Drives the join-game menu. It gates the solo practice button by player level and shows the
 * advanced reward objects until the Advanced achievement option is owned. It hides all three mode
 * buttons while the player is in a party, and it saves global settings on dismiss if render
 * quality changed while it was open. The level gate and reward state are recomputed in Start and
 * on user load or refresh events, and the minimum level arrives through a
 * SetMinLevelForSoloPractice message.
 */
using UnityEngine;

public class PanelMessageBoxJoinGame : PanelUtility
{
    public UIButton _LiveMatchButton = null;
    public UIButton _SoloPracticeButton = null;
    public UIButton _AdvancedTutorialButton = null;

    public GameObject[] _DisabledSoloPracticeObjects = null;
    public SpriteText _UnlockMessageText = null;
    public SpriteText _SoloPracticeDetailText = null;
    public Color _SoloPracticeDetailDisabledColor = Color.gray;
    /// <summary>
    /// Replaced in Start by the detail text's own color, so the enabled state restores whatever
    /// color the text started with.
    /// </summary>
    protected Color _SoloPracticeDetailEnabledColor = Color.white;
    /// <summary>
    /// Zero until a message sets it, so until then every loaded player passes the gate.
    /// </summary>
    protected int _MinLevelForSoloPractice = 0;

    public SpriteText _AdvRewardText = null;
    public GameObject[] _AdvRewardObjects = null;

    [System.NonSerialized] protected int _LastRenderQualitySetting;

    public override void OnEnable()
    {
        base.OnEnable();

        Messenger<int>.AddListener(gameObject, "SetMinLevelForSoloPractice", OnSetMinLevelForSoloPractice);
        Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfoComplete);
        Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfoComplete);
    }

    public override void OnDisable()
    {
        base.OnDisable();

        Messenger<int>.RemoveListener(gameObject, "SetMinLevelForSoloPractice", OnSetMinLevelForSoloPractice);
        Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfoComplete);
        Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfoComplete);
    }

    public override void Start()
    {
        if (null != _SoloPracticeDetailText)
        {
            // Captured before any update can switch the text to the disabled color.
            _SoloPracticeDetailEnabledColor = _SoloPracticeDetailText.Color;
        }

        base.Start();

        UpdateSoloButton();
        UpdateAdvRewardObjects();
    }

    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);

        // Snapshot taken so OnDismissStart saves settings only when quality changed while the
        // panel was open.
        _LastRenderQualitySetting = GlobalSettings.GetRenderQualityLevel();

        UpdateButtonsForParty();
    }

    public override void OnDismissStart(EZTransition EZTFinished)
    {
        base.OnDismissStart(EZTFinished);

        int currentSetting = GlobalSettings.GetRenderQualityLevel();
        if (currentSetting != _LastRenderQualitySetting)
        {
            _LastRenderQualitySetting = currentSetting;
            GlobalSettings.Save();
        }
    }

    protected void OnSetMinLevelForSoloPractice(ref int minLevel)
    {
        // An unchanged value skips the refresh.
        if (minLevel != _MinLevelForSoloPractice)
        {
            _MinLevelForSoloPractice = minLevel;
            UpdateSoloButton();
        }
    }

    protected void OnLoadUserInfoComplete()
    {
        UpdateSoloButton();
        UpdateAdvRewardObjects();
    }

    protected void UpdateSoloButton()
    {
        bool bIsLoaded = false;
        Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref bIsLoaded);
        // Without a loaded user, the controls keep their current state.
        if (!bIsLoaded)
        {
            return;
        }

        QuavaVoAPIModels.UserRecord userRecord = null;
        Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref userRecord);

        // A missing record counts as level 0. For example, a minimum of 5 with level 4 disables
        // the button, applies the disabled color and shows "Unlocked At Level 5"; level 5 enables
        // it and clears the message.
        int PlayerLevel = (userRecord != null) ? userRecord.Lvl : 0;

        bool bEnabled = (PlayerLevel >= _MinLevelForSoloPractice);

        if (null != _SoloPracticeButton)
        {
            _SoloPracticeButton.controlIsEnabled = bEnabled;
        }
        if (null != _SoloPracticeDetailText)
        {
            _SoloPracticeDetailText.Color = bEnabled ? _SoloPracticeDetailEnabledColor : _SoloPracticeDetailDisabledColor;
        }
        Utilities.UpdateTextOnParentAndChildren(_UnlockMessageText, !bEnabled ? "Unlocked At Level " + _MinLevelForSoloPractice.ToString() : string.Empty);
        if (_DisabledSoloPracticeObjects != null && _DisabledSoloPracticeObjects.Length > 0)
        {
            foreach (GameObject indexObject in _DisabledSoloPracticeObjects)
            {
                if (null != indexObject)
                {
                    // These objects are active only while solo practice is locked.
                    indexObject.SetActive(!bEnabled);
                }
            }
        }
    }

    protected void UpdateAdvRewardObjects()
    {
        bool bIsLoaded = false;
        Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref bIsLoaded);

        QuavaVoAPIModels.Option advCompleteUserOption = null;
        // Reward objects show only for a loaded user who does not own the Advanced achievement
        // option; before load they are hidden.
        if (bIsLoaded && !EndGamesAPIUtilities.GetHasOption((int)Constants.Achievements.Advanced, out advCompleteUserOption))
        {
            SetAdvRewardObjectsVisible(true);
        }
        else
        {
            SetAdvRewardObjectsVisible(false);
        }
    }

    protected void SetAdvRewardObjectsVisible(bool visible)
    {
        // _AdvRewardObjects and each of its entries must be non-null.
        foreach (GameObject indexObject in _AdvRewardObjects)
        {
            indexObject.SetActive(visible);
        }
    }

    private void UpdateButtonsForParty()
    {
        bool isInVoice = false;
        // While in a party all three mode buttons are hidden; outside one they are shown.
        Messenger<bool>.BroadcastToAllListeners("GetIsInParty", ref isInVoice);

        if(_LiveMatchButton != null)
            _LiveMatchButton.gameObject.SetActive(!isInVoice);

        if (_SoloPracticeButton != null)
            _SoloPracticeButton.gameObject.SetActive(!isInVoice);

        if (_AdvancedTutorialButton != null)
            _AdvancedTutorialButton.gameObject.SetActive(!isInVoice);
    }
}
