/*
 * Spawns and runs a combined audio, particle, lightning, camera-shake and animation effect for a
 * source object. PlayEffect culls by distance from the main camera, gets an instance from the pool
 * or by instantiation through GetEffect, and then calls Play, which restarts every part and can
 * parent the effect to the source. Awake must run first: it gathers the child components that
 * every later step loops over and silences the parts that would otherwise start by themselves.
 * Each frame, Update reapplies facing, stops the effect when its source or target is destroyed,
 * and after the first frame calls DestroyIfDone, which returns the object to the pool or destroys
 * it once GetIsPlaying reports nothing active. Static state shared by all instances holds the UI
 * layer ids, the clip tag counter, the quitting flag and a volume scalar.
 */
using UnityEngine;
using System;

public class BasicEffect : MonoBehaviour
{
    /// <summary>
    /// Controls how UpdateVisual overrides world rotation: FULL leaves it alone, ONLY_Z keeps only
    /// the attached parent's z euler angle, and NONE forces the identity rotation.
    /// </summary>
    public enum Facing
    {
        FULL,
        ONLY_Z,
        NONE
    };

    /// <summary>
    /// Blended clips are put on this layer, so they are not counted by GetAnimationPlayingCount(0)
    /// in StopAnimation.
    /// </summary>
    public const int cFXAnimLayer = 99;
    public bool m_Attach;
    public bool m_LoopParticles;
    public AnimationClip m_AnimationToPlayOnObject;
    public bool m_AnimationHighPriority;
    public BasicEffect m_ChainEffect;
    /// <summary>
    /// Seconds of real time (realtimeSinceStartup, so time scale has no effect) after which
    /// DestroyIfDone forces a stop; zero or less means no limit.
    /// </summary>
    public float m_LifeTime;
    public float m_BlendTime = 0.1f;
    /// <summary>
    /// When true, GetEffect and PreCacheBasicEffect skip the pool, and Destroy uses Object.Destroy
    /// instead of returning the object to the pool.
    /// </summary>
    public bool m_DontCache = false;
    public bool m_BlendAnimation = false;
    public bool m_DoNotCull = false;
    /// <summary>
    /// Keeps GetIsPlaying true until Stop runs, even after every component has finished.
    /// </summary>
    public bool m_RunUntilStopped = false;
	public bool m_IsBreath = false;
	public int m_BreathID = 0;
    /// <summary>
    /// Returned to "GetTeam" queries; PlayEffect overwrites it unless its TeamOverride is -2.
    /// </summary>
    public int m_TeamID = -1;

    public Facing m_AttachedRotationInherit = Facing.FULL;

    protected CameraShakeEffect m_CameraShakeEffect;
    protected ParticleEmitter[] m_ParticleEmitters;
    /// <summary>
    /// Only filled when no ParticleEmitter exists in the children; otherwise it stays null, which
    /// is why the loops over it check for null first.
    /// </summary>
    protected ParticleSystem[] m_ParticleSystems;
    protected ParticleAnimator[] m_ParticleAnimators;
	protected AudioEmitter[] m_AudioEmitters;
	protected BasicEffectPriority[] m_BasicEffectPriorities;
    protected GameObject m_SourceGameObject;
    private Renderer m_SourceRenderer;
    protected GameObject m_TargetGameObject;
    protected Transform m_AttachedParent;
    protected bool m_EffectBelongsToLocalPlayer;

    private Animation m_AnimationComponent;
    /// <summary>
    /// Unique name under which the clip is added to the source's Animation, so several effects can
    /// add the same clip to one object without their states colliding.
    /// </summary>
    private string m_AnimationClipTag;
    /// <summary>
    /// A destroyed Unity object compares equal to null, so these flags let
    /// UpdateRegardingGameObjects tell a destroyed source or target from one that was never given.
    /// </summary>
    private bool m_SourceGameObjectExists;
    private bool m_TargetGameObjectExists;
    private string m_AnimationDefault = "idle";

