using System.Collections.Generic;
using UnityEngine;

// <summary>
// This class can be derived to request receiving notifications and messages.
// </summary>
public class TutorialListener : MonoBehaviour
{
    /// <summary>
    /// IGNORE sends no SetInvulnerable message at all. ALWAYS sends true on every sequence change.
    /// The other two follow this listener's sequence.
    /// </summary>
    public enum Invulnerability
    {
        IGNORE,
        ALWAYS,
        ONLY_DURING_SEQUENCE,
        NOT_DURING_SEQUENCE,
    }

    /// <summary>
    /// ALWAYS leaves renderers and colliders as they are. The other two values toggle them as this
    /// listener's sequence starts and ends.
    /// </summary>
    public enum Visibility
    {
        ALWAYS,
        ONLY_DURING_SEQUENCE,
        NOT_DURING_SEQUENCE,
    }

    public string                           m_SequenceID;
    public Visibility                       m_Visible                               = Visibility.ALWAYS;
    public bool                             m_VisibilityAffectsColliders            = true;
    public Invulnerability                  m_Invulnerable                          = Invulnerability.IGNORE;
    public string                           m_TriggerEnterBroadcastMessage          = string.Empty;
    public string                           m_TriggerExitBroadcastMessage           = string.Empty;
    public string                           m_MessageToBroadcastOnDeath             = string.Empty;
    public string                           m_ChangeTagAtSequenceStart              = string.Empty;
    public string                           m_ChangeTagAtSequenceEnd                = string.Empty;
    public bool                             m_DestroyAtSequence                     = false;
    public bool                             m_PlayAnimationsAtSequenceStart         = false;
    public bool                             m_KeepEnabledIfTutorialNotActive        = false;

    private bool                            m_InTrigger                             = false;
                                            
    private UIPanel                         m_Panel                                 = null;
    private bool                            m_IsVisible                             = true;
    
    /// <summary>
    /// Static, so one quit flag covers every listener. OnApplicationQuit sets it, and it is never
    /// cleared, so any OnDestroy after that broadcasts nothing.
    /// </summary>
    private static bool sm_ApplicationQuitting                                      = false;

    /// <summary>
    /// Set only in Start, after the tutorial check. The first OnEnable runs before Start, so this
    /// flag stops listeners being registered twice. It also stops OnDisable unregistering on
    /// objects that never registered.
    /// </summary>
    private bool m_Started = false;

    private void Awake()
    {
        m_Panel = GetComponent<UIPanel>();
        if (null != m_Panel)
        {
            // Both dismiss directions hide the renderers only when the transition ends, so the
            // panel stays drawn while it animates out.
            EZTransition dismissTransition = m_Panel.GetTransition(UIPanelManager.SHOW_MODE.DismissForward);
            if (dismissTransition != null)
                dismissTransition.AddTransitionEndDelegate(OnPanelDismissEnd);

            EZTransition dismissBackTransition = m_Panel.GetTransition(UIPanelManager.SHOW_MODE.DismissBack);
            if (dismissBackTransition != null)
                dismissBackTransition.AddTransitionEndDelegate(OnPanelDismissEnd);
        }

        // Disable animations - they get enabled on visibility.
        if (!m_PlayAnimationsAtSequenceStart)
        {
            return;
        }
        // The true argument also reaches inactive children, so their animations are stopped too.
        // CheckAnims plays them when the sequence starts.
        Animation[] anims = GetComponentsInChildren<Animation>(true);
        foreach (Animation anim in anims)
        {
            anim.playAutomatically = false;

            if (anim.isPlaying)
            {
                anim.Stop();
            }
        }
    }

    void onFullScreen()
    {
        onWelcomeDismiss();
        ReportFPS();
        GlobalSettings.SetFullScreenInGame(true);

        // Calling OnDestroy directly sends the death message now. It does not destroy the object.
        OnDestroy();
    }

    void onWindowed()
    {
        onWelcomeDismiss();
        ReportFPS();
        GlobalSettings.SetFullScreenInGame(false);

        OnDestroy();
    }

    void onStayWindowed()
    {
        onWelcomeDismiss();
        ReportFPS();

        OnDestroy();
    }

	void onWelcomeDismiss()
	{
		Messenger.BroadcastToAllListeners( "WelcomePanelDismissed" );
	}

