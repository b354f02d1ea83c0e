using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The window stack and back key, notifications and prompts, options, video and banner ads, pause and sessions,
// popups and effects.
public class UiTests : GameTest
{
	static MainUi Ui => MainUi.instance;

	static T Open<T>() where T : Component => GameObject.Find("UI_Root").GetComponentsInChildren<T>(true).LastOrDefault();

	static void Back(float seconds = 1f)
	{
		EngineHost.KeyUp(KeyCode.Escape);
		RunSeconds(seconds);
	}

	static AudioSource Music => AudioPlayer.instance.GetComponents<AudioSource>().Last();

	// The first window pauses the game, stops coin touches and spawning and fades the backdrop to 62%; it grows from
	// its button to the centre and shrinks back into it on the back key; a shared window is only deactivated; the
	// pause ends at once, the touches and the backdrop after the fade's delay.
	[Fact]
	public void AWindowDimsThePausedGameAndGoesBackIntoItsButton()
	{
		Boot();
		Ui._buttonCoinStore.transform.position = new Vector3(100f, 50f, 0f);
		Click(Ui._buttonCoinStore);
		FCWindowBase store = Open<CoinStore>();
		Assert.True(PauseManager.m_instance.m_paused && !CDGameScene.instance.enabled);
		Assert.False(TouchManager3d.instance.enabled);
		Assert.True(CDCoinSpawnTouchManager._blockSpawning && Ui._black.gameObject.activeSelf);
		EngineHost.RunFrames(3);
		Assert.Equal(new Vector3(100f, 50f, 0f), store._t.position);
		Assert.Equal(0f, store._t.localScale.x);
		RunSeconds(1f);
		Assert.Equal(new Vector3(320f, 480f, 0f), store._t.position);
		Assert.Equal(Vector3.one, store._t.localScale);
		Assert.Equal(0.62f, Ui._black.color.a, 3);

		Back(0.1f);
		Assert.False(PauseManager.m_instance.m_paused);
		Assert.True(Ui._black.gameObject.activeSelf && CDCoinSpawnTouchManager._blockSpawning);
		RunSeconds(1f);
		Assert.False(Ui._black.gameObject.activeSelf || CDCoinSpawnTouchManager._blockSpawning || Ui.WindowsOpen());
		Assert.True(TouchManager3d.instance.enabled);
		Assert.Equal(0f, Ui._black.color.a);
		Assert.False(store == null || store._go.activeSelf);
		Assert.Equal(new Vector3(100f, 50f, 0f), store._t.position);
		Assert.Equal(0f, store._t.localScale.x);
		Assert.Empty(Exceptions);
	}

	// A second window stacks 400 units closer, the backdrop between the two, and waits for the first one's animation; a
	// window already open does not open again; back hides the top one (a one-use window is destroyed) and HideAllWindows
	// the rest.
	[Fact]
	public void WindowsStackCloserOneAnimationAtATimeAndOpenOnce()
	{
		Boot();
		Click(Ui._buttonCoinStore);
		Ui.ButtonOptionsClicked();
		FCWindowBase store = Open<CoinStore>(), options = FCOptionsWindow.instance;
		EngineHost.RunFrames(5);
		Assert.Equal(-5000f, options._t.position.z);
		RunSeconds(1f);
		Assert.Equal(new Vector3(320f, 480f, -400f), options._t.position);
		Assert.Equal(0f, store._t.position.z);
		Assert.Equal(-300f, Ui._black.transform.position.z);

		Ui.ShowWindow(store);
		Click(Ui._buttonCoinStore);
		Ui.ButtonOptionsClicked();
		RunSeconds(1f);
		Assert.Single(GameObject.Find("UI_Root").GetComponentsInChildren<FCOptionsWindow>(true));
		Back();
		Assert.True(options == null && store._go.activeSelf);
		Assert.Equal(100f, Ui._black.transform.position.z);
		Ui.HideAllWindows();
		RunSeconds(1f);
		Assert.False(Ui.WindowsOpen() || store._go.activeSelf || PauseManager.m_instance.m_paused);
		Assert.Empty(Exceptions);
	}

