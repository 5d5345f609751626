using UnityEngine;
using System.Collections;
using UnityExtension;

public class POIFollower : MonoBehaviour 
{
    /// <summary>
    /// Initial position of the camera that will be used when the preloader object is loaded.
    /// </summary>
    public Vector3 m_CameraPreloadPosition = new Vector3(0, 0, 0);
    /// <summary>
    /// Whether we should start the camera that will be used in the preloader at a specific position.
    /// </summary>
    public bool m_UseCameraPreloadPosition = false;
    /// <summary>
    /// Whether the target POI has the ability to zoom (e.g. the planet does not)
    /// </summary>
    public bool m_SupportsCameraZoom = true;
    /// <summary>
    /// Whether the audio listener should be moved to its own object and placed
    /// relative to the POI instead of staying on the camera.
    /// </summary>
    public bool m_AudioListenerRelativeToPOI = true;
    /// <summary>
    /// Offset of the audio listener from the POI position.
    /// </summary>
    public Vector3 m_AudioListenerFollowerOffset = new Vector3(0, 0, 0);

    /// <summary>
    /// If we are following the planet, we pan based on the player's
    /// ship position in relation to the planet's position.
    /// This gets updated whenver a POIPositionNotification comes in.
    /// </summary>
    private Vector2 m_LastPositionNotification = Vector3.zero;

    /// <summary>
    /// Where the camera should initially start with respect to the POI.
    /// </summary>
    private Vector3 m_InitialOffset;
    /// <summary>
    /// The offset the camera should be at every frame relative to the POI.
    /// </summary>
    private Vector3 m_DesiredOffset;
    /// <summary>
    /// The current velocity of the camera as it moves to the POI.
    /// </summary>
    private Vector3 m_CurrentVelocity;
    /// <summary>
    /// The initial rotation offset the camera should be at every frame relative to the POI.
    /// </summary>
    private Quaternion m_DesiredRotation;
    /// <summary>
    /// Whether or not we've rotated our position.
    /// </summary>
    private bool m_IsRotated;

    /// <summary>
    /// The amount we are zoomed in our out on the follower target.
    /// m_CameraZoom == 0.0f: maximum distance zoomed out from target.
    /// m_CameraZoom == 1.0f: closest distance zoomed in from target.
    /// </summary>
    public float m_CameraZoom = 0.75f; // default initial camera zoom.
    /// <summary>
    /// The current dummy animation controller object, if any.
    /// </summary>
    private GameObject m_CameraAnimDummyObj;
    /// <summary>
    /// Whether the current camera anim is using specific coordinates from the data defined
    /// in the data files vs. being relative to the target.
    /// </summary>
    private bool m_CameraAnimIsRelative;
    /// <summary>
    /// Whether the current camera anim is an infinite animation that will never
    /// fire its stop event.
    /// </summary>
    private bool m_CameraAnimIsInfinite;
    /// <summary>
    /// The component on us that stores the camera's positional and rotational
    /// audio data.
    /// </summary>
    private AudioListener m_AudioListener;
    /// <summary>
    /// Used when we have to construct an AL on demand.
    /// </summary>
    private bool m_HasAudio;
    /// <summary>
    /// The time the most recent camera anim ended at.
    /// </summary>
    private float m_TimeAtAnimEnd;
    /// <summary>
    /// Used for smoothing the difference from the activation time on the POI power up to this
    /// object once we've started being allowed to draw the view port.
    /// </summary>
    private float m_PostAnimDampening;

    /// <summary>
    /// Specific settings for a single waypoint to be used during camera zooms.
    /// </summary>
    [System.Serializable]
    public class CameraWaypoint
    {
        public Vector3 Position;
        public Vector3 Rotation;
        [HideInInspector]
        public Quaternion QRotation;

        /// <summary>
        /// Converts any waypoints defined in euler rotations to quaternion rotations.
        /// </summary>
        public void Init()
        {
            QRotation = Quaternion.Euler(Rotation);
        }
    }