    void onSkip()
    {
        // Messenger arguments go by ref, so each one is first held in a local.
        MonoBehaviour self = this;
        string msg = "onSkipConfirm";
        string args = string.Empty;
        string panel = "MessageBox_YesNo";
        string title = LocalizationManager.Translate("UImainmenuassets_ThisStageHasValuable");
        string buttons = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes"), LocalizationManager.Translate("UImainmenuassets_No"));
        Messenger<string,MonoBehaviour,string,string,string,string>.BroadcastToAllListeners("MessageBoxCustom", ref panel, ref self, ref msg, ref args, ref title, ref buttons);
    }

    void onSkipConfirm()
    {
        // The listener is added before the request goes out so the response can't be missed.
        // OnStageCompleteResponse removes it, so it fires only once.
        Messenger<QuavaVoAPIModels.StageCompleteResponse>.AddListener(gameObject, "StageCompleteResponse", OnStageCompleteResponse);
        TutorialPopup.SendAdventureComplete();
    }

    void OnStageCompleteResponse(ref QuavaVoAPIModels.StageCompleteResponse response)
    {
        Messenger<QuavaVoAPIModels.StageCompleteResponse>.RemoveListener(gameObject, "StageCompleteResponse", OnStageCompleteResponse);
        TutorialPopup.LoadMainMenu();
    }


    private void SelfDestruct()
    {
        Object.Destroy(gameObject);
    }

    private void ReportFPS()
    {
    }
    /// <summary>
    /// A pooled object is not destroyed, so the death message is sent from here as well.
    /// </summary>
    private void OnPoolDestroy()
    {
        OnDestroy();
    }

    // --------------------------------------------------
    // Begin MonoBehaviour Methods
    // --------------------------------------------------

    private void OnDestroy()
    {
        // The app is quitting (and app-quit triggered something here!); we're done with our listeners
        // so the game objects don't exist at this point - don't send anything.

        // Also broadcast this message only if the level is NOT loading; this object might have been destroyed
        // automatically because it does not persist between levels and we WANT to notify listeners that we are gone.
        if (!sm_ApplicationQuitting && !LoadLevelUtility.isLoadingLevel && (m_MessageToBroadcastOnDeath != null && m_MessageToBroadcastOnDeath.Length > 0))
        {
            Messenger.BroadcastToAllListeners(m_MessageToBroadcastOnDeath);
        }
    }

    // <summary>
    // This function is called when the object becomes enabled and active
    // </summary>
    private void OnEnable()
    {
        // Register for updates IFF we have already run start, otherwise those functions will do this stuff for us.
        if (m_Started)
        {
            RegisterListeners();
        }
    }

    private void RegisterListeners()
    {
        // Add all global every-time listeners
        Messenger<string>.AddListener(gameObject, "TutorialSequenceActivated", OnTutorialSequenceActivated);

        // Add all global every-time listeners
        Messenger<string>.AddListener(gameObject, "TutorialSequenceDeactivated", OnTutorialSequenceDeactivated);

        // Add all absolute every-time listeners
        Messenger.AddListener(gameObject, "ShowLoading", OnShowLoading);
    }

    // <summary>
    // This function is called when the behaviour becomes disabled or inactive.
    // </summary>
    private void OnDisable()
    {
        // Unregister for updates IFF we have already run start - otherwise we never registered!
        if (m_Started)
        {
            UnregisterListeners();
        }
    }

    private void UnregisterListeners()
    {
        // Remove all global every-time listeners
        Messenger<string>.RemoveListener(gameObject, "TutorialSequenceActivated", OnTutorialSequenceActivated);

        // Remove all global every-time listeners
        Messenger<string>.RemoveListener(gameObject, "TutorialSequenceDeactivated", OnTutorialSequenceDeactivated);

        // Remove all absolute every-time listeners
        Messenger.RemoveListener(gameObject, "ShowLoading", OnShowLoading);
    }

    // <summary>
    // OnTriggerEnter
    // </summary>
    private void OnTriggerEnter(Collider other)
    {
        // m_InTrigger stops repeat enter messages while a Player stays inside. Colliders that are
        // not a Player never set it.
        if (m_InTrigger || string.IsNullOrEmpty(m_TriggerEnterBroadcastMessage))
        {
            return;
        }

        Player player = other.gameObject.GetComponent<Player>();

        if (null != player)
        {
            m_InTrigger = true;
            BroadcastEnterTriggerMessage();
        }
    }

