/*
 * Hides a scoreboard element's child renderers at start and shows them when the match-end
 * scoreboard message arrives. In single-player mode it stays hidden unless _showOffline is set.
 */
using UnityEngine;

public class ShowOnVictoryDefeat : MonoBehaviour
{

	public bool _showOffline;
	public bool _onlyHideText = true;
	public bool _enableTabOnShow = true;

	void Start()
	{
		Show(false);
	}

	void OnEnable()
	{
		Messenger<string, string>.AddListener(gameObject, MsgKeys.DisplayMatchEndScoreboard, OnDisplayMatchEnd);
	}

	void OnDisable()
	{
		Messenger<string, string>.RemoveListener(gameObject, MsgKeys.DisplayMatchEndScoreboard, OnDisplayMatchEnd);
	}

	void OnDisplayMatchEnd(ref string PlayerStatsString, ref string Gamedata)
	{
		// The player mode comes back through the ref argument. It starts as Singleplayer, so when
		// no listener answers, this is treated as offline.
		if (!_showOffline) {
			Arbiter.PlayerMode _mode = Arbiter.PlayerMode.Singleplayer;
			Messenger<Arbiter.PlayerMode>.BroadcastToAllListeners("GetPlayerMode", ref _mode);
			if (_mode == Arbiter.PlayerMode.Singleplayer)
				return;
		}

		Show(true);
	}

	private void Show(bool show)
	{
		// Passing true includes inactive children. The object's own renderer is skipped, so only
		// its children are toggled.
		Renderer[] _rends = GetComponentsInChildren<Renderer>(true);

		foreach (Renderer _r in _rends)
			if (_r.gameObject != gameObject)
				_r.enabled = show;

		if (_enableTabOnShow) {
			UIPanelTab _tab = GetComponent<UIPanelTab>();
			if (_tab != null)
				_tab.Value = show;
		}

		// The two flags select one of two paths. When true, only the control's interactivity is
		// switched. When false, the SpriteRoot is hidden or shown.
		if (_onlyHideText) {
			AutoSpriteControlBase _autoSprControl = GetComponent(typeof(AutoSpriteControlBase)) as AutoSpriteControlBase;
			_autoSprControl.controlIsEnabled = show;
		}

		if (!_onlyHideText) {
			SpriteRoot _rotateController = GetComponent(typeof(SpriteRoot)) as SpriteRoot;
			_rotateController.Hide(!show);
		}

	}
}
