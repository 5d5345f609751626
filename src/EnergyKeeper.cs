/*
 * Client-side HUD component that shows one energy type of a watched object on a number gauge, a
 * progress bar, or both. A player HUD with no target listens for local-player energy messages.
 * Otherwise MonitorObject subscribes to the target's EnergyAltered and invulnerability messages
 * and queries current and max energy to seed the display. Every energy change flows into
 * UpdateDisplay, which sets the widgets. Together with UpdateInvulnerability, it decides through
 * UpdateHideStatus whether the widgets are hidden. A drop in energy plays the animation, throttled
 * by a timer that Update advances each frame.
 */
using UnityEngine;

public class EnergyKeeper : MonoBehaviour
{    
    public UIGaugeNumber    m_UIGaugeNumber         = null;        
    public UIProgressBar    m_UIProgressBar         = null;
    public GameObject       m_ObjectToMonitor       = null;
    public bool             m_IsPlayerHUD           = false;
    
   
    public bool             m_MonitorParentObject   = false;        
    public EnergyPool.Type  m_EnergyTypeToMonitor   = EnergyPool.Type.HEALTH;
    public bool             m_HideUntilDamaged      = false;
    public bool             m_HideWhenInvulnerable  = true;
    public float            m_AnimationSpazTimer    = 0.3f;
        
    protected Timer         m_SpazTimer         = null;
    protected Animation     m_Animation         = null;
    protected bool          m_Enabled           = false; 
    protected bool          m_MonitoringObject  = false;
    protected bool          m_Damaged           = false;
    protected bool          m_Invulnerable      = false;
    protected FollowShip    m_FollowShipComponent = null;
        
    protected float         m_CurrentEnergy     = 0f;
    protected float         m_MaxEnergy         = 0f;
        
    public void Awake()
    {
        // Unity defers Destroy to the end of the frame, so the rest of Awake still runs on
        // servers.
        if(uLink.Network.isServerOrCellServer)
            Destroy(gameObject);
    
        m_FollowShipComponent = GetComponent<FollowShip>();
        m_Animation = GetComponent<Animation>();
        m_SpazTimer = new Timer(m_AnimationSpazTimer, true);
    }
        
    public virtual void Start()
    {
        // Start runs after OnEnable, so m_Enabled is already true here and MonitorObject
        // subscribes to the parent right away.
        if(m_MonitorParentObject && null == m_ObjectToMonitor)
        {
            MonitorObject(transform.parent.gameObject);
            if (null == m_ObjectToMonitor.GetComponent<EnergyPool>())
            {
               Debug.LogWarning("Couldn't find energy pool to monitor.");
            }
        }
    }
        
    public virtual void OnEnable()
    {
        // m_Enabled guards against adding the same listeners twice.
        if(m_Enabled == false)
        {
            m_Enabled = true;

            if(m_IsPlayerHUD && null == m_ObjectToMonitor)
            {
                Messenger<EnergyPool.Type, float, float>.AddListener(gameObject, "LocalPlayerEnergyAltered",OnEnergyAltered);
            }        
            else if(null != m_ObjectToMonitor)
            {
                // A target assigned while disabled was only stored by MonitorObject, so this is
                // where its listeners are actually added.
                MonitorObject(m_ObjectToMonitor);
            }

            Messenger<int>.AddListener(gameObject, "SetLocalTeam", OnSetLocalTeam);   
            Messenger<GameObject, PlayerNode, float>.AddListener(gameObject, "PlayerDied", OnPlayerDied);
            Messenger<PlayerNode>.AddListener(gameObject, "PlayerDisconnected", OnPlayerDisconnectedMessage);
        }
    }
        
    public virtual void OnDisable()
    {    
        if(m_Enabled)
        {
            // false keeps m_ObjectToMonitor, so enabling again resubscribes to the same object.
            UnMonitorObject(false);
            if(m_IsPlayerHUD)
            {
                Messenger<EnergyPool.Type, float, float>.RemoveListener(gameObject, "LocalPlayerEnergyAltered",OnEnergyAltered);
            }          

            Messenger<int>.RemoveListener(gameObject, "SetLocalTeam", OnSetLocalTeam); 
            Messenger<GameObject, PlayerNode, float>.RemoveListener(gameObject, "PlayerDied", OnPlayerDied);
            Messenger<PlayerNode>.RemoveListener(gameObject, "PlayerDisconnected" , OnPlayerDisconnectedMessage);			
            m_Enabled = false;
        }        
    }
        