    /// <summary>
    /// -1 means the layer has not been looked up yet; see UpdateUILayer.
    /// </summary>
    private static int sUILayer = -1;
    private static int sUI2Layer = -1;
    private BasicEffect m_ChainEffectInstance;

    /// <summary>
    /// Reset to zero by Play; Update skips DestroyIfDone while it is zero, so components get one
    /// frame to start before GetIsPlaying is asked.
    /// </summary>
    private float m_TimeSincePlay = 0.0f;
    private Lightning m_LightningComponent;
    private Transform m_DefaultLightningTarget;
    private LineRenderer m_LineRendererComponent;
    /// <summary>
    /// Set on application quit so that PlayEffect and Play do nothing during shutdown.
    /// </summary>
    private static bool m_IsApplicationQuitting = false;
    /// <summary>
    /// Shared counter for clip tags: tags come out as "BEAnim0", then "BEAnim1", and so on.
    /// </summary>
    private static int s_AnimClipSeed = 0;

    /// <summary>
    /// Applied to every AudioEmitter in PlayAudio before it plays.
    /// </summary>
    public static float m_BasicEffectVolumeScalar = 1.0f;

    /// <summary>
    /// Absolute realtimeSinceStartup deadline, with 0 meaning none; for example, a lifetime of 2
    /// and a Play at 10.5 gives 12.5.
    /// </summary>
    private float m_DieAt = 0.0f;

	private bool m_IsStopped = false;

    /// <summary>
    /// The prefab this instance was spawned from.
    /// </summary>
    protected BasicEffect m_ParentFX = null;

    //------------------------------------------------------------------
    public static BasicEffect GetEffect(BasicEffect Prefab, Vector3 Position, Quaternion Rotation)
    {
        BasicEffect lTempInstance = null;

        // The pool is tried first unless caching is disabled; a fresh clip tag keeps this spawn's
        // clip name apart from the one a previous use of the same pooled object registered.
        if (!Prefab.m_DontCache)
        {
            lTempInstance = GameObjectPoolManager.Instantiate(Prefab.gameObject, Position, Rotation).GetComponent<BasicEffect>();

            if (null != lTempInstance)
            {
                lTempInstance.GenerateClipTag();
                lTempInstance.m_ParentFX = Prefab;
            }
        }

        // Falls back to a plain instantiation when caching is disabled or the pooled object had no
        // BasicEffect.
        if (null == lTempInstance)
        {
            lTempInstance = UnityEngine.Object.Instantiate(Prefab, Position, Rotation) as BasicEffect;
            lTempInstance.m_ParentFX = Prefab;
        }

        return lTempInstance;
    }

    //------------------------------------------------------------------
    public static void PreCacheBasicEffect(BasicEffect Prefab, int numToCache=1)
    {
        // Prefabs that are null or never go through the pool are not preallocated.
        if (null == Prefab
            || Prefab.m_DontCache)
        {
            return;
        }

        GameObjectPoolManager.Preallocate(Prefab.gameObject, numToCache, false);
    }

    private void GenerateClipTag()
    {
        m_AnimationClipTag = "BEAnim" + s_AnimClipSeed;
        s_AnimClipSeed++;
    }

