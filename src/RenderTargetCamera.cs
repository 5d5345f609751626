using UnityEngine;

// Disables this camera when the quality level is below a minimum, rendering it once before it is disabled.
public class RenderTargetCamera : MonoBehaviour
{
	protected Camera _camera = null;

	public int _minLevelForRenderUpdates = 3; // (QualitySettings.Fastest == 0, QualitySettings.High == 4)

	// start out disabled
	bool _enabled = false;

	void Awake()
	{
		_camera = GetComponent<Camera>();
	}

	void OnEnable()
	{
		// The flag keeps the listener from being registered twice, and from being removed when it
		// was never added.
		if(!_enabled)
		{
			_enabled = true;
			Messenger<int>.AddListener(gameObject, MsgKeys.SetRenderQualityLevel, OnSetRenderQualityLevel);
		}
	}
	void OnDisable()
	{
		if(_enabled)
		{
			_enabled = false;
			Messenger<int>.RemoveListener(gameObject, MsgKeys.SetRenderQualityLevel, OnSetRenderQualityLevel);
		}
	}

	// the listener will call us for any later quality setting changes, but we need to wait to get the initial change
	// since that can come before our OnEnable()
	void Start()
	{
		// 5 seconds later the current quality level is applied once.
		Invoke("RunOnce", 5.0f);
	}

	void RunOnce()
	{
		// Applies the current quality level once, in case its first change was broadcast before
		// this object started listening.
		int level = QualitySettings.GetQualityLevel();
		OnSetRenderQualityLevel(ref level);
	}

	// our listener, called whenever the render quality level changes.
	void OnSetRenderQualityLevel(ref int level)
	{
		if (null == _camera)
		{
			return;
		}
		if (level < _minLevelForRenderUpdates)
		{
			// Only an enabled camera renders its last frame, so repeated low-level notifications
			// do not render a camera that is already off.
			if (_camera.enabled)
			{
				// gives a solid first frame for the Camera if it's going to be disabled.
				_camera.Render(); // render one time only before we disable this camera.
			}
			CameraCrashPreventer.SetCameraEnabled(_camera, false);
		}
		else
		{
			CameraCrashPreventer.SetCameraEnabled(_camera, true);
		}
	}
}
