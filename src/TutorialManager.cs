/*
 * Keeps a static tutorial-active flag and tutorial type that all instances share, and tracks which
 * tutorial sequence IDs are active, announcing each change over Messenger. Awake can override the
 * flag from debug settings before OnEnable and Start read it. OnEnable registers listeners and
 * swaps in the tutorial volume scalar only when the tutorial is active, and Start then disables AI
 * spawning and alerts, enters tutorial mode and positions the camera. At match end it either waits
 * for user info to load and re-enters itself, or awards the achievement, queues a fanfare and
 * marks the tutorial option complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Registry of live instances: each adds itself in Awake and removes itself in OnDestroy.
    /// </summary>
    public static List<TutorialManager> sm_TutorialManagers = new List<TutorialManager>();

    public enum Type
    {
        NOT_SET,
        BASIC,
        ADVANCED,
		ADVENTURE,
    }

    /// <summary>
    /// These are static, so they are shared by every manager and can be read without an instance.
    /// </summary>
    private static bool m_TutorialActive = false;
    private static Type m_TutorialType = Type.NOT_SET;

    public float m_BasicEffectVolumeScalar = 0.25f;
    public bool m_DEBUGAlwaysLoadTutorial = false;
    public bool m_DEBUGNeverLoadTutorial = false;
	public bool m_DisableAISpawning = true;
    public bool m_DisableAlerts = true;
    public bool m_MarkBasicTutorialComplete = true;
    public Constants.Achievements m_TutorialCompletionAchievement;

    private HashSet<string> m_ActiveSequences = new HashSet<string>();
    private string[] m_DebugActiveSequences = new string[0];

    private float m_PreviousBasicEffectVolumeScalar = 1.0f;

    public static bool IsTutorialActive()
    {
        return m_TutorialActive;
    }

    public static Type TutorialType()
    {
        return m_TutorialType;
    }

    /// <summary>
    /// The warnings do not block the call: both values are stored as given, and the popup's max
    /// level is reset on every call.
    /// </summary>
    public static void SetTutorialActive(bool active, Type type = Type.NOT_SET)
    {
        if (active && type == Type.NOT_SET)
        {
            Debug.LogWarning("Setting Tutorial Active Without Specifying A Type");
        }
        else if (!active && type != Type.NOT_SET)
        {
            Debug.LogWarning("Setting Tutorial Inactive But Specifying A Type! (" + type + ")");
        }
        m_TutorialActive = active;
        m_TutorialType = type;
		
		// Reset the max level 
		TutorialPopup.sm_PlayerMaxLevel = 0;
    }

    public bool HasBeenCompleted()
    {
        return EndGamesAPIUtilities.GetHasOption((int)m_TutorialCompletionAchievement);
    }

    void Awake()
    {
        sm_TutorialManagers.Add(this);

        // If both debug flags are set, the always-load flag wins.
        if (m_DEBUGAlwaysLoadTutorial)
        {
            m_TutorialActive = true;
        }
        else if (m_DEBUGNeverLoadTutorial)
        {
            m_TutorialActive = false;
        }
    }

    void OnEnable()
    {
        if (!IsTutorialActive())
        {
            return;
        }

        Messenger<HashSet<string>>.AddListener(gameObject, "GetActiveTutorialSequences", OnGetActiveTutorialSequences);
        Messenger<GameObject, long>.AddListener(gameObject, "TutorialMatchEndAchievements", OnTutorialMatchEndAchievements);
        Messenger.AddListener(gameObject, "MarkTutorialComplete", OnMarkTutorialComplete);

        // The current scalar is saved here so that OnDisable can restore it.
        m_PreviousBasicEffectVolumeScalar = BasicEffect.m_BasicEffectVolumeScalar;
        BasicEffect.m_BasicEffectVolumeScalar = m_BasicEffectVolumeScalar;
    }

    void OnDisable()
    {
        if (!IsTutorialActive())
        {
            return;
        }

        Messenger<HashSet<string>>.RemoveListener(gameObject, "GetActiveTutorialSequences", OnGetActiveTutorialSequences);
        Messenger<GameObject, long>.RemoveListener(gameObject, "TutorialMatchEndAchievements", OnTutorialMatchEndAchievements);
        Messenger.RemoveListener(gameObject, "MarkTutorialComplete", OnMarkTutorialComplete);

        BasicEffect.m_BasicEffectVolumeScalar = m_PreviousBasicEffectVolumeScalar;
    }

    /// <summary>
    /// Unity runs OnDisable before OnDestroy, so listeners are removed and the scalar is restored
    /// while the flag is still true. The flag is cleared only after that.
    /// </summary>
    void OnDestroy()
    {
        SetTutorialActive(false);
        sm_TutorialManagers.Remove(this);
    }

    void Start()
    {
        if (!IsTutorialActive())
        {
            return;
        }

		if (m_DisableAISpawning)
		{
			bool enabled = false;
			string reason = string.Empty;
			Messenger<bool, string>.BroadcastToAllListeners("SetAISpawningEnabled", ref enabled, ref reason);
		}

        if (m_DisableAlerts)
        {
            // Runs as a coroutine because the alert listener may not be registered yet.
            StartCoroutine(DisableAlerts());
        }

        bool isTutorialMode = true;
        Messenger<bool>.BroadcastToAllListeners("SetTutorialMode", ref isTutorialMode);

        StartCoroutine(SetInitialCameraPosition());

        // Activate tutorial challenges if this is an adventure tutorial
        if(!string.IsNullOrEmpty(GlobalSettings.sAdventureMapName) && ChallengeManager.Instance != null)
        {
            ChallengeManager.Instance.ActivateChallenges(GlobalSettings.sAdventureAct,
                                                         GlobalSettings.sAdventureStage,
                                                         GlobalSettings.sAdventureChallenge,
                                                         GlobalSettings.sAdventureDifficulty);
        }
    }

    /// <summary>
    /// Waits for a main camera, then moves the camera by the spawn position that a listener writes
    /// into the ref for team 0. If no listener fills it in, the offset stays at zero.
    /// </summary>
    IEnumerator SetInitialCameraPosition()
    {
        while (Camera.main == null)
        {
            yield return null;
        }

        Vector3 location = Vector3.zero;
        int team = 0;
        Messenger<Vector3, int>.BroadcastToAllListeners("GetValidSpawnPosition", ref location, ref team);
        Camera.main.transform.position = Camera.main.transform.position + location;
    }

    IEnumerator DisableAlerts()
    {
        bool alertsEnabled = false;
        // Sends false every frame until a broadcast reports that it was delivered.
        while (!Messenger<bool>.BroadcastToAllListeners("EnableAlerts", ref alertsEnabled))
        {
            yield return null;
        }
    }

    public void ActivateSequence(string sequenceID)
    {
        // The HashSet ignores duplicates, but the activation is broadcast on every call.
        m_ActiveSequences.Add(sequenceID);
        UpdateDebugActiveSequences();
        Messenger<string>.BroadcastToAllListeners("TutorialSequenceActivated", ref sequenceID);
    }

    public void DeactivateSequence(string sequenceID)
    {
        // The debug array is rebuilt only when something was actually removed. The deactivation is
        // broadcast even when the ID was not active, and TutorialListener treats an empty ID as
        // matching its own sequence.
        if (m_ActiveSequences.Remove(sequenceID))
        {
            UpdateDebugActiveSequences();
        }
        Messenger<string>.BroadcastToAllListeners("TutorialSequenceDeactivated", ref sequenceID);
    }

    void UpdateDebugActiveSequences()
    {
        int i = 0;
        // A flat copy for inspection, in the set's enumeration order.
        m_DebugActiveSequences = new string[m_ActiveSequences.Count];
        foreach (string seq in m_ActiveSequences)
        {
            m_DebugActiveSequences[i++] = seq;
        }
    }

    void OnGetActiveTutorialSequences(ref HashSet<string> sequences)
    {
        // Hands back the live set, not a copy.
        sequences = m_ActiveSequences;
    }

    GameObject m_AchievementListener;
    void OnTutorialMatchEndAchievements(ref GameObject listener, ref long endAccountID)
    {
		// -999 is a sentinel meaning the account is not known yet: the listener is kept, and
		// OnUserLoggedIn calls back in with the real account ID.
		if (endAccountID == -999L)
		{
			m_AchievementListener = listener;

			Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnUserLoggedIn);
		}
		else
		{
            // When the achievement is left at its default value, nothing is awarded.
            if (m_TutorialCompletionAchievement != default(Constants.Achievements))
            {
                Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref m_TutorialCompletionAchievement);
            }

            // Only BASIC and ADVANCED queue a fanfare; ADVENTURE and NOT_SET do not.
            if (m_TutorialType == Type.BASIC)
            {
                string tutorialName = "grounds";
                FanfareManager.SetPendingFanfare(tutorialName);
            }
            else if (m_TutorialType == Type.ADVANCED)
            {
                string tutorialName = "battle";
                FanfareManager.SetPendingFanfare(tutorialName);
            }

            OnMarkTutorialComplete();
		}
    }

    void OnUserLoggedIn()
    {
        // The listener is removed first, so this handler runs once per registration.
        Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnUserLoggedIn);
        QuavaVoAPIModels.UserRecord user = null;
        Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref user);

        // Re-enters with the loaded account ID. Unless that ID is also -999, this takes the
        // awarding branch before the scene load.
        OnTutorialMatchEndAchievements(ref m_AchievementListener, ref user.EndAccountID);

        UserPressedExit.LoadScene(string.Empty);
    }

    void OnMarkTutorialComplete()
    {
        // Track that we have completed the basic tutorial; saves us work later
        int tutorial = 172;
        // The option is written and saved only when marking is enabled and the option is not
        // already held.
        if (m_MarkBasicTutorialComplete && !EndGamesAPIUtilities.GetHasOption(tutorial))
        {
            int game = 0;
            float amount = QuavaVoAPIModels.UserOption.s_ProgressCompleted;
            string data = null;
            Messenger<int, int, float, string>.BroadcastToAllListeners("DrameLor:SetOption", ref tutorial, ref game, ref amount, ref data);
            Messenger.BroadcastToAllListeners("DrameLor:SaveUserOptions");
        }
    }
}