    //------------------------------------------------------------------
    virtual public void Awake()
    {
        if (m_LifeTime > 0.0f)
        {
            // Play sets the deadline again, so the lifetime counts from the latest play.
            m_DieAt = Time.realtimeSinceStartup + m_LifeTime;
        }

        UpdateUILayer();

        m_CameraShakeEffect = GetComponent<CameraShakeEffect>();

        // Legacy emitters take precedence: particle systems are only collected when there are
        // none.
        m_ParticleEmitters = GetComponentsInChildren<ParticleEmitter>();
        if (m_ParticleEmitters.Length == 0)
        {
            m_ParticleSystems = GetComponentsInChildren<ParticleSystem>();
        }

        m_ParticleAnimators = GetComponentsInChildren<ParticleAnimator>();
        // Turning autodestruct off keeps animators and trails from destroying the GameObject
        // themselves, so DestroyIfDone and the pool decide its end.
        foreach (ParticleAnimator pemit in m_ParticleAnimators)
        {
            pemit.autodestruct = false;
        }

        TrailRenderer[] trails = GetComponentsInChildren<TrailRenderer>();
        foreach (TrailRenderer trail in trails)
        {
            trail.autodestruct = false;
        }

        m_AudioEmitters = GetComponentsInChildren<AudioEmitter>();

        foreach (AudioEmitter aem in m_AudioEmitters)
        {
            // Audio must only start through PlayAudio, not when the object is enabled.
            aem.m_PlayAtStart = false;
        }

        m_LightningComponent = GetComponentInChildren<Lightning>();
        if (null != m_LightningComponent)
        {
            // Remembered so that SetTargets can restore it when the effect is played without a
            // target.
            m_DefaultLightningTarget = m_LightningComponent.targetTransform;
        }
        m_LineRendererComponent = GetComponentInChildren<LineRenderer>();

        m_BasicEffectPriorities = GetComponentsInChildren<BasicEffectPriority>();

        GenerateClipTag();

        // Turns off legacy emission and stops particle systems, so nothing is visible until Play.
        StopParticles(false);
    }

    //------------------------------------------------------------------
    public static void UpdateUILayer()
    {
        // NameToLayer returns -1 for a missing layer, so in that case the lookup repeats on every
        // call.
        if (sUILayer == -1)
        {
            sUILayer = LayerMask.NameToLayer("UI");
        }

        if (sUI2Layer == -1)
        {
            sUI2Layer = LayerMask.NameToLayer("UI2");
        }
    }

    //------------------------------------------------------------------
    virtual public void OnEnable()
    {
        // Listeners live only while the object is enabled, so pooled, inactive instances ignore
        // scene loads and team queries.
        Messenger<string>.AddListener(this.gameObject, "PreSceneLoad", OnScenePreLoad);
        Messenger<int>.AddListener(this.gameObject, "GetTeam", OnGetTeam);
    }

    //------------------------------------------------------------------
    virtual public void OnDisable()
    {
        Messenger<string>.RemoveListener(this.gameObject, "PreSceneLoad", OnScenePreLoad);
        Messenger<int>.RemoveListener(this.gameObject, "GetTeam", OnGetTeam);
    }

    //------------------------------------------------------------------
    public void OnApplicationQuit()
    {
        m_IsApplicationQuitting = true;
    }

    //------------------------------------------------------------------
    public static BasicEffect PlayEffect(  GameObject SourceGameObject,
                                    BasicEffect Effect,
                                    GameObject TargetGameObject = null, // if NULL will use translation of SourceGameObject
                                    bool UseTargetGameObjectPosition = false,  // if true, will use translation of TargetGameObject to place BasicEffect
                                    int TeamOverride = -2,   // if -2 will use entity's team, otherwise set to given value
                                    bool LocalPlayer = false,     // If the effect is for the local player
                                    Vector3? positionOverride = default(Vector3?),
                                    Quaternion? rotationOverride = default(Quaternion?) )
    {
        BasicEffect lNewEffect = null;

        // Nothing is spawned without an effect and a source, during shutdown or while a level is
        // loading; the result is then null.
        if (null != Effect &&
            null != SourceGameObject &&
            !m_IsApplicationQuitting &&
            !LoadLevelUtility.isLoadingLevel)
        {
            Transform lSourceTransform = SourceGameObject.transform;

            // The overrides, when given, replace the source's position and rotation for both
            // culling and spawning.
            Vector3 pos = (positionOverride == null) ? lSourceTransform.position : positionOverride.Value;
            Quaternion rot = (rotationOverride == null) ? lSourceTransform.rotation : rotationOverride.Value;

            //if FX calls for culling then check above all and return null
            if (Effect.m_DoNotCull == false && CheckCulling(Effect, pos, SourceGameObject) == false)
            {
                return null;
            }
            
            lNewEffect = GetEffect(Effect, pos, rot);

            if (null == lNewEffect)
            {
                return null;
            }

            // -2 is the sentinel for keeping the instance's own team.
            if (TeamOverride != -2)
            {
                lNewEffect.m_TeamID = TeamOverride;
            }

            lNewEffect.m_EffectBelongsToLocalPlayer = LocalPlayer;

            lNewEffect.Play(SourceGameObject, TargetGameObject, UseTargetGameObjectPosition);
        }

        return lNewEffect;
    }

