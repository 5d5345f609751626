using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using uLink;
using MonoBehaviour = UnityEngine.MonoBehaviour;
using UnityExtension;

/// <summary>
/// Handles a POI components interaction with the POIManager.
/// </summary>
public class POI : MonoBehaviour
{
    /// <summary>
    /// Global action to take place if the player dies while this POI is active.  Default is to activate ourselves.
    /// </summary>
    public bool m_ActivateForAllPlayersOnDeath = false;
    /// <summary>
    /// Whether we should snap to the new POI if we are the local player's team's current POI.
    /// </summary>
    public bool m_ActivateIfLocalPlayer = true;
    /// <summary>
    /// If true while m_ActivateForAllPlayersOnDeath is false, upon explosion, both the planet and ship will be POIs, and the ship instigator will become active.
    /// </summary>
    public bool m_ActivateInstigatorOnDeath = true;
    /// <summary>
    /// Whether or not we are the POI to be used for POI-specific secondary team behaviors
    /// (ex: auto-slowdown for the player with our fairyfire)
    /// </summary>
    public bool m_IsSecondaryTeamPOI = false;

    /// <summary>
    /// Time over which transitions from another POI to this one are smoothed.
    /// </summary>
    public float m_ActivationSmoothTime = 2.0f;

    /// <summary>
    /// Dampening applied to the player follower's transition to the new POI.
    /// </summary>
    public float m_Dampening = 0.0f;
    /// <summary>
    /// Whether this POI can be used with the NextTeamPOI functionality.
    /// </summary>
    public bool m_UseForTeamPOI = true;

    /// <summary>
    /// Whether this POI is currently the active POI.
    /// Is set to false by the POIManager when there are more than 1 active POIs.
    /// </summary>
    private bool m_IsActive = false;
    /// <summary>
    /// Part of the smoothing that allows transitions to occur over a period of time.
    /// </summary>
    private Timer m_ActivationSmoothTimer;
    /// <summary>
    /// Whether this POI can be made active.
    /// </summary>
    private bool m_Visible = true;

    public void Awake()
    {
        // Keeps the smoothing time positive, so an inspector value of zero or less never reaches
        // the timer. Any value below 0.0001 becomes 0.0001.
        m_ActivationSmoothTime = Mathf.Max(m_ActivationSmoothTime, 0.0001f);

        m_ActivationSmoothTimer = new Timer(m_ActivationSmoothTime, true);
    }

    public IEnumerator Start()
    {
        // Waiting one frame lets every other Start in the scene run before the local-player
        // question is asked.
        yield return null;

        // Servers and cell servers never auto-activate; only clients snap to their local player's
        // POI.
        if (!uLink.Network.isServerOrCellServer)
        {
            if (m_ActivateIfLocalPlayer)
            {
                bool IsLocalPlayer = false;
                // IsLocalPlayer stays false if nothing on this object answers, and activation is
                // then skipped.
                Messenger<bool>.Broadcast(gameObject, "GetIsLocalPlayer", ref IsLocalPlayer);

                if (IsLocalPlayer && null != POIManager.GetPOIManagerGameObject())
                {
                    GameObject Self = this.gameObject;
                    bool UseSmoothing = false;
                    Messenger<GameObject, bool>.Broadcast(POIManager.GetPOIManagerGameObject(), "POIManagerActivatePOI", ref Self, ref UseSmoothing);
                }
            }
        }
    }

    public void OnEnable()
    {
        Messenger<bool>.AddListener(gameObject, "ActivatePOI", OnActivatePOI);
        Messenger.AddListener(gameObject, "DeactivatePOI", OnDeactivatePOI);
        Messenger<bool>.AddListener(gameObject, "GetIsPOIActive", OnGetIsPOIActive);
        Messenger<bool>.AddListener(gameObject, "GetIsPOIVisible", OnGetIsPOIVisible);
        Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(gameObject, MsgKeys.EnergyPoolDepleted, OnEnergyPoolDepleted);
        Messenger<GameObject>.AddListener(gameObject, "KillGameOverTriggered", OnKillGameOverTriggered);
        Messenger<bool>.AddListener(gameObject, "VisibilityChanged", OnVisibilityChanged);
        Messenger<int, ArrayList>.AddListener(gameObject, "GetTeamPOI", OnGetTeamPOI);
        Messenger<GameObject >.AddListener(gameObject, "GetActivePOI", OnGetActivePOI);
    }

