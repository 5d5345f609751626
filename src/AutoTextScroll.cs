using System;
using UnityEngine;

/// <summary>
/// This script adds the ability to scroll text if it is wider than the size set by 'maxWidth'
/// </summary>
public class AutoTextScroll : MonoBehaviour
{
	// The SpriteText attached to this object
	public SpriteText _SpriteText;
	
	// The scroll velocity of the text, in world units
	public float _ScrollSpeedX  = 0.5f;
	
	// The amount of time the text will wait before starting the scroll
	public float _DelayAtStart  = 2.0f;
	
	// The amount of time the text will wait at the end of the scroll before returning to the start position
	public float _DelayAtEnd    = 2.0f;
	
	// Internal reference to the transform of the SpriteText
	private Transform _SpriteTransform = null;
	
	// If the SpriteText needs to be clipped to its maxWidth
	private bool	  _RequiresXScroll = false;
	private Renderer  _Renderer		   = null;
	private bool	  _NeedsClipping   = false;
	
	// When _RequiresXScroll is false, the computed width of the text
	private float _MaxPossibleWidth;
	
	// When _RequiresXScroll is true, the computed difference between the full width and maxWidth
	private float _OffsetDeltaX;
	
	// Enum keeping track of the current state of the scroll
	private enum ScrollState
	{
		START,
		SCROLLING,
		END
	};
	
	// The current stage of the scroll
	private ScrollState _ScrollState;
	private float       _ScrollTime;
	
	private string _LastString = string.Empty;
	private Vector3 _LastPosition = Vector3.zero;
	
	// Use this for initialization
	private void Start ()
	{
		Reset();
	}
	
	// Find and cache all the components and references
	public void Reset()
	{
		_Renderer = GetComponent<Renderer>();
		
		if(null != _SpriteText)
		{
			_SpriteTransform = _SpriteText.transform;
			// The offset is cleared before measuring so the clip starts from the unscrolled text.
			_SpriteText.offsetX = 0.0f;
			
			UpdateClip();
		}
		
		_ScrollState = ScrollState.START;
		_ScrollTime  = Time.time;
	}
	
	// Clips the SpriteText according to the needs to scroll
	public void UpdateClip()
	{
		if( null == _SpriteText )
			return;
		
		// While the renderer is hidden, measuring is put off. _NeedsClipping makes Update retry
		// every frame until the text becomes visible.
		if( null != _Renderer && !_Renderer.isVisible )
		{
			_RequiresXScroll = false;
			_NeedsClipping   = true;
			
			return;
		}
		
		_NeedsClipping   = false;
		_LastPosition    = _SpriteTransform.position;
		_LastString      = _SpriteText.text;
		
		_MaxPossibleWidth = _SpriteText.GetFullWidth();
		// This is how far the text must slide. For example, a full width of 5 with a maxWidth of 3
		// scrolls until offsetX reaches -2.
		_OffsetDeltaX     = _MaxPossibleWidth - _SpriteText.maxWidth;
		// A maxWidth of zero or less means no limit, so the text never scrolls.
		_RequiresXScroll  = (_SpriteText.maxWidth > 0) && (_MaxPossibleWidth > _SpriteText.maxWidth);
		
		if(_RequiresXScroll)
		{
			int    lLineCount          = (!_SpriteText.multiline) ? (1) : (_SpriteText.GetDisplayLineCount());
			float  lLineSpaceOffset    = _SpriteText.LineSpan - _SpriteText.characterSize;
			// The first line takes characterSize and each extra line takes LineSpan. For example,
			// a size of 1, a span of 1.2 and 3 lines give 1 + 0.2*... no: 3 + 0.2*2 = 3.4.
			float  lTotalHeight        = _SpriteText.characterSize * lLineCount + (lLineSpaceOffset) * ( lLineCount - 1 );
			float  lTotalHeightHalf    = lTotalHeight * 0.5f;
			
			float  lTextWidth          = _SpriteText.maxWidth;	
			float  lTextWidthHalf      = lTextWidth * 0.5f;
			float  lLeft               = 0.0f;
			float  lRight              = 0.0f;

			float  lTop                = 0.0f;
			float  lBottom             = 0.0f;
			
			// The anchor decides where the local origin sits inside the clip box. A left anchor
			// grows the box rightward from 0, and a centre anchor splits it evenly.
			switch( _SpriteText.anchor )
			{
			case SpriteText.Anchor_Pos.Upper_Left:
			case SpriteText.Anchor_Pos.Middle_Left:
			case SpriteText.Anchor_Pos.Lower_Left:
				lLeft  = 0;
				lRight = (  lTextWidthHalf * 2 );
				break;
			case SpriteText.Anchor_Pos.Upper_Center:
			case SpriteText.Anchor_Pos.Middle_Center:
			case SpriteText.Anchor_Pos.Lower_Center:
				lLeft  = -(  lTextWidthHalf );
				lRight = (  lTextWidthHalf );
				break;
			case SpriteText.Anchor_Pos.Upper_Right:
			case SpriteText.Anchor_Pos.Middle_Right:
			case SpriteText.Anchor_Pos.Lower_Right:
				lLeft  = -(  lTextWidthHalf * 2 );
				lRight = 0;
				break;
			}
			
			switch( _SpriteText.anchor )
			{
			case SpriteText.Anchor_Pos.Lower_Right:
			case SpriteText.Anchor_Pos.Lower_Left:
			case SpriteText.Anchor_Pos.Lower_Center:
				lTop	  =  lTotalHeightHalf * 2;	
				lBottom	  = 0;
				break;
			case SpriteText.Anchor_Pos.Middle_Right:
			case SpriteText.Anchor_Pos.Middle_Left:
			case SpriteText.Anchor_Pos.Middle_Center:
				lTop	  =  lTotalHeightHalf;
				lBottom   = -lTotalHeightHalf;
				break;
			case SpriteText.Anchor_Pos.Upper_Right:
			case SpriteText.Anchor_Pos.Upper_Left:
			case SpriteText.Anchor_Pos.Upper_Center:
				lTop = 0;
				lBottom   = -(lTotalHeightHalf * 2);
				break;
			}
			
			// The corners are top-left, top-right and bottom-left in local space, then mapped to
			// world space. Because of that, the clip must be rebuilt whenever the transform moves.
			Rect3D r = new Rect3D(new Vector3(lLeft,  lTop, 0.0f),
								  new Vector3(lRight, lTop, 0.0f),
								  new Vector3(lLeft,  lBottom, 0.0f));
			Rect3D rect3D = Rect3D.MultFast( r, _SpriteText.transform.localToWorldMatrix );
			
			_SpriteText.ClippingRectText = rect3D;
		}
		else
		{
			_SpriteText.UnclipText();
		}
	}
	