    //------------------------------------------------------------------
    public static bool CheckCulling(BasicEffect Effect, Vector3 position, GameObject SourceGameObject = null)
    {
        UpdateUILayer();
        // Only non-looping effects are culled, only when a main camera exists, and never for
        // sources on the UI or UI2 layers. The distance ignores z: an offset of (400, 350, 1000)
        // gives 160000 + 122500 = 282500, which is above 500 squared (250000), so the effect is
        // culled.
        if (!Effect.m_LoopParticles && Camera.main != null &&
            (SourceGameObject == null || (SourceGameObject.layer != sUILayer && SourceGameObject.layer != sUI2Layer)))
        {
            Vector3 cameraToPlayer = position - Camera.main.transform.position;
            cameraToPlayer.z = 0;
            if (cameraToPlayer.sqrMagnitude > 500 * 500)
            {
                return false;
            }
        }
        return true;
    }

    //------------------------------------------------------------------
    public  bool Play(  GameObject SourceGameObject,
                        GameObject TargetGameObject = null, // if NULL will use translation of SourceGameObject
                        bool UseTargetGameObjectPosition = false )  // if true, will use translation of TargetGameObject to place BasicEffect
    {
        // On a server, or while quitting, Play reports success without doing anything, unless a
        // level is loading, in which case it carries on.
        if ((uLink.Network.isServerOrCellServer || m_IsApplicationQuitting) && !LoadLevelUtility.isLoadingLevel)
        {
            return true;
        }

        if (null == SourceGameObject) 
        {
            Debug.LogError("Cannot play BasicEffect without source GameObject!");
            return false;
        }

        // Clears any previous run of this instance, such as a reused pooled object or a replay,
        // before the new one starts.
        Stop();

        if (m_LifeTime > 0.0f)
        {
            m_DieAt = Time.realtimeSinceStartup + m_LifeTime;
        }

        this.m_SourceGameObject = SourceGameObject;
        // The renderer on the root of the source's hierarchy; Update stops the effect when this
        // renderer is disabled.
        m_SourceRenderer = m_SourceGameObject.transform.root.GetComponent<Renderer>();
        m_SourceGameObjectExists = true;
            
        this.m_TargetGameObject = TargetGameObject;
        m_TargetGameObjectExists = (null != TargetGameObject);

        // Requires a target from this call.
        if (UseTargetGameObjectPosition)
        {
            transform.position = m_TargetGameObject.transform.position;
        }

        if (m_Attach)
        {
            try
            {
                // The effect becomes a child of the source, so it follows the source's movement.
                this.gameObject.transform.parent = m_SourceGameObject.transform;
            } catch( UnityException e)
            {
                Debug.LogError(this.m_SourceGameObject.name + " " + e.ToString());
            }
            // Read back from the transform, so it reflects whatever parent resulted even if the
            // assignment threw.
            m_AttachedParent = gameObject.transform.parent;

            if (!UseTargetGameObjectPosition)
            {
                // Snaps the effect to the source's origin unless the target's position was
                // requested.
                transform.localPosition = Vector3.zero;
            }

            // Checks straight away that the source and target still exist.
            UpdateRegardingGameObjects();
        }

        // Audio, visuals and animation start in that order; the priority components then run and
        // may hide renderers and stop emitters that PlayVisual has just started.
        PlayAudio();
        PlayVisual();
        PlayAnimation(SourceGameObject);
		m_IsStopped = false;

		foreach( BasicEffectPriority priority in m_BasicEffectPriorities )
		{
			priority.OnPlay(m_EffectBelongsToLocalPlayer);
		}

        // The chain effect is always freshly instantiated at this effect's pose and played with
        // the same source only; Stop forwards to it, and GetIsPlaying waits for it.
        if (null != m_ChainEffect)
        {
            m_ChainEffectInstance = UnityEngine.Object.Instantiate(m_ChainEffect, transform.position, transform.rotation) as BasicEffect;
            m_ChainEffectInstance.Play(SourceGameObject);    
        }

        m_TimeSincePlay = 0.0f;

        return true;
    }

