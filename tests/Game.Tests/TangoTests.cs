// Connecting to the messenger (profile, friends, login reward), the messages to friends and the friend screens (issue 12).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using TangoSDK;
using UnityEngine;
using Xunit;

public class TangoTests : GameTest
{
	const string ConnectedNotice = "Successfully connected to Tango. Now you can play with your friends!";
	// Alice and Bob are kept (Bob once), Carol is on no phone.
	static readonly string[] Friends = { "Alice:ANDROID", "Bob:IOS,ANDROID", "Carol:PC_WINDOWS" };

	static Tango T => Tango.instance;
	static PersistedData Data => DataPersister.instance._data;
	static CDCoinBank Bank => MainUi.instance._gameModeNormal._coinBank;
	static List<SentMessage> Sent => Session.SentMessages;
	static string[] Names => T._friends.Select(f => f.name).ToArray();
	static GameObject Find(string window) => GameObject.Find(window + "(Clone)");
	static string Notice => Find("PopupNotification")?.GetComponent<FCNotification>()._caption.text;

	// The messenger's account on this device: the player "me" and friends "Name:PLATFORM,..." with the ids "f-Name".
	void Account(params string[] friends) =>
		Account(Person("me", "Sam", "ANDROID"), friends.Select(f => Person("f-" + f.Split(':')[0], f.Split(':')[0], f.Split(':')[1].Split(','))));

	// Booted with the account: the silent sign-in a second after the start brings the profile and the friends.
	void SignedIn(params string[] friends)
	{
		Account(friends.Length > 0 ? friends : Friends);
		Boot();
		RunSeconds(2f);
		Assert.NotNull(T._me);
	}

	static string[] Many(int n) => Enumerable.Range(0, n).Select(i => "F" + i + ":ANDROID").ToArray();

	// The engine tells a lost-coins collector that the prize fell in.
	static Prize LosePrize()
	{
		Prize p = PrizeCollectionManager.instance.Create(5, 1, true, true);
		CDCoinCollector c = GameObject.Find("lost coins left").GetComponent<CDCoinCollector>();
		p._t.position = c.transform.position;
		c.SendMessage("OnTriggerEnter", p._colliders[0]);
		return p;
	}

	// ---- 1. connecting ----

	// Without an account the silent attempt after the start shows nothing. With one, each screen's connect button
	// signs in; the screen's follow-up runs (the notice, the state saved, the screen's own step), the profile's id is
	// kept, the phone friends arrive, the first sign-in's reward (10 coins, 10 gems) is saved and challenges are asked for.
	[Theory]
	[InlineData("connect screen")]
	[InlineData("options")]
	[InlineData("challenge window")]
	[InlineData("slideout")]
	public void EachScreenSignsInAndFollowsUp(string screen)
	{
		NoMessengerAccount();
		StartServer();
		Boot();
		RunSeconds(2f);
		Assert.False(T._authenticated);
		Assert.Empty(EtceteraAndroid.Alerts);
		int gems = CDCoinBank.gems.getCoinCount(), coins = Bank.getCoinCount();

		Account(Friends);
		Func<bool> followedUp;
		switch (screen)
		{
		case "connect screen":
			Click(MainUi.instance._buttonChallenge);
			Find("connect to tango").SendMessage("ButtonConnectToTangoClicked");
			followedUp = () => Find("connect to tango") == null;
			break;
		case "options":
			MainUi.instance.ButtonOptionsClicked();
			FCOptionsWindow options = FCOptionsWindow.instance;
			options.SendMessage("OnButtonClickedConnectToTango");
			followedUp = () => !options._connectToTango.activeSelf;
			break;
		case "challenge window":
			MainUi.instance.ShowChallengeScreen();
			ChallengeScreen.instance.SendMessage("ButtonConnectToTangoClicked");
			followedUp = () => Find("friend selector window") != null;
			break;
		default:
			CDSaveThePrizeSlideout slideout = CDSaveThePrizeSlideout._instance;
			slideout.Show(CoinDataManager.instance._gameCoins.OfType<Prize>().First());
			slideout.ConnectToTangoClicked();
			followedUp = () => slideout._askForHelpButton.activeSelf && slideout._friendItemList.Count == 3;
			break;
		}
		RunSeconds(1f);

		Assert.True(T._authenticated);
		Assert.Equal(ConnectedNotice, Notice);
		Assert.True(followedUp());
		Assert.True(ChallengeScreen.instance._uiOnConnect.activeSelf);
		Assert.Equal("me", DataPersister.instance._TangoUserId);
		Assert.Equal(new[] { "Alice", "Bob" }, Names);
		Assert.Equal((gems + 10, coins + 10), (CDCoinBank.gems.getCoinCount(), Bank.getCoinCount()));
		PersistedData saved = NewestSave();
		Assert.True(saved.loginRewardClaimed && saved.connectedToTango);
		Assert.Contains("ChallengeGetList has been called", Log);
		Assert.Empty(Exceptions);
	}

