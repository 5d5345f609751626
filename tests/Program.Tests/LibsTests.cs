using UnityEngine;
using Xunit;
using static TestHarness;

/// <summary>
/// The game's code on the smaller library stand-ins: a key rebound through the rebind controls is what
/// InputAdapter then reads; AIControl steers along the path it is given; the leaderboard XML fills the
/// leaderboard tables; Steam starts and takes achievements once its stats have arrived.
/// </summary>
[Collection("Engine")]
public class LibsTests : System.IDisposable
{
	// InputAdapter's key tables take each name once per process, so the game's initializer runs once.
	static bool s_KeysSet;

	public LibsTests()
	{
		Reset();
		if (!s_KeysSet)
		{
			s_KeysSet = true;
			new GameObject("cInput").AddComponent<cInputInitializer>();
			EngineDriver.Step(0.02f);
		}
		cInput.ResetInputs();
		InputAdapter.SetCurrentInputMode(InputAdapter.InputType.Input_Legacy);
	}

	public void Dispose() { Reset(); cInput.ResetInputs(); }

	internal static int InputIndex(string name)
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

	internal static bool KeyDown(KeyCode key, System.Func<bool> read)
	{
		Input.KeysDown.Add(key);
		Input.KeysHeld.Add(key);
		try { return read(); }
		finally { Input.KeysDown.Remove(key); Input.KeysHeld.Remove(key); }
	}

	internal static RebindControlsItemContainer RebindRow(int index)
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

	// A DOTA leaderboard as the server sends it: player i has rank i+1, handle Pi, account 1000+i and 100-i wins.
	static string DotaLeaderboard(int players)
	{
		System.Text.StringBuilder xml = new System.Text.StringBuilder("<?xml version=\"1.0\"?><DotaModel><Leaders>");
		for (int i = 0; i < players; i++)
		{
			xml.AppendFormat("<DotaStatRanked><rank>{0}</rank><handle>P{1}</handle><killsPlayer>12</killsPlayer><deathsPlayer>5</deathsPlayer>" +
				"<scrapCollected>30</scrapCollected><wins>{2}</wins><endAccountID>{3}</endAccountID><founderSince/></DotaStatRanked>",
				i + 1, i, 100 - i, 1000 + i);
		}
		return xml.Append("</Leaders></DotaModel>").ToString();
	}

	static void SendLeaderboard(string xml)
	{
		GameMode.GameModeEnum mode = GameMode.GameModeEnum.DOTA;
		Messenger<string, GameMode.GameModeEnum>.BroadcastToAllListeners("LeaderboardRefreshed", ref xml, ref mode);
	}

	[Fact]
	public void LeaderboardXmlFillsTheStatsTableRowsUpToEight()
	{
		StatsTableLeaderboard table = new GameObject("Leaderboard").AddComponent<StatsTableLeaderboard>();
		table.m_RowsScrollList = new GameObject("Rows").AddComponent<UIScrollList>();
		table.m_DataRowTemplatePrefab = EngineDriver.Prefab("LeaderboardRow", typeof(UIListItem), typeof(UITableRow));

		SendLeaderboard(DotaLeaderboard(3));
		Assert.Equal(3, table.m_RowsScrollList.Count);
		Assert.NotNull(((UIListItem)table.m_RowsScrollList.GetItem(2)).GetComponent<UITableRow>());

		table.m_RowsScrollList.ClearList(true);
		SendLeaderboard(DotaLeaderboard(12));
		Assert.Equal(8, table.m_RowsScrollList.Count);

		// Text that is not XML gives no rows.
		table.m_RowsScrollList.ClearList(true);
		SendLeaderboard("<DotaModel><Leaders>");
		Assert.Equal(0, table.m_RowsScrollList.Count);
	}

	[Fact]
	public void LeaderboardXmlFillsTheStartupLeaderboardWindowEndingOnThePlayer()
	{
		GameObject go = new GameObject("StartupLeaderboard");
		go.AddComponent<UIPanel>();
		StartupLeaderboardManager board = go.AddComponent<StartupLeaderboardManager>();
		board.m_Mode = GameMode.GameModeEnum.DOTA;
		board.m_TextColorNormal = Color.white;
		board.m_TextColorSelf = Color.yellow;
		board.m_Names = new SpriteText[3];
		board.m_Ranks = new SpriteText[3];
		board.m_Score = new SpriteText[3];
		for (int i = 0; i < 3; i++)
		{
			board.m_Names[i] = new GameObject("Name" + i).AddComponent<SpriteText>();
			board.m_Ranks[i] = new GameObject("Rank" + i).AddComponent<SpriteText>();
			board.m_Score[i] = new GameObject("Score" + i).AddComponent<SpriteText>();
		}
		GameObject login = new GameObject("Login");
		Callback<long, string, string> loginInfo = (ref long id, ref string name, ref string country) => id = 1005;
		Messenger<long, string, string>.AddListener(login, MsgKeys.GetLoginInfo, loginInfo);
		try
		{
			bool show = true;
			GameMode.GameModeEnum mode = GameMode.GameModeEnum.DOTA;
			Messenger<bool, GameMode.GameModeEnum>.BroadcastToAllListeners("UIShowStartupLeaderboard", ref show, ref mode);
			SendLeaderboard(DotaLeaderboard(8));
		}
		finally
		{
			Messenger<long, string, string>.RemoveListener(login, MsgKeys.GetLoginInfo, loginInfo);
		}

		// Three rows ending on the player (P5): P3, P4, P5 with their places and wins.
		Assert.Equal(new[] { "P3", "P4", "P5" }, System.Array.ConvertAll(board.m_Names, t => t.Text));
		Assert.Equal(new[] { "4", "5", "6" }, System.Array.ConvertAll(board.m_Ranks, t => t.Text));
		Assert.Equal(new[] { "97", "96", "95" }, System.Array.ConvertAll(board.m_Score, t => t.Text));
		Assert.Equal(Color.yellow, board.m_Names[2].Color);
		Assert.Equal(Color.white, board.m_Names[0].Color);
	}

