using UnityEngine;
using Xunit;

/// <summary>
/// The game's code on the smaller library stand-ins: a key rebound through the rebind controls is what
/// InputAdapter then reads.
/// </summary>
[Collection("Engine")]
public class LibsTests : System.IDisposable
{
	// InputAdapter's key tables take each name once per process, so the game's initializer runs once.
	static bool s_KeysSet;

	public LibsTests()
	{
		EngineDriver.Reset();
		if (!s_KeysSet)
		{
			s_KeysSet = true;
			new GameObject("cInput").AddComponent<cInputInitializer>();
			EngineDriver.Step(0.02f);
		}
		cInput.ResetInputs();
		InputAdapter.SetCurrentInputMode(InputAdapter.InputType.Input_Legacy);
	}

	public void Dispose() { EngineDriver.Reset(); }

	static int InputIndex(string name)
	{
		for (int i = 0; i < cInput.length; i++)
		{
			if (cInput.GetText(i, 0) == name) return i;
		}
		return -1;
	}

	static UIButton Button(string name, MonoBehaviour target, string method)
	{
		UIButton button = new GameObject(name).AddComponent<UIButton>();
		button.scriptWithMethodToInvoke = target;
		button.methodToInvoke = method;
		return button;
	}

	static void Press(UIButton button)
	{
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		button.OnInput(ref ptr);
		EngineDriver.Step(0.02f);
	}

	static bool KeyDown(KeyCode key, System.Func<bool> read)
	{
		Input.KeysDown.Add(key);
		Input.KeysHeld.Add(key);
		try { return read(); }
		finally { Input.KeysDown.Remove(key); Input.KeysHeld.Remove(key); }
	}

	static RebindControlsItemContainer RebindRow(int index)
	{
		RebindControlsItemContainer row = new GameObject("Row").AddComponent<RebindControlsItemContainer>();
		row.m_KeyNameText = new GameObject("Name").AddComponent<SpriteText>();
		row.m_PrimaryKeyNameText = new GameObject("Primary").AddComponent<SpriteText>();
		row.m_SecondaryKeyNameText = new GameObject("Secondary").AddComponent<SpriteText>();
		row.m_PrimaryButton = Button("PrimaryButton", row, "OnRequestRebindPrimaryKey");
		row.m_SecondaryButton = Button("SecondaryButton", row, "OnRequestRebindSecondaryKey");
		row.inputIndex = index;
		return row;
	}

	[Fact]
	public void KeyReboundInTheRebindControlsIsWhatInputAdapterReads()
	{
		int index = InputIndex(Constants.KeyFireDragonSecondary);
		RebindControlsItemContainer row = RebindRow(index);
		Assert.True(KeyDown(KeyCode.W, () => InputAdapter.GetKeyDown(Constants.KeyBindID.KeyFireDragonSecondary)));

		Press(row.m_PrimaryButton);
		Assert.True(cInput.scanning);
		Assert.False(row.m_PrimaryButton.gameObject.activeSelf);

		// The next key pressed takes the primary slot; the row shows it once scanning ends.
		Input.KeysDown.Add(KeyCode.K);
		EngineDriver.Step(0.02f);
		Input.KeysDown.Clear();
		EngineDriver.Step(0.02f);
		Assert.False(cInput.scanning);
		Assert.Equal("K", row.m_PrimaryKeyNameText.Text);
		Assert.True(row.m_PrimaryButton.gameObject.activeSelf);

		Assert.True(KeyDown(KeyCode.K, () => InputAdapter.GetKeyDown(Constants.KeyBindID.KeyFireDragonSecondary)));
		Assert.False(KeyDown(KeyCode.W, () => InputAdapter.GetKeyDown(Constants.KeyBindID.KeyFireDragonSecondary)));
		// The secondary key is untouched.
		Assert.True(KeyDown(KeyCode.X, () => InputAdapter.GetKey(Constants.KeyBindID.KeyFireDragonSecondary)));
	}

	[Fact]
	public void DefaultsButtonInTheRebindPanelRestoresTheDefaultKeys()
	{
		int index = InputIndex(Constants.KeyFireDragonSecondary);
		RebindControlsItemContainer row = RebindRow(index);
		Press(row.m_SecondaryButton);
		Input.KeysDown.Add(KeyCode.J);
		EngineDriver.Step(0.02f);
		Input.KeysDown.Clear();
		Assert.Equal("J", cInput.GetText(index, 2));

		GameObject panel = new GameObject("Rebind");
		panel.AddComponent<UIPanel>();
		PanelRebindControls rebind = panel.AddComponent<PanelRebindControls>();
		Press(Button("Defaults", rebind, "DefaultsButtonPressed"));

		Assert.Equal("X", cInput.GetText(index, 2));
		Assert.False(KeyDown(KeyCode.J, () => InputAdapter.GetKey(Constants.KeyBindID.KeyFireDragonSecondary)));
	}
}
