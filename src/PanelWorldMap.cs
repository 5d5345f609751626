/*
 * Shows the image of the option whose ID is OptionID in the attached WebUIImage, and retries until
 * that option can be looked up.
 */
using API;
using API.Utility.WebImage;
using static QuavaVoAPIModels;
using UnityEngine;

[RequireComponent(typeof(WebUIImage))]
public class PanelWorldMap : MonoBehaviour 
{
	public int OptionID;
	private WebUIImage m_MainImage;

	public void Awake()
	{
		m_MainImage = GetComponent<WebUIImage>();
	}

	public void Start()
	{
		ApplyImage();
	}

	public void ApplyImage()
	{
		if(null == m_MainImage)
			return;

		Option option = null;
		if(!EndGamesAPIUtilities.GetOption(OptionID, out option, ENDGames.Localization.Locale.xx))
		{
			// With a zero delay, Invoke runs ApplyImage again on a later frame, so this polls
			// until GetOption succeeds.
			Invoke("ApplyImage",0f);
			return;
		}

		m_MainImage.Hide(false);

		if(null != option && !string.IsNullOrEmpty(option.ImageUrl))
			m_MainImage.LoadImage(option.ImageUrl);
	}
}