	// The reward comes with the first sign-in only: a restart on a save that says connected signs in again at once
	// without a second reward. Disconnect signs out and forgets the id.
	[Fact]
	public void ASavedConnectionSignsInAgainWithoutASecondReward()
	{
		SignedIn();
		DataPersister.instance.SaveData();
		int gems = CDCoinBank.gems.getCoinCount();
		Restart();
		Assert.True(T._authenticated);
		RunSeconds(2f);
		Assert.Equal("me", T._me.id);
		Assert.Equal(gems, CDCoinBank.gems.getCoinCount());

		T.Disconnect();
		Assert.False(T._authenticated);
		Assert.Null(DataPersister.instance._TangoUserId);
		Assert.Empty(Exceptions);
	}

	// After a disconnect another account signs in with its own profile and friends.
	[Fact]
	public void AnotherAccountAfterADisconnectBringsItsOwn()
	{
		SignedIn();
		T.Disconnect();
		Account(Person("you", "Kim", "ANDROID"), new[] { Person("f-Dave", "Dave", "IOS") });
		T.Authenticate(true);
		RunSeconds(1f);

		Assert.Equal("you", T._me.id);
		Assert.Equal("you", DataPersister.instance._TangoUserId);
		Assert.Equal(new[] { "Dave" }, Names);
	}

	// A failed sign-in shows the SDK's alert: install and upgrade offer a button that asks the messenger to install,
	// other errors a Close button; the silent attempt shows none.
	[Theory]
	[InlineData(1, "Tango App Not Installed", "Install Tango", "Install Tango", 1)]
	[InlineData(1, "Tango App Not Installed", "Install Tango", "Cancel", 0)]
	[InlineData(2, "Tango App Upgrade", "Upgrade Tango", "Upgrade Tango", 1)]
	[InlineData(3, "Tango Error", "Close", "Close", 0)]
	public void ASignInErrorShowsTheAlert(int error, string title, string button, string answer, int installs)
	{
		Account(new JObject(new JProperty("Error", error)));
		Boot();
		RunSeconds(2f);
		Assert.Empty(EtceteraAndroid.Alerts);

		MainUi.instance.ButtonOptionsClicked();
		FCOptionsWindow.instance.SendMessage("OnButtonClickedConnectToTango");
		RunSeconds(0.5f);
		EtceteraAndroid.Alert alert = Assert.Single(EtceteraAndroid.Alerts);
		Assert.Equal((title, button), (alert.Title, alert.PositiveButton));
		EtceteraAndroid.AnswerAlert(answer);
		RunSeconds(0.5f);
		Assert.Equal(installs, Session.InstallRequests);
		Assert.False(T._authenticated);
		Assert.Empty(Exceptions);
	}

	// Only friends on Android or iOS are kept, each once; within 10 minutes of a fetch the list is served as it is
	// (at once), after them fetched again (a frame later).
	[Fact]
	public void FriendsAreFetchedAtMostEveryTenMinutes()
	{
		SignedIn("Alice:ANDROID", "Bob:IOS,ANDROID", "Carol:PC_WINDOWS", "Dave:IOS");
		Assert.Equal(new[] { "Alice", "Bob", "Dave" }, Names);
		FieldInfo next = typeof(Tango).GetField("_nextGetFriendsTime", BindingFlags.NonPublic | BindingFlags.Instance);
		Assert.InRange(((DateTime)next.GetValue(T) - DateTime.UtcNow).TotalMinutes, 9.9, 10);

		int loaded = 0;
		T._onFriendsLoaded += () => loaded++;
		T.GetFriends();
		Assert.Equal(1, loaded);
		next.SetValue(T, DateTime.UtcNow);
		T.GetFriends();
		Assert.Equal(1, loaded);
		EngineHost.RunFrames(2);
		Assert.Equal(2, loaded);
		Assert.Equal(new[] { "Alice", "Bob", "Dave" }, Names);
	}