    //------------------------------------------------------------------
    public  bool Play(GameObject SourceGameObject)
    {
        return Play(SourceGameObject, null, false);
    }
  
    //------------------------------------------------------------------
    public static void StopEffect(ref BasicEffect EffectInstance)
    {
        // Stops only the looping parts, so one-shot sounds, bursts and clips can finish, and then
        // clears the caller's reference.
        if (null != EffectInstance)
        {
            EffectInstance.Stop(true);
            EffectInstance = null;
        }
    }

    //------------------------------------------------------------------
    public static void InterruptEffect(ref BasicEffect EffectInstance)
    {
        if (null != EffectInstance)
        {
            // Unlike StopEffect, this stops every part at once.
            EffectInstance.Stop(false);
            EffectInstance = null;
        }
    }

    //------------------------------------------------------------------
    public void Stop(bool OnlyLoops)
    {
        StopAudio(OnlyLoops);
        StopVisual(OnlyLoops);
        StopAnimation(OnlyLoops);
		// Setting this flag releases a RunUntilStopped effect, so GetIsPlaying can report false.
		m_IsStopped = true;

        if (null != m_ChainEffectInstance)
        {
            m_ChainEffectInstance.Stop(OnlyLoops);
        }
    }

    //------------------------------------------------------------------
    public void Stop()
    {
        Stop(false);
    }

    //------------------------------------------------------------------
    public void Update()
    {
        if (null != m_SourceGameObject && null != m_SourceRenderer)
        {
            // Hiding the source's root renderer also ends the effect.
            if (!m_SourceRenderer.enabled)
            {
                Stop();
            }
        }

        UpdateAudio();
        UpdateVisual();
        UpdateAnimation();
        UpdateRegardingGameObjects();

        // Skipped on the first Update after Play, when m_TimeSincePlay is still zero.
        if (!Utilities.AreFloatsEqual(0.0f, m_TimeSincePlay))
        {
            DestroyIfDone();
        }

        m_TimeSincePlay += Time.deltaTime;
    }

    //------------------------------------------------------------------
    virtual public bool GetIsPlaying()
    {
        // Returns true at the first part found active: audio, enabled emitters with live particles
        // or emission on, playing particle systems, this tag's animation state while enabled with
        // weight above zero, the chain instance, lightning, or an unstopped RunUntilStopped.
        foreach (AudioEmitter aem in m_AudioEmitters)
        {
            if (null != aem && aem.GetIsPlaying())
            {
                return true;
            }
        }

        foreach (ParticleEmitter pem in m_ParticleEmitters)
        {
            if (null == pem)
            {
                continue;
            }

            if (pem.enabled && ( pem.particleCount > 0 || pem.emit ))
            {
                return true;
            }
        }

        if (null != m_ParticleSystems)
        {
            foreach (ParticleSystem psystem in m_ParticleSystems)
            {
                if (null == psystem)
                {
                    continue;
                }

                if (psystem.isPlaying)
                {
                    return true;
                }

            }
        }

        if (null != m_AnimationComponent)
        {
            if (m_AnimationComponent.IsPlaying(m_AnimationClipTag))
            {
                AnimationState astate = m_AnimationComponent[m_AnimationClipTag];

                // After a blend-out, the state can still report playing while its weight falls, so
                // the weight is checked as well.
                if (astate.enabled && astate.weight > 0.0f)
                {
                    return true;
                }
            }
        }


        if (null != m_ChainEffectInstance && m_ChainEffectInstance.GetIsPlaying())
        {
            return true;
        } 

        if (null != m_LightningComponent && m_LightningComponent.GetIsPlaying())
        {
            return true;
        }

        if (m_RunUntilStopped && !m_IsStopped)
        {
            return true;
        }

        return false;
    }

