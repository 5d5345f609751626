/*
 * A loading panel that survives scene loads and is dismissed when "HideLoading" is broadcast. When
 * its dismiss transition ends it broadcasts LoadingFinished, then, if m_DestroyOnDismiss is set,
 * destroys its game object after m_DestroyDelay seconds.
 */
using UnityEngine;

public class PanelInitialLoading : PanelUtility
{
	public bool m_DestroyOnDismiss = true;

	public float m_DestroyDelay;

	public override void Awake()
	{
		base.Awake();
		UnityEngine.Object.DontDestroyOnLoad(this);
	}

	public override void OnEnable()
	{
		base.OnEnable();
		Messenger.AddListener(base.gameObject, "HideLoading", OnHideLoading);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		Messenger.RemoveListener(base.gameObject, "HideLoading", OnHideLoading);
	}

	private void OnHideLoading()
	{
		Dismiss();
	}

	public override void OnDismissEnd(EZTransition EZTFinished)
	{
		base.OnDismissEnd(EZTFinished);
		Messenger.BroadcastToAllListeners(MsgKeys.LoadingFinished);
		if (m_DestroyOnDismiss)
		{
			Invoke("DestroySelf", m_DestroyDelay);
		}
	}

	private void DestroySelf()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