	// Back closes the top window; with none open it asks "Quit?" once: Cancel (or dismissing it) closes the question
	// and the next back asks again; Quit quits.
	[Fact]
	public void BackClosesTheTopWindowOrAsksToQuit()
	{
		Boot();
		Ui.ShowGenericWindow("Hi");
		RunSeconds(1f);
		Back();
		Assert.False(Ui.WindowsOpen());
		Assert.Empty(EtceteraAndroid.Alerts);
		Back(0.1f);
		Back(0.1f);
		Assert.Equal("Quit?", EtceteraAndroid.Alerts.Single().Title);
		EtceteraAndroid.AnswerAlert("Cancel");
		RunSeconds(0.1f);
		Back(0.1f);
		EtceteraAndroid.CancelAlert();
		RunSeconds(0.1f);
		Back(0.1f);
		Assert.Equal(3, EtceteraAndroid.Alerts.Count);
		Assert.False(EngineHost.QuitRequested);
		EtceteraAndroid.AnswerAlert("Quit");
		RunSeconds(0.1f);
		Assert.True(EngineHost.QuitRequested);
	}

	// A notice shows its caption and closes itself after its life time; the generic window shows its text; the update
	// prompt opens the store link and closes; the connect prompt (the challenge button while signed out) signs in,
	// closes and says so.
	[Fact]
	public void NoticesAndPromptsShowAndClose()
	{
		NoMessengerAccount();
		Boot();
		FCNotification.ShowNotification("Hello", 2f);
		RunSeconds(1f);
		FCNotification notice = Open<FCNotification>();
		Assert.Equal("Hello", notice._caption.text);
		RunSeconds(1.5f);
		Assert.True(notice == null);
		Assert.False(Ui.WindowsOpen());

		Assert.Equal("Hi", Ui.ShowGenericWindow("Hi").GetComponent<FCPopupWindow>()._popupText.text);
		RunSeconds(1f);
		Back();
		Ui.ShowPromptNewUpdate();
		RunSeconds(1f);
		FCPromptNewUpdate.instance.SendMessage("ButtonUpdateClicked");
		RunSeconds(1f);
		Assert.Equal("market://details?id=" + Application.bundleIdentifier, EngineHost.OpenedUrls.Single());
		Assert.False(Ui.WindowsOpen());

		Click(Ui._buttonChallenge);
		RunSeconds(1f);
		ConnectToTangoScreen connect = Open<ConnectToTangoScreen>();
		Assert.True(connect._go.activeSelf);
		Environment.SetEnvironmentVariable("TANGO_ACCOUNT_FILE", null);
		connect.ButtonConnectToTangoClicked();
		RunSeconds(1f);
		Assert.True(Tango.instance._authenticated);
		Assert.False(connect._go.activeSelf);
		Assert.StartsWith("Successfully connected", Open<FCNotification>()._caption.text);
		Assert.Empty(Exceptions);
	}

	// A notice within the block time of the one before is dropped, a later one shows; notices closed by back before
	// their life time ends leave the windows free to open and close.
	[Fact]
	public void NoticesWithinTheBlockTimeAreDroppedAndEarlyClosedOnesLeaveTheWindowsFree()
	{
		Boot();
		FCNotification.ShowNotification("one", 3f, 0.5f);
		RunSeconds(0.3f);
		FCNotification.ShowNotification("two");
		RunSeconds(0.3f);
		FCNotification.ShowNotification("three");
		RunSeconds(1f);
		Assert.Equal(new[] { "one", "three" }, GameObject.Find("UI_Root").GetComponentsInChildren<FCNotification>(true).Select(n => n._caption.text));
		Back();
		Back();
		RunSeconds(3f);
		Ui.ShowGenericWindow("Hi");
		RunSeconds(1f);
		Assert.Equal(new Vector3(320f, 480f, 0f), Open<FCPopupWindow>()._t.position);
		Back();
		Assert.False(Ui.WindowsOpen());
	}

	// A notice that closes itself under a newer window takes itself off the stack, not the newer one: back then
	// closes the newer window.
	[Fact]
	public void ANoticeClosingUnderANewerWindowLeavesItOnTop()
	{
		Boot();
		FCNotification.ShowNotification("Coins arrived", 2f);
		RunSeconds(0.5f);
		FCNotification.ShowNotification("Gift sent", 10f);
		RunSeconds(2f);
		Assert.Equal("Gift sent", Open<FCNotification>()._caption.text);
		Back();
		Assert.False(Ui.WindowsOpen());
		Assert.Null(Open<FCNotification>());
	}

