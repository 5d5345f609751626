using UnityEngine;

/// <summary>
/// This script is a class that controls auto sizing on text
/// </summary>
public class AutoTextSize : MonoBehaviour
{
	// The text that needs the Auto Sizing
	public  SpriteText _SpriteText;
	
	// The maximum 
	public  float	   _MaxHeight;
	
	// Should this script only shrink the text?
	public  bool       _OnlyShrink = true;
	
	// The original characterSize in the component
	private float      _OriginalCharacterSize;
	private string	   _LastString	= string.Empty;
	
	// Awake is called when the instance is loaded
	private void Awake()
	{
		if(null == _SpriteText)
		{
			_SpriteText = GetComponent<SpriteText>();
		}
	}
	
	// Use this for initialization
	private void Start ()
	{
		// Unity gives no order between components' Start calls, so the SpriteText is set up here
		// before it is measured.
		if(null != _SpriteText)
			_SpriteText.Start();
		
		Reset();
	}
	
	public void Reset()
	{
		if(null != _SpriteText)
		{
			// The size at this moment becomes the baseline. Calling Reset after a shrink keeps the
			// shrunk size.
			_OriginalCharacterSize = _SpriteText.characterSize;
			UpdateSize();
		}
	}

	public void UpdateSize()
	{
		if( null == _SpriteText )
			return;
		
		_LastString			= _SpriteText.text;
		
		if(_MaxHeight > 0.0f)
		{
			
			// Restore the characterSize if needed
			if(!Utilities.AreFloatsEqual(_SpriteText.characterSize, _OriginalCharacterSize))
			{
				// Start from the baseline each time so shrinks don't compound and shorter text can
				// grow back.
				_SpriteText.SetCharacterSize(_OriginalCharacterSize);
			}
			
			// Each pass takes 95 percent of the size, for example 1, then 0.95, then 0.9025, until
			// the lines fit. A _MaxHeight of zero or less skips sizing.
			while((_SpriteText.LineSpan * _SpriteText.GetDisplayLineCount()) > _MaxHeight)
			{
				_SpriteText.SetCharacterSize(_SpriteText.characterSize * 0.95f);	
			}
		}
	}
	
	// Update is called once per frame
	public void Update()
	{
		if( null == _SpriteText )
			return;
		
		if( _SpriteText.text != _LastString )
		{
			UpdateSize();
		}	
	}
}
