/*
 * Moves a Unity rigidbody ship in the XY plane in response to messages. Thrust, rotation, desired
 * heading and thrust direction arrive through Messenger listeners registered in OnEnable and are
 * stored in fields. FixedUpdate clamps speed and then turns those fields into forces, torques and
 * rotations. An afterburner raises the speed cap and draws energy through broadcast messages,
 * overheating and recovering between two energy levels. Stackable modifiers sent by other
 * components change speed, turn rate or afterburner cost, or disable or lock thrust and rotation.
 * Looping and one-shot effects follow changes in thrust state, are limited by per-channel timers
 * advanced in Update, and are held back while cloaked; on clients only, the ship also banks into
 * turns and sends animation messages.
 */
using System;
using UnityEngine;

/// <summary>
/// Every force, rotation and speed clamp below goes through the Rigidbody, which Unity adds
/// alongside this component.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class Thruster : MonoBehaviour
{
    /// <summary>
    /// Scales the torque impulse used to turn non-player entities. PoolAwake restores it from
    /// m_OriginalRotatePower.
    /// </summary>
    public float m_RotatePower = 2300.0f;

    /// <summary>
    /// Base speed cap. ClampSpeed multiplies it by 1 plus both speed adjust percents, and also by
    /// m_ReverseThrustModifier while thrust is negative.
    /// </summary>
    public float m_MaxNormalSpeed = 80.0f;
    /// <summary>
    /// Afterburner speed cap. Awake raises it to at least m_MaxNormalSpeed, and GetHasAfterburner
    /// reports an afterburner only when this cap is strictly greater than the normal one.
    /// </summary>
    public float m_MaxAfterburnerSpeed = 130.0f;
    /// <summary>
    /// Seconds to bring the cap down from afterburner speed to normal speed. Awake turns this into
    /// m_MaxSpeedCooldownRate.
    /// </summary>
    public float m_MaxSpeedCooldownTime = 1.0f;

    /// <summary>
    /// Smoothing time for SmoothDampAngle in heading and player turns. It is divided by the rotate
    /// adjust, so a larger adjust gives a faster turn.
    /// </summary>
    public float m_AutoRotateTime = 0.2f;

    /// <summary>
    /// Multiplies the normal speed cap while thrust is negative; for example, 0.5 turns an 80 cap
    /// into 40.
    /// </summary>
    public float m_ReverseThrustModifier = 1.0f;

    /// <summary>
    /// Spin around world z that Awake applies once, and only to a non-kinematic body.
    /// </summary>
    public float m_InitialAngularVelocity = 0.0f;

    /// <summary>
    /// Gates afterburner input and every afterburner effect. Super thrust still forces the
    /// afterburner input on even when this is false.
    /// </summary>
    public bool m_UseAfterburner = false;
    /// <summary>
    /// Energy drained per second while afterburning, scaled by (1 - m_AfterburnerEnergyCostReduce).
    /// </summary>
    public float m_AfterburnerEnergyPerSecondCost = 35.0f;
    /// <summary>
    /// Energy level at or below which the afterburner overheats. It stays overheated until energy
    /// reaches m_AfterburnerRestoredEnergyLevel.
    /// </summary>
    public float m_AfterburnerOverheatEnergyLevel = 100.0f;
    public float m_AfterburnerRestoredEnergyLevel = 400.0f;
    /// <summary>
    /// One-off energy charge taken when the afterburner engages while it is neither overheated nor
    /// in super thrust.
    /// </summary>
    public float m_AfterburnerInitialEnergyCost = 100.0f;
    public EnergyPool.Type m_AfterburnerEnergyCostType;

    /// <summary>
    /// One-shot start and stop effects; Awake logs an error for the forward and afterburner ones if
    /// they are TrailEffects. The TrailEffect fields are the looping effects.
    /// </summary>
    public BasicEffect m_ThrusterStartEffect = null;
    public BasicEffect m_ThrusterStopEffect = null;
    public TrailEffect m_ThrusterEffect = null;
    public BasicEffect m_ReverseThrusterStartEffect = null;
    public BasicEffect m_ReverseThrusterStopEffect = null;
    public TrailEffect m_ReverseThrusterEffect = null;
    public BasicEffect m_AfterburnerStartEffect = null;
    public BasicEffect m_AfterburnerStopEffect = null;
    public TrailEffect m_AfterburnerEffect = null;
    public BasicEffect m_AfterburnerOverheatedStartEffect = null;
    public BasicEffect m_AfterburnerOverheatedStopEffect = null;
    public TrailEffect m_AfterburnerOverheatedEffect = null;
    /// <summary>
    /// Minimum seconds between one-shot start/stop effects on each channel. The loops still start
    /// and stop on every call.
    /// </summary>
    public float m_StartStopEffectSpazTime = 1.0f;

    /// <summary>
    /// When false, Update and FixedUpdate do nothing, so the timers, speed clamp, thrust and
    /// rotation all freeze.
    /// </summary>
    public bool m_IsActive = true;

    /// <summary>
    /// Set while a super-thrust loadout is firing. It forces full thrust with afterburner and skips
    /// every afterburner energy charge.
    /// </summary>
    protected bool m_IsSuperThrustingLocked = false;
    /// <summary>
    /// Values captured in Awake and updated by InstallUpgrade, so that PoolAwake and the end of
    /// super thrust can restore them.
    /// </summary>
    protected float m_OriginalMaxNormalSpeed = 0.0f;
    protected float m_OriginalMaxAfterburnerSpeed = 0.0f;
    protected float m_OriginalRotatePower = 0.0f;
    protected float m_OriginalDrag = 0.0f;
    protected float m_OriginalAutoRotateTime = 0.0f;
    /// <summary>
    /// Thrust input from SetThrust. While thrusters are locked, it is overwritten with the lock
    /// factor on every physics step.
    /// </summary>
    private float m_Thrust = 0.0f;
    private float m_LastThrust = 0.0f;
    private float m_Rotate = 0.0f;
    /// <summary>
    /// The m_Has flags are what the physics step reads, while the m_InputWants flags are set by
    /// input and cleared once used. UpdateMovement copies the wants into the has flags once per
    /// rendered frame.
    /// </summary>
    private bool m_HasDesiredRotation = false;
    private bool m_InputWantsDesiredRotation = false;
    private float m_DesiredRotation = 0.0f;
    private float m_DesiredRotateScale = 1.0f;
    private bool m_HasThrustDirection = false;
    private bool m_InputWantsThrustDirection = false;
    private Vector2 m_ThrustDirection = Vector2.up;
    /// <summary>
    /// Velocity state that SmoothDampAngle carries from one physics step to the next, shared by the
    /// desired-heading and player turning paths.
    /// </summary>
    private float m_AutoRotateVelocity = 0.0f;
    private bool m_IsAfterburning = false;
    private bool m_LastIsAfterburning = false;
    private bool m_IsAfterburnerOverheated = false;
    /// <summary>
    /// Speed cap used both for thrust power and for clamping velocity. It rises to its target at
    /// once but falls at m_MaxSpeedCooldownRate.
    /// </summary>
    private float m_CurrentMaxSpeed = 0.0f;
    /// <summary>
    /// Units per second at which the cap falls; Awake recalculates it.
    /// </summary>
    private float m_MaxSpeedCooldownRate = 100.0f;
    /// <summary>
    /// Time.frameCount of the last frame whose input flags UpdateMovement latched.
    /// </summary>
    private int m_LastRenderFrame = 0;
    private float m_LastDebugTime = 0.0f;
    private float m_SpeedAdjustPercent = 0.0f;  // Allows custom settings to be inserted to
    private float m_SpeedAdjustPercentAdd = 0.0f;  // Allows custom settings to be added
    /// <summary>
    /// A counter rather than a flag, so overlapping disable requests nest. Each true adds one, each
    /// false removes one, and rotation is off while the count is above zero.
    /// </summary>
    private int m_RotationDisabled = 0;
    private float m_RotateAdjustPercent = 0.0f;
    /// <summary>
    /// A nonzero value replaces rotate input and blocks desired-heading and face-direction turns.
    /// Contributions add up, so opposite values cancel back to zero.
    /// </summary>
    private float m_LockRotationFactor = 0.0f;
    private float m_RotateAdjustPercentAdd = 0.0f;
    /// <summary>
    /// Counter for nested thruster disables, counted the same way as m_RotationDisabled.
    /// </summary>
    private int m_ThrustDisabled = 0;
    /// <summary>
    /// A nonzero value overwrites m_Thrust on every physics step and stops the afterburner energy
    /// drain.
    /// </summary>
    private float m_LockThrustersFactor = 0.0f;
    /// <summary>
    /// Fraction taken off afterburner costs; for example, 0.25 turns an initial cost of 100 into
    /// 75.
    /// </summary>
    private float m_AfterburnerEnergyCostReduce = 0.0f;
    private BasicEffect m_ThrusterEffectInstance = null;
    private BasicEffect m_ReverseThrusterEffectInstance = null;
    private BasicEffect m_AfterburnerEffectInstance = null;
    private BasicEffect m_AfterburnerOverheatedEffectInstance = null;
    /// <summary>
    /// Throttle timers, one per effect channel. Each is created on the first start or stop of its
    /// channel and advanced in Update.
    /// </summary>
    private Timer m_ThrusterStartStopEffectSpazTimer = null;
    private Timer m_ReverseThrusterStartStopEffectSpazTimer = null;
    private Timer m_AfterburnerStartStopEffectSpazTimer = null;
    private Timer m_AfterburnerOverheatedStartStopEffectSpazTimer = null;

    /// <summary>
    /// Which movement animation message was sent last, so that each message is sent only when the
    /// state changes.
    /// </summary>
    private bool m_PlayingIdleAnimation = false;
    private bool m_PlayingFlyAnimation = false;
    private bool m_PlayingReverseAnimation = false;

    /// <summary>
    /// m_LastRotateAnim is the rotate value last reported to the turning animation.
    /// m_NextBankUpdate is when the pending OnMovementTurning message fires, and float.MaxValue
    /// means none is pending.
    /// </summary>
    private float m_LastRotateAnim = 0.0f;
    private float m_NextBankUpdate = 0.0f;

    private Rigidbody m_RigidBody = null;

    /// <summary>
    /// While true, the start paths skip effects. OnDecloaked checks it to decide whether to bring
    /// them back.
    /// </summary>
    private bool m_Cloaked = false;

    /// <summary>
    /// Players turn by smoothed rotation toward an offset angle, while other entities turn by
    /// torque impulses.
    /// </summary>
    private bool m_IsPlayer = false;

    /// <summary>
    /// Client-side banking settings. The ship rolls toward the turn by up to m_MaxBankAngle
    /// degrees; each step corrects at most m_BankAngleSpeed degrees of error, times m_BankPower as
    /// a torque impulse.
    /// </summary>
    public bool m_ShouldBank = true;
    public float m_MaxBankAngle = 45;
    public float m_BankAngleSpeed = 1.0f;
    public float m_BankPower = 1000.0f;


    /// <summary>
    /// The child renderer with the largest bounds. Banking runs only while it is visible.
    /// </summary>
    private Renderer m_MainRenderer = null;

    public void Awake()
    {
        // Keeps the afterburner cap at or above the normal cap, so the cap difference used below
        // is never negative.
        m_MaxAfterburnerSpeed = Mathf.Max(m_MaxAfterburnerSpeed, m_MaxNormalSpeed);
        m_CurrentMaxSpeed = m_MaxNormalSpeed;

        // Keeps the cooldown time above zero so the division that follows never divides by zero.
        m_MaxSpeedCooldownTime = Mathf.Max(m_MaxSpeedCooldownTime, 0.0001f);
        // With no gap between the caps there is nothing to bring down, so a high rate is used.
        // Otherwise the rate is the gap divided by the cooldown time, but never below 100: (130 -
        // 80) / 1 = 50 becomes 100, while a 0.25 s cooldown gives 200.
        if (m_MaxAfterburnerSpeed == m_MaxNormalSpeed)
        {
            m_MaxSpeedCooldownRate = 1000.0f;
        }
        else
        {
            m_MaxSpeedCooldownRate = Mathf.Max((m_MaxAfterburnerSpeed - m_MaxNormalSpeed) / m_MaxSpeedCooldownTime, 100.0f);
        }

        // The restored level must be at least the overheat level, which keeps a gap between
        // entering and leaving overheat.
        m_AfterburnerRestoredEnergyLevel = Mathf.Max(m_AfterburnerRestoredEnergyLevel, m_AfterburnerOverheatEnergyLevel);

        m_StartStopEffectSpazTime = Mathf.Max(m_StartStopEffectSpazTime, 0.0001f);

        // Snapshot that PoolAwake and OnSuperThrust restore from.
        m_OriginalMaxNormalSpeed = m_MaxNormalSpeed;
        m_OriginalMaxAfterburnerSpeed = m_MaxAfterburnerSpeed;
        m_OriginalRotatePower = m_RotatePower;

        m_RigidBody = GetComponent<Rigidbody>();
        if ((null != m_RigidBody) && (!m_RigidBody.isKinematic))
        {
            m_RigidBody.angularVelocity = new Vector3(0.0f, 0.0f, m_InitialAngularVelocity);
        }
        m_OriginalDrag = (null != m_RigidBody) ? m_RigidBody.drag : 0.0f;
        m_OriginalAutoRotateTime = m_AutoRotateTime;

        // Verify that none of the start/stop effects are using a TrailEffect.
        // There should be an error message printed if any is using one.
        if ((null != m_ThrusterStartEffect) && (m_ThrusterStartEffect.GetType() == typeof(TrailEffect)))
        {
            Debug.LogError(gameObject.name + ":  ThrusterStartEffect " + m_ThrusterStartEffect.name + " is a TrailEffect and needs to be just a BasicEffect!");
        }
        if ((null != m_ThrusterStopEffect) && (m_ThrusterStopEffect.GetType() == typeof(TrailEffect)))
        {
            Debug.LogError(gameObject.name + ":  ThrusterStopEffect " + m_ThrusterStopEffect.name + " is a TrailEffect and needs to be just a BasicEffect!");
        }
        if ((null != m_AfterburnerStartEffect) && (m_AfterburnerStartEffect.GetType() == typeof(TrailEffect)))
        {
            Debug.LogError(gameObject.name + ":  AfterburnerStartEffect " + m_AfterburnerStartEffect.name + " is a TrailEffect and needs to be just a BasicEffect!");
        }
        if ((null != m_AfterburnerStopEffect) && (m_AfterburnerStopEffect.GetType() == typeof(TrailEffect)))
        {
            Debug.LogError(gameObject.name + ":  AfterburnerStopEffect " + m_AfterburnerStopEffect.name + " is a TrailEffect and needs to be just a BasicEffect!");
        }
        if ((null != m_AfterburnerOverheatedStartEffect) && (m_AfterburnerOverheatedStartEffect.GetType() == typeof(TrailEffect)))
        {
            Debug.LogError(gameObject.name + ":  AfterburnerOverheatedStartEffect " + m_AfterburnerOverheatedStartEffect.name + " is a TrailEffect and needs to be just a BasicEffect!");
        }
        if ((null != m_AfterburnerOverheatedStopEffect) && (m_AfterburnerOverheatedStopEffect.GetType() == typeof(TrailEffect)))
        {
            Debug.LogError(gameObject.name + ":  AfterburnerOverheatedStopEffect " + m_AfterburnerOverheatedStopEffect.name + " is a TrailEffect and needs to be just a BasicEffect!");
        }

        // Whether this object has a Player decides which turning method UpdateRotation uses.
        m_IsPlayer = (GetComponent<Player>() != null);
        // Servers and non-banking entities stop here, leaving m_MainRenderer null, which turns
        // banking off in UpdateRotation.
        if (uLink.Network.isServerOrCellServer || (!m_ShouldBank)) return;
        float MainBodySQSize = 0.0f;
        // Includes inactive children and scores each renderer by the squared diagonal of its
        // bounds. A hull of size (4,2,1) scores 21 and beats a part of size (1,1,1) that scores 3.
        Renderer[] Children = GetComponentsInChildren<Renderer>(true);
        foreach(Renderer Child in Children)
        {
            float ChildSQSize = Child.bounds.size.sqrMagnitude;
            if (ChildSQSize > MainBodySQSize)
            {
                m_MainRenderer = Child;
                MainBodySQSize = ChildSQSize;
            }
        }
    }

    /// <summary>
    /// Puts the component back in its Awake-time state. It clears inputs and modifiers, restores
    /// speeds, rotate power, drag and auto-rotate time from the snapshots, and sets the cap back to
    /// normal speed. Effect instances, timers, the cloak flag and the animation flags are left as
    /// they are.
    /// </summary>
    public void PoolAwake()
    {
        m_Thrust = 0.0f;
        m_LastThrust = 0.0f;
        m_Rotate = 0.0f;
        m_DesiredRotateScale = 1.0f;
        m_HasDesiredRotation = false;
        m_HasThrustDirection = false;
        m_InputWantsDesiredRotation = false;
        m_InputWantsThrustDirection = false;
        m_DesiredRotation = 0.0f;
        m_ThrustDirection = Vector2.up;

        m_AutoRotateVelocity = 0.0f;
        m_IsAfterburning = false;
        m_LastIsAfterburning = false;
        m_IsAfterburnerOverheated = false;
        m_LastRenderFrame = 0;
        m_LastDebugTime = 0.0f;

        m_SpeedAdjustPercent = 0.0f;
        m_SpeedAdjustPercentAdd = 0.0f;
        m_RotationDisabled = 0;
        m_RotateAdjustPercent = 0.0f;
        m_LockRotationFactor = 0.0f;
        m_RotateAdjustPercentAdd = 0.0f;
        m_ThrustDisabled = 0;
        m_LockThrustersFactor = 0.0f;
        m_AfterburnerEnergyCostReduce = 0.0f;

        m_MaxNormalSpeed = m_OriginalMaxNormalSpeed;
        m_MaxAfterburnerSpeed = m_OriginalMaxAfterburnerSpeed;
        m_RotatePower = m_OriginalRotatePower;

        if (null != m_RigidBody)
        {
            m_RigidBody.drag = m_OriginalDrag;
        }
        m_AutoRotateTime = m_OriginalAutoRotateTime;

        // The cap starts at normal speed so that a reused object does not keep a raised
        // afterburner cap.
        m_CurrentMaxSpeed = m_MaxNormalSpeed;

        m_IsSuperThrustingLocked = false;
    }

    /// <summary>
    /// Listeners are registered on this gameObject only. OnDisable removes each one with the same
    /// key and handler, so the two lists must be changed together.
    /// </summary>
    public void OnEnable()
    {
        Messenger<float, bool>.AddListener(gameObject, "SetThrust", OnSetThrust);
        Messenger<float>.AddListener(gameObject, "SetRotate", OnSetRotate);
        Messenger<float>.AddListener(gameObject, "SetDesiredRotation", OnSetDesiredRotation);
        Messenger<float>.AddListener(gameObject, "SetDesiredRotateScale", OnSetDesiredRotateScale);
        Messenger<Vector2>.AddListener(gameObject, "SetThrustDirection", OnSetThrustDirection);
        Messenger.AddListener(gameObject, "FaceThrustDirection", OnFaceThrustDirection);
        Messenger<LoadoutVorpalLine>.AddListener(gameObject, "SuperThrust", OnSuperThrust);
        Messenger<bool>.AddListener(gameObject, "IsSuperThrusting", OnIsSuperThrusting);
        Messenger<float>.AddListener(gameObject, MsgKeys.SetSpeedAdjust, OnSetSpeedAdjust);
        Messenger<float>.AddListener(gameObject, MsgKeys.SetLockThrustersFactor, OnSetLockThrustersFactor);
        Messenger<bool>.AddListener(gameObject, MsgKeys.DisableRotation, OnDisableRotation);
        Messenger<float>.AddListener(gameObject, MsgKeys.SetRotateAdjust, OnSetRotateAdjust);
        Messenger<bool>.AddListener(gameObject, MsgKeys.DisableThrusters, OnDisableThrusters);
        Messenger<float>.AddListener(gameObject, MsgKeys.SetLockRotationFactor, OnSetLockRotationFactor);
        Messenger.AddListener(gameObject, "Cloak", OnCloak);
        Messenger.AddListener(gameObject, "Decloaked", OnDecloaked);
        Messenger<float>.AddListener(gameObject, "AddTurnSpeed", OnAddTurnSpeed);
        Messenger<float>.AddListener(gameObject, "AddMaxSpeed", OnAddMaxSpeed);
        Messenger<float>.AddListener(gameObject, "AddABCostReduce", OnAddAfterburnerEnergyCostReduce);
        // A query message: its handler writes the current speed multiplier into the caller's ref
        // argument.
        Messenger<float>.AddListener(gameObject, "GetCurrentSpeedModifier", OnGetCurrentSpeedModifier);
    }

    public void OnDisable()
    {
        Messenger<float, bool>.RemoveListener(gameObject, "SetThrust", OnSetThrust);
        Messenger<float>.RemoveListener(gameObject, "SetRotate", OnSetRotate);
        Messenger<float>.RemoveListener(gameObject, "SetDesiredRotation", OnSetDesiredRotation);
        Messenger<float>.RemoveListener(gameObject, "SetDesiredRotateScale", OnSetDesiredRotateScale);
        Messenger<Vector2>.RemoveListener(gameObject, "SetThrustDirection", OnSetThrustDirection);
        Messenger.RemoveListener(gameObject, "FaceThrustDirection", OnFaceThrustDirection);
        Messenger<LoadoutVorpalLine>.RemoveListener(gameObject, "SuperThrust", OnSuperThrust);
        Messenger<bool>.RemoveListener(gameObject, "IsSuperThrusting", OnIsSuperThrusting);
        Messenger<float>.RemoveListener(gameObject, MsgKeys.SetSpeedAdjust, OnSetSpeedAdjust);
        Messenger<float>.RemoveListener(gameObject, MsgKeys.SetLockThrustersFactor, OnSetLockThrustersFactor);
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.DisableRotation, OnDisableRotation);
        Messenger<float>.RemoveListener(gameObject, MsgKeys.SetRotateAdjust, OnSetRotateAdjust);
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.DisableThrusters, OnDisableThrusters);
        Messenger<float>.RemoveListener(gameObject, MsgKeys.SetLockRotationFactor, OnSetLockRotationFactor);
        Messenger.RemoveListener(gameObject, "Cloak", OnCloak);
        Messenger.RemoveListener(gameObject, "Decloaked", OnDecloaked);
        Messenger<float>.RemoveListener(gameObject, "AddTurnSpeed", OnAddTurnSpeed);
        Messenger<float>.RemoveListener(gameObject, "AddMaxSpeed", OnAddMaxSpeed);
        Messenger<float>.RemoveListener(gameObject, "AddABCostReduce", OnAddAfterburnerEnergyCostReduce);
        Messenger<float>.RemoveListener(gameObject, "GetCurrentSpeedModifier", OnGetCurrentSpeedModifier);
    }

    // Update is called once per frame
    public void Update()
    {
        // Throttle timers advance on frame time here, while movement runs in FixedUpdate.
        if (m_IsActive)
        {
            float dt = Time.deltaTime;

            // Update timers.
            if (m_ThrusterStartStopEffectSpazTimer != null)
            {
                m_ThrusterStartStopEffectSpazTimer.Update(dt);
            }
            if (m_ReverseThrusterStartStopEffectSpazTimer != null)
            {
                m_ReverseThrusterStartStopEffectSpazTimer.Update(dt);
            }
            if (m_AfterburnerStartStopEffectSpazTimer != null)
            {
                m_AfterburnerStartStopEffectSpazTimer.Update(dt);
            }
            if (m_AfterburnerOverheatedStartStopEffectSpazTimer != null)
            {
                m_AfterburnerOverheatedStartStopEffectSpazTimer.Update(dt);
            }
        }
    }

    // Update is called once per physics timestep.
    public void FixedUpdate()
    {
        // The cap is updated before movement so that this step's thrust power already uses the new
        // cap.
        if (m_IsActive)
        {
            ClampSpeed();
            UpdateMovement();
        }
    }

    /// <summary>
    /// Kills trails and stops every loop. The start paths check m_Cloaked, so thrust input during
    /// the cloak plays nothing.
    /// </summary>
    public void OnCloak()
    {
        m_Cloaked = true;
        OnKillTrailEffects();
        StopAfterburnerEffects();
        StopThrustingEffects();
        StopAfterburnerOverheatedEffects();
        StopReverseThrustingEffects();
    }

    public void OnDecloaked()
    {
        // Effects resume only if a cloak was actually seen, so a Decloaked message without an
        // earlier Cloak restarts nothing.
        if (m_Cloaked)
        {
            // Turn our effects back on manually, if we are moving
            ResumeThrustingEffectsAfterStatusEffectDeath();
        }
        m_Cloaked = false;
    }

    /// <summary>
    /// Restarts the loops that match the current input but have no live instance. Forward or
    /// reverse is chosen by the sign of m_Thrust, and the afterburner loop is restarted if
    /// afterburning; the start methods still respect a thruster disable.
    /// </summary>
    private void ResumeThrustingEffectsAfterStatusEffectDeath()
    {
        // Forward
        bool bThrusterMoving = (m_Thrust > 0.0f);
        bool bThrusterMovingReverse = (m_Thrust < 0.0f);
        if (bThrusterMoving && (m_ThrusterEffectInstance == null))
        {
            StartThrustingEffects();
        }
        // Reverse
        else if (bThrusterMovingReverse && (m_ReverseThrusterEffectInstance == null))
        {
            StartReverseThrustingEffects();
        }

        // Afterburn
        if (m_IsAfterburning && m_AfterburnerEffectInstance == null)
        {
            StartAfterburnerEffects();
        }
    }

    /// <summary>
    /// Modifiers add up: each message adds its percent, and a negative value takes an earlier one
    /// back, so 0.2 followed by -0.2 returns to zero.
    /// </summary>
    public void OnSetSpeedAdjust(ref float Percent)
    {
        m_SpeedAdjustPercent += Percent;
    }

    public void OnSetLockRotationFactor(ref float Percent)
    {
        m_LockRotationFactor += Percent;
    }

    /// <summary>
    /// A false without a matching true drives the counter below zero. Rotation then stays enabled
    /// until the count climbs above zero again.
    /// </summary>
    public void OnDisableRotation(ref bool Disable)
    {
        m_RotationDisabled += Disable ? 1 : -1;
    }

    public void OnSetRotateAdjust(ref float Percent)
    {
        m_RotateAdjustPercent += Percent;
    }

    /// <summary>
    /// Loops stop as soon as any disable is outstanding, and the resume runs every time the count
    /// is at or below zero.
    /// </summary>
    public void OnDisableThrusters(ref bool Disable)
    {
        m_ThrustDisabled += Disable ? 1 : -1;

        // If we're not disabling the thrusters, simply resume the effects
        if (m_ThrustDisabled > 0)
        {
            StopThrustingEffects();
            StopReverseThrustingEffects();
            StopAfterburnerEffects();
        }
        else
        {
            ResumeThrustingEffectsAfterStatusEffectDeath();
        }
    }

    public void OnSetLockThrustersFactor(ref float Percent)
    {
        m_LockThrustersFactor += Percent;
    }

    public void OnAddTurnSpeed(ref float Amount)
    {
        m_RotateAdjustPercentAdd += Amount;
    }

    public void OnAddMaxSpeed(ref float Amount)
    {
        m_SpeedAdjustPercentAdd += Amount;
    }

    public void OnAddAfterburnerEnergyCostReduce(ref float Amount)
    {
        m_AfterburnerEnergyCostReduce += Amount;
    }

    /// <summary>
    /// Reports 1 plus both speed percents, the same multiplier ClampSpeed applies; for example, 0.1
    /// and 0.05 give 1.15.
    /// </summary>
    public void OnGetCurrentSpeedModifier(ref float Modifier)
    {
        Modifier = 1.0f + m_SpeedAdjustPercent + m_SpeedAdjustPercentAdd;
    }

    /// <summary>
    /// Stored as given. UpdateRotation turns it into torque, a smoothed rotation or a bank.
    /// </summary>
    private void OnSetRotate(ref float Rotate)
    {
        m_Rotate = Rotate;
    }

    /// <summary>
    /// Sets both flags, so the heading is used in the current physics step. It is latched again on
    /// the next frame until UpdateRotation clears the want flag.
    /// </summary>
    private void OnSetDesiredRotation(ref float DesiredRotation)
    {
        m_InputWantsDesiredRotation = m_HasDesiredRotation = true;
        m_DesiredRotation = DesiredRotation;
    }

    /// <summary>
    /// Multiplies the auto-rotate time for desired-heading turns. UpdateMovement sets it back to 1
    /// on frames with no desired heading.
    /// </summary>
    private void OnSetDesiredRotateScale(ref float scale)
    {
        m_DesiredRotateScale = scale;
    }

    /// <summary>
    /// Sets both flags. The direction stays active until UpdateThrust uses it and clears the want
    /// flag.
    /// </summary>
    private void OnSetThrustDirection(ref Vector2 ThrustDirection)
    {
        m_InputWantsThrustDirection = m_HasThrustDirection = true;
        m_ThrustDirection = ThrustDirection;
    }

    /// <summary>
    /// Snaps the body straight to the angle of the thrust direction, keeping its x and y rotation.
    /// Nothing happens if rotation is disabled or locked, or if no direction was set.
    /// </summary>
    private void OnFaceThrustDirection()
    {
        if (m_HasThrustDirection && (m_RotationDisabled <= 0) && (m_LockRotationFactor == 0))
        {
            Vector3 euler = m_RigidBody.rotation.eulerAngles;
            float deg = InputHandler.AngleFromDirection(m_ThrustDirection);
            Quaternion quat = Quaternion.Euler(euler.x, euler.y, deg);
            m_RigidBody.MoveRotation(quat);
        }
    }

    /// <summary>
    /// Handles each thrust input in order. It rewrites the ref arguments for afterburner
    /// availability and super thrust, stores the new thrust, fires effects on state changes, runs
    /// the overheat and energy logic, and then, on clients, picks the movement animation.
    /// </summary>
    private void OnSetThrust(ref float Thrust, ref bool IsAfterburning)
    {
        // Check to see if the entity has this feature
        if (m_UseAfterburner == false)
        {
            IsAfterburning = false;
        }

        // Super thrust overrides input with full forward thrust and afterburner, even when
        // m_UseAfterburner is false. The afterburner is still dropped below if the speed caps give
        // none.
        if (m_IsSuperThrustingLocked)
        {
            Thrust = 1.0f;
            IsAfterburning = true;
        }

        // These flags read m_Thrust and m_LastThrust before the new value is stored, so they
        // compare the two previous calls. With inputs 0, 1, 1, the forward start fires on the
        // third call.
        bool HasAfterburner = GetHasAfterburner();
        bool ThrustingForward = (m_Thrust > 0.0f);
        bool LastThrustingForward = (m_LastThrust > 0.0f);
        bool ThrustingReverse = (m_Thrust < 0.0f);
        bool LastThrustingReverse = (m_LastThrust < 0.0f);

        // Afterburning needs a gap between the speed caps and forward thrust as already stored.
        if ((!HasAfterburner) || (!ThrustingForward))
        {
            IsAfterburning = false;
        }

        // We apply the reverse modifier here so the speed clamp and thrust start effect don't need it
        if (m_Thrust < 0.0f)
        {
            m_Thrust *= m_ReverseThrustModifier;
        }

        // Shifts the history before storing the new input and afterburn flag. The effect checks
        // that follow start effects only when not cloaked, but always run the stops.
        m_LastThrust = m_Thrust;
        m_Thrust = Thrust;
        m_LastIsAfterburning = m_IsAfterburning;
        m_IsAfterburning = IsAfterburning;

        // Forward start/stop
        if (ThrustingForward && !LastThrustingForward)
        {
            if (!m_Cloaked)
            {
                StartThrustingEffects();
            }
        }
        else if (!ThrustingForward && LastThrustingForward)
        {
            StopThrustingEffects();
        }

        // Reverse start/stop
        if (ThrustingReverse && !LastThrustingReverse)
        {
            if (!m_Cloaked)
            {
                StartReverseThrustingEffects();
            }
        }
        else if (!ThrustingReverse && LastThrustingReverse)
        {
            StopReverseThrustingEffects();
        }

        if (HasAfterburner)
        {
            // Energy is read through a broadcast. If no listener writes it, currentEnergy stays 0,
            // which is at or below any non-negative overheat level.
            float currentEnergy = 0.0f;
            Messenger<EnergyPool.Type, float>.Broadcast(gameObject, "GetCurrentEnergy", ref m_AfterburnerEnergyCostType, ref currentEnergy, true);

            // Hysteresis with the default levels: energy at or below 100 overheats, only energy at
            // or above 400 restores, and a value of 250 leaves the state unchanged.
            bool wasOverheated = m_IsAfterburnerOverheated;
            if ((currentEnergy <= m_AfterburnerOverheatEnergyLevel)
			    && !m_IsAfterburnerOverheated)
            {
                m_IsAfterburnerOverheated = true;
            }
            else if ((currentEnergy >= m_AfterburnerRestoredEnergyLevel)
				     && m_IsAfterburnerOverheated)
            {
                m_IsAfterburnerOverheated = false;
            }

            if (IsAfterburning)
            {
                // On the rising edge while not overheated, the initial cost is charged (except in
                // super thrust) and the normal loop starts; a rising edge while overheated plays
                // the overheated loop instead. While the afterburner is held, crossing into or out
                // of overheat swaps the two loops.
                if (m_LastIsAfterburning == false)
                {
                    if (m_IsAfterburnerOverheated == false)
                    {
                        if (m_IsSuperThrustingLocked == false)
                        {
                            EnergyPool.AlterEnergyParams Params = new EnergyPool.AlterEnergyParams();
                            Params.EnergyType = m_AfterburnerEnergyCostType;
                            // For example, a cost of 100 with a reduce of 0.2 gives a delta of
                            // -80.
                            Params.EnergyDelta = (m_AfterburnerInitialEnergyCost * -1.0f) * (1.0f - m_AfterburnerEnergyCostReduce);
                            Params.Instigator = gameObject;

                            // don't display this
                            Params.DamageDisplay = string.Empty;
                            Params.ProjectileRef = null;
                            Params.Team = -1;
                            Params.IsAOE = false;
                            Params.Destroyed = false;
                            Messenger<EnergyPool.AlterEnergyParams>.Broadcast(gameObject, "AlterEnergy", ref Params, true);
                        }

						if ( !m_Cloaked )
						{
							StartAfterburnerEffects();
						}
                    }
                    else if ( !m_Cloaked )
                    {
                        StartAfterburnerOverheatedEffects();
                    }
                }
                else if (m_IsAfterburnerOverheated && (wasOverheated == false))
                {
                    StopAfterburnerEffects();
					if ( !m_Cloaked )
					{
                    	StartAfterburnerOverheatedEffects();
					}
                }
                else if ((m_IsAfterburnerOverheated == false) && wasOverheated)
                {
                    StopAfterburnerOverheatedEffects();
					if ( !m_Cloaked )
					{
                    	StartAfterburnerEffects();
					}
                }
            }
            else if (IsAfterburning == false &&
                     m_LastIsAfterburning)
            {
                // On release, the loop stopped is the one that matched the overheat state before
                // this call updated it.
                if (wasOverheated == false)
                {
                    StopAfterburnerEffects();
                }
                else
                {
                    StopAfterburnerOverheatedEffects();
                }
            }
        }

        // We can't run the following code if we're the server as it is used for client side
        // animation and banking.
        if (uLink.Network.isServerOrCellServer)
        {
            return;
        }

        // Dot product of thrust vector and velocity.
        Vector3 RightDir = transform.right;
        // transform.right is the thrust axis, since UpdateThrust pushes along local x. A still
        // body has a zero normalized velocity, which gives a dot product of 0 and the idle state.
        Vector3 VelocityUnit = m_RigidBody.velocity.normalized;
        float DotProduct = Vector3.Dot(RightDir, VelocityUnit);

        // The ±0.2 thresholds leave a band around sideways drift that counts as idle. Each branch
        // sends its message once, on entering its state.
        if (DotProduct > 0.2f)
        {
            if (m_PlayingFlyAnimation == false)
            {
                m_PlayingIdleAnimation = false;
                m_PlayingFlyAnimation = true;
                m_PlayingReverseAnimation = false;

                BroadcastMessage("OnMovementSpeedNormal", SendMessageOptions.DontRequireReceiver);
            }
        }
        else if (DotProduct < -0.2f)
        {
            if (m_PlayingReverseAnimation == false)
            {
                m_PlayingIdleAnimation = false;
                m_PlayingFlyAnimation = false;
                m_PlayingReverseAnimation = true;

                BroadcastMessage("OnMovementSpeedReverse", SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            if (m_PlayingIdleAnimation == false)
            {
                m_PlayingIdleAnimation = true;
                m_PlayingFlyAnimation = false;
                m_PlayingReverseAnimation = false;

                BroadcastMessage("OnMovementSpeedIdle", SendMessageOptions.DontRequireReceiver);
            }
        }
    }


    private void OnKillTrailEffects()
    {
        TrailEffect.KillTrailEffects(gameObject);
    }

    public float GetThrust()
    {
        return m_Thrust;
    }

    public float GetRotate()
    {
        return m_Rotate;
    }

    public bool GetIsAfterburning()
    {
        return m_IsAfterburning;
    }

    /// <summary>
    /// The cap in effect after the last ClampSpeed, including modifiers and any cooldown still
    /// running.
    /// </summary>
    public float GetCurrentMaxSpeed()
    {
        return m_CurrentMaxSpeed;
    }

    /// <summary>
    /// Copies movement and afterburner tuning and drag from another Thruster and makes them the new
    /// originals. PoolAwake and the end of super thrust therefore return to the upgraded values;
    /// its non-null effects are then swapped in.
    /// </summary>
    public void InstallUpgrade(Thruster NewValues)
    {
        if (null != NewValues)
        {
            m_RotatePower = NewValues.m_RotatePower;
            m_MaxNormalSpeed = NewValues.m_MaxNormalSpeed;
            m_MaxAfterburnerSpeed = NewValues.m_MaxAfterburnerSpeed;
            m_MaxSpeedCooldownTime = NewValues.m_MaxSpeedCooldownTime;
            // Drag is taken from the other object's Rigidbody when it has one. m_OriginalDrag is
            // refreshed in either case.
            if ((null != m_RigidBody) && (null != NewValues.GetComponent<Rigidbody>()))
            {
                m_RigidBody.drag = NewValues.GetComponent<Rigidbody>().drag;
            }
            m_OriginalDrag = (null != m_RigidBody) ? m_RigidBody.drag : 0.0f;
            m_AfterburnerEnergyPerSecondCost = NewValues.m_AfterburnerEnergyPerSecondCost;
            m_AfterburnerOverheatEnergyLevel = NewValues.m_AfterburnerOverheatEnergyLevel;
            m_AfterburnerRestoredEnergyLevel = NewValues.m_AfterburnerRestoredEnergyLevel;

            m_OriginalMaxNormalSpeed = m_MaxNormalSpeed;
            m_OriginalMaxAfterburnerSpeed = m_MaxAfterburnerSpeed;
            m_OriginalRotatePower = m_RotatePower;

            UpgradeEffects(NewValues);
        }
    }

    /// <summary>
    /// The lock follows the loadout's firing state. While firing, its temporary cap replaces the
    /// afterburner cap, and the original cap returns when it stops. That cap also decides
    /// GetHasAfterburner, so a temporary cap at or below normal speed allows no afterburning.
    /// </summary>
    public void OnSuperThrust(ref LoadoutVorpalLine FiringLoadout)
    {
        m_IsSuperThrustingLocked = FiringLoadout.GetIsFiring();
        if (m_IsSuperThrustingLocked)
        {
            m_MaxAfterburnerSpeed = FiringLoadout.m_TempMaxSpeed;
        }
        else
        {
            m_MaxAfterburnerSpeed = m_OriginalMaxAfterburnerSpeed;
        }
    }

    public void OnIsSuperThrusting(ref bool isSuperThrusting)
    {
        isSuperThrusting = m_IsSuperThrustingLocked;
    }

    /// <summary>
    /// Force that matches MaxSpeed through the inverse formula below. Speed 80, mass 1, drag 1 and
    /// a 0.02 step give 80 / (1 - 0.02) ≈ 81.6. With zero drag, 1/0 is infinite in float math and
    /// the result is 0.
    /// </summary>
    protected float CalculateRequiredThrustPower(float MaxSpeed)
    {
     
            return (MaxSpeed * m_RigidBody.mass) / ((1.0f / m_RigidBody.drag) - Time.fixedDeltaTime);
    }

    /// <summary>
    /// Taking the example above: (81.6 / 1 - 0.02 × 81.6) / 1 ≈ 80.
    /// </summary>
    protected float CalculateMaxSpeedFromThrustPower(float ThrustPower)
    {
        // Calculate the MaxSpeed based on a constant thrust power, and the current rigidbody
        // properties- should be the reverse of the function above.
        return ((ThrustPower / m_RigidBody.drag) - (Time.fixedDeltaTime * ThrustPower)) / m_RigidBody.mass;
    }

    /// <summary>
    /// Decided by the speed caps alone, regardless of m_UseAfterburner.
    /// </summary>
    private bool GetHasAfterburner()
    {
        // Does this entity have a max afterburner?
        if (m_MaxAfterburnerSpeed > m_MaxNormalSpeed)
        {
            return (true);
        }
        return (false);
    }

    /// <summary>
    /// FixedUpdate can run several times per rendered frame, or not at all, so input flags are
    /// latched only on the first physics step of each new frame. UpdateThrust and UpdateRotation
    /// clear the want flags, so the has flags stay set for the rest of that frame's steps and then
    /// drop unless new input arrives.
    /// </summary>
    private void UpdateMovement()
    {
        // If this is a different frame than the last update...
        if (m_LastRenderFrame != Time.frameCount)
        {
            m_LastRenderFrame = Time.frameCount;

            // Start processing a new frame.
            {
                // Update routine flags.
                m_HasDesiredRotation = m_InputWantsDesiredRotation;
                m_HasThrustDirection = m_InputWantsThrustDirection;
                if (!m_HasDesiredRotation)  // only used by rotation; thrusting doesn't need to know.
                    m_DesiredRotateScale = 1.0f;  // make sure rotation turns to normal speed by default.
            }
        }

        // Start processing this frame.
        {
            float cur = Time.realtimeSinceStartup;
            if (cur - m_LastDebugTime > 0.5f)
            {
                m_LastDebugTime = cur;
            }
        }

        // Thrust runs before rotation, and both use the cap ClampSpeed has just set.
        UpdateThrust();
        UpdateRotation();
    }

    /// <summary>
    /// Pushes the body with m_Thrust times the force needed for the current cap; thrust 0.5 at a
    /// cap of 80 (mass 1, drag 1) gives about 40.8. Nothing happens while thrusters are disabled or
    /// the cap is zero or below.
    /// </summary>
    private void UpdateThrust()
    {
        if ((m_ThrustDisabled <= 0) && (m_CurrentMaxSpeed > 0.0f))
        {
            // A lock replaces m_Thrust itself, so the locked value stays in the field after the
            // lock ends, until the next SetThrust.
            if (m_LockThrustersFactor != 0)
            {
                m_Thrust = m_LockThrustersFactor;
            }

            float FinalMaxThrustPower = CalculateRequiredThrustPower(m_CurrentMaxSpeed);

            float ThrusterPower = m_Thrust * FinalMaxThrustPower;

            // Drain per physics step: 35 per second with a reduce of 0 and a 0.02 step is -0.7.
            // Locked thrusters and super thrust skip it.
            if (m_IsAfterburning == true && m_IsAfterburnerOverheated == false && m_LockThrustersFactor == 0 &&
                m_IsSuperThrustingLocked == false)
            {
                EnergyPool.AlterEnergyParams Params = new EnergyPool.AlterEnergyParams();
                Params.EnergyType = m_AfterburnerEnergyCostType;
                Params.EnergyDelta = ((-m_AfterburnerEnergyPerSecondCost) * (1.0f - m_AfterburnerEnergyCostReduce)) * Time.deltaTime;
                Params.Instigator = gameObject;

                // don't display this
                Params.DamageDisplay = string.Empty;
                Params.ProjectileRef = null;
                Params.Team = -1;
                Params.IsAOE = false;
                Params.Destroyed = false;
                Messenger<EnergyPool.AlterEnergyParams>.Broadcast(gameObject, "AlterEnergy", ref Params, true);
            }

            // Without a direction, force goes along local x. With one, it is applied along world x
            // and y, scaled by the vector's length, and the request is used up.
            if (m_HasThrustDirection == false)
            {
                m_RigidBody.AddRelativeForce(ThrusterPower, 0.0f, 0.0f);
            }
            else
            {
                Vector3 Direction = new Vector3(m_ThrustDirection.x * ThrusterPower, m_ThrustDirection.y * ThrusterPower, 0.0f);
                m_RigidBody.AddForce(Direction);
                m_InputWantsThrustDirection = false;
            }
        }
    }

    /// <summary>
    /// Picks one turning mode per physics step: a smoothed turn to a desired heading, a smoothed
    /// player turn, or a torque impulse. The local rotate value it settles on also drives banking.
    /// Nothing turns while rotation is disabled, and an adjust of zero or below stops every turn.
    /// </summary>
    private void UpdateRotation()
    {
        float rotate = 0.0f;
        if (m_RotationDisabled <= 0)
        {
            Vector3 euler = m_RigidBody.rotation.eulerAngles;
            float angle = euler.z;
            // Turn-rate multiplier of 1 plus both percents; for example, 0.25 and 0 give 1.25.
            float adjust = 1.0f + m_RotateAdjustPercent + m_RotateAdjustPercentAdd;

            if (adjust > Mathf.Epsilon)
            {
                rotate = m_Rotate;
            }

            if ((m_LockRotationFactor == 0.0f) && m_HasDesiredRotation)
            {
                if (adjust > Mathf.Epsilon)
                {
                    // The signed difference is wrapped into [-180, 180] and then mapped to [-1, 1]
                    // over ±25 degrees for banking. Angle 350 with desired 10 gives 340, then -20,
                    // then -0.8.
                    float distFromDesired = angle - m_DesiredRotation;
                    if (distFromDesired > 180.0f)
                    {
                        distFromDesired -= 360.0f;
                    }
                    else if (distFromDesired < -180.0f)
                    {
                        distFromDesired += 360.0f;
                    }
                    rotate = Mathf.Clamp(distFromDesired, -25.0f, 25.0f) / 25.0f;

                    // When a lot of other entities focus on the same location they start spazing.
                    // This is our slight work around to fix that.
                    float ModifiedAutoRotateTime = (m_DesiredRotateScale * m_AutoRotateTime) / adjust;
                    // With scale 1, auto-rotate time 0.2 and adjust 1.25, the smoothing time is
                    // 0.16 seconds.
                    float newAngle = Mathf.SmoothDampAngle(angle, m_DesiredRotation, ref m_AutoRotateVelocity, ModifiedAutoRotateTime, float.MaxValue, Time.fixedDeltaTime);
                    m_RigidBody.MoveRotation(Quaternion.Euler(euler.x, euler.y, newAngle));
                }

                // Reset these just in case nothing pulls them.
                m_InputWantsDesiredRotation = false;
            }
            else
            {
                // A lock also overwrites m_Rotate, so the locked value remains after the lock
                // clears, until the next SetRotate.
                if (m_LockRotationFactor != 0)
                {
                    rotate = m_Rotate = m_LockRotationFactor;
                }

                if (adjust > Mathf.Epsilon)
                {
                    // Handle players differently.
                    if (m_IsPlayer)
                    {
                        // When a lot of other entities focus on the same location they start spazing.
                        // This is our slight work around to fix that.
                        float ModifiedAutoRotateTime = m_AutoRotateTime / adjust;
                        // The target is 90 degrees per unit of rotate away from the current angle
                        // and is recomputed every step. Full input therefore keeps the ship
                        // turning at a rate set by the smoothing time.
                        float desiredAngle = angle + (m_Rotate * -90.0f);
                        float newAngle = Mathf.SmoothDampAngle(angle, desiredAngle, ref m_AutoRotateVelocity, ModifiedAutoRotateTime, float.MaxValue, Time.fixedDeltaTime);
                        m_RigidBody.MoveRotation(Quaternion.Euler(euler.x, euler.y, newAngle));
                    }
                    else
                    {
                        // Scaled to a 0.02 s step so the impulse per second stays the same at
                        // other physics rates. Rotate 0.5, power 2300 and adjust 1 at a 0.02 s
                        // step give -1150.
                        float torque = (-m_Rotate * m_RotatePower) * adjust * (Time.deltaTime / 0.02f);
                        m_RigidBody.AddTorque(0.0f, 0.0f, torque, ForceMode.Impulse);
                    }
                }
            }
        }

        // only the owner client can do this
        if (!uLink.Network.isServerOrCellServer && m_ShouldBank)
        {
            // Banking is skipped when the hull is off screen or no main renderer was found.
            if ((null != m_MainRenderer) && (m_MainRenderer.isVisible))
            {
                UpdateBankingOld(rotate);
            }
        }
    }

    /// <summary>
    /// Moves m_CurrentMaxSpeed toward the target cap: up at once, or down by m_MaxSpeedCooldownRate
    /// per second without going past the target. Any faster velocity is then trimmed to the cap
    /// with its direction kept.
    /// </summary>
    private void ClampSpeed()
    {
        if (m_IsAfterburning && (!m_IsAfterburnerOverheated))
        {
            // For example, 130 with percents of 0.1 and 0 gives 143.
            float MaxAfterburnerSpeed = m_MaxAfterburnerSpeed * (1.0f + m_SpeedAdjustPercent + m_SpeedAdjustPercentAdd);
            if (m_CurrentMaxSpeed > MaxAfterburnerSpeed)
            {
                // Dropping out of afterburner from 130 to 80 at a rate of 100 with 0.02 s steps
                // lowers the cap by 2 per step, so it reaches 80 after 25 steps.
                m_CurrentMaxSpeed -= m_MaxSpeedCooldownRate * Time.deltaTime;

                if (m_CurrentMaxSpeed < MaxAfterburnerSpeed)
                {
                    m_CurrentMaxSpeed = MaxAfterburnerSpeed;
                }
            }
            else
            {
                m_CurrentMaxSpeed = MaxAfterburnerSpeed;
            }
        }
        else
        {
            // For example, 80 with percents of 0.1 and 0.05 gives 92, and reversing with a
            // modifier of 0.5 makes it 46.
            float MaxSpeed = m_MaxNormalSpeed * (1.0f + m_SpeedAdjustPercent + m_SpeedAdjustPercentAdd);
            if (m_Thrust < 0.0f)
            {
                MaxSpeed *= m_ReverseThrustModifier;
            }

            if (m_CurrentMaxSpeed > MaxSpeed)
            {
                m_CurrentMaxSpeed -= m_MaxSpeedCooldownRate * Time.deltaTime;

                if (m_CurrentMaxSpeed < MaxSpeed)
                {
                    m_CurrentMaxSpeed = MaxSpeed;
                }
            }
            else
            {
                m_CurrentMaxSpeed = MaxSpeed;
            }
        }
        // Speeds are compared squared so no square root is needed. Kinematic bodies are never
        // clamped.
        float Speed = m_CurrentMaxSpeed * m_CurrentMaxSpeed;
        if ((m_RigidBody.isKinematic == false) &&
            (m_RigidBody.velocity.sqrMagnitude > Speed))
        {
            // Start slowing us down towards the max speed.
            m_RigidBody.velocity = m_RigidBody.velocity.normalized * m_CurrentMaxSpeed;
        }
    }

    /// <summary>
    /// The one-shot start effect plays only when the channel timer has elapsed, which limits bursts
    /// when thrust flickers. The loop starts on every call and its handle is kept for stopping.
    /// Nothing happens while thrusters are disabled.
    /// </summary>
    private void StartThrustingEffects()
    {
        if (m_ThrustDisabled <= 0)
        {
            if (m_ThrusterStartStopEffectSpazTimer == null)
            {
                m_ThrusterStartStopEffectSpazTimer = new Timer(m_StartStopEffectSpazTime);
            }
            if (m_ThrusterStartStopEffectSpazTimer.GetIsElapsed())
            {
                m_ThrusterStartStopEffectSpazTimer.Reset();
                BasicEffect.PlayEffect(gameObject, m_ThrusterStartEffect);
            }
            m_ThrusterEffectInstance = BasicEffect.PlayEffect(gameObject, m_ThrusterEffect);
        }
    }

    /// <summary>
    /// Not gated by the disable counter, so OnDisableThrusters can stop the loop. Because the timer
    /// is shared with the start, a stop soon after a start plays no stop burst.
    /// </summary>
    private void StopThrustingEffects()
    {
        if (m_ThrusterStartStopEffectSpazTimer == null)
        {
            m_ThrusterStartStopEffectSpazTimer = new Timer(m_StartStopEffectSpazTime);
        }
        if (m_ThrusterStartStopEffectSpazTimer.GetIsElapsed())
        {
            m_ThrusterStartStopEffectSpazTimer.Reset();
            BasicEffect.PlayEffect(gameObject, m_ThrusterStopEffect);
        }
        BasicEffect.StopEffect(ref m_ThrusterEffectInstance);
    }


    /// <summary>
    /// Same pattern as the forward thruster, on its own timer and handle.
    /// </summary>
    private void StartReverseThrustingEffects()
    {
        if (m_ThrustDisabled <= 0)
        {
            if (m_ReverseThrusterStartStopEffectSpazTimer == null)
            {
                m_ReverseThrusterStartStopEffectSpazTimer = new Timer(m_StartStopEffectSpazTime);
            }
            if (m_ReverseThrusterStartStopEffectSpazTimer.GetIsElapsed())
            {
                m_ReverseThrusterStartStopEffectSpazTimer.Reset();
                BasicEffect.PlayEffect(gameObject, m_ReverseThrusterStartEffect);
            }
            m_ReverseThrusterEffectInstance = BasicEffect.PlayEffect(gameObject, m_ReverseThrusterEffect);
        }
    }

    private void StopReverseThrustingEffects()
    {
        if (m_ReverseThrusterStartStopEffectSpazTimer == null)
        {
            m_ReverseThrusterStartStopEffectSpazTimer = new Timer(m_StartStopEffectSpazTime);
        }
        if (m_ReverseThrusterStartStopEffectSpazTimer.GetIsElapsed())
        {
            m_ReverseThrusterStartStopEffectSpazTimer.Reset();
            BasicEffect.PlayEffect(gameObject, m_ReverseThrusterStopEffect);
        }
        BasicEffect.StopEffect(ref m_ReverseThrusterEffectInstance);
    }

    /// <summary>
    /// Also requires m_UseAfterburner, and tells listeners through AfterburnersToggled with true.
    /// </summary>
    private void StartAfterburnerEffects()
    {
        if ((m_ThrustDisabled <= 0) && (m_UseAfterburner))
        {
            if (m_AfterburnerStartStopEffectSpazTimer == null)
            {
                m_AfterburnerStartStopEffectSpazTimer = new Timer(m_StartStopEffectSpazTime);
            }
            if (m_AfterburnerStartStopEffectSpazTimer.GetIsElapsed())
            {
                m_AfterburnerStartStopEffectSpazTimer.Reset();
                BasicEffect.PlayEffect(gameObject, m_AfterburnerStartEffect);
            }
            m_AfterburnerEffectInstance = BasicEffect.PlayEffect(gameObject, m_AfterburnerEffect);

            // inform listeners (SFX manager) we've started the afterburner
            bool afterburning = true;
            Messenger<bool>.Broadcast(gameObject, "AfterburnersToggled", ref afterburning);
        }
    }

    /// <summary>
    /// Sends AfterburnersToggled false only when m_UseAfterburner is set, matching the start.
    /// </summary>
    private void StopAfterburnerEffects()
    {
        if (m_UseAfterburner)
        {
            if (m_AfterburnerStartStopEffectSpazTimer == null)
            {
                m_AfterburnerStartStopEffectSpazTimer = new Timer(m_StartStopEffectSpazTime);
            }
            if (m_AfterburnerStartStopEffectSpazTimer.GetIsElapsed())
            {
                m_AfterburnerStartStopEffectSpazTimer.Reset();
                BasicEffect.PlayEffect(gameObject, m_AfterburnerStopEffect);
            }
            BasicEffect.StopEffect(ref m_AfterburnerEffectInstance);

            // inform listeners (SFX manager) we've stopped the afterburner
            bool afterburning = false;
            Messenger<bool>.Broadcast(gameObject, "AfterburnersToggled", ref afterburning);
        }
    }

    /// <summary>
    /// The overheated loop has no thrust-disable check and sends no toggle message.
    /// </summary>
    private void StartAfterburnerOverheatedEffects()
    {
        if (m_UseAfterburner)
        {
            if (m_AfterburnerOverheatedStartStopEffectSpazTimer == null)
            {
                m_AfterburnerOverheatedStartStopEffectSpazTimer = new Timer(m_StartStopEffectSpazTime);
            }
            if (m_AfterburnerOverheatedStartStopEffectSpazTimer.GetIsElapsed())
            {
                m_AfterburnerOverheatedStartStopEffectSpazTimer.Reset();
                BasicEffect.PlayEffect(gameObject, m_AfterburnerOverheatedStartEffect);
            }
            m_AfterburnerOverheatedEffectInstance = BasicEffect.PlayEffect(gameObject, m_AfterburnerOverheatedEffect);
        }
    }

    private void StopAfterburnerOverheatedEffects()
    {
        if (m_UseAfterburner)
        {
            if (m_AfterburnerOverheatedStartStopEffectSpazTimer == null)
            {
                m_AfterburnerOverheatedStartStopEffectSpazTimer = new Timer(m_StartStopEffectSpazTime);
            }
            if (m_AfterburnerOverheatedStartStopEffectSpazTimer.GetIsElapsed())
            {
                m_AfterburnerOverheatedStartStopEffectSpazTimer.Reset();
                BasicEffect.PlayEffect(gameObject, m_AfterburnerOverheatedStopEffect);
            }
            BasicEffect.StopEffect(ref m_AfterburnerOverheatedEffectInstance);
        }
    }

    /// <summary>
    /// Only non-null effects replace the current ones. One-shots are swapped directly. For each
    /// loop, a running instance is stopped, the prefab replaced and a new instance started so the
    /// upgrade shows at once; the stop can play the old stop effect if its timer allows.
    /// </summary>
    private void UpgradeEffects(Thruster NewValues)
    {
        if (null != NewValues.m_ThrusterStartEffect)
        {
            m_ThrusterStartEffect = NewValues.m_ThrusterStartEffect;
        }
        if (null != NewValues.m_ThrusterStopEffect)
        {
            m_ThrusterStopEffect = NewValues.m_ThrusterStopEffect;
        }
        if (null != NewValues.m_ThrusterEffect)
        {
            bool WasEffectOn = (null != m_ThrusterEffectInstance);
            StopThrustingEffects();
            m_ThrusterEffect = NewValues.m_ThrusterEffect;
            if (WasEffectOn)
            {
                StartThrustingEffects();
            }
        }

        if (null != NewValues.m_ReverseThrusterStartEffect)
        {
            m_ReverseThrusterStartEffect = NewValues.m_ReverseThrusterStartEffect;
        }
        if (null != NewValues.m_ReverseThrusterStopEffect)
        {
            m_ReverseThrusterStopEffect = NewValues.m_ReverseThrusterStopEffect;
        }
        if (null != NewValues.m_ReverseThrusterEffect)
        {
            bool WasEffectOn = (null != m_ReverseThrusterEffectInstance);
            StopReverseThrustingEffects();
            m_ReverseThrusterEffect = NewValues.m_ReverseThrusterEffect;
            if (WasEffectOn)
            {
                StartReverseThrustingEffects();
            }
        }

        if (!m_UseAfterburner)
        {
            // no need to update afterburner
            return;
        }

        if (null != NewValues.m_AfterburnerStartEffect)
        {
            m_AfterburnerStartEffect = NewValues.m_AfterburnerStartEffect;
        }
        if (null != NewValues.m_AfterburnerStopEffect)
        {
            m_AfterburnerStopEffect = NewValues.m_AfterburnerStopEffect;
        }
        if (null != NewValues.m_AfterburnerEffect)
        {
            bool WasEffectOn = (null != m_AfterburnerEffectInstance);
            StopAfterburnerEffects();
            m_AfterburnerEffect = NewValues.m_AfterburnerEffect;
            if (WasEffectOn)
            {
                StartAfterburnerEffects();
            }
        }

        // Afterburner Overheated
        if (null != NewValues.m_AfterburnerOverheatedStartEffect)
        {
            m_AfterburnerOverheatedStartEffect = NewValues.m_AfterburnerOverheatedStartEffect;
        }
        if (null != NewValues.m_AfterburnerOverheatedStopEffect)
        {
            m_AfterburnerOverheatedStopEffect = NewValues.m_AfterburnerOverheatedStopEffect;
        }
        if (null != NewValues.m_AfterburnerOverheatedEffect)
        {            
            bool WasEffectOn = (null != m_AfterburnerOverheatedEffectInstance);
            StopAfterburnerOverheatedEffects();
            m_AfterburnerOverheatedEffect = NewValues.m_AfterburnerOverheatedEffect;
            if (WasEffectOn)
            {
                StartAfterburnerOverheatedEffects();
            }
        }        
    }

    /// <summary>
    /// Applies two torque impulses per physics step. One rolls around local x toward a bank set by
    /// rotate; the other, around local y, pulls the forward axis back toward world z. It also
    /// schedules OnMovementTurning messages with a 0.1 s delay.
    /// </summary>
    private void UpdateBankingOld(float rotate)
    {
        if (!m_ShouldBank)
        {
            return;
        }

        // Calculate our current banking amount
        Vector3 upDirection = -m_RigidBody.transform.up;
        Vector3 rightDirection = m_RigidBody.transform.right;
        Vector3 forwardDirection = m_RigidBody.transform.forward;
        Vector3 zAxis = new Vector3(0.0f, 0.0f, 1.0f);
        Vector3 tangentToZAxis = upDirection;

        // The tangent is perpendicular to the right axis within the plane, so the angle between it
        // and -up is the current roll. The sign of the cross product against right tells left from
        // right.
        tangentToZAxis = Vector3.Cross(rightDirection, zAxis);

        float upDirectionDotTangent = Vector3.Dot(tangentToZAxis, upDirection);
        upDirectionDotTangent = Mathf.Clamp(upDirectionDotTangent, -1.0f, 1.0f);
        float currentBankingAngle = Mathf.Acos(upDirectionDotTangent) * (180.0f / Mathf.PI);
        Vector3 temp = Vector3.Cross(tangentToZAxis, upDirection);
        if (Vector3.Dot(temp, rightDirection) < 0.0f)
        {
            currentBankingAngle = -currentBankingAngle;
        }

        // Calculate our desired banking amount
        float desiredBankingAngle = -rotate * m_MaxBankAngle;
        // A full rotate of 1 with a 45 degree maximum asks for -45. When moving against the right
        // axis the sign flips, so reversing banks the other way.
        if (Vector3.Dot(m_RigidBody.velocity, rightDirection) < 0.0f)
        {
            desiredBankingAngle = -desiredBankingAngle;
        }

        // Calculate our bank amount
        float bankAmount = Mathf.Clamp(desiredBankingAngle - currentBankingAngle, -m_BankAngleSpeed, m_BankAngleSpeed);
        // An error of 20 degrees with speed 1 is clamped to 1, and power 1000 turns that into a
        // 1000 impulse.
        float torque = bankAmount * m_BankPower;

        // Add the bank torque
        m_RigidBody.AddRelativeTorque(torque, 0.0f, 0.0f, ForceMode.Impulse);

        // Calculate our forward direction amount
        {
            // Calculate our current banking amount
            float zAxisDotForwardDirection = Mathf.Clamp(Vector3.Dot(zAxis, forwardDirection), -1.0f, 1.0f);
            // Angle between forward and world z, signed by the cross product against -up. It is
            // clamped to twice the roll speed, so this correction can push harder than the roll.
            float forwardBankingAngle = Mathf.Acos(zAxisDotForwardDirection) * (180.0f / Mathf.PI);
            temp = Vector3.Cross(forwardDirection, zAxis);
            if (Vector3.Dot(temp, upDirection) > 0.0f)
            {
                forwardBankingAngle = -forwardBankingAngle;
            }

            // Add the yaw
            // Calculate our bank amount
            float ForwardBankAngleSpeed = m_BankAngleSpeed * 2.0f;
            float forwardBankAmount = Mathf.Clamp(forwardBankingAngle, -ForwardBankAngleSpeed, ForwardBankAngleSpeed) * m_BankPower;

            // Add the bank torque
            m_RigidBody.AddRelativeTorque(0.0f, forwardBankAmount, 0.0f, ForceMode.Impulse);
        }

        // Rotation (not banking) animation stuff, different that moving forward/backwards
        if (m_NextBankUpdate == float.MaxValue)
        {
            // Schedules only when nothing is pending. A change in a strong rotate, or a return to
            // a small one, fires 0.1 s later. m_NextBankUpdate starts at 0, so the first call
            // fires at once.
            if (Mathf.Abs(rotate) > 0.1f)
            {
                if (rotate != m_LastRotateAnim)
                {
                    if (currentBankingAngle > -0.0f)
                    {
                        m_NextBankUpdate = Time.time + 0.1f;
                    }
                    else if (currentBankingAngle < 0.0f)
                    {
                        m_NextBankUpdate = Time.time + 0.1f;
                    }
                    m_LastRotateAnim = rotate;
                }
            }
            else if (m_LastRotateAnim != 0.0f)
            {
                m_LastRotateAnim = 0.0f;
                rotate = 0.0f;
                m_NextBankUpdate = Time.time + 0.1f;
            }
        }
        // Sends the rotate passed to the call that finds the deadline reached, not the value that
        // scheduled it, and then goes back to nothing pending.
        if ((m_NextBankUpdate - Time.time) < 0.0f)
        {
            BroadcastMessage("OnMovementTurning", rotate, SendMessageOptions.DontRequireReceiver);
            m_NextBankUpdate = float.MaxValue;
        }
    }
}
