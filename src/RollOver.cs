using UnityEngine;

public class RollOver : MonoBehaviour
{                                                 
	private bool _isMouseOver = false;				// keep track of whether the mouse is rolled over me
	public bool _igc = false;
	public UIButton _buttonMain;
	
	void Start()
	{
		if(null == _buttonMain)
		{
			_buttonMain = GetComponent<UIButton>();
		}
		if(null != _buttonMain)
		{
			_buttonMain.AddInputDelegate(OnMainButtonInputDelegate);
		}
	}

	public void OnMainButtonInputDelegate(ref POINTER_INFO ptr)
	{
		// MOVE arrives repeatedly while hovering. The flag turns it into a single enter.
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
		{
			if(!_isMouseOver)
			{
				OnMouseEnter();
			}
		}
		else if(ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
		{
			if(_isMouseOver)
			{
				// MOVE_OFF alone does not end the hover. The exit only happens when the ray check
				// misses the button.
				CheckIfMouseExited();
			}
		}
	}

	// is called once by Unity when the mouse gets over the GUIText or GUITexture
    public void OnMouseEnter()
    {
		// A disabled or hidden button is ignored, and _isMouseOver keeps its value.
		if(null != _buttonMain &&
		   _buttonMain.controlIsEnabled &&
		   (null == _buttonMain.GetComponent<Renderer>() ||
		    _buttonMain.GetComponent<Renderer>().enabled))
		{
        	_isMouseOver = true;
			ShowOrHideControlsBasedOnMouseOver();
			ShowMouseOver(true);
		}
    }
	
	// is called once by Unity when the mouse is not anymore over the GUIText or GUITexture
    public void OnMouseExit()
    {
		// The same guard applies on exit. If the button is disabled while hovered, _isMouseOver
		// stays true and no hide message is sent.
		if(null != _buttonMain &&
		   _buttonMain.controlIsEnabled &&
		   (null == _buttonMain.GetComponent<Renderer>() ||
		    _buttonMain.GetComponent<Renderer>().enabled))
		{
        	_isMouseOver = false;
			ShowOrHideControlsBasedOnMouseOver();
			ShowMouseOver(false);
		}
	}

	/// <summary>
	/// Empty hook for subclasses. It runs after _isMouseOver is updated and before the message is
	/// sent.
	/// </summary>
	virtual protected void ShowOrHideControlsBasedOnMouseOver()
	{
			
	}

	virtual protected void ShowMouseOver(bool show)
	{
		if(show)
		{
			//send message to activate Integrated flight controls panel
			Messenger<bool, bool>.BroadcastToAllListeners("MouseOverBoosts", ref this._igc, ref show);
		}
		else
		{
			//send message to deactivate Integrated flight controls panel
			Messenger<bool, bool>.BroadcastToAllListeners("MouseOverBoosts", ref this._igc, ref show);
		}
	}

	// iOS has no support for mouse over, if mouse out event is not captured, manually check it.
	private void CheckIfMouseExited()
	{	
		if(null != _buttonMain)
		{
			//	Compute mouse position combined by UI Root camera and game camera.
			var mousePostion = RealDUtilities.GetStereoscopicCameraMousePosition();
			
			//	Direct ray cast from the camera through the screen point of the current mouse position.
			Ray direceRay = _buttonMain.RenderCamera.ScreenPointToRay (mousePostion);
			RaycastHit hinfo;
			
			//	If the ray does not intersect the collider of main button, 
			//  call OnMouseExit manually.
			if(!_buttonMain.GetComponent<Collider>().Raycast(direceRay, out hinfo, Mathf.Infinity))
			{
				this.OnMouseExit();
			}
		}
    }
}