	// Update is called once per frame
	public void Update ()
	{
		if( null == _SpriteText )
			return;
		
		if( _SpriteText.text != _LastString )
		{
			// New text restarts from the left and waits _DelayAtStart again.
			_SpriteText.offsetX = 0.0f;
			
			UpdateClip();
			
			_ScrollState = ScrollState.START;
			_ScrollTime  = Time.time;
		}
		else if( _LastPosition != _SpriteTransform.position
				 || _NeedsClipping )
		{
			// The clip rect is in world space, so any movement makes it stale.
			UpdateClip();
		}
		
		// Do not proceed if there is no need for scrolling
		if(false == _RequiresXScroll )
			return;
		
		// Update the computation of X scrolling
		switch( _ScrollState )
		{
		case ScrollState.START:
			if(Time.time - _ScrollTime > _DelayAtStart)
			{
				_ScrollState = ScrollState.SCROLLING;
				_ScrollTime  = Time.time;
			}
			break;
		case ScrollState.SCROLLING:
			_SpriteText.offsetX -= _ScrollSpeedX * Time.deltaTime;
			
			// Clamp so the last character stops exactly at the right edge rather than
			// overshooting.
			if(_SpriteText.offsetX < -_OffsetDeltaX)
			{
				_SpriteText.offsetX = -_OffsetDeltaX;
				_ScrollState = ScrollState.END;
				_ScrollTime  = Time.time;
			}
			
			_SpriteText.UpdateMesh();
			break;
		case ScrollState.END:
			if(Time.time - _ScrollTime > _DelayAtEnd)
			{
				// Jump straight back to the start instead of scrolling back.
				_SpriteText.offsetX = 0.0f;
				_SpriteText.UpdateMesh();
				_ScrollState = ScrollState.START;
				_ScrollTime  = Time.time;
			}
			break;
		}
	}

	public static void ResetAll(GameObject obj)
	{
		if(null != obj)
		{
			// Passing true includes inactive children, so hidden labels are reset too.
			AutoTextScroll[] lAutoTextScrollList = obj.GetComponentsInChildren<AutoTextScroll>(true);
            foreach (AutoTextScroll lAutoTextScroll in lAutoTextScrollList)
            {
                lAutoTextScroll.Reset();
            }
		}
	}
}
