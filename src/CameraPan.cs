/*
 * Lets the user pan the main camera by dragging a point on a ground plane, and zoom it through the
 * field of view with the scroll wheel or a two-finger pinch. It also glides the camera to
 * positions requested by Messenger messages. Update skips input while controls are disabled, a
 * dialog is open, the blur is active, or the UIManager or main camera is missing. Scripted moves
 * run in MoveCameraToPosition, and starting one stops the previous one by name. cameraMoving
 * blocks drag input while such a move runs and answers IsCameraAtDestination.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// A component which allows for pan and drag controls of the game's main camera.
/// </summary>
public class CameraPan : MonoBehaviour
{
	/// <summary>
	/// SmoothDamp target and smoothing time for MoveCameraToPosition.
	/// </summary>
	public class MoveProperties
	{	
		public Vector3 to = Vector3.zero;
        public float time = 0.25f;
	}

	public Vector3 groundPoint = Vector3.zero;
	/// <summary>
	/// Normalized in Awake, then used for the drag plane and the point-of-interest projection.
	/// </summary>
	public Vector3 groundNormal = Vector3.forward;
	
	/// <summary>
	/// Seconds without pointer input before the wandering flag is set.
	/// </summary>
	private float timeResumeFromIdle = 60.0f;
    
    /// <summary>
    /// Bounds applied to the field of view after both scroll and pinch zoom.
    /// </summary>
    public float minFov = 30f;
    public float maxFov = 60f;
    /// <summary>
    /// The scroll axis is multiplied by this value and added to the field of view. For example, 0.1
    /// * -20 narrows it by 2 degrees.
    /// </summary>
    public float sensitivity = -20f;
	public float tSensitivity = -20f;

    protected bool cameraMoving;
	public bool controlsEnabled;
	protected bool dialogOpen;
	protected bool cameraBlurActive;

    public Animation cameraAnimation;
    private float timeSinceIdleStart;
    private bool cameraIsWandering;
    public bool useWorldExtents;
    /// <summary>
    /// Bounds for the camera's x and y while useWorldExtents is set; z is not limited.
    /// </summary>
    public Rect worldExtents;

    private Plane groundPlane;

    private bool dragging;
    /// <summary>
    /// Ground point under the pointer when the drag began. The drag keeps this point under the
    /// pointer.
    /// </summary>
    private Vector3 mouseDownPos;
    private Vector3 dragVector;

    private void Awake()
    {
        timeSinceIdleStart = Time.time;

		groundNormal.Normalize();
        groundPlane = new Plane(groundNormal, groundPoint);

		// Needed for the two-finger pinch check in Update.
		if (GlobalSettings.UseTouch())
			Input.multiTouchEnabled = true;
    }

    private void OnEnable()
    {
        Messenger<float, float, float, float>.AddListener(this.gameObject, "POIPositionNotification", OnPOIPositionNotification);
        Messenger<float>.AddListener(this.gameObject, "PullCameraPanOut", OnPullCameraPanOut);
        Messenger<bool>.AddListener(this.gameObject, "IsCameraAtDestination", OnIsCameraAtDestination);
				Messenger<bool>.AddListener(this.gameObject, "MapControlsEnabled", OnEnableMapControls);
				Messenger<bool>.AddListener(this.gameObject, "AreMapControlsEnabled", OnAreMapControlsEnabled);
    }

    private void OnDisable()
    {
        Messenger<float, float, float, float>.RemoveListener(this.gameObject, "POIPositionNotification", OnPOIPositionNotification);
        Messenger<float>.RemoveListener(this.gameObject, "PullCameraPanOut", OnPullCameraPanOut);
        Messenger<bool>.RemoveListener(this.gameObject, "IsCameraAtDestination", OnIsCameraAtDestination);
				Messenger<bool>.RemoveListener(this.gameObject, "MapControlsEnabled", OnEnableMapControls);
				Messenger<bool>.RemoveListener(this.gameObject, "AreMapControlsEnabled", OnAreMapControlsEnabled);
    }

    private void Update()
    {
		// Update the wandering camera when the blur state changes
		bool isOpen = false;
		// The blur state is polled every frame, and a change sets the wandering flag to match it.
		Messenger<bool>.BroadcastToAllListeners("IsCameraBlurActive", ref isOpen);
		if(isOpen != cameraBlurActive)
		{
			cameraBlurActive = isOpen;
			PlayWanderingCamera(isOpen);
		}
        
		if (!controlsEnabled || dialogOpen || cameraBlurActive)
        {
            return;
        }

        if (!UIManager.Exists())
        {
            return;
        }

        Camera camera = Camera.main;

        if (null == camera)
        {
            return;
        }

        // A pointer over the UI skips zooming and prevents a new drag, but a drag already under
        // way continues.
        bool uiIntersect = UIManager.instance.DidAnyPointerHitUI();

		if(!uiIntersect)
		{
        	float cameraFieldOfView = camera.fieldOfView;
        	cameraFieldOfView += (Input.GetAxis("Mouse ScrollWheel") * sensitivity);
        	cameraFieldOfView = camera.fieldOfView = Mathf.Clamp(cameraFieldOfView, minFov, maxFov);

        	if(Input.multiTouchEnabled && Input.touchCount == 2)
        	{
        		Touch firstTouch = Input.GetTouch(0);
        		Touch secondTouch = Input.GetTouch(1);
        		// Pinch example: fingers now 200 px apart that were 180 px apart give a delta of
        		// 2, so the field of view narrows by 2 degrees.
        		Vector2 currentCoord = firstTouch.position - secondTouch.position;
        		Vector2 lastCoord = (firstTouch.position - firstTouch.deltaPosition) - (secondTouch.position - secondTouch.deltaPosition);
        		float delta = (currentCoord.magnitude - lastCoord.magnitude) / 10f;

		        Debug.Log("Delta pinch change "+delta);

        		cameraFieldOfView -= delta;
        		cameraFieldOfView = Mathf.Clamp(cameraFieldOfView, minFov, maxFov);
        		camera.fieldOfView = cameraFieldOfView;
        	}
		}

        // Panning needs the mouse button held with fewer than two touches, so a pinch never pans.
        if (Input.GetMouseButton(0) && (!Input.multiTouchEnabled || Input.touchCount <2))
        {
            PlayWanderingCamera(false);

            // Drag input is ignored while a scripted move runs.
            if (cameraMoving)
            {
                return;
            }

            Ray ray = camera.ScreenPointToRay(Input.mousePosition);
            float dist;

            if (dragging)
            {
                groundPlane.Raycast(ray, out dist);
                Vector3 hitPoint = ray.GetPoint(dist);
                // Moves the camera by the gap between the press point and the ground point now
                // under the pointer.
                Vector3 dragVector = mouseDownPos - hitPoint;
                camera.transform.position += dragVector;

                if (useWorldExtents)
                {
                    Vector3 newPosition = camera.transform.position;
                    if (newPosition.x < worldExtents.xMin)
                    {
                        newPosition.x = worldExtents.xMin;
                    }
                    else if (newPosition.x > worldExtents.xMax)
                    {
                        newPosition.x = worldExtents.xMax;
                    }
                    if (newPosition.y < worldExtents.yMin)
                    {
                        newPosition.y = worldExtents.yMin;
                    }
                    else if (newPosition.y > worldExtents.yMax)
                    {
                        newPosition.y = worldExtents.yMax;
                    }

                    camera.transform.position = newPosition;
                }
            }            
            else if (Input.GetMouseButtonDown(0) && !uiIntersect)
            {
                dragging = true;
                groundPlane.Raycast(ray, out dist);
                mouseDownPos = ray.GetPoint(dist);
            }
        }
        else
        {
            dragging = false;

            // Sets the wandering flag once timeResumeFromIdle seconds have passed since the idle
            // start.
            if (Time.time - timeSinceIdleStart >= timeResumeFromIdle)
                PlayWanderingCamera(true);
        }
    }

    private void OnPOIPositionNotification(ref float POIPositionX, ref float POIPositionY, ref float ActivationSmoothTimeRemaining, ref float time)
    {
        // Places the point of interest at the ground point's depth, then casts from it back along
        // the view direction through the screen centre. The hit on the plane parallel to the
        // ground through the camera is the camera position that centres the point at the current
        // height.
        Vector3 point = new Vector3(POIPositionX, POIPositionY, this.groundPoint.z);

        Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0.0f));
        ray.direction = -ray.direction;
        ray.origin = point;

        Vector3 cameraPosition = Camera.main.transform.position;

        Plane p = new Plane(-this.groundNormal, cameraPosition);
        float dist;
        p.Raycast(ray, out dist);
        Vector3 hitPoint = ray.GetPoint(dist);

		var props = new MoveProperties {to = hitPoint};
        // A time of 0 or less keeps the default of 0.25 s.
        if (time > 0) //do we have a custom time?
            props.time = time;
        StopCoroutine("MoveCameraToPosition");
        StartCoroutine("MoveCameraToPosition", props);
    }

    /// <summary>
    /// Damps toward the target every frame until it is within about 0.032 units (squared distance
    /// 0.001), and clears the wandering flag on each step.
    /// </summary>
    private IEnumerator MoveCameraToPosition(MoveProperties desired)
    {
        Transform cameraTrans = Camera.main.transform;
        Vector3 vel = Vector3.zero;
        cameraMoving = true;
        while ((cameraTrans.position - desired.to).sqrMagnitude > 0.001f)
        {
            PlayWanderingCamera(false);
            cameraTrans.position = Vector3.SmoothDamp(cameraTrans.position, desired.to, ref vel, desired.time);
            yield return null;
        }
        cameraMoving = false;
    }

    private void OnPullCameraPanOut(ref float delta)
    {
        Vector3 cameraPosition = Camera.main.transform.position;
        // Jumps back along the view direction by delta, then glides back to the original position.
        // For example, a delta of 5 moves 5 units out and returns; a negative delta moves forward
        // first.
        Vector3 newPosition = cameraPosition - (Camera.main.transform.forward * delta);
        Camera.main.transform.position = newPosition;

        StopCoroutine("MoveCameraToPosition");
        StartCoroutine("MoveCameraToPosition", new MoveProperties {to = cameraPosition});
    }

    private void OnIsCameraAtDestination(ref bool atDest)
    {
        atDest = !cameraMoving;
    }

    private void OnEnableMapControls(ref bool isEnabled)
    {
    }

	private void OnAreMapControlsEnabled(ref bool isEnabled)
	{
		isEnabled = controlsEnabled;
	}
	
    private void PlayWanderingCamera(bool doPlay)
    {
        // Stopping restarts the idle timer at the current time. Starting sets it to 0, so the idle
        // check in Update keeps passing until input resets it.
        if (doPlay)
        {
            timeSinceIdleStart = 0.0f;
        }
        else
        {
            timeSinceIdleStart = Time.time;
        }
        cameraIsWandering = doPlay;
    }
}
