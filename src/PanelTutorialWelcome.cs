/*
 * Plays an optional effect when the panel starts coming in. Skip opens a tutorial-skip message
 * box, passing this script and the name "Skip_Confirm". Skip_Confirm marks the tutorial complete
 * and loads the startup zone.
 */
using UnityEngine;

public class PanelTutorialWelcome : PanelUtility
{
    public int m_PreviewDragonSkin = -1;
    public int m_PreviewWeaponSkin = -1;
    public int m_PreviewAvatarSkin = -1;

	public int m_PreviewDragon;
	public int m_PreviewWeapon;
	public int m_PreviewAvatar;

	public BasicEffect m_EffectOnBringIn;

	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);

		if (null != m_EffectOnBringIn)
		{
			BasicEffect.PlayEffect(gameObject, m_EffectOnBringIn);
		}
	}

	#region Public callbacks

	private void Skip()
	{
		UnityEngine.MonoBehaviour CallbackScript = this;
		// This string must stay the same as the name of the Skip_Confirm method below, since the
		// box is handed only the script and this name.
		var CallbackMessage = "Skip_Confirm";
		var Message = string.Empty;

		var MsgBoxPrefabName = "MessageBox_TutorialSkip";
		Messenger<string, UnityEngine.MonoBehaviour, string, string>.BroadcastToAllListeners("MessageBox", ref MsgBoxPrefabName, ref CallbackScript, ref CallbackMessage, ref Message);
	}

	private void Skip_Confirm()
	{
		Messenger.BroadcastToAllListeners("MarkTutorialComplete");
		Debug.Log("Skipping Tutorial - Loading Main Menu");
		UserPressedExit.LoadScene("Zone-Startup");
	}

	#endregion
}