    public void OnDisable()
    {
        Messenger<bool>.RemoveListener(gameObject, "ActivatePOI", OnActivatePOI);
        Messenger.RemoveListener(gameObject, "DeactivatePOI", OnDeactivatePOI);
        Messenger<bool>.RemoveListener(gameObject, "GetIsPOIActive", OnGetIsPOIActive);
        Messenger<bool>.RemoveListener(gameObject, "GetIsPOIVisible", OnGetIsPOIVisible);
        Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(gameObject, MsgKeys.EnergyPoolDepleted, OnEnergyPoolDepleted);
        Messenger<GameObject>.RemoveListener(gameObject, "KillGameOverTriggered", OnKillGameOverTriggered);
        Messenger<bool>.RemoveListener(gameObject, "VisibilityChanged", OnVisibilityChanged);
        Messenger<int, ArrayList>.RemoveListener(gameObject, "GetTeamPOI", OnGetTeamPOI);
        Messenger<GameObject>.RemoveListener(gameObject, "GetActivePOI", OnGetActivePOI);
    }

    public void OnDestroy()
    {
        if (m_IsActive)
        {
            bool b = true;
            // Only an active POI sends this when destroyed; inactive ones send nothing.
            Messenger<bool>.BroadcastToAllListeners(MsgKeys.UsePOIFollowerAudio, ref b);
        }
    }

    public void SendUpdate(float dampening)
    {
        // The smoothing timer advances only when SendUpdate runs, which is every LateUpdate while
        // active and once on activation.
        m_ActivationSmoothTimer.Update(Time.deltaTime);

        float x = transform.position.x;
        float y = transform.position.y;
        // The follower uses this as its SmoothDamp time, so the easing tightens as the remaining
        // time shrinks.
        float remaining = m_ActivationSmoothTimer.GetRemaining();

        Messenger<float, float, float, float>.BroadcastToAllListeners("POIPositionNotification", ref x, ref y, ref remaining, ref dampening);
    }

    public void LateUpdate()
    {
        // LateUpdate runs after every Update, so the broadcast position is this frame's final one.
        if (m_IsActive) SendUpdate(m_Dampening);
    }
    
    /// <summary>
    /// Activates this POI for all players.
    /// </summary>
    /// <param name="UseSmoothing">Whether the POI should move to the POI instantly or over a period of time.</param>
    private void OnActivatePOI(ref bool UseSmoothing)
    {
        Activate(UseSmoothing);
    }

    /// <summary>
    /// Deactivates this POI for all players.
    /// </summary>
    private void OnDeactivatePOI()
    {
        Deactivate();
    }

    /// <summary>
    /// Returns whether this POI is currently active.
    /// </summary>
    private void OnGetIsPOIActive(ref bool IsActive)
    {
        IsActive = m_IsActive;
    }

    /// <summary>
    /// Returns whether this POI is currently visible.
    /// </summary>
    private void OnGetIsPOIVisible(ref bool IsVisible)
    {
        IsVisible = m_Visible;
    }

    /// <summary>
    /// Handler for when an EnergyPool has been depleted and game should now end.
    /// EnergyPoolDepleted
    /// </summary>
    /// <param name="DepletedGameObject">The object that was depleted.</param>
    /// <param name="Instigator">The GameObject (if any) that instigated the point being depleted. This value may be null.</param>
    /// <param name="InstigatorPlayerNode">The PlayerNode (if any) that instigated the point being depleted. This value may be null.</param>
    private void OnEnergyPoolDepleted(ref GameObject DepletedGameObject, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Projectile)
    {
        // Only the depletion of this object is handled; other depleted objects are ignored.
        if (DepletedGameObject.GetInstanceID() != gameObject.GetInstanceID())  return;
   
        if (m_ActivateForAllPlayersOnDeath)
        {
            // A null source makes the activation apply to every player, with no smoothing.
            ConditionalActivatePOI(null, gameObject, false);
        }
        else if (m_ActivateInstigatorOnDeath)
        {
            GameObject GO = Instigator;
            // An instigator without a uLink NetworkView is replaced by the instigating player's
            // ship, but only when that whole chain is non-null. If nothing usable remains, no POI
            // is activated.
            if (null == Instigator || null == Instigator.GetComponent<uLink.NetworkView>())
            {
                if (null != InstigatorPlayerNode && null != InstigatorPlayerNode.m_SpawnedObject &&
                    null != InstigatorPlayerNode.m_SpawnedObject.m_ShipInstance)
                {
                    GO = InstigatorPlayerNode.m_SpawnedObject.m_ShipInstance.gameObject;
                }
            }
            if (null != GO)
            {
                // Unlike the all-players case, this passes this POI as the source and asks for
                // smoothing.
                ConditionalActivatePOI(gameObject, GO, true);
            }
        }
    }