	// From level 4 the start polls ten times, 0.2 s apart, for a sign-in to open the challenge window; a sign-in
	// after that opens nothing by itself.
	[Fact]
	public void TheChallengeWindowPollStopsAfterTenTries()
	{
		NoMessengerAccount();
		Boot();
		CDTuningManager._xpManager._currentLevel = 4;
		EngineHost.ApplicationQuit();
		Restart();
		RunSeconds(3f);
		Environment.SetEnvironmentVariable("TANGO_ACCOUNT_FILE", null);
		Tango.instance.Authenticate(true);
		RunSeconds(1f);
		Assert.True(Tango.instance._authenticated);
		Assert.False(Ui.WindowsOpen());
		Assert.Empty(Exceptions);
	}

	// The challenge window's list pulled past its header and let go refreshes and is laid out again, its scroll bar's
	// thumb as wide as before; while a refresh (or the one on opening) waits for its answer, a pull only snaps back to
	// the list's top.
	[Fact]
	public void APulledListRefreshesOnceAndKeepsItsThumb()
	{
		StartServer();
		Boot();
		Assert.True(EngineHost.RunUntil(() => CDServer.instance._challenges != null, 10f));
		Ui.ShowChallengeScreen();
		RunSeconds(1f);
		ChallengeScreen list = ChallengeScreen.instance;
		float top = list._scrollArea.Value, width = list._scrollBar._thumb.dimensions.x;
		float Pull()
		{
			list._scrollArea.Value = 0f;
			Click(list._scrollArea.backgroundUIItem);
			RunSeconds(1f);
			return list._scrollArea.Value;
		}
		Assert.Equal(top, Pull());
		Assert.Equal(width, list._scrollBar._thumb.dimensions.x);
		Server.Stop();
		Assert.Equal(0f, Pull());
		Assert.Equal("Refreshing...", list._contentParent.GetComponentInChildren<DragToRefresh>()._text.text);
		Assert.Equal(top, Pull());
		Back();
		Ui.ShowChallengeScreen();
		RunSeconds(1f);
		Assert.Equal(top, Pull());
		Assert.Empty(Exceptions);
	}

	// While signed out the options show the connect button, which signs in and then hides; music and sound switch the
	// player (the mode's music stops and starts again); feedback opens a mail; closing tracks the final settings; they
	// are kept in the save and used at the next start.
	[Fact]
	public void OptionsSwitchMusicAndSoundAndKeepThem()
	{
		NoMessengerAccount();
		Boot();
		Ui.ButtonOptionsClicked();
		RunSeconds(1f);
		FCOptionsWindow o = FCOptionsWindow.instance;
		Assert.True(o._connectToTango.activeSelf && o._ckeckMusic.gameObject.activeSelf && Music.isPlaying);
		o.SendMessage("OnButtonClickedMusic");
		RunSeconds(1.5f);
		Assert.False(Music.isPlaying || o._ckeckMusic.gameObject.activeSelf);
		o.SendMessage("OnButtonClickedMusic");
		Assert.True(Music.isPlaying);
		o.SendMessage("OnButtonClickedMusic");
		o.SendMessage("OnButtonClickedSound");
		o.SendMessage("OnEmailClicked");
		Assert.StartsWith("mailto:", EngineHost.OpenedUrls.Single());
		Environment.SetEnvironmentVariable("TANGO_ACCOUNT_FILE", null);
		o.SendMessage("OnButtonClickedConnectToTango");
		RunSeconds(6f);
		Assert.False(o._connectToTango.activeSelf);
		o.SendMessage("OnButtonClickedBack");
		EngineHost.RunFrames(2);
		Assert.DoesNotContain(AudioPlayer.instance.GetComponents<AudioSource>(), s => s.isPlaying);
		RunSeconds(1f);
		Assert.True(FCOptionsWindow.instance == null && o == null);

		EngineHost.ApplicationPause(true);
		Assert.Contains(QueuedTrackingEvents(), e => (string)e["sub2"] == "music" && (string)e["sub6"] == "off");
		Assert.Contains(QueuedTrackingEvents(), e => (string)e["sub2"] == "sound" && (string)e["sub6"] == "off");
		Restart();
		Assert.False(DataPersister.instance._data.music || DataPersister.instance._data.sounds);
		Assert.False(Music.isPlaying);
		Assert.Empty(Exceptions);
	}