	// ---- 2. messages ----

	// Each message goes through the session to the friend(s) with its deep link (the sender's id in Base64; a gift
	// names its kind) for Android and iOS, and is tracked; the helpers' "to all" send one every 0.5 s.
	[Theory]
	[InlineData("help", "helpWithGift", "ask_for_help")]
	[InlineData("play", "playWithMe", "ask_to_play_with_me")]
	[InlineData("gift", "freeGift", "gift")]
	[InlineData("taunt", "taunt", null)]
	[InlineData("challenge", "challenge", "challenge")]
	public void MessagesGoOutWithTheirLink(string kind, string link, string tracked)
	{
		StartServer();
		SignedIn();
		string id = HelperMethods.Base64Encode("me");
		bool? answered = null;
		switch (kind)
		{
		case "help": TangoHelper.askForHelp(); break;
		case "play": TangoHelper.askToPlayWithMe(); break;
		case "gift": TangoHelper.sendGift(TangoHelper.GiftType.COINS, TangoHelper.FromFlow.LEVEL_UP); id = HelperMethods.Base64Encode("coins"); break;
		case "taunt": Assert.True(T.SendTaunt("f-Alice", 7)); break;
		default: T.SendChallengeMessage(Challenge.CreateChallengeWithPlayer(T._friends[0], "p"), ok => answered = ok); break;
		}
		RunSeconds(0.2f);
		Assert.Single(Sent);
		RunSeconds(3f);

		Assert.Equal(kind == "taunt" || kind == "challenge" ? new[] { "f-Alice" } : new[] { "f-Alice", "f-Bob" }, Sent.Select(m => m.To.Single()));
		foreach (SentMessage m in Sent)
		{
			Assert.Equal("coinfarmdozer://" + link + "?id=" + id, m.Actions[Platform.ANDROID_USER].url);
			Assert.Equal(m.Actions[Platform.ANDROID_USER].url, m.Actions[Platform.IOS_USER].url);
		}
		if (tracked != null)
			Assert.Contains("sub1(tango) sub2(" + tracked + ")", Log);
		Assert.Equal(kind == "challenge" ? true : null, answered);
		Assert.Empty(Exceptions);
	}

	// A second challenge message while the first awaits its answer is refused; the first still gets its answer.
	[Fact]
	public void ASecondChallengeMessageWaitsForTheFirst()
	{
		SignedIn();
		Challenge ch = Challenge.CreateChallengeWithPlayer(T._friends[0], "p");
		bool? first = null, second = null;
		T.SendChallengeMessage(ch, ok => first = ok);
		T.SendChallengeMessage(ch, ok => second = ok);
		RunSeconds(0.5f);

		Assert.Equal((true, false), (first, second));
		Assert.Single(Sent);
	}

	// Every send is refused, and nothing goes out, without a sign-in and, signed in, until the profile has come.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void SendsAreRefusedWithoutSignInOrProfile(bool signedIn)
	{
		if (signedIn) Account(Friends); else NoMessengerAccount();
		Boot();
		if (signedIn)
		{
			T.Authenticate(true);
			Assert.True(EngineHost.RunUntil(() => T._authenticated, 1f));
			Assert.Null(T._me);
		}
		bool? challenge = null;
		T.SendChallengeMessage(new Challenge { otherSnId = "f-Alice" }, ok => challenge = ok);
		Assert.Equal(new bool?[] { false, false, false, false, false },
			new bool?[] { T.AskForHelp("f-Alice"), T.AskToPlayWithMe("f-Alice"), T.SendFreeGift("f-Alice", "hi", "coins"), T.SendTaunt("f-Alice", 7), challenge });
		RunSeconds(2f);
		Assert.Empty(Sent);
	}

	// The messenger launches the app with its options: "freeGift" gives 5 coins a second after the start, at most
	// once a day (a resume with them gives none).
	[Fact]
	public void AFreeGiftLaunchGivesFiveCoinsOnceADay()
	{
		NoMessengerAccount();
		SessionFactory.getSession().LaunchOptions = "coinfarmdozer://freeGift?id=" + HelperMethods.Base64Encode("coins");
		Boot();
		int coins = Bank.getCoinCount();
		RunSeconds(1.5f);
		Assert.Equal(coins + 5, Bank.getCoinCount());

		EngineHost.ApplicationPause(true);
		EngineHost.ApplicationPause(false);
		RunSeconds(1.5f);
		Assert.Equal(coins + 5, Bank.getCoinCount());
		Assert.Empty(Exceptions);
	}