    /// <summary>
    /// Camera zoom settings.
    /// </summary>
    public CameraWaypoint[] m_CameraZoomWaypoints;

    /// <summary>
    /// whether or not the camera is in the shaking state
    /// </summary>
    private bool m_Shaking = false;
    /// <summary>
    /// intensity of the camera shaking effect as a scalar
    /// </summary>
    private float m_ShakeIntensity;
    /// <summary>
    /// how frequent the camera is shaking, in seconds between shakes
    /// </summary>
    private float m_ShakeFrequency;
    /// <summary>
    /// timestamp when camera shaking started
    /// </summary>
    private float m_ShakeStart; 
    /// <summary>
    /// time (in seconds) as the camera shake intensity increases to full intensity
    /// </summary>
    private float m_ShakeDurationFadeIn;
    /// <summary>
    /// time (in seconds) the camera shake maintains full intensity
    /// </summary>
    private float m_ShakeDurationFullIntensity;
    /// <summary>
    /// time (in seconds) as the camera shake intensity returns to 0
    /// </summary>
    private float m_ShakeDurationFadeOut;
    /// <summary>
    /// camera position to be used for shaking (shaking is currently relative)
    /// </summary>
    private Vector3 m_ShakePosition;
    /// <summary>
    /// camera rotation to be used for shaking
    /// </summary>
    private Quaternion m_ShakeRotation;

    /// <summary>
    /// Initializes the instance of this object.
    /// </summary>
    public void Awake()
    {
        m_InitialOffset = transform.localPosition;
        m_DesiredOffset = m_InitialOffset;
        m_DesiredRotation = transform.rotation;

        m_AudioListener = (m_AudioListenerRelativeToPOI) ? gameObject.GetComponent<AudioListener>() : null;
        m_HasAudio = (null != m_AudioListener);
        
        if (m_HasAudio)
        {
            // The camera's own listener is removed at once and rebuilt in Start on a separate
            // object, which can sit at the POI instead of at the camera.
            DestroyImmediate(m_AudioListener);
        }

        if (m_UseCameraPreloadPosition)
        {
            transform.position = m_CameraPreloadPosition;
            // The shake base must match this position, or a shake started before the first follow
            // would snap back to the old position.
            m_ShakePosition = m_CameraPreloadPosition;
        }

        if (!PlatformExtraInfo.IsMobile(true))
        {
            GlowEffect Glow = GetComponent<GlowEffect>();
            if (null != Glow && Glow.enabled)
            {
                // Toggling off and on re-runs the effect's OnDisable and OnEnable while leaving it
                // enabled.
                Glow.enabled = false;
                Glow.enabled = true;
            }
        }
    }

    public void Start()
    {
        if (m_HasAudio)
        {
            GameObject ALObj = new GameObject("POIFollowerAudioListener");
            m_AudioListener = ALObj.AddComponent<AudioListener>();
            m_AudioListener.transform.position = transform.position;
            m_AudioListener.transform.rotation = transform.rotation;
        }

        // QRotation must be built here, before UpdateCameraZoom reads it.
        foreach (CameraWaypoint Point in m_CameraZoomWaypoints)
        {
            Point.Init();
        }

        UpdateCameraZoom();

        // Starting from the desired offset avoids sliding in from the Awake position on the first
        // frame. With no waypoints m_DesiredOffset still holds the Awake offset, which is kept.
        m_InitialOffset = m_DesiredOffset;

        //The m_IsRotated won't be set yet on startup - its possible that we actually startup in the right position
        //before the game manager loads up - so, wait till after the m_IsRotated has been set (about .1 seconds) to
        //check the camera rotation.
        Invoke("CheckCameraRotation", 0.1f);
    }