    //------------------------------------------------------------------
    public void SetEffectBelongsToLocalPlayer(bool belongsToLocal)
    {
        m_EffectBelongsToLocalPlayer = belongsToLocal;
    }
    
    //------------------------------------------------------------------
    protected virtual void PlayAudio()
    {
        foreach (AudioEmitter aem in m_AudioEmitters)
        {
            if (null != aem)
            {
                aem.SetVolumeScalar(m_BasicEffectVolumeScalar);
                aem.Play();
            }
        }
    }

    //------------------------------------------------------------------
    protected virtual void PlayVisual()
    {
        // Child scripts can react to the play; DontRequireReceiver avoids an error when none
        // listens. Facing is then applied before particles start.
        BroadcastMessage("OnPlayBasicEffectVisual", SendMessageOptions.DontRequireReceiver);
        
        UpdateVisual();
        StartParticles();
        SetTargets();
        StartLightning();
        DoCameraShake();
    }

    //------------------------------------------------------------------
    protected void SetTargets()
    {
        // Each play either aims the lightning at the target or restores the target it had in
        // Awake.
        if (null != m_TargetGameObject && null != m_LightningComponent)
        {
            m_LightningComponent.targetTransform = m_TargetGameObject.transform;
        }
        else if (null != m_LightningComponent)
        {
            m_LightningComponent.targetTransform = m_DefaultLightningTarget;
        }
    }

    //------------------------------------------------------------------
    protected virtual void PlayAnimation(GameObject SourceGameObject)
    {
        if (null == m_AnimationToPlayOnObject)
        {
            return;
        }

        // While prioritizing, only clips marked high priority are played.
        if (PerformanceManager.m_NeedToPrioritize)
        {
            if (!m_AnimationHighPriority)
            {
                return;
            }
        }

        // The Animation is searched on the source, then in its children, and added to the source
        // if none is found; it stays cached until DestroyIfDone clears it.
        if (null == m_AnimationComponent)
        {
            m_AnimationComponent = SourceGameObject.GetComponent<Animation>();

            if (null == m_AnimationComponent )
            {
                m_AnimationComponent = SourceGameObject.GetComponentInChildren<Animation>();

                if (null == m_AnimationComponent)
                {
                    m_AnimationComponent = SourceGameObject.AddComponent<Animation>();
                }
            }
        }

        // Every play adds its clip under a new tag, and StopAnimation and DestroyIfDone look the
        // clip up by that tag.
        GenerateClipTag();

        m_AnimationComponent.AddClip(m_AnimationToPlayOnObject, m_AnimationClipTag);

        if (m_BlendAnimation)
        {
            // Blending mixes the clip in on layer 99, reaching weight 1 over m_BlendTime; Play, by
            // contrast, replaces the clips on the clip's own layer.
            m_AnimationComponent[m_AnimationClipTag].layer = cFXAnimLayer;
            m_AnimationComponent.Blend(m_AnimationClipTag, 1.0f, m_BlendTime);  
        }
        else
        {
            m_AnimationComponent.Play(m_AnimationClipTag);
        }

        // Sampling applies the first pose at once instead of waiting for the next animation
        // update.
        m_AnimationComponent.Sample();
    }