	// The video button opens the prompt saying no video is available (the ad stand-in never has one) and watching
	// plays none; each video the ad service reports shown pays its gems (2 for the first, 5 after) in a window that
	// shows them, saved at once, and the sound silenced for the ad comes back.
	[Fact]
	public void VideoPromptAndShownVideosPayTwoThenFiveGems()
	{
		NoMessengerAccount();
		Boot();
		int gems = CDCoinBank.gems.getCoinCount();
		Ui.ButtonWatchVideoForGemsClicked();
		RunSeconds(1f);
		FCEarnedGemsFromVideo prompt = FCEarnedGemsFromVideo.instance;
		Assert.True(prompt._videosNotAvailable.activeSelf && !prompt._videosAvailable.activeSelf);
		Assert.Equal("2", prompt._earnedAmount.text);
		prompt.SendMessage("ButtonWatchAnotherClicked");
		RunSeconds(1f);
		Assert.False(Ui.WindowsOpen());
		Assert.Equal(gems, CDCoinBank.gems.getCoinCount());
		foreach (int pay in new[] { 2, 5 })
		{
			AudioPlayer.instance.DisableSoundAndMusic();
			AdColonyHelper.OnVideoResult(true);
			RunSeconds(1f);
			gems += pay;
			Assert.Equal(pay.ToString(), FCEarnedGemsFromVideo.instance._earnedAmount.text);
			Assert.Equal(gems, CDCoinBank.gems.getCoinCount());
			Assert.Equal(gems, NewestSave().numGems);
			Assert.True(Music.isPlaying);
			Back();
		}
		Assert.Empty(Exceptions);
	}

	// 15 s after the start the ad banner is made and shown (the messenger banner hidden) and the video service set up;
	// offline the ad banner hides and the messenger banner shows, back online the other way round.
	[Fact]
	public void AdsStartAfter15SecondsAndTheBannerFollowsConnectivity()
	{
		Boot();
		RunSeconds(13f);
		Assert.False(MoPubAndroid.BannerCreated);
		RunSeconds(13f);
		Assert.True(MoPubAndroid.BannerShown && AdColony.OnVideoFinished != null);
		Assert.False(Ui._bannerTango.activeSelf);
		EngineHost.InternetReachability = NetworkReachability.NotReachable;
		RunSeconds(5f);
		Assert.False(MoPubAndroid.BannerShown);
		Assert.True(Ui._bannerTango.activeSelf);
		EngineHost.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		RunSeconds(5f);
		Assert.True(MoPubAndroid.BannerShown);
		Assert.False(Ui._bannerTango.activeSelf);
	}

	// Going to the background zeroes the bodies' velocities, pauses the scene and saves; coming back restores them, but
	// with a window open the game stays paused; a quit counts the session and tracks its length.
	[Fact]
	public void PauseSavesAndResumeRestoresTheBodies()
	{
		Boot();
		Coin coin = CoinDataManager.instance._gameCoins[0];
		coin._rb.velocity = new Vector3(1f, 2f, 3f);
		coin._rb.angularVelocity = new Vector3(4f, 5f, 6f);
		CDCoinBank.gems.balanceCoinCountIfNoOverdraft(1);
		EngineHost.ApplicationPause(true);
		Assert.Equal(CDCoinBank.gems.getCoinCount(), NewestSave().numGems);
		Assert.Equal(Vector3.zero, coin._rb.velocity);
		Assert.Equal(Vector3.zero, coin._rb.angularVelocity);
		Assert.True(coin._rb.isKinematic);
		Assert.False(CDGameScene.instance.enabled);
		EngineHost.ApplicationPause(false);
		Assert.Equal(new Vector3(1f, 2f, 3f), coin._rb.velocity);
		Assert.Equal(new Vector3(4f, 5f, 6f), coin._rb.angularVelocity);
		Assert.False(coin._rb.isKinematic);
		Assert.True(CDGameScene.instance.enabled);

		Ui.ShowGenericWindow("Hi");
		EngineHost.ApplicationPause(true);
		EngineHost.ApplicationPause(false);
		Assert.True(PauseManager.m_instance.m_paused);
		int sessions = DataPersister.instance._data.numSessions;
		EngineHost.ApplicationQuit();
		Assert.Equal(sessions + 1, NewestSave().numSessions);
		Assert.Contains(QueuedTrackingEvents(), e => (string)e["sub1"] == "session_complete" && (double)e["cnt"] == 1);
		Assert.Empty(Exceptions);
	}