    /// <summary>
    /// Event sent by StrongholdNodeLogic (and maybe others) to signal that the
    /// match needs to end and this POI should definitely win.
    /// </summary>
    private void OnKillGameOverTriggered(ref GameObject killTrigger)
    {
        // Acts only when the trigger is this object and the POI is set to activate for everyone.
        if ((killTrigger == gameObject) && m_ActivateForAllPlayersOnDeath)
        {
            ConditionalActivatePOI(null, gameObject, false);
        }
    }

    private void ConditionalActivatePOI(GameObject FromObject, GameObject ToObject, bool UseSmoothing)
    {
        if (null != POIManager.GetPOIManagerGameObject())
        {
            Messenger<GameObject, GameObject, bool>.Broadcast(POIManager.GetPOIManagerGameObject(), "POIManagerConditionalActivatePOI", ref FromObject, ref ToObject, ref UseSmoothing, false);
        }
    }

    /// <summary>
    /// Event handler for when the visibility of a POI is changed
    /// </summary>
    /// <param name="visible"></param>
    private void OnVisibilityChanged(ref bool visible)
    {
        m_Visible = visible;

        if (!visible)
        {
            // Hiding the active POI asks for the next team POI. m_IsActive is not cleared here.
            if (m_IsActive)
            {
                Messenger.BroadcastToAllListeners(MsgKeys.RequestMoveNextTeamPOI);
            }
        }
    }

    /// <summary>
    /// Activates this POI as a currently active POI.
    /// </summary>
    private void Activate(bool UseSmoothing)
    {
        // Requests are ignored while this POI is already active or hidden, so a repeated
        // activation does not restart the smoothing.
        if (!(m_IsActive) && m_Visible)
        {
            m_IsActive = true;

            if (UseSmoothing)
            {
                // Only smoothed activations reset the timer; otherwise its current remaining time
                // is kept.
                m_ActivationSmoothTimer.Reset();
            }

            // The position is sent at once with zero dampening, so the follower gets it this frame
            // without waiting for LateUpdate.
            SendUpdate(0);
        }
    }

    /// <summary>
    /// Deactivates this POI and allows other POIs to be activated.
    /// </summary>
    private void Deactivate()
    {
        if (m_IsActive)
        {
            m_IsActive = false;
        }
    }

    /// <summary>
    /// Event handler for getting a list of POIs owned by a team.
    /// if this POI is owned by that team, add it to the POIList.
    /// </summary>
    /// <param name="Team">The team POI list is to be retrieved for.</param>
    /// <param name="POIList">The list to be appended.</param>
    private void OnGetTeamPOI(ref int Team, ref ArrayList POIList)
    {
        if (m_UseForTeamPOI)
        {
            // The value stays -2 if no GetTeam listener answers, so such a POI only matches a
            // request for team -2.
            int pointTeam = -2;
            Messenger<int>.Broadcast(gameObject, "GetTeam", ref pointTeam, true);

            if (Team == pointTeam)
            {
                POIList.Add(this);
            }
        }
    }

    private void OnGetActivePOI(ref GameObject ActivePOIObject)
    {
        if(m_IsActive)
        {
            // The argument is left untouched when this POI is inactive, so the caller's starting
            // value survives if no POI is active.
            ActivePOIObject = gameObject;
        }
    }
}
