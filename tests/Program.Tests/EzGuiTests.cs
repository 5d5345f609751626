using UnityEngine;
using Xunit;
using static TestHarness;

/// <summary>
/// The game's panels and buttons on the EZ GUI stand-in: panels brought in and dismissed through a
/// UIPanelManager run their PanelUtility code, and pressed buttons run the methods they name.
/// </summary>
[Collection("Engine")]
public class EzGuiTests : System.IDisposable
{
	// Only this test's objects are destroyed afterwards, so tests of other classes keep theirs.
	readonly System.Collections.Generic.List<GameObject> m_objects = new System.Collections.Generic.List<GameObject>();

	GameObject Make(string name)
	{
		GameObject go = new GameObject(name);
		m_objects.Add(go);
		return go;
	}

	public void Dispose()
	{
		foreach (GameObject go in m_objects) if (go != null) Object.DestroyImmediate(go);
	}

	// A panel under the menu whose PanelObjectControl shows the returned sprite while the panel is in.
	PackedSprite AddPanel(GameObject menu, string name, out UIPanel panel)
	{
		GameObject go = Make(name);
		go.transform.parent = menu.transform;
		panel = go.AddComponent<UIPanel>();
		PackedSprite backdrop = Make(name + "Backdrop").AddComponent<PackedSprite>();
		backdrop.Hide(true);
		go.AddComponent<PanelObjectControl>().m_ObjectsToHideOnDismiss = new GameObject[] { backdrop.gameObject };
		return backdrop;
	}

	[Fact]
	public void PressedButtonRunsTheMethodItNames()
	{
		GameObject pageGo = Make("Page");
		pageGo.AddComponent<UIPanel>();
		PanelTechDropdownEntry page = pageGo.AddComponent<PanelTechDropdownEntry>();
		page.SetPageNumber(3);
		UIButton button = Make("PageButton").AddComponent<UIButton>();
		button.scriptWithMethodToInvoke = page;
		button.methodToInvoke = "OnSelect";

		GameObject listener = Make("Listener");
		int selected = -1;
		Callback<int> onSelected = (ref int number) => selected = number;
		Messenger<int>.AddListener(listener, "TechPageSelected", onSelected);
		try
		{
			// The method is called by name through Invoke, as EZ GUI does: in the next frame.
			Press(button);
			Assert.Equal(3, selected);
		}
		finally
		{
			Messenger<int>.RemoveListener(listener, "TechPageSelected", onSelected);
		}
	}

	[Fact]
	public void DisabledMultipleInvokeButtonRunsNothingUntilEnabled()
	{
		GameObject menu = Make("Menu");
		UIPanelManager manager = menu.AddComponent<UIPanelManager>();
		UIPanel rebindPanel;
		PackedSprite backdrop = AddPanel(menu, "Rebind", out rebindPanel);
		PanelRebindControls rebind = rebindPanel.gameObject.AddComponent<PanelRebindControls>();
		manager.BringIn(rebindPanel);

		UIButtonMultipleInvoke button = Make("Close").AddComponent<UIButtonMultipleInvoke>();
		UIButtonMultipleInvoke.InvokeStruct close = new UIButtonMultipleInvoke.InvokeStruct();
		close.Behavior = rebind;
		close.Method = "OnDismissPressed";
		close.whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
		button.m_InvokeActions = new UIButtonMultipleInvoke.InvokeStruct[] { close };

		button.controlIsEnabled = false;
		Press(button);
		Assert.False(backdrop.IsHidden());

		button.controlIsEnabled = true;
		Press(button);
		Assert.True(backdrop.IsHidden());
	}

	[Fact]
	public void GamepadRightInAHorizontalListFocusesTheNextItem()
	{
		Make("Gamepad").AddComponent<UIGamepadManager>();
		UIScrollList list = Make("List").AddComponent<UIScrollList>();
		list.orientation = UIScrollList.ORIENTATION.HORIZONTAL;
		UIListButton[] items = new UIListButton[3];
		for (int i = 0; i < 3; i++) list.AddItem(items[i] = Make("Item" + i).AddComponent<UIListButton>());
		UIGamepadCompass compass = list.gameObject.AddComponent<UIGamepadCompass>();
		compass.scrollList = list;
		UIGamepadManager.instance.GetUIGamepadInfo(list.gameObject).lastHoveredListButton = items[1];
		Assert.Same(items[2].gameObject, compass.GetNext(UIGamepadManager.GAMEPAD_DIRECTION.RIGHT));
		Assert.Same(items[0].gameObject, compass.GetNext(UIGamepadManager.GAMEPAD_DIRECTION.LEFT));
	}

	[Fact]
	public void LoadingPanelDismissedOnHideLoadingAnnouncesTheEndAndGoes()
	{
		GameObject go = Make("Loading");
		go.AddComponent<UIPanel>();
		PanelInitialLoading loading = go.AddComponent<PanelInitialLoading>();
		loading.m_DestroyDelay = 0.5f;

		GameObject listener = Make("Listener");
		int finished = 0;
		Callback onFinished = () => finished++;
		Messenger.AddListener(listener, MsgKeys.LoadingFinished, onFinished);
		try
		{
			Messenger.BroadcastToAllListeners("HideLoading");
			// The dismiss transition ends at once, so its end delegate has already run.
			Assert.Equal(1, finished);

			EngineDriver.Step(0.1f);
			Assert.True(loading != null);
			for (int i = 0; i < 6; i++) EngineDriver.Step(0.1f);
			Assert.True(loading == null);
		}
		finally
		{
			Messenger.RemoveListener(listener, MsgKeys.LoadingFinished, onFinished);
		}
	}

	[Fact]
	public void RegenManaTooltipShowsItsAreaRadiusAsTheRadius()
	{
		// The launcher's projectile restores mana within 30 for 8 seconds; the tooltip's second stat is the radius.
		Projectile projectile = EngineDriver.Prefab("RegenManaAura", typeof(Projectile)).GetComponent<Projectile>();
		projectile.m_AreaOfEffectRadius = 30f;
		projectile.m_Lifetime = 8f;
		LoadoutLauncher launcher = EngineDriver.Prefab("RegenMana", typeof(LoadoutLauncher)).GetComponent<LoadoutLauncher>();
		launcher.m_ProjectilePrefab = projectile;
		GameObject tooltip = Make("Tooltip");
		GameObject radius = Make("Text_Stats2");
		radius.transform.parent = tooltip.transform;
		radius.AddComponent<SpriteText>();
		tooltip.AddComponent<UITooltip_Loadout_RegenMana>().UpdateTooltipValues(launcher);
		Assert.Equal("30", radius.GetComponent<SpriteText>().Text);
	}
}
