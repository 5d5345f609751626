/*
 * Moves the object it sits on in response to Messenger messages: eased moves to a target pose,
 * playback of an animation clip on a temporary dummy object, and a timed shake. All three feed one
 * base pose (m_BasePosition and m_BaseRotation). The UpdateCameraMovement coroutine writes that
 * pose, plus any shake offset, to the transform each frame and exits once no move, shake or
 * animation is active. Handlers check m_CameraIsMoving before starting that coroutine.
 * ShakeRoutine refreshes the random shake offsets at its own interval, separate from the per-frame
 * writes. OnEnable restarts whichever effects its flags still mark as active.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// A component which represents dynamic camera movement.
/// Allows for the following effects:
/// - Movement to a specified position in space
/// - Playback of camera animations
/// - Camera shake
/// </summary>
public class CameraMovement : MonoBehaviour
{
	/// <summary>
	/// When false, ZoomCamera messages leave m_DesiredZoom untouched.
	/// </summary>
	public bool m_SupportsCameraZoom = true;
    /// <summary>
    /// Local pose captured in Awake and returned as-is by GetOriginalCameraPosition queries.
    /// </summary>
    private Vector3 m_OriginalPosition;
    private Quaternion m_OriginalRotation;
    
    private float m_InitialZoom;
    /// <summary>
    /// Kept in the range 0 to 1 by OnZoomCamera.
    /// </summary>
    private float m_DesiredZoom;

    /// <summary>
    /// Pose written to the transform before shake is added. It is set by interpolation or animation
    /// playback, or copied from the transform when a move or shake begins.
    /// </summary>
    private Vector3 m_BasePosition;
    private Quaternion m_BaseRotation;

    /// <summary>
    /// Holds the Animation component during clip playback. While it is non-null the animation
    /// drives the base pose and takes priority over interpolation.
    /// </summary>
    private GameObject m_CameraAnimDummyObj;
    /// <summary>
    /// True applies the dummy's world pose as the local pose; false uses the dummy's world pose
    /// directly as the base pose.
    /// </summary>
    private bool m_CameraAnimIsRelative;
    /// <summary>
    /// True for finite clips, whose end UpdateCameraAnim polls; it lets OnEnable restart that poll.
    /// </summary>
    private bool m_CameraAnimWatched;

    /// <summary>
    /// Set while UpdateCameraMovement runs, so requests only start it when it is not already
    /// running.
    /// </summary>
    private bool m_CameraIsMoving;

    private Vector3 m_DesiredPosition;
    private Quaternion m_DesiredRotation;

    private Vector3 m_StartInterpPosition;
    private Quaternion m_StartInterpRotation;

    /// <summary>
    /// Remaining and total seconds of the current move; their ratio gives the progress.
    /// </summary>
    private float m_CameraInterpolateTimeRemaining;
    private float m_CameraInterpolateTimeStart;
    private bool m_CameraIsInterpolating;

    /// <summary>
    /// Easing applied to each position axis; rotation uses a slerp on linear progress instead.
    /// </summary>
    private EZAnimation.Interpolator m_CameraInterpFunc;

    private bool m_Shaking;
    private float m_ShakeIntensity;
    /// <summary>
    /// Seconds that ShakeRoutine waits between refreshes of the shake offsets.
    /// </summary>
    private float m_ShakeFrequency;
    /// <summary>
    /// Time.time when the current shake began or was last replaced by a stronger one.
    /// </summary>
    private float m_ShakeStart;
    private float m_ShakeDurationFadeIn;
    private float m_ShakeDurationFullIntensity;
    private float m_ShakeDurationFadeOut;
    /// <summary>
    /// Random offsets for the current shake step; zeroed when the shake ends.
    /// </summary>
    private Vector3 m_ShakePositionOffset = Vector3.zero;
    /// <summary>
    /// One random value for each quaternion component x, y, z and w, added to the base rotation.
    /// </summary>
    private float[] m_ShakeRotationIntensity = new float[4];

    public void Awake()
    {
        // The starting local pose serves as both the original pose and the first base pose.
        this.m_BasePosition = this.m_OriginalPosition = this.transform.localPosition;
        this.m_BaseRotation = this.m_OriginalRotation = this.transform.localRotation;

        if (!PlatformExtraInfo.IsMobile(true))
        {
            // Turns an enabled GlowEffect off and on, so its disable and enable callbacks run
            // again on non-mobile platforms.
            GlowEffect glow = GetComponent<GlowEffect>();
            if (null != glow && glow.enabled)
            {
                glow.enabled = false;
                glow.enabled = true;
            }
        }
    }

    public void Start()
    {
    }

    public void OnEnable()
    {
        // Listeners are tied to this gameObject and removed in OnDisable, so no messages are
        // handled while the component is disabled.
        Messenger<Vector3, Quaternion>.AddListener(gameObject, "GetOriginalCameraPosition", OnGetOriginalCameraPosition);
        Messenger<Vector3, Quaternion, float>.AddListener(gameObject, "SetCameraPosition", OnSetCameraPosition);
        Messenger<float>.AddListener(gameObject, "ZoomCamera", OnZoomCamera);
        Messenger<CameraAnimParams>.AddListener(gameObject, "PlayCameraAnim", OnPlayCameraAnim);
        Messenger<bool>.AddListener(gameObject, "IsCameraAnimInProgress", OnIsCameraAnimInProgress);
        Messenger<float, float, float, float, float>.AddListener(gameObject, "CameraShake", OnCameraShake);
        // Restarts the coroutines for any effect still marked active.
        if (m_CameraIsMoving)
        {
            StartCoroutine("UpdateCameraMovement");
        }
        if (m_Shaking)
        {
            StartCoroutine(ShakeRoutine());
        }
        if (null != m_CameraAnimDummyObj && m_CameraAnimWatched)
        {
            StartCoroutine("UpdateCameraAnim");
        }
    }

    public void OnDisable()
    {
        Messenger<Vector3, Quaternion>.RemoveListener(gameObject, "GetOriginalCameraPosition", OnGetOriginalCameraPosition);
        Messenger<Vector3, Quaternion, float>.RemoveListener(gameObject, "SetCameraPosition", OnSetCameraPosition);
        Messenger<float>.RemoveListener(gameObject, "ZoomCamera", OnZoomCamera);
        Messenger<CameraAnimParams>.RemoveListener(gameObject, "PlayCameraAnim", OnPlayCameraAnim);
        Messenger<bool>.RemoveListener(gameObject, "IsCameraAnimInProgress", OnIsCameraAnimInProgress);
        Messenger<float, float, float, float, float>.RemoveListener(gameObject, "CameraShake", OnCameraShake);
    }

    private void OnGetOriginalCameraPosition(ref Vector3 pos, ref Quaternion rot)
    {
        pos = m_OriginalPosition;
        rot = m_OriginalRotation;
    }

    /// <summary>
    /// Starts a move from the current world pose to pos/rot over time seconds and replaces any move
    /// in progress. If time is 0 or less, the progress is treated as complete and the pose lands on
    /// the target at the first coroutine step.
    /// </summary>
    private void OnSetCameraPosition(ref Vector3 pos, ref Quaternion rot, ref float time)
    {
        m_StartInterpPosition = transform.position;
        m_StartInterpRotation = transform.rotation;
        // While an animation plays, its pose stays the base pose. The queued move only advances
        // after the dummy is gone, and then starts from the last animated pose that
        // SetPositionFromAnim stored.
        if (null == m_CameraAnimDummyObj)
        {
            m_BasePosition = m_StartInterpPosition;
            m_BaseRotation = m_StartInterpRotation;
        }
        m_DesiredPosition = pos;
        m_DesiredRotation = rot;

        m_CameraInterpolateTimeRemaining = time;
        m_CameraInterpolateTimeStart = time;
        m_CameraIsInterpolating = true;

        m_CameraInterpFunc = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.CubicOut);
        
        if (!m_CameraIsMoving)
        {
            StartCoroutine("UpdateCameraMovement");
        }
    }

    protected IEnumerator UpdateCameraMovement()
    {
        m_CameraIsMoving = true;

        while (true)
        {
            if (null != m_CameraAnimDummyObj)
            {
                SetPositionFromAnim(this.transform, m_CameraAnimDummyObj.transform);
            }
            else if (m_CameraIsInterpolating)
            {
                // Example: a 2 s move with 0.5 s left gives scaled 0.25 and t 0.75. The easing
                // function receives 1.5 s elapsed, the start value, the total change and the 2 s
                // duration.
                float timeRemainingScaled = (m_CameraInterpolateTimeStart > 0 ? m_CameraInterpolateTimeRemaining / m_CameraInterpolateTimeStart : 0);
                float t = 1.0f - timeRemainingScaled;
                if (m_CameraInterpFunc != null)
                {
                    float delta = m_CameraInterpolateTimeStart - m_CameraInterpolateTimeRemaining;

                    m_BasePosition.x = m_CameraInterpFunc(delta, m_StartInterpPosition.x, (m_DesiredPosition.x - m_StartInterpPosition.x), m_CameraInterpolateTimeStart);
                    m_BasePosition.y = m_CameraInterpFunc(delta, m_StartInterpPosition.y, (m_DesiredPosition.y - m_StartInterpPosition.y), m_CameraInterpolateTimeStart);
                    m_BasePosition.z = m_CameraInterpFunc(delta, m_StartInterpPosition.z, (m_DesiredPosition.z - m_StartInterpPosition.z), m_CameraInterpolateTimeStart);
                }
                else
                {
                    m_BasePosition = Vector3.Lerp(m_StartInterpPosition, m_DesiredPosition, t);
                }
                    
                // Rotation follows the linear t, not the easing, so position and rotation can
                // progress at different rates.
                m_BaseRotation = Quaternion.Slerp(m_StartInterpRotation, m_DesiredRotation, t);

                // The time left is reduced after the pose is applied. The last step snaps exactly
                // to the target, whatever the frame timing.
                m_CameraInterpolateTimeRemaining -= Time.deltaTime;
                if (m_CameraInterpolateTimeRemaining <= 0.0f)
                {
                    m_CameraIsInterpolating = false;
                    m_BasePosition = m_DesiredPosition;
                    m_BaseRotation = m_DesiredRotation;
                }
            }

            Vector3 curPosition = m_BasePosition;
            Quaternion curRotation = m_BaseRotation;

            // The shake is added to a copy, so the base pose itself never drifts.
            if (m_Shaking)
            {
                curPosition += m_ShakePositionOffset;

                // Each quaternion component is offset separately by its own random value.
                curRotation = new Quaternion(curRotation.x + m_ShakeRotationIntensity[0], curRotation.y + m_ShakeRotationIntensity[1], curRotation.z + m_ShakeRotationIntensity[2], curRotation.w + m_ShakeRotationIntensity[3]);
            }

            transform.position = curPosition;
            transform.rotation = curRotation;

            // Exits once nothing drives the camera and clears m_CameraIsMoving, so the next
            // request starts a fresh run.
            if (!m_CameraIsInterpolating && !m_Shaking && null == m_CameraAnimDummyObj)
            {
                break;
            }

            yield return null;
        }
        m_CameraIsMoving = false;
    }

    public void OnCameraShake(ref float intensity, ref float frequency, ref float fadein, ref float full, ref float fadeout)
    {
        // Adapter from the by-ref CameraShake message to DoShake.
        DoShake(intensity, frequency, fadein, full, fadeout);
    }

    public void DoShake(float intensity, float frequency, float fadein, float full, float fadeout)
    {
        // A weaker request during a shake is dropped; an equal or stronger one replaces all
        // parameters and restarts the fade-in. Example: while shaking at 0.3, a request of 0.1 is
        // ignored and 0.5 takes over.
        if (m_Shaking && intensity < m_ShakeIntensity) { return; } //we are already shaking with more intense shake
        
        m_ShakeIntensity = intensity;
        m_ShakeDurationFadeIn = fadein;
        m_ShakeDurationFullIntensity = full;
        m_ShakeDurationFadeOut = fadeout;
        m_ShakeFrequency = frequency;
        m_ShakeStart = Time.time;

        // Only the first shake starts ShakeRoutine. Later requests change the fields that the
        // running routine reads.
        if (!m_Shaking)
        {
            m_Shaking = true;
            StartCoroutine(ShakeRoutine());

            // When no move or animation drives the pose, the base pose is copied from the
            // transform so the shake centres on where the camera already is.
            if (!m_CameraIsInterpolating && null == m_CameraAnimDummyObj)
            {
                m_BasePosition = transform.position;
                m_BaseRotation = transform.rotation;
            }

            if (!m_CameraIsMoving)
            {
                StartCoroutine("UpdateCameraMovement");
            }
        }        
    }

    private IEnumerator ShakeRoutine()
    {
        while (true)
        {
            // Updating before the check lets an expired shake clear its offsets and stop at once.
            // The wait is read again on each pass, so a replacing shake's frequency applies from
            // the next step.
            UpdateShake();
            if (!m_Shaking)
            {
                break;
            }
            yield return new WaitForSeconds(m_ShakeFrequency);
        }
    }

    private void UpdateShake()
    {
        if (!m_Shaking) { return; }

        bool stopping = false;

        float intensity = 0.0f;
        // Envelope example with fade-in 0.2, full 0.4, fade-out 0.4 and intensity 0.1: at 0.1 s
        // the intensity is 0.05, at 0.4 s it is 0.1, at 0.8 s it is (1 - 0.2/0.4) * 0.1 = 0.05,
        // and from 1.0 s the shake stops. A zero fade-in or fade-out makes its range empty, so
        // that phase is skipped without dividing.
        float timeSinceShakeStart = Time.time - m_ShakeStart;
        //check sinceStart vs. the various Durations to determine our current intensity level
        if (timeSinceShakeStart < m_ShakeDurationFadeIn)
        {
            intensity = (timeSinceShakeStart / m_ShakeDurationFadeIn) * m_ShakeIntensity;
        }
        else if (timeSinceShakeStart < m_ShakeDurationFadeIn + m_ShakeDurationFullIntensity)
        {
            intensity = m_ShakeIntensity;
        }
        else if (timeSinceShakeStart < m_ShakeDurationFadeIn + m_ShakeDurationFullIntensity + m_ShakeDurationFadeOut)
        {
            intensity = (1.0f - ((timeSinceShakeStart - (m_ShakeDurationFadeIn + m_ShakeDurationFullIntensity))/m_ShakeDurationFadeOut)) * m_ShakeIntensity;
        }
        else
        {
            stopping = true;
        }

        if (!stopping)
        {
            // The position offset is a random point within a sphere of radius intensity. Each
            // rotation component is offset by a random value within plus or minus 20% of
            // intensity.
            float rotIntensity = 0.20f * intensity;
            m_ShakePositionOffset = UnityEngine.Random.insideUnitSphere * intensity;
            for (int curRotationIntensity = 0; curRotationIntensity < m_ShakeRotationIntensity.Length; ++curRotationIntensity)
            {
                m_ShakeRotationIntensity[curRotationIntensity] = UnityEngine.Random.Range(-rotIntensity, rotIntensity);
            }
        }
        else
        {
            m_ShakePositionOffset = Vector3.zero;
            for (int curRotationIntensity = 0; curRotationIntensity < m_ShakeRotationIntensity.Length; ++curRotationIntensity)
            {
                m_ShakeRotationIntensity[curRotationIntensity] = 0.0f;
            }
            // Clearing the flag lets both ShakeRoutine and the movement coroutine finish.
            m_Shaking = false;
        }
    }

    private void OnZoomCamera(ref float delta)
    {
        if (m_SupportsCameraZoom)
        {
            // The delta is added and the result clamped, for example 0.9 + 0.3 gives 1.
            m_DesiredZoom = Mathf.Clamp01(m_DesiredZoom + delta);
            UpdateCameraZoom();
        }
    }

    private void UpdateCameraZoom()
    {
    }

    private void OnPlayCameraAnim(ref CameraAnimParams p)
    {
        m_CameraAnimIsRelative = p.relative;
        // A new request first stops and destroys any running animation.
        if (null != m_CameraAnimDummyObj)
        {
            StopCoroutine("UpdateCameraAnim");
            DestroyObject(m_CameraAnimDummyObj);
            m_CameraAnimDummyObj = null;
        }

        // A null clip just stops playback, leaving the base pose at the last animated pose.
        if (null != p.animClip)
        {
            m_CameraAnimDummyObj = new GameObject("CameraAnimDummy");

            Animation animComp = m_CameraAnimDummyObj.AddComponent<Animation>();
            animComp.AddClip(p.animClip, p.animClip.name);
            animComp.Play(p.animClip.name);

            // An animation cancels any move that was in progress.
            m_CameraIsInterpolating = false;

            // Infinite clips are not polled, so their dummy stays until the next PlayCameraAnim
            // message.
            m_CameraAnimWatched = !p.infinite;
            if (!p.infinite)
            {
                StartCoroutine("UpdateCameraAnim");
            }

            if (!m_CameraIsMoving)
            {
                StartCoroutine("UpdateCameraMovement");
            }
        }
    }

    private void OnIsCameraAnimInProgress(ref bool inProgress)
    {
        // Reports true for as long as the dummy exists, which includes infinite clips.
        inProgress = (null != m_CameraAnimDummyObj);
    }

    private IEnumerator UpdateCameraAnim()
    {
        // Checks every frame whether the clip has finished. The final pose is applied once more
        // before the dummy is destroyed, so movement then falls back to interpolation or ends.
        Animation animComp = m_CameraAnimDummyObj.GetComponent<Animation>();

        while (null != m_CameraAnimDummyObj)
        {
            if (!animComp.isPlaying)
            {
                SetPositionFromAnim(this.transform, m_CameraAnimDummyObj.transform);

                DestroyObject(m_CameraAnimDummyObj);
                m_CameraAnimDummyObj = null;
                break;
            }

            yield return null;
        }
    }

    private void SetPositionFromAnim(Transform myTrans, Transform animTrans)
    {
        // In relative mode the dummy's pose is written as this transform's local pose, and the
        // resulting world pose becomes the base pose.
        if (m_CameraAnimIsRelative)
        {
            myTrans.localPosition = animTrans.position;
            myTrans.localRotation = animTrans.rotation;
            m_StartInterpPosition = m_BasePosition = myTrans.position;
            m_StartInterpRotation = m_BaseRotation = myTrans.rotation;
        }
        else
        {
            // Stored as the interpolation start as well, so a move queued during the animation
            // begins from here.
            m_StartInterpPosition = m_BasePosition = animTrans.position;
            m_StartInterpRotation = m_BaseRotation = animTrans.rotation;
        }
    }
}