    public void OnEnable()
    {
        Messenger<float, float, float, float>.AddListener(gameObject, "POIPositionNotification", OnPOIPositionNotification);
        Messenger.AddListener(gameObject, MsgKeys.RotateCameraForTeam, CheckCameraRotation);
        Messenger<float>.AddListener(gameObject, "ZoomCamera", OnZoomCamera);
        Messenger<CameraAnimParams>.AddListener(gameObject, "PlayCameraAnim", OnPlayCameraAnim);
        Messenger<bool>.AddListener(gameObject, "IsCameraAnimInProgress", OnIsCameraAnimInProgress);
        Messenger<bool>.AddListener(gameObject, MsgKeys.GrayscalePOI, OnGrayscalePOI);
        Messenger<float, float, float, float, float>.AddListener(gameObject, "CameraShake", OnCameraShake);
    }

    public void OnDisable()
    {
        Messenger<float, float, float, float>.RemoveListener(gameObject, "POIPositionNotification", OnPOIPositionNotification);
        Messenger.RemoveListener(gameObject, MsgKeys.RotateCameraForTeam, CheckCameraRotation);
        Messenger<float>.RemoveListener(gameObject, "ZoomCamera", OnZoomCamera);
        Messenger<CameraAnimParams>.RemoveListener(gameObject, "PlayCameraAnim", OnPlayCameraAnim);
        Messenger<bool>.RemoveListener(gameObject, "IsCameraAnimInProgress", OnIsCameraAnimInProgress);
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.GrayscalePOI, OnGrayscalePOI);
        Messenger<float, float, float, float, float>.RemoveListener(gameObject, "CameraShake", OnCameraShake);
    }

    /// <summary>
    /// Handles notification of the new position of the POI so we can smoothly rotate to it.
    /// </summary>
    /// <param name="POIPositionX"></param>
    /// <param name="POIPositionY"></param>
    private void OnPOIPositionNotification(ref float POIPositionX, ref float POIPositionY, ref float ActivationSmoothTimeRemaining, ref float Dampening)
    {
        // Stored even during an anim, so relative anims use the latest POI position.
        m_LastPositionNotification.x = POIPositionX;
        m_LastPositionNotification.y = POIPositionY;
        // While a camera anim plays it owns the transform, and normal following is skipped.
        if (null == m_CameraAnimDummyObj)
        {
            MoveToZoomLevel();
            MoveToPosition(POIPositionX, POIPositionY, ActivationSmoothTimeRemaining, Dampening);
        }
    }

    /// <summary>
    /// Moves us smoothly to the POI over ActivationSmoothTimeRemaining seconds.
    /// </summary>
    /// <param name="POIPositionX"></param>
    /// <param name="POIPositionY"></param>
    /// <param name="ActivationSmoothTimeRemaining"></param>
    private void MoveToPosition(float POIPositionX, float POIPositionY, float ActivationSmoothTimeRemaining, float dampening)
    {
        Vector3 NewPosition = m_InitialOffset;
        NewPosition.x += POIPositionX;
        NewPosition.y += POIPositionY;

        //As soon as a new poi becomes active, the post-anim dampening is cleared, so we need to check all the time
        if (Time.time - m_TimeAtAnimEnd < m_PostAnimDampening)
        {
            // For m_PostAnimDampening seconds after an anim ends, the blend ramps linearly from
            // the current position to the target. With 2 s, the camera is 25% of the way there 0.5
            // s after the end.
            dampening = (Time.time - m_TimeAtAnimEnd) / m_PostAnimDampening;
            NewPosition.x = Mathf.Lerp(transform.position.x, NewPosition.x, dampening);
            NewPosition.y = Mathf.Lerp(transform.position.y, NewPosition.y, dampening);
        }

        //smooth over time
        else if (dampening > 0)
        {
            // Otherwise a positive dampening closes dampening × deltaTime of the gap per frame, so
            // 5 at 60 fps is about 8%. Zero dampening uses the target directly.
            NewPosition.x = Mathf.Lerp(transform.position.x, NewPosition.x, dampening * Time.deltaTime);
            NewPosition.y = Mathf.Lerp(transform.position.y, NewPosition.y, dampening * Time.deltaTime);
        }

        // SmoothDamp then eases over the activation time still remaining. The result also becomes
        // the shake base, so a shake is centered on the followed position.
        transform.position = m_ShakePosition = Vector3.SmoothDamp(transform.position, NewPosition, ref m_CurrentVelocity, ActivationSmoothTimeRemaining);
        
        if (null != m_AudioListener)
        {
            // The listener sits at the POI on the z = 0 plane plus the offset, not at the camera.
            m_AudioListener.transform.position = new Vector3(POIPositionX, POIPositionY, 0.0f) +
                                                 m_AudioListenerFollowerOffset;
        }
    }

    /// <summary>
    /// Moves us smoothly to the zoom level specified.
    /// </summary>
    private void MoveToZoomLevel()
    {
        // A rate of 10 per second closes about a sixth of the remaining offset and rotation gap
        // each frame at 60 fps.
        float RotationDampening = 10f;
        float DeltaTimeDampening = Time.deltaTime * RotationDampening;

        //As soon as a new poi becomes active, the post-anim dampening is cleared, so we need to check all the time
        if (Time.time - m_TimeAtAnimEnd < m_PostAnimDampening)
        {
            // After an anim, the linear post-anim ramp replaces the rate-based step.
            DeltaTimeDampening = (Time.time - m_TimeAtAnimEnd)/m_PostAnimDampening;
        }

        if (m_DesiredOffset != m_InitialOffset)
        {
            // Slerp on vectors interpolates both direction and length, so the offset moves along
            // an arc.
            m_InitialOffset = Vector3.Slerp(m_InitialOffset, m_DesiredOffset, DeltaTimeDampening);
        }

        if (m_DesiredRotation != transform.rotation)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, m_DesiredRotation, DeltaTimeDampening);

            if (null != m_AudioListener)
            {
                m_AudioListener.transform.rotation = transform.rotation;
            }
        }
    }

    /// <summary>
    /// Check to see if the camera should be switching from its current view to the opposite view (rotating 180 degrees)
    /// </summary>
    private void CheckCameraRotation()
    {
        bool DidChange = false;
        // Despite its name, this holds whether the camera should be rotated. It stays false if no
        // listener answers.
        Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsCameraRotated, ref DidChange);

        //if IsRotated should now be switched to the opposite
        //rotation, rotate 180 over z axis and flip the inital offset (the y coordinate)
        if (DidChange != m_IsRotated)
        {
            // Flipping only when the state changes makes repeated calls harmless. Two flips return
            // to the original view.
            m_DesiredRotation = Quaternion.AngleAxis(180, Vector3.forward) * m_DesiredRotation;
            m_InitialOffset.y *= -1;
            m_DesiredOffset.y *= -1;
        }
        
        //set whether we are rotated shortly from now
        m_IsRotated = DidChange;
    }

    /// <summary>
    /// Event callback for when we want to show or hide our grayscale effect on the camera for this POI
    /// </summary>
    /// <param name="showGrayscale">Whether the grayscale effect is to be shown.</param>
    private void OnGrayscalePOI(ref bool showGrayscale)
    {
        GrayscaleEffect Grayscale = GetComponent<GrayscaleEffect>();
        if (null != Grayscale)
        {
            Grayscale.enabled = showGrayscale;
        }
    }

    /// <summary>
    /// Event handler for camera shake
    /// </summary>
    public void OnCameraShake(ref float intensity, ref float frequency, ref float fadein, ref float full, ref float fadeout)
    {
        DoShake(intensity, frequency, fadein, full, fadeout);
    }

    /// <summary>
    /// Method that causes the camera to shake.
    /// </summary>
    /// <param name="intensity">intensity of the camera shake.  if the shake is in progress, only the greater of two intensities will apply</param>
    /// <param name="frequency">how close together each shake is in seconds</param>
    /// <param name="fadein">time required for the intensity to ramp up to full value</param>
    /// <param name="full">time required at full intensity</param>
    /// <param name="fadeout">time required for intensity to decrease to 0</param>
    public void DoShake(float intensity, float frequency, float fadein, float full, float fadeout)
    {
        //if camera is already shaking, update the effect with new input IF the new input is stronger,
        //otherwise just ignore the new input
        if (m_Shaking)
        {
            // An equal or stronger shake replaces the current one and restarts its timing from
            // now; a weaker one is ignored. The base pose captured at the start is kept.
            if (intensity >= m_ShakeIntensity)
            {
                m_ShakeIntensity = intensity;
                m_ShakeDurationFadeIn = fadein;
                m_ShakeDurationFullIntensity = full;
                m_ShakeDurationFadeOut = fadeout;

                m_ShakeFrequency = frequency;
                m_ShakeStart = Time.time;
            }
        }

        // if not, start the effect
        else
        {
            m_ShakeIntensity = intensity;
            m_ShakeDurationFadeIn = fadein;
            m_ShakeDurationFullIntensity = full;
            m_ShakeDurationFadeOut = fadeout;

            m_ShakeFrequency = frequency;
            m_ShakeStart = Time.time;
            m_Shaking = true;

            // The base pose is captured only when a shake starts from rest.
            m_ShakePosition = transform.position;
            m_ShakeRotation = transform.rotation;
            // m_Shaking gates this call, so at most one shake coroutine runs at a time.
            StartCoroutine(ShakeRoutine());
        }
    }

    /// <summary>
    /// Coroutine to control the shaking of the camera.
    /// </summary>
    /// <returns></returns>
    private IEnumerator ShakeRoutine()
    {
        while (true)
        {
            // Updating before the check lets the final pass restore the base pose before the loop
            // exits.
            UpdateShake();
            if(!m_Shaking) break;

            // The frequency is reread on each pass, so a replacing shake's frequency applies after
            // the current wait.
            yield return new WaitForSeconds(m_ShakeFrequency);
        }
    }

    /// <summary>
    /// This method controls all the changes in intensity during the camera shake.
    /// </summary>
    private void UpdateShake()
    {
        if (m_Shaking)
        {
            bool shakeFinished = false;
            float intensity = 0f;
            float delta = Time.time - m_ShakeStart;

            // compute the intensity for the current phase of the shake
            if (delta < m_ShakeDurationFadeIn)
            {
                // Envelope example: intensity 2, fade-in 0.5, full 1 and fade-out 0.5 give 1 at
                // 0.25 s, 2 at 1 s, 1 at 1.75 s, and the shake ends at 2 s. A zero-length phase is
                // skipped, so no division by zero occurs.
                intensity = delta / m_ShakeDurationFadeIn * m_ShakeIntensity;
            }
            else if (delta < m_ShakeDurationFadeIn + m_ShakeDurationFullIntensity)
            { 
                intensity = m_ShakeIntensity;
            }
            else if (delta < m_ShakeDurationFadeIn + m_ShakeDurationFullIntensity + m_ShakeDurationFadeOut)
            {
                intensity = (1-(delta - (m_ShakeDurationFadeIn + m_ShakeDurationFullIntensity))/ m_ShakeDurationFadeOut) * m_ShakeIntensity;
            }
            else
            {
                shakeFinished = true;
            }

            // shake has not expired
            if(!shakeFinished)
            {
                // Each rotation component is offset by up to 0.2 × intensity (±0.4 at intensity
                // 2), and the position by up to intensity units in any direction.
                float rotationModifier = 0.2f * intensity; 
                transform.position = m_ShakePosition + Random.insideUnitSphere * intensity;
                transform.rotation = new Quaternion(
                    m_ShakeRotation.x + Random.Range(-rotationModifier, rotationModifier),
                    m_ShakeRotation.y + Random.Range(-rotationModifier, rotationModifier),
                    m_ShakeRotation.z + Random.Range(-rotationModifier, rotationModifier),
                    m_ShakeRotation.w + Random.Range(-rotationModifier, rotationModifier));
            }

            // shake IS expired
            else
            {
                // Ending restores the base pose, as captured at the start or as last written by
                // following or an anim.
                transform.position = m_ShakePosition;
                transform.rotation = m_ShakeRotation;
                m_Shaking = false;
            }
        }
    }

    /// <summary>
    /// Event callback for when we want to zoom this camera by this amount.
    /// </summary>
    /// <param name="delta">The amount we should zoom this camera by.</param>
    private void OnZoomCamera(ref float delta)
    {
        // Zoom requests are ignored where zoom is unsupported and while an anim owns the camera.
        if (!m_SupportsCameraZoom || (null != m_CameraAnimDummyObj)) return;

        // Clamped to 0..1, so 0.75 + 0.5 gives 1.
        m_CameraZoom = Mathf.Clamp01((m_CameraZoom + delta));

        UpdateCameraZoom();
    }

    /// <summary>
    /// Event callback for when we want to play a camera anim.
    /// </summary>
    /// <param name="p"></param>
    private void OnPlayCameraAnim(ref CameraAnimParams p)
    {
        m_CameraAnimIsRelative = p.relative;
        m_CameraAnimIsInfinite = p.infinite;
        // These are stored before the old anim is stopped, so the old anim's EndCameraAnim already
        // uses the new dampening.
        m_PostAnimDampening = p.postAnimDampening;

        // Stop any existing camera anim
        if (null != m_CameraAnimDummyObj)
        {
            EndCameraAnim();
            // Stopping by name matches the string-based StartCoroutine below.
            StopCoroutine("MonitorCameraAnim");
        }

        // A null clip only stops the current anim.
        if (null != p.animClip)
        {
            m_CameraAnimDummyObj = new GameObject("CameraAnimDummy");
            
            // Create a dummy empty game object with an animation, use that to read
            // the animation's data out and put the effects of it onto the camera.
            // This will break if the camera had parent transforms.

            Animation Anim = m_CameraAnimDummyObj.AddComponent<Animation>();
            Anim.AddClip(p.animClip, p.animClip.name);
            Anim.Play(p.animClip.name);
            // Sampling applies the first frame now, so the camera moves this frame rather than
            // when the coroutine first runs.
            Anim.Sample();
            UpdateCameraPositionFromAnimation(Anim.transform);
            
            StartCoroutine("MonitorCameraAnim");
        }
    }

    /// <summary>
    /// Coroutine to monitor the camera values from the dummy object being animated.
    /// </summary>
    /// <returns></returns>
    private IEnumerator MonitorCameraAnim()
    {
        Animation Anim = m_CameraAnimDummyObj.GetComponent<Animation>();
        Transform AnimTransform = m_CameraAnimDummyObj.transform;
        // The loop ends when EndCameraAnim clears the field. Infinite anims keep running until the
        // next PlayCameraAnim ends them.
        while (null != m_CameraAnimDummyObj)
        {
            if (!m_CameraAnimIsInfinite && !Anim.isPlaying)
            {
                EndCameraAnim();
                break;
            }

            UpdateCameraPositionFromAnimation(AnimTransform);
            yield return null;
        }
    }

    /// <summary>
    /// Updates the camera's position values based on where its animation
    /// dummy object currently is.
    /// </summary>
    private void UpdateCameraPositionFromAnimation(Transform animTransform)
    {
        Vector3 newPosition = animTransform.position;
        if (m_CameraAnimIsRelative)
        {
            // Relative anims are offset by the last POI x and y; z comes from the anim alone.
            newPosition += new Vector3(m_LastPositionNotification.x, m_LastPositionNotification.y, 0);
        }
        transform.position = m_ShakePosition = newPosition;
        // Writing the shake base keeps a shake centered on the animated pose.
        transform.rotation = m_ShakeRotation = animTransform.rotation;

        if (null != m_AudioListener)
        {
            // During an anim the listener follows the camera, unlike normal following, where it
            // sits at the POI.
            m_AudioListener.transform.position = transform.position;
            m_AudioListener.transform.rotation = transform.rotation;
        }
    }

    /// <summary>
    /// Cleans up and ends the current camera anim, if any.
    /// </summary>
    private void EndCameraAnim()
    {
        if (null != m_CameraAnimDummyObj)
        {
            // Clearing the field is what ends the MonitorCameraAnim loop. The end time recorded
            // here starts the post-anim ramp in MoveToPosition and MoveToZoomLevel.
            Object.DestroyObject(m_CameraAnimDummyObj);
            m_CameraAnimDummyObj = null;

            // For smoothing POI changes
            m_TimeAtAnimEnd = Time.time;

            if (m_PostAnimDampening <= 0.0f)
            {
                // With no post-anim ramp, the rotation snaps straight back to the follow rotation.
                transform.rotation = m_ShakeRotation = m_DesiredRotation;
            }
        }
    }

    /// <summary>
    /// Event callback for when we're asked if a camera anim is currently in progress.
    /// </summary>
    /// <param name="inProgress"></param>
    private void OnIsCameraAnimInProgress(ref bool inProgress)
    {
        inProgress = (null != m_CameraAnimDummyObj);
    }

    /// <summary>
    /// Updates the camera's zoom level.
    /// </summary>
    private void UpdateCameraZoom()
    {
        // With no waypoints, the desired offset and rotation are left unchanged.
        if (0 == m_CameraZoomWaypoints.Length) return;

        // index = the floor of the approximate number of waypoints we should be between.
        int Index = Mathf.FloorToInt(m_CameraZoom * (m_CameraZoomWaypoints.Length - 1));
        // Example: with 5 waypoints, zoom 0.6 gives Index floor(2.4) = 2 and t = (0.6 − 0.5) /
        // 0.25 = 0.4, between waypoints 2 and 3. Zoom 1 gives Index 4, which is exactly the last
        // waypoint. This clamp only matters for a zoom above 1.
        if (Index >= m_CameraZoomWaypoints.Length)
        {
            Index = m_CameraZoomWaypoints.Length - 1;
        }
        // The last waypoint is used on its own. With a single waypoint this also avoids dividing
        // by Length − 1 = 0.
        if ((Index + 1) >= m_CameraZoomWaypoints.Length)
        {
            SetCameraFromWaypoint(m_CameraZoomWaypoints[Index]);
        }
        else
        {
            float Waypoint1 = 1.0f / (m_CameraZoomWaypoints.Length - 1);
            float unadjustedT = (m_CameraZoom - (Index * Waypoint1)) / Waypoint1;
            CameraWaypoint WPFinal;
            GetWaypointDelta(m_CameraZoomWaypoints[Index], m_CameraZoomWaypoints[Index + 1],
                             unadjustedT, out WPFinal);

            SetCameraFromWaypoint(WPFinal);
        }
    }

    /// <summary>
    /// Gets the interpolated values between the specified waypoints.
    /// </summary>
    /// <param name="wp1"></param>
    /// <param name="wp2"></param>
    /// <param name="t">Interpolation value whose valid range is 0 - 1.</param>
    /// <param name="final"></param>
    private void GetWaypointDelta(CameraWaypoint wp1, CameraWaypoint wp2, float t, out CameraWaypoint final)
    {
        // Only Position and QRotation are filled. The Euler Rotation stays zero, so Init must not
        // be called on the result.
        final = new CameraWaypoint();
        final.Position = Vector3.Lerp(wp1.Position, wp2.Position, t);
        final.QRotation = Quaternion.Slerp(wp1.QRotation, wp2.QRotation, t);
    }

    /// <summary>
    /// Sets the camera's values from the specified waypoint.
    /// </summary>
    private void SetCameraFromWaypoint(CameraWaypoint waypoint)
    {
        m_DesiredOffset = waypoint.Position;

        // The team flip is applied to every new zoom target, matching what CheckCameraRotation
        // does to the current view.
        m_DesiredRotation = waypoint.QRotation;
        //if necessary change rotation by 180 degres
        if (m_IsRotated)
        {
            m_DesiredRotation = Quaternion.AngleAxis(180, Vector3.forward) * m_DesiredRotation;
            m_DesiredOffset.y *= -1;
        }
    }
}
