using UnityEngine;

public class ResolutionChangeListener : MonoBehaviour
{
	// Unity doesn't tell us about changes in fullscreen, so we provide it
	Vector2 _lastScreenSize;
	bool _changeDetected = false;

	void Start()
	{
		// Starting at zero counts the first frame as a change, so the initial size is reported
		// once.
		_lastScreenSize = Vector2.zero;
	}

	void Update()
	{
		Vector2 curSize = new Vector2(Screen.width, Screen.height);
		if (_lastScreenSize.x != curSize.x || _lastScreenSize.y != curSize.y)
		{
			_changeDetected = true; // wait a frame for the screen size to stabilize, then report
		}
		else if (_changeDetected)
		{
			// Only sent once the size has held for a frame. A size that changes every frame is
			// never reported.
			Messenger<float, float>.BroadcastToAllListeners("ScreenResolutionChanged", ref curSize.x, ref curSize.y);
			_changeDetected = false;
		}
		_lastScreenSize = curSize;
	}
}