    //------------------------------------------------------------------
    protected virtual void UpdateAudio()
    {
        
    }

    //------------------------------------------------------------------
    protected virtual void UpdateVisual()
    {
        if (m_AttachedRotationInherit != Facing.FULL)
        {
            // For example, with ONLY_Z and a parent at z = 90 the rotation becomes (0, 0, 90);
            // with NONE, or with no attached parent, it becomes the identity.
            Vector3 euler = new Vector3(0.0f, 0.0f, (m_AttachedRotationInherit == Facing.ONLY_Z && m_AttachedParent != null) ? m_AttachedParent.rotation.eulerAngles.z : 0.0f);
            transform.rotation = Quaternion.Euler(euler);
        }
    }

    //------------------------------------------------------------------
    protected virtual void UpdateAnimation()
    {
        
    }

    //------------------------------------------------------------------
    protected virtual void StopAudio(bool OnlyLoops)
    {
        foreach (AudioEmitter aem in m_AudioEmitters)
        {
            if (null != aem)
            {
                aem.Stop(OnlyLoops);
            }
        }
    }

    //------------------------------------------------------------------
    protected virtual void StopVisual(bool OnlyLoops)
    {
        StopParticles(OnlyLoops);
        StopLightning();
    }

    //------------------------------------------------------------------
    protected void StartLightning()
    {
        if (null != m_LightningComponent)
        {
            m_LightningComponent.Run();
        }

        // hack for lightning strike.  should be a subparticle effect or something but everything is so reliant on the BasicEffect
        if (null != m_LineRendererComponent)
        {
            m_LineRendererComponent.enabled = true;
        }
    }

    //------------------------------------------------------------------
    protected void StopLightning()
    {
        if (null != m_LightningComponent)
        {
            m_LightningComponent.Clear();
        }
    }

    //------------------------------------------------------------------
    protected void DoCameraShake()
    {
        if (null != m_CameraShakeEffect
            && m_CameraShakeEffect.enabled)
        {
            m_CameraShakeEffect.Play();
        }
    }

    //------------------------------------------------------------------
    protected virtual void StopAnimation(bool OnlyLoops)
    {
        if (null == m_AnimationComponent)
        {
            return;
        }

        // The clip is looked up by this play's tag; if it is not there, there is nothing to stop.
        AnimationClip lClip = m_AnimationComponent.GetClip(m_AnimationClipTag);

        if (null == lClip)
        {
            return;
        }

        // When only loops are stopped, clips set to play once are left to finish.
        if ( OnlyLoops && m_AnimationComponent[lClip.name].wrapMode == WrapMode.Once )
        {
            return;
        }

            
        if (m_BlendAnimation)
        {
            // Blended clips fade their weight to zero over the blend time instead of stopping
            // abruptly.
            m_AnimationComponent.Blend(lClip.name, 0.0f, m_BlendTime);
        }
        else
        {
            // If this clip is the only enabled layer-0 state, or none is enabled, the object
            // crossfades back to "idle"; if others are also enabled, only this clip stops. For
            // example, with a count of 1 and this clip playing it crossfades, and with a count of
            // 2 it stops the clip.
            int lNumPlaying = GetAnimationPlayingCount(0);
            bool lIsThisPlaying = m_AnimationComponent.IsPlaying(lClip.name);

            if (lIsThisPlaying && lNumPlaying == 1 || lNumPlaying == 0)
            {
                m_AnimationComponent.CrossFade(m_AnimationDefault);
            }
            else if(lIsThisPlaying)
            {
                m_AnimationComponent.Stop(lClip.name);
            }
        }
    }