	// Coming back after 30 minutes or more away ends the session (counted and saved); a shorter stay goes on with it,
	// its length (tracked in minutes) counted from the session's start.
	[Theory]
	[InlineData(29, 0)]
	[InlineData(31, 1)]
	public void ThirtyMinutesAwayEndsTheSession(int minutes, int ended)
	{
		Boot();
		int sessions = DataPersister.instance._data.numSessions;
		EngineHost.ApplicationPause(true);
		// The time away: the pause and the session start moved that far back.
		foreach (FieldInfo f in new[] { "_pausedTime", "_sessionStartTime" }.Select(n => typeof(CDGameScene).GetField(n, BindingFlags.Instance | BindingFlags.NonPublic)))
			f.SetValue(CDGameScene.instance, ((DateTime)f.GetValue(CDGameScene.instance)).AddMinutes(-minutes));
		EngineHost.ApplicationPause(false);
		Assert.Equal(sessions + ended, NewestSave().numSessions);
		RunSeconds(1f);
		EngineHost.ApplicationQuit();
		Assert.InRange((double)QueuedTrackingEvents().First(e => (string)e["sub1"] == "session_complete")["val"], minutes, minutes + 1);
		Assert.Empty(Exceptions);
	}

	// Text popups grow from the centre and go; a sprite popup shows its type's sprite half a second after the one
	// before; a text shoots up and goes; the level-up message flies 10 coins into the mode's bank, paid on arrival; an
	// effect comes from the Cartoon FX pool at its place.
	[Fact]
	public void PopupsAndEffects()
	{
		Boot();
		tk2dCamera cam = Ui._uiCamera;
		GameObject text = CSpritePopups.SpawnTextPopupFromCenter("Hi", Color.red);
		GameObject sprite = CSpritePopups.SpawnSpritePopupFromCenter(CSpritePopups.PopupType.PINATA);
		Assert.Equal(new Vector3(cam.nativeResolutionWidth * 0.5f, cam.nativeResolutionHeight * 0.78f, 200f), text.transform.position);
		Assert.Equal("Hi", text.GetComponent<tk2dTextMesh>().text);
		Assert.Equal("feedback_pinata", sprite.GetComponent<tk2dSprite>().CurrentSpriteName);
		RunSeconds(0.4f);
		Assert.True(text.transform.localScale.x > 0f);
		Assert.Equal(0f, sprite.transform.localScale.x);
		RunSeconds(1.5f);
		Assert.True(text == null && sprite == null);

		CSpritePopups.SpawnTextPopupShootingUp(new Vector3(0f, 1f, 0f), "+1", Color.white);
		GameObject up = GameObject.Find("TextPopup(Clone)");
		RunSeconds(1f);
		Assert.True(up.transform.position.y > 4f);
		RunSeconds(1.2f);
		Assert.True(up == null);

		CDCoinBank bank = Ui._gameModeCurrent._coinBank;
		int coins = bank.getCoinCount();
		CSpritePopups.SpawnLevelUpMessage();
		RunSeconds(0.5f);
		Assert.Equal("feedback_levelup", GameObject.Find("SpritePopup(Clone)").GetComponent<tk2dSprite>().CurrentSpriteName);
		RunSeconds(1f);
		Assert.Equal(coins, bank.getCoinCount());
		RunSeconds(2f);
		Assert.Equal(coins + 10, bank.getCoinCount());

		ParticleEffectManager.EffectAt(new Vector3(1f, 2f, 3f), ParticleEffectManager.EffectType.CONFETTI);
		Assert.Equal(new Vector3(1f, 2f, 3f), GameObject.Find("FX_confetti(Clone)").transform.position);
		Assert.Empty(Exceptions);
	}
}
