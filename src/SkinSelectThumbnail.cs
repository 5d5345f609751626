/*
 * Drives one thumbnail button in a skin picker. SetFromOption loads the option's image and enables
 * or locks the button based on CanSelect. A press passes the option to the delegate given in
 * SetButtonPressCallback.
 */
using UnityEngine;

public class SkinSelectThumbnail : MonoBehaviour 
{
	public delegate void ButtonPressDelegate(QuavaVoAPIModels.Option option);
	
	public PackedSprite m_LockedIcon;
	public WebUIImage m_ThumbnailImage;
	public UIRadioBtn m_Button;
	
	protected QuavaVoAPIModels.Option m_Option = null;
	
	protected ButtonPressDelegate m_BtnPressDelegate = null;
	
	
	void Awake () 
	{
		// configure the button callback
		if (null != m_Button)
		{
			// The radio button calls OnButtonPress by name on this script, so renaming that method
			// breaks the button.
			m_Button.scriptWithMethodToInvoke = this;
			m_Button.methodToInvoke = "OnButtonPress";
		}
	}
	
	public void SetFromOption(QuavaVoAPIModels.Option option)
	{
		m_Option = option;
		// A null option is stored as null, and the image, lock icon and button are left unchanged.
		if (m_Option != null)
		{
			bool CanSelect = this.CanSelect();
			
			if (null != m_ThumbnailImage)
				m_ThumbnailImage.LoadImage(m_Option.ThumbnailUrl);
			if (null != m_LockedIcon)
				Utilities.HideAllRecursively(m_LockedIcon.gameObject, CanSelect);
			if (null != m_Button)
				m_Button.controlIsEnabled = CanSelect;
		}
	}
	
	protected bool CanSelect()
	{
		// Options of type "ship" are always selectable. Other options need the option to be owned
		// or the dev setting to be on.
		return (m_Option.Type == "ship" || EndGamesAPIUtilities.GetHasOption(m_Option.OptionID) || GlobalSettings.IsDev);
	}
	
	public void SetButtonPressCallback(ButtonPressDelegate callback)
	{
		m_BtnPressDelegate = callback;
	}
	
	public void SetSelected()
	{
		if (null != m_Button)
			m_Button.Value = true;
	}
	
	void OnButtonPress()
	{
		// CanSelect is checked again at press time, and the press is ignored when no option or
		// callback is set.
		if (m_Option != null && m_BtnPressDelegate != null && CanSelect())
		{
			m_BtnPressDelegate(m_Option);
		}
	}
}