	// The waits end at their boundary: help (a lost prize offers the slideout) and coin requests (out of coins offers
	// the ask-friends window) after 4 hours of local time; taunts, the bonus window's gifts, the shared gift prompt
	// and a received gift after 24 hours.
	[Theory]
	[InlineData("help", 3.9, false)]
	[InlineData("help", 4.1, true)]
	[InlineData("coins", 3.9, false)]
	[InlineData("coins", 4.1, true)]
	[InlineData("taunt", 23.9, false)]
	[InlineData("taunt", 24.1, true)]
	[InlineData("gifts", 23.9, false)]
	[InlineData("gifts", 24.1, true)]
	[InlineData("share", 23.9, false)]
	[InlineData("share", 24.1, true)]
	[InlineData("received", 23.9, false)]
	[InlineData("received", 24.1, true)]
	public void CooldownsEndAtTheirBoundary(string rule, double hoursAgo, bool allowed)
	{
		SignedIn();
		DateTime local = DateTime.Now.AddHours(-hoursAgo), utc = DateTime.UtcNow.AddHours(-hoursAgo);
		int coins = Bank.getCoinCount();
		Func<bool> done;
		switch (rule)
		{
		case "help":
			Data.timeOfLastHelpRequest = local;
			LosePrize();
			done = () => CDSaveThePrizeSlideout._instance.gameObject.activeSelf;
			break;
		case "coins":
			Data.timeOfLastCoinRequest = local;
			Bank.balanceCoinCountUntilBottom(-coins);
			Touch(new Vector3(0f, 0.1f, -9f));
			done = () => Find("ask friends for coins") != null;
			break;
		case "taunt":
			Data.challengeTauntTimestamp["g1"] = local.ToString();
			done = () => ChallengeHelper.CanTaunt(new Challenge { gameId = "g1" });
			break;
		case "gifts":
			BonusItemsScreen._lastGiftSend = utc;
			Click(MainUi.instance._buttonBonusItems);
			Find("bonus item window").SendMessage("ButtonSendCoinGifts");
			done = () => Sent.Count == 2;
			break;
		case "share":
			Data.lastGoodieSentPrize = utc;
			FCPromptShareGoodies.ShowSendGoodiesPrompt("prize");
			done = () => Find("PopupSendGoodies") != null && PauseManager.m_instance.m_paused;
			break;
		default:
			BonusItemsScreen._lastGiftReceived = utc;
			SessionFactory.getSession().LaunchOptions = "coinfarmdozer://freeGift";
			EngineHost.ApplicationPause(false);
			done = () => Bank.getCoinCount() == coins + 5;
			break;
		}
		RunSeconds(1.5f);
		Assert.Equal(allowed, done());
		Assert.Empty(Exceptions);
	}

	// ---- 3. friend screens ----

	// Out of coins while connected: the ask-friends window lists the friends checked and a "Get Friend" row up to
	// three; asking sends play-with-me to each checked friend, pays a coin per friend once and closes.
	[Fact]
	public void OutOfCoinsFriendsGiveCoins()
	{
		SignedIn();
		Bank.balanceCoinCountUntilBottom(-Bank.getCoinCount());
		Touch(new Vector3(0f, 0.1f, -9f));
		RunSeconds(0.5f);
		GetCoinsFromFriendsScreen w = Find("ask friends for coins").GetComponent<GetCoinsFromFriendsScreen>();
		Assert.Equal(new[] { "Alice Lee", "Bob Lee", "Get Friend" }, w._friendItemList.Select(r => r._name.text));
		Assert.Equal("2", w._coinAmount.text);

		w.ButtonGetCoinsClicked();
		w.ButtonGetCoinsClicked();
		RunSeconds(0.5f);
		Assert.Equal(new[] { "f-Alice", "f-Bob" }, Sent.Select(m => m.To.Single()));
		Assert.All(Sent, m => Assert.StartsWith("coinfarmdozer://playWithMe", m.Actions[Platform.ANDROID_USER].url));
		Assert.Equal(2, Bank.getCoinCount());
		Assert.False(MainUi.instance.WindowsOpen());
		Assert.InRange((DateTime.Now - NewestSave().timeOfLastCoinRequest).TotalMinutes, 0, 1);
		Assert.Empty(Exceptions);
	}

