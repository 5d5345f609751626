/*
 * Keeps the intro panel's children inactive until LoadingFinished arrives, then either shows the
 * panel or, when auto-play on reload is set and play was already pressed in this run, plays at
 * once. Playing fades the camera to black, swaps the Intro state for the map intro state with a
 * camera pan-out and a fade back in, then ends the map intro state after that fade.
 */
using UnityEngine;

public class PanelIntroPlayButton : PanelUtility
{
	/// <summary>
	/// Static, so a press in any instance is remembered after this panel is reloaded.
	/// </summary>
	protected static bool sm_PressedPlay;

	protected bool m_AutoPlayOnReload;

	protected bool m_PressedPlay;

	public override void OnEnable()
	{
		base.OnEnable();
		Messenger.AddListener(base.gameObject, MsgKeys.LoadingFinished, OnLoadingFinished);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		Messenger.RemoveListener(base.gameObject, MsgKeys.LoadingFinished, OnLoadingFinished);
	}

	public override void Start()
	{
		EnableChildren(active: false);
	}

	private void OnLoadingFinished()
	{
		if (m_AutoPlayOnReload && sm_PressedPlay)
		{
			PlayGame();
		}
		else
		{
			EnableChildren(active: true);
			BringIn();
		}
	}

	private void EnableChildren(bool active)
	{
		for (int i = 0; i < base.transform.childCount; i++)
		{
			base.transform.GetChild(i).gameObject.SetActive(active);
		}
	}

	private void PlayGame()
	{
		// The instance flag stops a second press from starting another fade sequence.
		if (!m_PressedPlay)
		{
			m_PressedPlay = (sm_PressedPlay = true);
			Color color = Color.black;
			Color color2 = color;
			color.a = 0f;
			EZAnimation.EASING_TYPE animType = EZAnimation.EASING_TYPE.Linear;
			float delay = 0.2f;
			Messenger<Color, Color, EZAnimation.EASING_TYPE, float>.BroadcastToAllListeners("DoCameraFade", ref color, ref color2, ref animType, ref delay);
			// SwapStates runs when the 0.2-second fade-out ends.
			Invoke("SwapStates", delay);
		}
	}

	private void SwapStates()
	{
		// The map intro state begins before the Intro state ends.
		MenuState state = MenuState.MainMenuMapIntro;
		Messenger<MenuState>.BroadcastToAllListeners("BeginMenuState", ref state);
		MenuState state2 = MenuState.Intro;
		Messenger<MenuState>.BroadcastToAllListeners("EndMenuState", ref state2);
		Color color = Color.black;
		Color color2 = color;
		color2.a = 0f;
		EZAnimation.EASING_TYPE animType = EZAnimation.EASING_TYPE.Linear;
		float delay = 0.4f;
		Messenger<Color, Color, EZAnimation.EASING_TYPE, float>.BroadcastToAllListeners("DoCameraFade", ref color, ref color2, ref animType, ref delay);
		float panAmount = 150f;
		Messenger<float>.BroadcastToAllListeners("PullCameraPanOut", ref panAmount);
		Invoke("EndMapIntroState", delay);
	}

	private void EndMapIntroState()
	{
		MenuState state = MenuState.MainMenuMapIntro;
		Messenger<MenuState>.BroadcastToAllListeners("EndMenuState", ref state);
	}
}
