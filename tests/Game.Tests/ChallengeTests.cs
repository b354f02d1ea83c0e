using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// Challenges between two messenger accounts, each player in an own data folder, through the backend stand-in.
public class ChallengeTests : GameTest
{
	// What the challenge prefabs hold beyond the host's: the claim button's label, the list's section titles with their
	// meshes, and the push badge (with its count) on the main UI's challenge button.
	protected override void BuildPrefabs()
	{
		base.BuildPrefabs();
		ChallengeEndScreen end = Prefab<ChallengeEndScreen>("UI/Challenge/end of challenge");
		Filler.Child(end._buttonClaimPrize.gameObject, "label").AddComponent<tk2dTextMesh>();
		ChallengeScreen list = Prefab<ChallengeScreen>("UI/Challenge/challenge window");
		foreach (tk2dTextMesh t in new[] { list._yourTurnTitlePrefab, list._theirTurnTitlePrefab, list._completedTitlePrefab })
			t.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(300f, 30f, 0f)) };
		GameObject badge = Filler.Child(Prefab<MainUi>("UI/game ui")._buttonChallenge.gameObject, "push badge");
		Filler.Child(badge, "count").AddComponent<tk2dTextMesh>();
		badge.AddComponent<ChallengePushBadge>();
	}

	// Player "a" (Ann, idA) and "b" (Bob, idB) are each other's only friend; each has an own data folder.
	string Folder(string who)
	{
		string dir = Path.Combine(DataDir, who);
		if (Directory.Exists(dir)) return dir;
		Directory.CreateDirectory(dir);
		bool a = who == "a";
		Account(Person(a ? "idA" : "idB", a ? "Ann" : "Bob", "ANDROID"), new[] { Person(a ? "idB" : "idA", a ? "Bob" : "Ann", "ANDROID") }, dir);
		return dir;
	}

	// The player's app starts (the one before quits) and signs in by itself; the list arrives once the profile is known.
	void Play(string who, bool listArrives = true)
	{
		if (CDServer.instance != null) EngineHost.ApplicationQuit();
		Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", Folder(who));
		Environment.SetEnvironmentVariable("TANGO_ACCOUNT_FILE", Path.Combine(Folder(who), "account.json"));
		Restart();
		if (listArrives) Wait(() => CDServer.instance._challenges != null, 10f);
	}

	static T Ui<T>() where T : Component => MainUi.instance.transform.parent.GetComponentsInChildren<T>().LastOrDefault();
	static T[] Items<T>(FCScrollableRefreshableWindow w) where T : Component => w._contentParent.GetComponentsInChildren<T>();
	static void Wait(Func<bool> done, float s = 5f) => Assert.True(EngineHost.RunUntil(done, s), Log);
	static int NormalCoins => MainUi.instance._gameModeNormal._coinBank.getCoinCount();

	// From the challenge button through the friend selector to the loading screen of a new round.
	ChallengeLoadingScreen ChallengeFriend()
	{
		Click(MainUi.instance._buttonChallenge);
		Wait(() => FriendSelectorScreen.instance != null && Items<FriendSelectorScreenItem>(FriendSelectorScreen.instance).Any());
		RunSeconds(1f);
		Items<FriendSelectorScreenItem>(FriendSelectorScreen.instance).Single().SendMessage("ButtonChallengeClicked");
		Wait(() => Ui<ChallengeLoadingScreen>() != null && CDServer.instance._checkingVersion == false);
		RunSeconds(0.5f);
		return Ui<ChallengeLoadingScreen>();
	}

	// Begin, then every coin of the bank dropped on the touch area as fast as the drops recharge. The physics the stand-in
	// lacks is played by hand: `caught` coins of the board fall into the bank; at the end all come to rest.
	void DropAll(ChallengeLoadingScreen loading, int caught)
	{
		loading.SendMessage("ButtonBeginClicked");
		RunSeconds(1f);
		CDCoinBank bank = MainUi.instance._gameModeChallenge._coinBank;
		while (bank.getCoinCount() > 0)
			if (CoinDataManager.instance._coinsRemaining > 0) Touch(new Vector3(0f, 0.1f, -9f)); else EngineHost.Step();
		CDCoinCollector collector = CDGameScene.instance.GetComponentsInChildren<CDCoinCollector>().First(c => c._isCollectingInBank);
		foreach (Coin c in CoinDataManager.instance._gameCoins.Where(c => c._type == CoinType.Normal).Take(caught).ToList())
			collector.SendMessage("OnTriggerEnter", c._colliders[0]);
	}

	static void Settle() { foreach (Coin c in CoinDataManager.instance._gameCoins) c._rb.velocity = Vector3.zero; }

	// The whole round: bonus windows closed as their buttons do, the board settles, the end screen opens.
	ChallengeEndScreen PlayRound(ChallengeLoadingScreen loading, int caught)
	{
		DropAll(loading, caught);
		for (int i = 0; i < 3; i++) { RunSeconds(1f); MainUi.instance.HideBonusSelectionWindow(); }
		Settle();
		Wait(() => Ui<ChallengeEndScreen>() != null);
		RunSeconds(1f);
		return Ui<ChallengeEndScreen>();
	}

	// Closing the end screen (claiming if asked) and the end-game popup; back in the normal game.
	void Finish(ChallengeEndScreen end, bool claim)
	{
		end.SendMessage(claim ? "ButtonCollectRewardClicked" : "ButtonBackClicked");
		Wait(() => Ui<FCPopupEndGameChallenge>() != null);
		RunSeconds(1f);
		Ui<FCPopupEndGameChallenge>().SendMessage("OnClick");
		Wait(() => CDGameScene.instance.mode == CDGameScene.GameMode.Normal);
		RunSeconds(3f);
	}

	// Level 4 opens the challenge window by itself once signed in: no open game, so the friend selector, with Bob free
	// to challenge. Choosing him starts a round of the challenge pattern's board with 35 coins behind a loading screen
	// whose version check (against the stand-in's file) allows Begin.
	[Fact]
	public void ChallengingAFriendStartsARound()
	{
		StartServer();
		var save = new PersistedData { guid = "g", deviceId = "d", numActions = 1, numSessions = 1, numCoinsModeNormal = 25, numCoinsModeChallenge = 35, xpLevelModeNormal = 4,
			saveGameModeNormal = new float[] { 0f, 0.5f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f },
			startedDate = DateTime.UtcNow, timeForBeginCoinRefillOffline = DateTime.UtcNow, challengeTauntTimestamp = new Dictionary<string, string>(), challengeRewardClaimed = new Dictionary<string, int>() };
		save.SetHash();
		File.WriteAllText(Path.Combine(Folder("a"), "Save_0.exe"), JsonFx.Json.JsonWriter.Serialize(save));
		Play("a");
		Wait(() => FriendSelectorScreen.instance != null && Items<FriendSelectorScreenItem>(FriendSelectorScreen.instance).Any());
		RunSeconds(1f);
		FriendSelectorScreenItem bob = Items<FriendSelectorScreenItem>(FriendSelectorScreen.instance).Single();
		Assert.Equal(("Bob Lee", "button_green"), (bob._name.text, bob._buttonGraphic.CurrentSpriteName));
		bob.SendMessage("ButtonChallengeClicked");
		Wait(() => Ui<ChallengeLoadingScreen>() != null && !CDServer.instance._checkingVersion);
		RunSeconds(0.5f);

		Challenge ch = Challenge._currentChallenge;
		Assert.Equal(("new", "idA", "idB", -1, -1, "CoinPattern_spread1"), (ch.gameId, ch.snId, ch.otherSnId, ch.yourScore, ch.otherScore, ch.pattern));
		Assert.Equal(CDGameScene.GameMode.Challenge, CDGameScene.instance.mode);
		Assert.Equal(35, MainUi.instance._gameModeChallenge._coinBank.getCoinCount());
		Assert.Equal(JsonFx.Json.JsonReader.Deserialize<float[][]>(CDGameScene.instance._coinPatterns[0].text).Length, CoinDataManager.instance._gameCoins.Count);
		ChallengeLoadingScreen loading = Ui<ChallengeLoadingScreen>();
		Assert.Equal(("You challenged\nBob Lee!", "Begin Challenge"), (loading._gameName.text, loading._buttonText.text));
		loading.SendMessage("ButtonBeginClicked");
		RunSeconds(1f);
		Assert.False(MainUi.instance.WindowsOpen());
		Assert.Empty(Exceptions);
	}

	// A round as the first player: each caught coin adds a point, the bonus meter opens its window at XP 10 and 15; the
	// empty bank's board settles for 2 s, then the end screen ("Done") and the popup, whose close saves the challenge as
	// Bob's turn, messages Bob, drops the local challenge and goes back to the normal game (and its friend selector).
	[Fact]
	public void PlayingTheRoundSavesItAndMessagesTheFriend()
	{
		StartServer();
		Play("a");
		DropAll(ChallengeFriend(), 16);
		Assert.Equal(16, Challenge._currentChallenge.yourScore);
		RunSeconds(0.5f);
		Assert.Equal("BonusSelectionScreen(Clone)", Ui<FCWindowBase>().name);
		MainUi.instance.HideBonusSelectionWindow();
		RunSeconds(1f);
		Assert.Equal("BonusSelectionScreen(Clone)", Ui<FCWindowBase>().name);
		MainUi.instance.HideBonusSelectionWindow();
		RunSeconds(1f);
		Assert.Equal(("Settling Coins...", true), (MainUi.instance._textCoinsSettlingDown.text, MainUi.instance._textCoinsSettlingDown.gameObject.activeSelf));
		Assert.False(MainUi.instance.WindowsOpen());
		Settle();
		RunSeconds(1.8f);
		Assert.Null(Ui<ChallengeEndScreen>());
		Wait(() => Ui<ChallengeEndScreen>() != null, 1f);
		RunSeconds(1f);
		ChallengeEndScreen end = Ui<ChallengeEndScreen>();
		Assert.Equal(("Done", "Not Bad."), (end._title.text, end._overText.text));

		Finish(end, false);
		Assert.Null(DataPersister.instance._data.saveGameModeChallenge);
		Assert.Equal("I just challenged you to a match in Farm Dozer!", TangoSDK.Session.SentMessages.Single(m => m.To.SequenceEqual(new[] { "idB" })).Headline);
		Challenge saved = CDServer.instance._challenges.Single();
		Assert.Equal((ChallengeState.theirTurn, 16, -1, "idB"), (saved.State, saved.yourScore, saved.otherScore, saved.otherSnId));
		Assert.Equal(saved.gameId, ChallengeScreen.instance._cachedListTheirTurn.Single().gameId);
		FriendSelectorScreenItem bob = Items<FriendSelectorScreenItem>(FriendSelectorScreen.instance).Single();
		Assert.Equal("button_grey", bob._buttonGraphic.CurrentSpriteName);
		Assert.Empty(Exceptions);
	}

	// Ann challenges Bob; Bob's list shows it as his turn (badge 1), he accepts from the challenge window, beats her score,
	// claims his prize; then the challenge is finished for both: back from her friend selector, Ann's challenge window
	// offers her the loser's 3 coins and one gift to send him.
	[Fact]
	public void TheChallengeListCarriesAChallengeBetweenTwoPlayers()
	{
		StartServer();
		Play("a");
		Finish(PlayRound(ChallengeFriend(), 12), false);

		Play("b");
		Challenge mine = CDServer.instance._challenges.Single();
		Assert.Equal((ChallengeState.yourTurn, -1, 12, "Ann"), (mine.State, mine.yourScore, mine.otherScore, mine.otherName));
		Assert.Equal("1", Ui<ChallengePushBadge>().pushCount.text);
		Click(MainUi.instance._buttonChallenge);
		Wait(() => Items<ChallengeScreenItem>(ChallengeScreen.instance).Any());
		RunSeconds(1f);
		Assert.Equal((1, 0, 0), (ChallengeScreen.instance._cachedListYourTurn.Count, ChallengeScreen.instance._cachedListTheirTurn.Count, ChallengeScreen.instance._cachedListDone.Count));
		ChallengeScreenItem item = Items<ChallengeScreenItem>(ChallengeScreen.instance).Single();
		Assert.Equal(("Ann", "12", "Accept"), (item._name.text, item._score.text, item._buttonText.text));
		item.SendMessage("ButtonAcceptClicked");
		Wait(() => Ui<ChallengeLoadingScreen>() != null && !CDServer.instance._checkingVersion);
		RunSeconds(0.5f);
		ChallengeLoadingScreen loading = Ui<ChallengeLoadingScreen>();
		Assert.Equal("Ann\nhas challenged you!\nTheir score: 12", loading._gameName.text);
		int prizes = PrizeCollectionManager.instance._prizeInventory.Sum();
		ChallengeEndScreen end = PlayRound(loading, 20);
		Assert.Equal(("You won!", "x1"), (end._title.text, end._textPrizeCount.text));
		Assert.Equal(prizes + 1, PrizeCollectionManager.instance._prizeInventory.Sum());
		Finish(end, true);
		Assert.Equal("Wow! Check out my score in Farm Dozer!", TangoSDK.Session.SentMessages.Last().Headline);
		Wait(() => CDServer.instance._challenges.Single().State == ChallengeState.finished);
		Assert.Null(Ui<ChallengePushBadge>());

		Play("a");
		Challenge ann = CDServer.instance._challenges.Single();
		Assert.Equal((ChallengeState.finished, 12, 20, ChallengeResult.Lost), (ann.State, ann.yourScore, ann.otherScore, ann.GetResult()));
		Assert.Equal("1", Ui<ChallengePushBadge>().pushCount.text);
		Click(MainUi.instance._buttonChallenge);
		Wait(() => FriendSelectorScreen.instance != null && Items<FriendSelectorScreenItem>(FriendSelectorScreen.instance).Any());
		RunSeconds(1f);
		FriendSelectorScreen.instance.ButtonBackClicked();
		Wait(() => Items<ChallengeScreenItem>(ChallengeScreen.instance).Any());
		RunSeconds(1f);
		item = Items<ChallengeScreenItem>(ChallengeScreen.instance).Single();
		Assert.Equal(("Lost", "Reward"), (item._score.text, item._buttonText.text));
		int coins = NormalCoins;
		item.SendMessage("ButtonAcceptClicked");
		RunSeconds(1f);
		end = Ui<ChallengeEndScreen>();
		Assert.Equal("You lost..", end._title.text);
		Assert.Equal(coins + 3, NormalCoins);
		end.ClickSendGift();
		end.ClickSendGift();
		RunSeconds(0.5f);
		Assert.Single(TangoSDK.Session.SentMessages, m => m.Headline == "Check this out, I just sent you a free gift!" && m.To.Single() == "idB");
		Assert.Empty(Exceptions);
	}

	// A friend whose turn it is can't be challenged; once the backend has Bob's round, a pull of Ann's friend selector
	// frees him, though her list holds as many challenges as before.
	[Fact]
	public void AFinishedChallengeFreesTheFriendOnRefresh()
	{
		StartServer();
		Play("a");
		var mine = new Challenge { gameId = "new", snId = "idA", otherSnId = "idB", yourScore = 12, otherScore = -1, pattern = "CoinPattern_spread1" };
		CDServer.instance.ChallengeSave(mine);
		Wait(() => mine.gameId != "new");
		Click(MainUi.instance._buttonChallenge);
		Wait(() => FriendSelectorScreen.instance != null && Items<FriendSelectorScreenItem>(FriendSelectorScreen.instance).Any());
		RunSeconds(1f);
		FriendSelectorScreen selector = FriendSelectorScreen.instance;
		Assert.Equal("button_grey", Items<FriendSelectorScreenItem>(selector).Single()._buttonGraphic.CurrentSpriteName);
		CDServer.instance.ChallengeSave(new Challenge { gameId = mine.gameId, snId = "idB", otherSnId = "idA", yourScore = 20, otherScore = 12, pattern = mine.pattern });
		RunSeconds(1f);
		selector._scrollArea.Value = 0f;
		Click(selector._scrollArea.backgroundUIItem);
		RunSeconds(1f);
		Assert.Equal(ChallengeState.finished, CDServer.instance._challenges.Single().State);
		Assert.Equal("button_green", Items<FriendSelectorScreenItem>(selector).Single()._buttonGraphic.CurrentSpriteName);
		Assert.Empty(Exceptions);
	}

	// A relay in front of the backend stand-in: counts the requests by path and lets the test change a challenge answer.
	sealed class Relay : IDisposable
	{
		readonly HttpListener _listener = new HttpListener();
		readonly HttpClient _client = new HttpClient();
		readonly ConcurrentDictionary<string, int> _count = new ConcurrentDictionary<string, int>();

		public Relay(int backend, Func<string, int, string, string> change)
		{
			var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			free.Start();
			string port = ((IPEndPoint)free.LocalEndpoint).Port.ToString();
			free.Stop();
			_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			_listener.Start();
			Environment.SetEnvironmentVariable("GAME_HOST_MAP", "api.example=127.0.0.1:" + port + ",cdn.example=127.0.0.1:" + port);
			new Thread(() =>
			{
				for (HttpListenerContext c; (c = Next()) != null;)
				{
					var ask = new HttpRequestMessage(new HttpMethod(c.Request.HttpMethod), "http://127.0.0.1:" + backend + c.Request.Url.PathAndQuery);
					if (c.Request.HasEntityBody)
					{
						var body = new MemoryStream();
						c.Request.InputStream.CopyTo(body);
						ask.Content = new ByteArrayContent(body.ToArray());
						ask.Content.Headers.TryAddWithoutValidation("Content-Type", c.Request.ContentType);
					}
					byte[] answer = _client.Send(ask).Content.ReadAsByteArrayAsync().Result;
					string path = c.Request.Url.AbsolutePath;
					int n = _count.AddOrUpdate(path, 1, (_, k) => k + 1);
					if (path.StartsWith("/challenge/")) answer = Encoding.UTF8.GetBytes(change(path, n, Encoding.UTF8.GetString(answer)));
					c.Response.OutputStream.Write(answer, 0, answer.Length);
					c.Response.Close();
				}
			}) { IsBackground = true }.Start();
		}

		HttpListenerContext Next() { try { return _listener.GetContext(); } catch (Exception) { return null; } }
		public int Requests(string path) => _count.GetValueOrDefault(path);
		public void Dispose() => _listener.Close();
	}

	// The list's first answer is refused (its hash no longer matches the tampered json, or the backend's error code) and
	// asked again 10-20 s later; the same for a challenge's save. Then the list is kept and not asked for again within a
	// minute, unless forced.
	[Theory]
	[InlineData("/challenge/list", "tampered")]
	[InlineData("/challenge/list", "1")]
	[InlineData("/challenge/update", "1")]
	public void ARefusedAnswerIsAskedForAgain(string path, string answer)
	{
		StartServer();
		using var relay = new Relay(Server.Port, (p, n, real) => p != path || n > 1 ? real : answer == "1" ? "1" : real.Substring(0, 30) + "[{\"gameId\":\"forged\"}]");
		bool list = path.EndsWith("list");
		Play("a", !list);
		Challenge ch = null;
		if (!list)
		{
			ch = Challenge.CreateChallengeWithPlayer(Tango.instance._friends.Single(), "CoinPattern_spread1");
			ch.yourScore = 5;
			CDServer.instance.ChallengeSave(ch);
		}
		Func<bool> kept = () => list ? CDServer.instance._challenges != null : ch.gameId != "new";
		Wait(() => relay.Requests(path) == 1);
		RunSeconds(9f);
		Assert.Equal((1, false), (relay.Requests(path), kept()));
		if (answer == "tampered") Assert.Contains("ValidateMessage failed: ChallengeGetList", Log);

		Wait(() => relay.Requests(path) == 2, 12f);
		RunSeconds(1f);
		Assert.True(kept());
		if (!list) Assert.Equal(ChallengeState.theirTurn, ch.State);
		else
		{
			Assert.Empty(CDServer.instance._challenges);
			CDServer.instance.ChallengeGetList();
			RunSeconds(1f);
			Assert.Equal(2, relay.Requests(path));
			CDServer.instance.ForceChallengeListUpdate();
			Wait(() => relay.Requests(path) == 3);
		}
		Assert.Empty(Exceptions);
	}

	// A save of no challenge asks for a new game; the backend's answer (here the one to a first round) is taken.
	[Fact]
	public void ASaveOfNoChallengeTakesTheNewGame()
	{
		StartServer();
		string made = null;
		using var relay = new Relay(Server.Port, (p, n, real) => p != "/challenge/update" ? real : n == 1 ? made = real : made);
		Play("a");
		CDServer.instance.ChallengeSave(Challenge.CreateChallengeWithPlayer(Tango.instance._friends.Single(), "CoinPattern_spread1"));
		Wait(() => relay.Requests("/challenge/update") == 1);
		CDServer.instance.ChallengeSave(null);
		Wait(() => relay.Requests("/challenge/update") == 2);
		RunSeconds(1f);

		Assert.Empty(Exceptions);
	}

	// Bob's finished challenge, seeded through the game's own save as Ann's round, in his list.
	Challenge Finished(int annScore, int bobScore)
	{
		StartServer();
		Play("b");
		var seed = new Challenge { gameId = "new", snId = "idA", yourName = "Ann", otherSnId = "idB", otherName = "Bob", yourScore = annScore, otherScore = bobScore, pattern = "CoinPattern_spread1" };
		CDServer.instance.ChallengeSave(seed);
		Wait(() => seed.gameId != "new");
		CDServer.instance.ForceChallengeListUpdate();
		Wait(() => CDServer.instance._challenges.Length == 1);
		return CDServer.instance._challenges.Single();
	}

	// Bob's finished challenge (seeded through the game's own save as Ann's round) waits in his list with its reward: a
	// prize for a win, 3 coins for a loss, 10 for a draw. Opening it grants the reward, claiming marks it in the save;
	// after that neither reopening nor a restart grants it again, and the list and badge no longer count it.
	[Theory]
	[InlineData(12, 20, "You won!", 0, 1)]
	[InlineData(20, 12, "You lost..", 3, 0)]
	[InlineData(15, 15, "Draw!", 10, 0)]
	public void EachRewardIsClaimedOnce(int annScore, int bobScore, string title, int coins, int prizes)
	{
		Finished(annScore, bobScore);
		Assert.Equal("1", Ui<ChallengePushBadge>().pushCount.text);
		MainUi.instance.ShowChallengeScreen();
		Wait(() => Items<ChallengeScreenItem>(ChallengeScreen.instance).Any());
		RunSeconds(1f);
		(int, int) Granted() => (NormalCoins, PrizeCollectionManager.instance._prizeInventory.Sum());
		var before = Granted();
		Items<ChallengeScreenItem>(ChallengeScreen.instance).Single().SendMessage("ButtonAcceptClicked");
		RunSeconds(1f);
		ChallengeEndScreen end = Ui<ChallengeEndScreen>();
		Assert.Equal((title, "x" + Math.Max(coins, prizes)), (end._title.text, end._textPrizeCount.text));
		Assert.Equal((before.Item1 + coins, before.Item2 + prizes), Granted());
		end.ButtonCollectRewardClicked();
		RunSeconds(1f);
		Assert.Null(Ui<ChallengeEndScreen>());
		Assert.Equal("View", Items<ChallengeScreenItem>(ChallengeScreen.instance).Single()._buttonText.text);
		Assert.Null(Ui<ChallengePushBadge>());
		Challenge ch = CDServer.instance._challenges.Single();
		MainUi.instance.ShowChallengeEndScreen(ch);
		RunSeconds(1f);
		Assert.Equal(Color.gray, Ui<ChallengeEndScreen>()._buttonClaimPrize.GetComponentInChildren<tk2dTextMesh>().color);
		var after = Granted();
		Assert.Equal((before.Item1 + coins, before.Item2 + prizes), after);

		Play("b");
		Assert.Equal(1, DataPersister.instance._data.challengeRewardClaimed[ch.gameId]);
		Assert.Null(Ui<ChallengePushBadge>());
		MainUi.instance.ShowChallengeEndScreen(CDServer.instance._challenges.Single());
		RunSeconds(1f);
		Assert.Equal(after, Granted());
		Assert.Empty(Exceptions);
	}

	// When the stand-in requires a newer version, the loading screen's check clears the round and shows the update
	// prompt (whose button opens the store) and Begin does nothing; the challenge window's check hides all windows.
	[Fact]
	public void ARequiredUpdateStopsTheChallenge()
	{
		StartServer().RequiredVersion = DataPersister.GAME_VERSION + 1;
		Play("a");
		ChallengeLoadingScreen loading = ChallengeFriend();
		Assert.Null(Challenge._currentChallenge);
		Assert.NotNull(Ui<FCPromptNewUpdate>());
		loading.SendMessage("ButtonBeginClicked");
		RunSeconds(1f);
		Assert.NotNull(Ui<ChallengeLoadingScreen>());
		Ui<FCPromptNewUpdate>().SendMessage("ButtonUpdateClicked");
		RunSeconds(1f);
		Assert.Equal(HelperMethods.GetAppStoreLink(), EngineHost.OpenedUrls.Single());
		loading.SendMessage("ButtonBackClicked");
		Wait(() => CDGameScene.instance.mode == CDGameScene.GameMode.Normal && FriendSelectorScreen.instance != null);
		RunSeconds(1f);
		MainUi.instance.ShowChallengeScreen();
		Wait(() => Ui<FCPromptNewUpdate>() != null);
		RunSeconds(1f);
		Assert.Null(Ui<ChallengeScreen>());
		Assert.Null(Ui<FriendSelectorScreen>());
		Assert.Empty(Exceptions);
	}

	// The end screen gives its reward once however often it is shown: back and shown again credits nothing more, and
	// the claim button still claims it.
	[Fact]
	public void ShowingTheEndScreenAgainGivesNoSecondReward()
	{
		Challenge ch = Finished(20, 12);
		int coins = NormalCoins;
		void ShowThen(string button)
		{
			MainUi.instance.ShowChallengeEndScreen(ch);
			RunSeconds(1f);
			Ui<ChallengeEndScreen>().SendMessage(button);
			RunSeconds(1f);
		}
		ShowThen("ButtonBackClicked");
		ShowThen("ButtonBackClicked");
		Assert.Equal(coins + 3, NormalCoins);
		ShowThen("ButtonCollectRewardClicked");
		Assert.Null(Ui<ChallengeEndScreen>());
		Assert.Equal((coins + 3, 1), (NormalCoins, DataPersister.instance._data.challengeRewardClaimed[ch.gameId]));
		Assert.Empty(Exceptions);
	}

	// Only a sent gift starts the 24-hour wait: a tap refused within it leaves the stored time as it was.
	[Fact]
	public void ARefusedGiftKeepsTheWait()
	{
		Challenge ch = Finished(20, 12);
		MainUi.instance.ShowChallengeEndScreen(ch);
		RunSeconds(1f);
		Ui<ChallengeEndScreen>().ClickSendGift();
		string sent = DataPersister.instance._data.challengeTauntTimestamp[ch.gameId] = DateTime.Now.AddHours(-23).ToString();
		Ui<ChallengeEndScreen>().ClickSendGift();
		RunSeconds(0.5f);
		Assert.Single(TangoSDK.Session.SentMessages, m => m.Headline == "Check this out, I just sent you a free gift!");
		Assert.Equal(sent, DataPersister.instance._data.challengeTauntTimestamp[ch.gameId]);
		Assert.Empty(Exceptions);
	}

	// With the backend unreachable the loading screen asks for the version again every 5 s (one alert each) and Begin
	// stays refused; back in the normal game it asks no more.
	[Fact]
	public void AnUnreachableBackendIsAskedEveryFiveSeconds()
	{
		StartServer();
		Play("a");
		Click(MainUi.instance._buttonChallenge);
		Wait(() => FriendSelectorScreen.instance != null && Items<FriendSelectorScreenItem>(FriendSelectorScreen.instance).Any());
		RunSeconds(1f);
		Server.Stop();
		Items<FriendSelectorScreenItem>(FriendSelectorScreen.instance).Single().SendMessage("ButtonChallengeClicked");
		Wait(() => Ui<ChallengeLoadingScreen>() != null);
		RunSeconds(11f);
		Assert.InRange(EtceteraAndroid.Alerts.Count, 2, 3);
		ChallengeLoadingScreen loading = Ui<ChallengeLoadingScreen>();
		loading.SendMessage("ButtonBeginClicked");
		RunSeconds(1f);
		Assert.NotNull(Ui<ChallengeLoadingScreen>());
		loading.SendMessage("ButtonBackClicked");
		Wait(() => CDGameScene.instance.mode == CDGameScene.GameMode.Normal);
		int alerts = EtceteraAndroid.Alerts.Count;
		RunSeconds(11f);
		Assert.Equal(alerts, EtceteraAndroid.Alerts.Count);
		Assert.Empty(Exceptions);
	}
}