	static void Run(float seconds)
	{
		for (float t = 0f; t < seconds; t += 0.05f) EngineDriver.Step(0.05f);
	}

	static PathRuntime.Path Detour(Vector3 start, Vector3 waypoint, Vector3 end)
	{
		PathRuntime.Path path = new PathRuntime.Path();
		path.StartPosition = start;
		path.EndPosition = end;
		PathRuntime.Waypoint via = new PathRuntime.Waypoint(waypoint, 5f);
		path.EndNode = new PathRuntime.Waypoint(end, 5f);
		path.Segments.Add(new PathRuntime.Connection(new PathRuntime.Waypoint(start, 5f), via));
		path.Segments.Add(new PathRuntime.Connection(via, path.EndNode));
		return path;
	}

	[Fact]
	public void AIControlSteersAlongThePathItIsGivenTowardItsTarget()
	{
		// A ship at the origin facing +x, its target at x 200 and a rock on a blocking layer between them.
		Transform target = new GameObject("Target").transform;
		target.position = new Vector3(200f, 0f, 0f);
		GameObject rock = new GameObject("Rock");
		rock.layer = 8;
		rock.transform.position = new Vector3(100f, 0f, 0f);
		rock.AddComponent<BoxCollider>().size = new Vector3(20f, 20f, 20f);
		GameObject ship = new GameObject("AIShip");
		PathRuntime.Navigator navigator = ship.AddComponent<PathRuntime.Navigator>();
		navigator.pathBlockingLayers = 1 << 8;
		navigator.width = 2f;
		ship.AddComponent<AIControl>();

		float rotate = float.NaN;
		Callback<float> onRotate = (ref float value) => rotate = value;
		Messenger<float>.AddListener(ship, "SetRotate", onRotate);
		Transform[] targets = { target };
		Messenger<Transform[]>.Broadcast(ship, "SetTargets", ref targets, true);

		// The rock blocks the straight line, so the AI asks its navigator for a path to the target; the
		// plain navigator's path is the straight one, and the ship steers straight ahead.
		Run(2.5f);
		Assert.Equal(target.position, navigator.targetPosition);
		Assert.True(Mathf.Abs(rotate) < 0.01f, "rotate " + rotate);

		// Given a path round the rock's top side, it turns toward that side's waypoint.
		ship.SendMessage("OnNewPath", Detour(Vector3.zero, new Vector3(100f, 60f, 0f), target.position));
		Run(1.5f);
		Assert.True(rotate < -0.3f, "rotate " + rotate);
		Messenger<float>.RemoveListener(ship, "SetRotate", onRotate);
	}

	[Fact]
	public void SteamStartsAndTakesAchievementsOnceItsStatsHaveArrived()
	{
		System.Reflection.FieldInfo overrideField = typeof(PlatformExtraInfo).GetField("s_PlatformOverride", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
		object platformBefore = overrideField.GetValue(null);
		GameObject listener = new GameObject("Listener");
		bool loggedIn = false;
		Callback onLoggedIn = () => loggedIn = true;
		Messenger.AddListener(listener, "SteamLoggedIn", onLoggedIn);
		try
		{
			PlatformExtraInfo.SetPlatformOverride(PlatformExtraInfo.Platform.STEAM);
			GameObject steam = new GameObject("Steamworks");
			steam.AddComponent<Steamworks>();
			Assert.True(loggedIn);
			Assert.NotNull(Steamworks.SteamInterface);

			// Achievements are refused until the stats requested at start arrive, in Steam's next update.
			Assert.False(Steamworks.Stats.SetAchievement("4101"));
			EngineDriver.Step(0.02f);
			Assert.True(Steamworks.Stats.SetAchievement("4101"));
			Assert.True(Steamworks.Stats.HasAchievement("4101"));
			Assert.False(Steamworks.Stats.HasAchievement("4102"));

			// Removing the object shuts Steam down.
			Object.Destroy(steam);
			EngineDriver.Step(0.02f);
			Assert.Null(Steamworks.SteamInterface);
		}
		finally
		{
			Messenger.RemoveListener(listener, "SteamLoggedIn", onLoggedIn);
			overrideField.SetValue(null, platformBefore);
		}
	}
}
