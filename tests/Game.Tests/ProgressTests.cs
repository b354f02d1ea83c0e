// Experience and level-up, upgrades and tuning tables, the prize collection screen, tutorial popups (issue 10).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class ProgressTests : GameTest
{
	static ExperienceManager Xp => CDTuningManager._xpManager;
	static CDLevelUpPopup Popup => CDLevelUpPopup.instance;
	static CDTutorialPopup Hint => MainUi.instance._tutorialPopup;
	static int Gems => CDCoinBank.gems.getCoinCount();
	static Upgrade Up(UpgradeType t) => UpgradeSystem.instance._upgrades[t];
	static int[] Inventory(int set) => PrizeCollectionManager.instance.GetPrizeCountsByPrizeSetID(set);
	static T Private<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
	static tk2dUIItem Button(Component on, string name) => on.GetComponentsInChildren<tk2dUIItem>(true).First(b => b.name == name);

	// What the prefabs hold besides the host's: the XP bar's width, the level-up popup's anchors, its share and dismiss
	// buttons and its friend row's check box, and a prize row's complete, buy and expand buttons.
	protected override void BuildPrefabs()
	{
		base.BuildPrefabs();
		Prefab("UI/game ui").GetComponentsInChildren<GameModeNormal>(true)[0]._experience._bar.dimensions = new Vector2(300f, 20f);
		CDLevelUpPopup popup = Prefab("UI/game ui").GetComponentsInChildren<CDLevelUpPopup>(true)[0];
		popup._anchorOffscreen_right = new Vector2(700f, 0f);
		popup._anchorMiddle = new Vector2(0f, 100f);
		popup._anchorOffscreen_left = new Vector2(-700f, 0f);
		Prefabs.Button(popup.gameObject, popup.gameObject, "share", "ShareClicked");
		Prefabs.Button(popup.gameObject, popup.gameObject, "dismiss", "DismissClicked");
		GameObject friend = popup._friendCheckboxListItem.gameObject;
		Prefabs.Button(friend, friend, "check", "ToggleCheck");
		PrizeScreenPrize row = Prefab("UI/Prizes/prizes window").GetComponentsInChildren<PrizeScreen>(true)[0]._prizePrefab;
		foreach (var (ui, method) in new[] { (row._buttonComplete._ui, "ButtonCompleteClicked"), (row._buttonBuy._ui, "ButtonBuyClicked"),
			(row._buttonExpand.gameObject.AddComponent<tk2dUIItem>(), "ButtonExpandClicked") })
		{
			ui.sendMessageTarget = row.gameObject;
			ui.SendMessageOnClickMethodName = method;
		}
	}

	// The start, then the messenger's sign-in a second later (its first time gives 10 coins and 10 gems: 16 gems).
	void Play()
	{
		Boot();
		RunSeconds(2f);
		Assert.True(Tango.instance._authenticated);
	}

	// The messenger account the stand-in signs in with: n friends on Android.
	void Friends(int n) => Account(Person("me", "me", "ANDROID"), Enumerable.Range(1, n).Select(i => Person("f" + i, "f" + i, "ANDROID")));

	// The engine tells the bank's collector that the coin entered it.
	static void Catch(Coin coin) => GameObject.Find("bank collector").SendMessage("OnTriggerEnter", coin._colliders[0]);
	static Coin New(CoinType type) => CoinDataManager.instance.Create(type);
	static Prize NewPrize(int set, int id) => PrizeCollectionManager.instance.Create(set, id, true, true);

	// A finger on the drop area, then frames until the next drop may come.
	static void Drop()
	{
		Touch(new Vector3(0f, 0.1f, -9f));
		EngineHost.RunFrames(2);
	}

	// The tracking events the backend stand-in received (their json).
	List<JsonNode> Tracked() => Posts("events").Select(e => e["json"]).ToList();

	bool WasTracked(string cat, string sub6, string sub2 = null) => EngineHost.RunUntil(() =>
		Tracked().Any(e => (string)e["cat"] == cat && (string)e["sub6"] == sub6 && (sub2 == null || (string)e["sub2"] == sub2)), 10f);

	// The prizes window opened by its button; its rows, one per prize set in id order.
	static PrizeScreenPrize[] OpenPrizes()
	{
		Assert.True(Click(MainUi.instance._buttonPrizes));
		RunSeconds(1f);
		return GameObject.Find("prizes window(Clone)").GetComponentsInChildren<PrizeScreenPrize>();
	}

	// ---- the jobs ----

	// At load the tuning manager reads the shipped tables: a power, cost and description per row for each upgrade, the
	// prize-drop steps with a level requirement from the second on, the coins until a bonus coin or prize per level
	// (counting on by one past the last row), and the XP each level needs.
	[Fact]
	public void TheTuningTablesAreReadAtLoad()
	{
		Boot();
		for (UpgradeType t = UpgradeType.SilverCoinChance; t <= UpgradeType.CoinRegenMax; t++)
		{
			Assert.Equal((4, 5, 5), (Up(t)._maxLevel, Up(t)._power.Count, Up(t)._descriptions.Count));
			Assert.Equal(new[] { 5, 10, 15, 20, 0 }, Up(t)._premiumCoinCost);
		}
		var boost = (UpgradeExpBoost)Up(UpgradeType.ExpBoost)._power[2];
		Assert.Equal((50f, 35f, 15f, 2f, 7f), (boost._percentChance5xp, boost._percentChance15xp, boost._percentChance30xp, boost._regularCoinXp, boost._bonusCoinXp));
		Assert.Equal("Normal coins give 2 xp and bonus coins 7 xp", Up(UpgradeType.ExpBoost)._descriptions[2]);

		Upgrade prizes = Up(UpgradeType.PrizeSpawnChance);
		Assert.Equal((6, 7), (prizes._maxLevel, prizes._power.Count));
		Assert.Equal(new[] { 3, 5, 8, 11, 14, 17 }, prizes._requirement.Select(r => ((LevelRequirement)r)._requiredLevel));
		Assert.Equal(new[] { 0.4f, 0.4f, 0.2f, 0f, 0f, 0f, 0f, 0f }, ((UpgradePrizeSpawnChance)prizes._power[1])._spawnChances);

		int[] bonus = Private<int[]>(CoinDropsUntil.instance, "_coinsUntilBonusCoin"), prize = Private<int[]>(CoinDropsUntil.instance, "_coinsUntilPrize");
		Assert.Equal((22, 40, 41, 130), (bonus[0], bonus[9], bonus[10], bonus[99]));
		Assert.Equal((32, 50, 51, 140), (prize[0], prize[9], prize[10], prize[99]));

		Assert.Equal((101, 20f, 1010f), (Xp._xpPerLevel.Count, Xp._xpPerLevel[1], Xp._xpPerLevel[100]));
		Assert.Equal((1, 0f, 20f), (Xp._currentLevel, Xp._currentXp, Xp._xpForNextLevel));
		Assert.Empty(Exceptions);
	}

	// Caught coins give XP (a normal coin 1, a bonus coin 5, an exp coin its own, a prize none); at 20 the level rises
	// with the rest carried, the bar and text follow, the level-up is tracked and its popup slides in listing the
	// friends. Share with all checked gifts coins to each friend and gives one gem, once; the popup then slides out.
	// At level 3 the prize-drop chance takes its next step, the coin drops switch tables and the prize bag gets the
	// third set; the popup shows again and Dismiss hides it.
	[Fact]
	public void CaughtCoinsRaiseTheLevelAndTheLevelUpPopupShares()
	{
		StartServer();
		Play();
		int gems = Gems;
		foreach (Coin c in new[] { New(CoinType.Normal), New(CoinType.CoinWalls), NewPrize(0, 0) }) Catch(c);
		Assert.Equal((1, 6f), (Xp._currentLevel, Xp._currentXp));
		var exp = (CDCoinExpCoin)New(CoinType.ExpCoin);
		exp.SetData(CDCoinExpCoin.ExpType.plus_15);
		Catch(exp);

		ExperienceUi ui = MainUi.instance._gameModeNormal._experience;
		Assert.Equal((2, 1f), (Xp._currentLevel, Xp._currentXp));
		Assert.Equal(("2", "1/30", 10f), (ui._level.text, ui._expNumber.text, Mathf.Round(ui._bar.dimensions.x)));
		Assert.NotNull(GameObject.Find("Rays(Clone)"));
		Assert.True(WasTracked("play", "2", "level_up"));
		Assert.True(WasTracked("gain", "2", "level_up"));
		RunSeconds(0.5f);
		Assert.True(Popup.gameObject.activeSelf);
		Assert.Equal(new Vector2(0f, 100f), Popup._handle.AnchorOffsetPixels);
		Assert.Equal(new[] { "Alice E", "Bob Sample", "Get Friend" }, Popup._friendItemList.Select(f => f._name.text));

		Click(Button(Popup, "share"));
		Click(Button(Popup, "share"));
		RunSeconds(3f);
		Assert.Equal(gems + 1, Gems);
		Assert.Equal(new[] { "sampleAccount0001", "sampleAccount0002" }, TangoSDK.Session.SentMessages.SelectMany(m => m.To));
		Assert.True(WasTracked("gain", "2", "level_up"));
		Assert.False(Popup.gameObject.activeSelf);
		Assert.Equal(new Vector2(700f, 0f), Popup._handle.AnchorOffsetPixels);

		Assert.Equal(0, Up(UpgradeType.PrizeSpawnChance)._currentLevel);
		Xp.AddExperience(29f);
		Assert.Equal((3, 1, 3), (Xp._currentLevel, Up(UpgradeType.PrizeSpawnChance)._currentLevel, Private<int>(CoinDropsUntil.instance, "_currentLevel")));
		Assert.Contains("adding prize to shuffle bag: name(Ducks (PrizeSet)) value(0.2)", Log);
		RunSeconds(0.5f);
		Assert.True(Popup.gameObject.activeSelf);
		Click(Button(Popup, "dismiss"));
		RunSeconds(0.5f);
		Assert.False(Popup.gameObject.activeSelf || Popup._isShowing);
		Assert.Equal(gems + 1, Gems);
		Assert.Empty(Exceptions);
	}

	// The prizes window has a row per set showing its four prize counts (a question mark for none), its upgrade's
	// description and level bars. Complete uses one of each prize, raises the upgrade and opens the row, moving the rows
	// below down; Buy raises it for its gem cost; Expand closes the row again.
	[Fact]
	public void ThePrizeScreenCompletesBuysAndExpands()
	{
		Play();
		for (int id = 0; id < 4; id++) Catch(NewPrize(0, id));
		PrizeScreenPrize[] rows = OpenPrizes();
		PrizeScreenPrize gnomes = rows[0];
		Assert.Equal(8, rows.Length);
		Assert.Equal(new[] { "x1", "x1", "x1", "x1" }, gnomes._prizeCounts.Select(t => t.text));
		Assert.All(gnomes._questionMarks, q => Assert.False(q.gameObject.activeSelf));
		Assert.All(rows[1]._questionMarks, q => Assert.True(q.gameObject.activeSelf));
		Assert.Equal("5% of dropped coins are silver", gnomes._prizeDescription.text);
		Assert.Equal(-154f, rows[1].transform.localPosition.y);

		Assert.True(Click(gnomes._buttonComplete._ui));
		RunSeconds(0.5f);
		Upgrade silver = Up(UpgradeType.SilverCoinChance);
		Assert.Equal(new[] { 0, 0, 0, 0 }, Inventory(0));
		Assert.Equal(1, silver._currentLevel);
		Assert.Equal("10% of dropped coins are silver", gnomes._prizeDescription.text);
		Assert.True(gnomes._expanded);
		Assert.Equal(-264f, rows[1].transform.localPosition.y);

		int gems = Gems;
		Assert.Equal("10", gnomes._gemCost.text);
		Assert.True(Click(gnomes._buttonBuy._ui));
		Assert.Equal((gems - 10, 2), (Gems, silver._currentLevel));
		Assert.Equal(new[] { true, true, false, false }, gnomes._yellowBars.Select(b => b.activeSelf));
		Assert.Equal("15% of dropped coins are silver", gnomes._prizeDescription.text);

		Assert.True(Click(gnomes._buttonExpand.GetComponent<tk2dUIItem>()));
		RunSeconds(0.5f);
		Assert.False(gnomes._expanded);
		Assert.Equal(-154f, rows[1].transform.localPosition.y);
		Assert.Empty(Exceptions);
	}

	// A prize whose model lies on a child object: the row's copies draw the child on the UI prizes layer too.
	[Fact]
	public void ThePrizeScreenDrawsPrizeModelsOnItsLayer()
	{
		EngineHost.RegisterLayer("UiPrizes", 8);
		Filler.Child(Prefab("Prizes/Gnomes"), "model").AddComponent<MeshRenderer>();
		Play();
		PrizeScreenPrize gnomes = OpenPrizes()[0];
		Renderer[] models = gnomes._slotPositions.SelectMany(s => s.GetComponentsInChildren<Renderer>(true)).ToArray();
		Assert.Equal(8, models.Length);
		Assert.All(models, r => Assert.Equal(8, r.gameObject.layer));
		Assert.Empty(Exceptions);
	}

	// At a set's top level its upgrade can no longer be bought: the buy button is off and the level stays.
	[Fact]
	public void AnUpgradeAtItsTopLevelCannotBeBought()
	{
		Play();
		Up(UpgradeType.SilverCoinChance)._currentLevel = 4;
		PrizeScreenPrize gnomes = OpenPrizes()[0];
		int gems = Gems;
		Assert.False(Click(gnomes._buttonBuy._ui));
		Assert.Equal((4, gems), (Up(UpgradeType.SilverCoinChance)._currentLevel, Gems));
		Assert.Equal("25% of dropped coins are silver", gnomes._prizeDescription.text);
		Assert.Empty(Exceptions);
	}

	// A new player gets the start hint; the 4th and 10th coin dropped, the first prize caught and level 2 each show their
	// hint; the shown hints are saved, and hints and counts (a caught bonus coin too) are tracked.
	[Fact]
	public void TutorialHintsShowAndAreSavedAndTracked()
	{
		StartServer();
		Play();
		Assert.True(Hint._caption.gameObject.activeSelf);
		for (int i = 0; i < 4; i++) Drop();
		Assert.Equal("You can quickly drop up to\n5 coins at once.", Hint._caption.text);
		Drop();
		RunSeconds(4f);
		for (int i = 0; i < 5; i++) Drop();
		Assert.Equal("Collect multiple coins at once to earn bonus coins and prizes.", Hint._caption.text);
		Catch(NewPrize(1, 0));
		Assert.Equal("View all your prizes by tapping the blue Prizes ribbon.", Hint._caption.text);
		Catch(New(CoinType.CoinPresent));
		Xp.AddExperience(20f);
		Assert.Equal("You get 10 FREE coins and 1 FREE gem each time you level up.", Hint._caption.text);

		EngineHost.ApplicationPause(true);
		string save = SaveFiles().Where(n => n != "Save_Log").OrderBy(n => File.GetLastWriteTimeUtc(SavePath(n))).Last();
		bool[] shown = ReadSave<PersistedData>(save).tutorialPopupData;
		Assert.Equal(new[] { 0, 1, 3, 5, 7, 8 }, Enumerable.Range(0, shown.Length).Where(i => shown[i]));
		foreach (string e in new[] { "new_user", "dropped_coin", "dropped_10_coins", "collected_prize", "level_2", "collected_bonus_coin" })
			Assert.True(WasTracked("ftue", e), e);
		Assert.Empty(Exceptions);
	}

	// ---- the rules ----

	// The tables skip rows starting with a space, '#', '/' or ','; an upgrade row's last column is its description
	// whatever the count of power columns; a level missing in the middle of the XP table is logged and the rows count on.
	[Fact]
	public void TheTableFormats()
	{
		Boot();
		UpgradeSystem.instance.ReadTuningData("# c\n/ c\n, c\n CoinWallDuration,1,3,99,No\r\nCoinWallDuration,1,4,12,7,Walls stay up\n");
		Upgrade walls = Up(UpgradeType.CoinWallDuration);
		Assert.Equal(new[] { "Walls stay up" }, walls._descriptions);
		Assert.Equal((12f, 4), (((UpgradeCoinWallDuration)walls._power[0])._duration, walls._premiumCoinCost[0]));

		Xp.ReadTuningData("0,0\n# c\n1,20\n3,40\n4,50\n");
		Assert.Equal(new[] { 0f, 20f, 40f, 50f }, Xp._xpPerLevel);
		Assert.Contains("got level 3 but have 2 entries", Log);

		// A fresh system reads its table before the prize-drop table has filled the prize upgrade (which it leaves alone).
		new UpgradeSystem().ReadTuningData("CoinWallDuration,1,4,12,7,Walls stay up\n");
		Assert.Equal((1, 0), (Up(UpgradeType.CoinWallDuration)._power.Count, Up(UpgradeType.PrizeSpawnChance)._power.Count));
	}

	// Level 1 needs 20 XP: short of it the level stays, at or past it the level rises and the rest is carried.
	[Theory]
	[InlineData(19f, 1, 19f)]
	[InlineData(20f, 2, 0f)]
	[InlineData(27f, 2, 7f)]
	public void XpPastTheLevelIsCarried(float xp, int level, float carried)
	{
		Boot();
		Xp.AddExperience(xp);
		Assert.Equal((level, carried), (Xp._currentLevel, Xp._currentXp));
		Assert.Equal(level + "", MainUi.instance._gameModeNormal._experience._level.text);
	}

	// Each level-up from level 4 on asks for a review (the store's prompt decides when it shows); past the table's last
	// level (100) each level needs the last row's 1010 XP.
	[Fact]
	public void HighLevelsAskForAReviewAndGoOnPastTheTable()
	{
		Boot();
		foreach (float xp in new[] { 20f, 30f }) Xp.AddExperience(xp);
		Assert.Empty(EtceteraAndroid.ReviewRequests);
		Xp.AddExperience(40f);
		Assert.Equal((4, "You're doing great!"), (Xp._currentLevel, Assert.Single(EtceteraAndroid.ReviewRequests).Title));
		Xp.SetLevel(100);
		foreach (float xp in new[] { 1010f, 1010f }) Xp.AddExperience(xp);
		Assert.Equal((102, 0f, 1010f), (Xp._currentLevel, Xp._currentXp, Xp._xpForNextLevel));
		Assert.Empty(Exceptions);
	}

	// Sharing gives the gem when all friends are checked (fewer than 5) or at least 5 are; "Get Friend" rows don't
	// count. Otherwise the generic window says why, and nothing is given or sent.
	[Theory]
	[InlineData(2, 0, true)]
	[InlineData(4, 1, false)]
	[InlineData(6, 1, true)]
	[InlineData(6, 2, false)]
	public void SharingNeedsAllFriendsOrAtLeastFive(int friends, int unchecking, bool gem)
	{
		Friends(friends);
		Play();
		int gems = Gems;
		Xp.AddExperience(20f);
		RunSeconds(0.5f);
		foreach (FriendCheckboxListItem row in Popup._friendItemList.Take(unchecking)) Click(Button(row, "check"));
		Click(Button(Popup, "share"));
		RunSeconds(3f);
		Assert.Equal(gems + (gem ? 1 : 0), Gems);
		Assert.Equal(gem ? friends - unchecking : 0, TangoSDK.Session.SentMessages.Count);
		Assert.Equal(!gem, GameObject.Find("genericWindow(Clone)") != null);
	}

	// Complete needs one of each of the four prizes: with one missing the button is off and the set stays.
	[Fact]
	public void CompleteNeedsAllFourPrizes()
	{
		Play();
		foreach (int id in new[] { 0, 1, 1, 2 }) Catch(NewPrize(0, id));
		PrizeScreenPrize gnomes = OpenPrizes()[0];
		Assert.True(gnomes._questionMarks[3].gameObject.activeSelf);
		Assert.False(Click(gnomes._buttonComplete._ui));
		Assert.False(PrizeCollectionManager.instance.CompletePrizeSet(0, UpgradeType.SilverCoinChance));
		Assert.Equal(new[] { 1, 2, 1, 0 }, Inventory(0));
		Assert.Equal(0, Up(UpgradeType.SilverCoinChance)._currentLevel);
	}

	// Buy with fewer gems than the cost keeps gems and level and opens the gem store.
	[Fact]
	public void BuyWithoutEnoughGemsOpensTheGemStore()
	{
		Play();
		CDCoinBank.gems.balanceCoinCountIfNoOverdraft(4 - Gems);
		PrizeScreenPrize boost = OpenPrizes()[1];
		Assert.True(Click(boost._buttonBuy._ui));
		RunSeconds(1f);
		Assert.Equal((4, 0), (Gems, Up(UpgradeType.ExpBoost)._currentLevel));
		Assert.NotNull(GameObject.Find("coin store window(Clone)"));
		Assert.Empty(Exceptions);
	}

	// A hint shown once is not shown again: not at its trigger after a restart on the save, nor the start hint.
	[Fact]
	public void EachHintShowsOnce()
	{
		StartServer();
		Play();
		for (int i = 0; i < 4; i++) Drop();
		Xp.AddExperience(20f);
		EngineHost.ApplicationPause(true);

		Restart();
		RunSeconds(2f);
		for (int i = 0; i < 4; i++) Drop();
		Assert.Equal(2, Xp._currentLevel);
		Assert.False(Hint._caption.gameObject.activeSelf);
		Assert.True(WasTracked("ftue", "level_2"));
		Assert.Single(Tracked(), e => (string)e["sub6"] == "new_user");
		Assert.Empty(Exceptions);
	}
}