    // <summary>
    // OnTriggerExit
    // </summary>
    private void OnTriggerExit(Collider other)
    {
        if (!m_InTrigger)
        {
            return;
        }

        // Only a Player leaving clears the flag and sends the exit message.
        Player player = other.gameObject.GetComponent<Player>();

        if (null != player)
        {
            m_InTrigger = false;

            if (!string.IsNullOrEmpty(m_TriggerExitBroadcastMessage))
            {
                BroadcastExitTriggerMessage();
            }
        }
    }

    // <summary>
    // The Start function is called after awake, and before the first update.
    // </summary>
    private void Start()
    {
        // Kill ourselves if we are not in the tutorial - this is lame but most objects start out active
        // so this is the easiest way to disable them...
        if (!TutorialManager.IsTutorialActive())
        {
            if (m_KeepEnabledIfTutorialNotActive)
            {
                // Removes only this component. The GameObject stays active and keeps its current
                // state.
                DestroyImmediate(this); // having this component only entails marking down initial states and reacting to messages - there was no reason to deactivate it early
            }
            else
            {
                // Other components hear about the deactivation before it happens. The return below
                // skips m_Started, so OnDisable won't unregister anything.
                Messenger.Broadcast(gameObject, "PrepareForSilentDeath");
                gameObject.SetActive(false);
            }
            return;
        }

        m_Started = true;

        // Register for updates since we are active
        RegisterListeners();
        

        // Get all the currently active sequences so we can setup our initial state
        TutorialSequenceDeactivated(string.Empty);
        // The empty-ID deactivation above puts this object in its out-of-sequence state. Each
        // active sequence is then replayed on top. A null result means no manager answered, so
        // only that default state applies.
        HashSet<string> activeSequences = null;
        Messenger<HashSet<string>>.BroadcastToAllListeners("GetActiveTutorialSequences", ref activeSequences);
        if (null == activeSequences)
        {
            return;
        }
        foreach (string seq in activeSequences)
        {
            TutorialSequenceActivated(seq);
        }
    }

    // <summary>
    // Event handler for TutorialSequenceActivate messages.
    // </summary>
    private void OnTutorialSequenceActivated(ref string sequence)
    {
        TutorialSequenceActivated(sequence);
    }

    // <summary>
    // Event handler for TutorialSequenceActivate messages.
    // </summary>
    void TutorialSequenceActivated(string sequence)
    {
        bool showIntro = false;
		// On mobile, if the popup request broadcast returns true, visibility is left unchanged for
		// this activation.
		if (sequence == m_SequenceID && PlatformExtraInfo.IsMobile(true))
		{
			showIntro = Messenger.Broadcast(gameObject, MsgKeys.MobileObjectivePopupRequest);
		}

		if (!showIntro)
		{
        	UpdateVisibility(sequence, true);
		}

        UpdateInvulnerability(sequence, true);
        CheckAnims(sequence, true);

        if (sequence == m_SequenceID)
        {
			if (m_InTrigger && !string.IsNullOrEmpty(m_TriggerEnterBroadcastMessage))
			{
	            // A player already standing inside when the sequence starts gets the enter message
	            // again. Invoke defers it rather than sending it inside this handler.
	            Invoke("BroadcastEnterTriggerMessage", 0);
			}

			if (!string.IsNullOrEmpty(m_ChangeTagAtSequenceStart))
			{
				tag = m_ChangeTagAtSequenceStart;
			}

			// Unity's Destroy takes effect at the end of the frame, so the tag change and messages
			// above still apply.
			if (m_DestroyAtSequence)
			{
				Object.Destroy(gameObject);
			}
        }
    }

    void BroadcastEnterTriggerMessage()
    {
        if (!string.IsNullOrEmpty(m_TriggerEnterBroadcastMessage))
        {
            Messenger.BroadcastToAllListeners(m_TriggerEnterBroadcastMessage);
        }
    }

    void BroadcastExitTriggerMessage()
    {
        if (!string.IsNullOrEmpty(m_TriggerExitBroadcastMessage))
        {
            Messenger.BroadcastToAllListeners(m_TriggerExitBroadcastMessage);
        }
    }

    // <summary>
    // Event handler for TutorialSequenceDeactivate messages.
    // </summary>
    private void OnTutorialSequenceDeactivated(ref string sequence)
    {
        TutorialSequenceDeactivated(sequence);
    }