    //------------------------------------------------------------------
    protected int GetAnimationPlayingCount(int Layer)
    {
        int lCount = 0;

        if (null != m_AnimationComponent)
        {
            // Enumerating an Animation yields its AnimationStates.
            foreach (AnimationState x in m_AnimationComponent)
            {
                if (x.enabled && x.layer == Layer)
                {
                    lCount++;
                }
            }
        }

        return lCount;
    }

    //------------------------------------------------------------------
    void OnScenePreLoad(ref string LoadingSceneName)
    {
        // A scene is about to load, so the effect stops and goes back to the pool or is destroyed.
        Stop();
        Destroy();
    }

    //------------------------------------------------------------------
    void OnGetTeam(ref int Team)
    {
        // Answers the query by writing through the reference.
        Team = m_TeamID;
    }

    //------------------------------------------------------------------
    void StartParticles()
    {
        foreach (ParticleEmitter pemit in m_ParticleEmitters)
        {
            if (null == pemit)
            {
                continue;
            }

            // Looping effects emit continuously until StopParticles; others fire a single Emit()
            // burst.
            if (m_LoopParticles)
            {
                pemit.emit = true;
            }
            else
            {
                pemit.Emit();
            }
        }

        if (null == m_ParticleSystems
            || m_ParticleSystems.Length == 0)
        {
            return;
        }

        foreach (ParticleSystem psystem in m_ParticleSystems)
        {
            if (null == psystem)
            {
                continue;
            }

            psystem.Play();
        }
    }

    //------------------------------------------------------------------
    void StopParticles(bool OnlyLoops)
    {
        // Legacy emitters are switched off on a full stop or when they loop; particle systems are
        // stopped whatever OnlyLoops is.
        if (!OnlyLoops || m_LoopParticles)
        {
            foreach (ParticleEmitter pemit in m_ParticleEmitters)
            {
                if (null == pemit)
                {
                    continue;
                }

                pemit.emit = false;
            }
        }

        if (null == m_ParticleSystems
            || m_ParticleSystems.Length == 0)
        {
            return;
        }
            
        foreach (ParticleSystem psystem in m_ParticleSystems)
        {
            psystem.Stop();
        }
    }

    //------------------------------------------------------------------
    void UpdateRegardingGameObjects()
    {
        // A set flag with a null reference means the object was destroyed after Play; the looping
        // parts stop once and the flag is cleared, so this runs only one time.
        if (m_SourceGameObjectExists &&
            null == m_SourceGameObject)
        {
            Stop(true);
            m_SourceGameObjectExists = false;
        }

        if (m_TargetGameObjectExists &&
            null == m_TargetGameObject)
        {
            Stop(true);
            m_TargetGameObjectExists = false;
        }
    }

    //------------------------------------------------------------------
    void DestroyIfDone()
    {
        // Once the deadline passes, a full stop runs once, because m_DieAt is cleared.
        if (m_DieAt > 0.0f && Time.realtimeSinceStartup >= m_DieAt)
        {
            m_DieAt = 0.0f;
            Stop();
        }

        // The effect stays alive while any part is still running.
        if (GetIsPlaying()) 
        {
            return;
        }

        // Removes this play's clip from the Animation, so tagged clips do not pile up on the
        // source, before the effect is released.
        if (null != m_AnimationComponent)
        {
            AnimationClip lClip = m_AnimationComponent.GetClip(m_AnimationClipTag);
            if (null != lClip)
            {
                m_AnimationComponent.RemoveClip(lClip);
            }
            m_AnimationComponent = null;
        }

        Destroy();
    }

    //------------------------------------------------------------------
    public void Destroy()
    {       
        // A pooled object is detached from the source first, so it does not stay in the source's
        // hierarchy while it waits in the pool.
        if (!m_DontCache)
        {
            this.gameObject.transform.parent = null;
            m_AttachedParent = null;
            GameObjectPoolManager.Destroy(this.gameObject);
        }
        else
        {
            UnityEngine.Object.Destroy(this.gameObject);
        }
    }
}
