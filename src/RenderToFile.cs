/*
 * Saves PNG screenshots named by frame count. The capture key takes one shot when CaptureFramerate
 * is 0; otherwise it toggles a mode where LateUpdate saves every frame at a fixed game time step.
 */
using UnityEngine;

public class RenderToFile : MonoBehaviour
{
	public string SaveDirectory = @"c:\render\";
	public string FileName = "render_";
	public int CaptureFramerate = 30;
	public KeyCode CaptureKey = KeyCode.Space;
	public CaptureSize RenderSize = CaptureSize.x1;

	public enum CaptureSize
	{
		x1 = 1,
		x2,
		x3,
		x4
	}

	private bool Rendering = false;

	void Update()
	{
		if (Input.GetKeyDown(CaptureKey))
		{
			if (CaptureFramerate == 0)
			{
				TakeScreenshot();
			}
			else
			{
				ToggleRendering();
			}
		}
	}

	void LateUpdate()
	{
		if (Rendering)
		{
			TakeScreenshot();
		}
	}

	public void TakeScreenshot()
	{
		string file = System.IO.Path.Combine(SaveDirectory, FileName + Time.frameCount.ToString() + ".png");
		// The enum value is the supersize factor, so x2 writes twice the screen resolution.
		Application.CaptureScreenshot(file , (int)RenderSize);
	}

	private void ToggleRendering()
	{
		if (!Rendering)
		{
			Rendering = true;
			Time.captureFramerate = CaptureFramerate;
		}
		else
		{
			Rendering = false;
			Time.captureFramerate = 0;
		}
	}
}