    // <summary>
    // Event handler for TutorialSequenceDeactivate messages.
    // </summary>
    void TutorialSequenceDeactivated(string sequence)
    {
        UpdateVisibility(sequence, false);
        UpdateInvulnerability(sequence, false);
        CheckAnims(sequence, false);

        if (sequence == m_SequenceID)
        {
			if (!string.IsNullOrEmpty(m_ChangeTagAtSequenceEnd))
			{
				tag = m_ChangeTagAtSequenceEnd;
			}
        }
    }
    /// <summary>
    /// Activation needs an exact ID match, but an empty ID counts as ending every sequence. Example
    /// with ID "A" and NOT_DURING_SEQUENCE: activating "A" hides; deactivating "A" or "" shows;
    /// activating "B" changes nothing.
    /// </summary>
    private void UpdateVisibility(string sequence, bool activating)
    {
        if (Visibility.ALWAYS != m_Visible)
        {
            if (activating && sequence == m_SequenceID)
            {
                SetVisible(Visibility.ONLY_DURING_SEQUENCE == m_Visible);
            }
            else if (!activating && (sequence == m_SequenceID || sequence == string.Empty))
            {
                SetVisible(Visibility.NOT_DURING_SEQUENCE == m_Visible);
            }
        }
    }

    private void SetVisible(bool visible)
    {
        // Turn off the right renderers
        if (null != m_Panel)
        {
            // m_IsVisible starts true, so the first hide of a panel goes through Dismiss.
            if (m_IsVisible != visible)
            {
                if (visible)
                {
                    // Renderers must come back before BringIn, because OnPanelDismissEnd turned
                    // them off.
                    SetAllRenderersVisible(true);
                    m_Panel.BringIn();
                }
                else
                {
                    m_Panel.Dismiss();
                }
            }
            else if (!visible)
            {
                // We tried to hide ourselves, but we had no background panel OR we have no transition duration.
                // Either way the panel dismiss won't get called, so we need to hide the widgets ourselves.
                SetAllRenderersVisible(false);
            }
        }
        else
        {
            SetAllRenderersVisible(visible);
        }

        if (m_VisibilityAffectsColliders)
        {
            // Colliders follow visibility so a hidden object can't be hit or triggered. Inactive
            // children are included.
            Collider[] cols = GetComponentsInChildren<Collider>(true);
            foreach (Collider col in cols)
            {
                if (null != col) col.enabled = visible;
            }
        }

        m_IsVisible = visible;
    }

    void SetAllRenderersVisible(bool visible)
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        foreach (Renderer renderer in renderers)
        {
            if (null != renderer) renderer.enabled = visible;
        }
    }

    public void OnPanelDismissEnd(EZTransition EZTFinished)
    {
        SetAllRenderersVisible(false);
    }

    private void UpdateInvulnerability(string sequence, bool activating)
    {
        if (Invulnerability.IGNORE == m_Invulnerable)
        {
            return;   
        }

        bool invulnerable = false;
        // ALWAYS ignores the sequence ID and sends true on every activation and deactivation.
        if (Invulnerability.ALWAYS == m_Invulnerable)
        {
            invulnerable = true;
        }
        else if (activating && sequence == m_SequenceID)
        {
            invulnerable = (Invulnerability.ONLY_DURING_SEQUENCE == m_Invulnerable);
        }
        else if (!activating && (sequence == m_SequenceID || sequence == string.Empty))
        {
            invulnerable = (Invulnerability.NOT_DURING_SEQUENCE == m_Invulnerable);
        }
        else
        {
            // An unrelated sequence sends nothing, so the last invulnerability state stays in
            // place.
            return;
        }

        EnergyPool.Type type = EnergyPool.Type.HEALTH;
        Messenger<EnergyPool.Type, bool>.Broadcast(gameObject, MsgKeys.SetInvulnerable, ref type, ref invulnerable, true); // We want Player to process this!
    }

    private void CheckAnims(string sequence, bool activating)
    {
        if (m_PlayAnimationsAtSequenceStart &&
            activating && sequence == m_SequenceID)
        {
            Animation[] anims = GetComponentsInChildren<Animation>(true);
            foreach (Animation anim in anims)
            {
                anim.Play();
            }
        }
    }

    // <summary>
    // Moves the level out of the way when we are loading.
    // </summary>
    private void OnShowLoading()
    {
        Vector3 newPos = transform.position;
        // Each ShowLoading adds 10 on z. Two messages move the object by 20.
        newPos.z += 10f;
        transform.position = newPos;
    }

    void OnApplicationQuit()
    {
        sm_ApplicationQuitting = true;
    }

}