    //Monitors a specific objects energy pool. 
    public void MonitorObject(GameObject NewObjectToMonitor)
    {
        // While disabled, the target is only remembered. Clearing m_MonitoringObject stops
        // UnMonitorObject from removing listeners that were never added.
        if(m_Enabled == false)
        {
            m_ObjectToMonitor = NewObjectToMonitor;
            m_MonitoringObject = false;
        }
        else
        {        
            // Drops the previous target's listeners and clears it, so passing null leaves nothing
            // monitored.
            UnMonitorObject(true);
            
            //Listen to this energy component
            if(null != NewObjectToMonitor)
            {
                m_ObjectToMonitor = NewObjectToMonitor;
                Messenger<EnergyPool.Type, float, float>.AddListener(m_ObjectToMonitor, "EnergyAltered",OnEnergyAltered);
                EnergyPool.Type msg = EnergyPool.Type.HEALTH;
                Messenger<EnergyPool.Type, bool>.AddListener(m_ObjectToMonitor, MsgKeys.SetInvulnerable, OnSetInvulnerable);
                bool invulnerable = false;
                // The invulnerability query always asks about HEALTH, whatever
                // m_EnergyTypeToMonitor is.
                Messenger<EnergyPool.Type, bool>.Broadcast(m_ObjectToMonitor, MsgKeys.GetInvulnerable, ref msg, ref invulnerable, false);
			
                UpdateInvulnerability(invulnerable);
                int localTeam = -1;
                Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref localTeam);
                UpdateTeamColors(localTeam);                

                //Query the current energy
                m_CurrentEnergy = 0f;
                m_MaxEnergy = 0f;
                Messenger<EnergyPool.Type, float>.Broadcast(m_ObjectToMonitor, "GetCurrentEnergy", ref m_EnergyTypeToMonitor ,ref m_CurrentEnergy, true);
                Messenger<EnergyPool.Type, float>.Broadcast(m_ObjectToMonitor, "GetMaxEnergy", ref m_EnergyTypeToMonitor ,ref m_MaxEnergy, true);
                UpdateDisplay();
                // Set only after every listener is added, since UnMonitorObject removes listeners
                // only when this flag is true.
                m_MonitoringObject = true;
            }
        }
    }
        
    public void UnMonitorObject(bool nullifyObject)
    {        
        // Listeners are removed only when they were added. The flag is cleared either way.
        if(null != m_ObjectToMonitor && m_MonitoringObject == true)
        {
            Messenger<EnergyPool.Type, float, float>.RemoveListener(m_ObjectToMonitor, "EnergyAltered",OnEnergyAltered);            
            Messenger<EnergyPool.Type, bool>.RemoveListener(m_ObjectToMonitor, MsgKeys.SetInvulnerable, OnSetInvulnerable);
            if(nullifyObject)
            {
                m_ObjectToMonitor = null;
            }
        }
        m_MonitoringObject = false;
    }
        
    //Event listeners
    private void OnEnergyAltered(ref EnergyPool.Type EnergyType, ref float CurrentEnergy, ref float MaxEnergy)
    {
        // Events for other energy types are ignored.
        if(EnergyType == m_EnergyTypeToMonitor)
        {
            // The animation plays only when energy decreases and the timer is not running.
            // SetRemaining then opens a window of m_AnimationSpazTimer seconds (0.3 by default)
            // during which further hits do not restart it.
            if(m_CurrentEnergy > CurrentEnergy && null != m_Animation && !m_SpazTimer.GetIsRunning(false))
            {
                //Start the spasing timer
                m_Animation.Play();
                m_SpazTimer.SetRemaining(m_AnimationSpazTimer);   
            }
            m_CurrentEnergy = CurrentEnergy;
            m_MaxEnergy = MaxEnergy;
            UpdateDisplay();
        }
    }
        
    private void UpdateDisplay()
    {
        if(null != m_UIGaugeNumber)
        {
            m_UIGaugeNumber.SetValue(m_CurrentEnergy, 0);
        }
        if(null != m_UIProgressBar)
        {
            // Fraction for the bar: 30 of 120 gives 0.25. A max of zero shows 0 instead of
            // dividing by zero.
            m_UIProgressBar.Value = (m_MaxEnergy > 0.0f) ? m_CurrentEnergy/m_MaxEnergy : 0.0f;
        }
        
        if(m_HideUntilDamaged)
        {
            // Any difference from max counts as damaged, so refilling to full hides the widgets
            // again.
            m_Damaged = (m_CurrentEnergy != m_MaxEnergy);
            UpdateHideStatus();
        }
    }
    
    private void OnSetInvulnerable(ref EnergyPool.Type energyType, ref bool Invulnerable)
    {
        UpdateInvulnerability(Invulnerable);
    }
    
    private void OnPlayerDied(ref GameObject DeadPlayer, ref PlayerNode DeadPlayerNode, ref float RespawnTime)
    {
        if(DeadPlayer == m_ObjectToMonitor)
        {
            // Only current energy is zeroed; max is kept, so the bar shows empty rather than
            // falling back to the zero-max case.
            m_CurrentEnergy = 0f;
            UpdateDisplay();
        }
    }

    private void OnPlayerDisconnectedMessage(ref PlayerNode DisconnectedPlayer)
    {
        // Each link of the chain is null-checked. The match succeeds only when the disconnected
        // player's ship is the monitored object.
        if(DisconnectedPlayer.m_SpawnedObject != null && null != DisconnectedPlayer.m_SpawnedObject.m_ShipInstance && DisconnectedPlayer.m_SpawnedObject.m_ShipInstance.gameObject == m_ObjectToMonitor)
        {
            m_CurrentEnergy = 0f;
            UpdateDisplay();
        }
    }
    
    private void UpdateInvulnerability(bool Invulnerable)
    {
        // Acting only on a change avoids redundant hide work on repeated notifications.
        if(m_Invulnerable != Invulnerable)
        {
            m_Invulnerable = Invulnerable;
            if(m_HideWhenInvulnerable)
            {
                UpdateHideStatus();
            }            
        }
    }
    
    private void UpdateHideStatus() 
    {
        // Either condition hides the widgets. An invulnerable target with m_HideWhenInvulnerable
        // set stays hidden even when damaged.
        bool hide = (m_HideWhenInvulnerable && m_Invulnerable) || (m_HideUntilDamaged && !m_Damaged);
        Hide(hide);
    }

    private void Hide(bool hide)
    {
        // A FollowShip component takes over hiding. Otherwise each widget is toggled directly.
        if(null != m_FollowShipComponent)
        {
            m_FollowShipComponent.SetHiddenByKeeper(hide);
        }
        else
        {
            if(null != m_UIGaugeNumber)
            {
                Utilities.HideParentAndChildrenButtonsSpritesAndText(m_UIGaugeNumber.gameObject, hide);
                // Passing true includes renderers on inactive children, so they are switched too
                // and show correctly when activated later.
                Renderer[] rendererList = m_UIGaugeNumber.GetComponentsInChildren<Renderer>(true); 
                foreach(Renderer renderer in rendererList)
                {
                    renderer.enabled = !hide;
                }                
            }
            
            if(null != m_UIProgressBar)
            {
                Utilities.HideParentAndChildrenButtonsSpritesAndText(m_UIProgressBar.gameObject, hide);
                Renderer[] rendererList = m_UIProgressBar.GetComponentsInChildren<Renderer>(true); 
                foreach(Renderer renderer in rendererList)
                {
                    renderer.enabled = !hide;
                }                
            }
        }
    }

    private void OnSetLocalTeam(ref int LocalTeam)
    {
        UpdateTeamColors(LocalTeam);
    }
    
    private void UpdateTeamColors(int LocalTeam)
    {
    }
     
    private void Update()
    {
        if(null != m_SpazTimer)
        {
            // Advances the animation throttle window by frame time.
            m_SpazTimer.Update(Time.deltaTime);
        }
    }  
}