	// A coin per checked real friend ("Get Friend" rows count none), up to the regain limit (25 + 10 when connected).
	[Theory]
	[InlineData(2, 0, 2)]
	[InlineData(2, 1, 1)]
	[InlineData(40, 0, 35)]
	public void CoinsFromFriendsCountCheckedFriendsUpToTheLimit(int friends, int unchecks, int coins)
	{
		SignedIn(Many(friends));
		MainUi.instance.ShowAskFriends();
		GetCoinsFromFriendsScreen w = Find("ask friends for coins").GetComponent<GetCoinsFromFriendsScreen>();
		for (int i = 0; i < unchecks; i++) w._friendItemList[i].ToggleCheck();
		Assert.Equal(coins.ToString(), w._coinAmount.text);
		int before = Bank.getCoinCount();
		w.ButtonGetCoinsClicked();
		Assert.Equal(before + coins, Bank.getCoinCount());
	}

	// A prize lost while connected: the slideout lists the friends, all checked; asking for help sends each a help
	// message, and the prize is back on the board once the slideout has closed (once, when dismissed while it waits).
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void FriendsHelpSaveALostPrize(bool dismiss)
	{
		SignedIn();
		LosePrize();
		EngineHost.RunFrames(1);
		Func<int> onBoard = () => CoinDataManager.instance._gameCoins.OfType<Prize>().Count(p => p._set._prizeId == 5 && p._id == 1 && !p._collected);
		int before = onBoard();
		CDSaveThePrizeSlideout s = CDSaveThePrizeSlideout._instance;
		Assert.True(s.gameObject.activeSelf);
		Assert.Equal(new[] { true, true, false }, s._friendItemList.Select(r => r._isChecked && r._isReal));

		s.SaveThePrizeClicked();
		RunSeconds(0.5f);
		Assert.Equal(new[] { "f-Alice", "f-Bob" }, Sent.Select(m => m.To.Single()));
		Assert.Equal(before, onBoard());
		if (dismiss) s.DismissClicked();
		RunSeconds(3f);
		Assert.False(s.gameObject.activeSelf);
		Assert.Equal(before + 1, onBoard());
		Assert.Empty(Exceptions);
	}

	// Help is asked only with all friends checked when fewer than 5, or at least 5; otherwise the window explains.
	[Theory]
	[InlineData(2, 0, true)]
	[InlineData(2, 1, false)]
	[InlineData(6, 1, true)]
	[InlineData(6, 2, false)]
	public void SavingThePrizeNeedsAllFriendsOrFive(int friends, int unchecks, bool asked)
	{
		SignedIn(Many(friends));
		LosePrize();
		CDSaveThePrizeSlideout s = CDSaveThePrizeSlideout._instance;
		for (int i = 0; i < unchecks; i++) s._friendItemList[i].ToggleCheck();
		s.SaveThePrizeClicked();
		RunSeconds(0.5f);
		Assert.Equal(asked ? friends - unchecks : 0, Sent.Count);
		Assert.Equal(!asked, Find("genericWindow") != null);
		Assert.Empty(Exceptions);
	}

	// The shared gift prompt pauses the game; sending gives each friend a gift 0.5 s apart, then closes and resumes.
	[Fact]
	public void TheGiftPromptSendsGiftsToAllFriends()
	{
		SignedIn();
		FCPromptShareGoodies.ShowSendGoodiesPrompt("coins");
		Assert.True(PauseManager.m_instance.m_paused);
		Find("PopupSendGoodies").SendMessage("ButtonSendClicked");
		RunSeconds(0.2f);
		Assert.Single(Sent);
		RunSeconds(1.5f);
		Assert.Equal(new[] { "f-Alice", "f-Bob" }, Sent.Select(m => m.To.Single()));
		Assert.All(Sent, m => Assert.Equal("coinfarmdozer://freeGift?id=" + HelperMethods.Base64Encode("coins"), m.Actions[Platform.IOS_USER].url));
		Assert.Null(Find("PopupSendGoodies"));
		Assert.False(PauseManager.m_instance.m_paused);
		Assert.InRange((DateTime.UtcNow - Data.lastGoodieSentCoins).TotalMinutes, 0, 1);
		Assert.Empty(Exceptions);
	}
}
