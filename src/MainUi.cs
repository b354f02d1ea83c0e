/*
 * Runs the game's overlay UI as one shared instance: it loads the main windows once at startup,
 * opens and closes modal windows with scale-and-move tweens, and dims the scene with a black
 * sprite while any window is open. Every window passes through ShowWindow and HideWindow, which
 * keep a set and a stack of open windows in step, move the black sprite in depth so it sits just
 * behind the top window, and share one transition flag that makes most show and hide animations
 * wait for each other. Button handlers, gem purchases and popups are entry points that load a
 * prefab or reuse a loaded window and hand it to ShowWindow. Switching between normal and
 * challenge play also runs here, through coroutines that fade the black sprite to full opacity
 * while the game mode changes behind it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;

public class MainUi : MonoBehaviour
{
  /// <summary>
  /// Durations in seconds for the window and dimming tweens; _hideTime also sets the black sprite's
  /// fade in both directions.
  /// </summary>
  public const float _hideTime = 0.25f;
  public const float _showTime = 0.25f;
  /// <summary>
  /// Depth step per open window: with one window already open the next is placed at z -400, with
  /// two at -800, so newer windows stack in front of older ones.
  /// </summary>
  public const float _zPerWindow = -400.0f;
  /// <summary>
  /// Added to the per-window depth to put the black sprite between the top window and the rest;
  /// with windows at 0 and -400 the black sits at 2 * -400 + 500 = -300.
  /// </summary>
  public const float _zBlackMod = 500.0f;

  public const float _uiScreenWidth = 640.0f;
  public const float _uiScreenHeight = 960.0f;
  public const float _uiScreenWidthHalf = 320.0f;
  public const float _uiScreenHeightHalf = 480.0f;
  
  public const float MID_BUFFER = 10.0f;
  
  public tk2dCamera _uiCamera;
  public tk2dSprite _black;
  public tk2dSlicedSprite _topBar;
  public tk2dCameraAnchor _upperAnchor;
  public float _uiActualHeight; /// actual resolution that fits device, not necessarily _uiScreenHeight
  public float _uiActualHeightHalf;

  /// <summary>
  /// Static defaults that Awake overwrites; _centerWindowMaxHeight starts at 960 - 90 - 90 - 20 =
  /// 760 and is recomputed there from the real screen height.
  /// </summary>
  public static float _uiScreenHeight_noTop = 870;
  public static float _uiSceenHeightHalf_noTop = _uiScreenHeight_noTop * 0.5f; 
  public static float _uiAdHeight = 90.0f; /// this is the ad height, when ads are on
  public static float _uiTopHeight = 90.0f;
  public static float _centerWindowMaxHeight = _uiScreenHeight - _uiAdHeight - _uiTopHeight - MID_BUFFER * 2.0f; /// MID_BUFFER is a buffer at the top and bottom of the window, so it doesnt hit the ad or the top of the screen, it uses the gamescreen height

  public tk2dUIItem _buttonPrizes;
  public tk2dUIItem _buttonCoinStore;
  public tk2dUIItem _buttonCoinOfferWall;
  public tk2dUIItem _buttonChallenge;
  public tk2dUIItem _buttonBonusItems;
  
  public tk2dTextMesh _textCoinsSettlingDown;

  public CDBonusMeter _bonusMeter;

  public tk2dSprite[] _coinTimers;
  /// <summary>
  /// Sprite ids for the lit and greyed coin timer icons, looked up once from the first timer in
  /// LoadWindows.
  /// </summary>
  private int _spriteIdRemaining;
  private int _spriteIdConsumed;
  
  public static MainUi instance;
  
  public CDFriendScore _friendScore;
  public CDTutorialPopup _tutorialPopup;
  
  /// <summary>
  /// Windows currently shown; used for duplicate checks and to count depth layers.
  /// </summary>
  HashSet<FCWindowBase> _activeWindows = new HashSet<FCWindowBase>();
  /// <summary>
  /// Same windows in opening order, so Back and HideAllWindows close the newest first.
  /// </summary>
  Stack<FCWindowBase> _windowStack = new Stack<FCWindowBase>();
  
  FCWindowBase _coinStore;
  FCWindowBase _prizes;
  FCWindowBase _challenge;
  FCWindowBase _bonusItems;
  FCWindowBase _friendSelector;
  FCWindowBase _bonusSelectionScreen;
  
  /// <summary>
  /// Stays false until LoadWindows has finished; the button handlers return early until then,
  /// because the windows they open do not exist yet.
  /// </summary>
  bool _loaded = false;

  public GameModeNormal _gameModeNormal;
  public GameModeChallenge _gameModeChallenge;
  public GameModeBase _gameModeCurrent;

  public GameObject _gems;

  public AnimationCurve _spritePopupFadeOutAlpha;
  public AnimationCurve _spritePopupScaleCurve;
  
  /// <summary>
  /// Frames left before the out-of-coins popup may open again; counted down once per Update.
  /// </summary>
  private int _cooldownOnOutOfCoins = 0;
  /// <summary>
  /// Set while the quit prompt is up so further Back presses do not open a second prompt; cleared
  /// by either alert handler.
  /// </summary>
  private bool _alertShowing = false;

  public enum WindowAnchor
  {
    TOP,
    CENTER,
    BOTTOM,
    BOTTOM_LEFT,
  }

  /// <summary>
  /// Held from the start of a show or hide animation until its tween completes; ShowWindowCor waits
  /// on it and HideWindow refuses to run while it is set unless forced.
  /// </summary>
  bool _windowInTransition = false;
  
  public tk2dTextMesh _fpsCounter;

  public GameObject _bannerTango;
 
  
  /// <summary>
  /// Sets up the shared instance, the layout measurements and the windows; it must run before any
  /// other script calls MainUi.instance or opens a window.
  /// </summary>
  void Awake()
  {
    instance = this;
    
    // Real height of the visible UI area, which can differ from the fixed 960 layout height on
    // other aspect ratios.
    _uiActualHeight = tk2dCamera.Instance.ScreenExtents.height;
    
    _cooldownOnOutOfCoins = 0;
    
    // Puts the upper anchor just below the top bar, with a MID_BUFFER gap, so TOP windows open
    // under the bar.
    _upperAnchor.AnchorOffsetPixels = new Vector2(0f, -_topBar.dimensions.y - MID_BUFFER);
    _upperAnchor.ForceUpdateTransform();
    
    _uiAdHeight = 90;
    
    _uiScreenHeight_noTop = _uiScreenHeight - _uiTopHeight;
    _uiSceenHeightHalf_noTop = _uiScreenHeight_noTop * 0.5f; 
    // Uses the real height, not the fixed layout height: on a screen 1136 units tall the limit is
    // 1136 - 90 - 90 - 20 = 936.
    _centerWindowMaxHeight = _uiActualHeight - _uiTopHeight - _uiAdHeight - MID_BUFFER * 2.0f;
    
    ConsoleLog.instance.AddMessage("HEIGHT SHTUFF " + _uiTopHeight + " " + _topBar.dimensions.y + " " + tk2dCamera.Instance.ScreenExtents.height);
    
    // The dimming sprite starts hidden and fully transparent; ShowBlack turns it on and fades it
    // in when the first window opens.
    _black.gameObject.SetActive(false);
    _black.color = new Color(0, 0, 0, 0);
    
    // LoadWindows reads _centerWindowMaxHeight to size the challenge window, so the height values
    // above must be set before it runs.
    LoadWindows();
    
    FindTopHeight();
  }
  
 
  public void FindTopHeight()
  {
  }

  /// <summary>
  /// Polls the hardware Back key (Escape in Unity) and counts down the out-of-coins cooldown, so
  /// the cooldown is measured in frames, not seconds.
  /// </summary>
  void Update()
  {
    if (_cooldownOnOutOfCoins > 0)
      _cooldownOnOutOfCoins--;

    if (Input.GetKeyUp(KeyCode.Escape))
    {
      Back();
    }
    else if (Input.GetKeyUp(KeyCode.Q))
    {
      DeleteSaveGame();
    }
  }

  /// <summary>
  /// Back first tries to close the top window; the quit prompt appears only when no window is on
  /// the stack and no prompt is already showing.
  /// </summary>
  public void Back()
  {
    if (!HideTopWindow() && !_alertShowing)
    {
      _alertShowing = true;

      EtceteraAndroid.showAlert("Quit?", "Quit Farm Dozer?", "Quit", "Cancel");
      // Removed first, so each handler is added once however often the prompt is shown.
      EtceteraAndroidManager.alertButtonClickedEvent -= AlertButtonClicked;
      EtceteraAndroidManager.alertCancelledEvent -= AlertButtonCancelled;
      EtceteraAndroidManager.alertButtonClickedEvent += AlertButtonClicked;
      EtceteraAndroidManager.alertCancelledEvent += AlertButtonCancelled;
    }
  }

  /// <summary>
  /// Only the "Quit" button exits; any other button text just clears the prompt flag.
  /// </summary>
  public void AlertButtonClicked(string buttonText)
  {
    _alertShowing = false;
    if (buttonText == "Quit")
    {
      Application.Quit();
    }
  }

  public void AlertButtonCancelled()
  {
    _alertShowing = false;
  }

  /// returns if anything was hidden, if not, do something else
  public bool HideTopWindow()
  {
    if (_windowStack.Count > 0)
    {
      if (!_windowInTransition)
      {
        var topWindow = _windowStack.Peek();
        if (topWindow.CanClose())
        {
          topWindow.OnClose();
          HideWindow(topWindow);
        }
      }
      return true;
    }

    return false;
  }
  
  /// <summary>
  /// Closes every window at once: forceClose bypasses the transition flag and overrideActiveFlag
  /// skips the open-set check, and each HideWindow call removes the top entry from the stack, so
  /// the loop ends after one pass per window.
  /// </summary>
  public void HideAllWindows()
  {
    while (_windowStack.Count > 0)
    {
      var topWindow = _windowStack.Peek();
      topWindow.OnClose();
      HideWindow(topWindow, true, true);
    }
  }

  /// <summary>
  /// Loads the four main windows once and keeps them inactive; the Show and button methods
  /// reactivate them and reuse the same objects on every open.
  /// </summary>
  void LoadWindows()
  {
    // Both sprite ids come from element 0, so _coinTimers needs at least one entry.
    _spriteIdRemaining = _coinTimers[0].GetSpriteIdByName("coinsRemaining_UI");
    _spriteIdConsumed = _coinTimers[0].GetSpriteIdByName("coinsRemaining_grey_UI");
    // Starts with every coin timer icon lit.
    SetCoinsRemaining(_coinTimers.Length);

    _coinStore = CCSceneManager.loadUIPrefab("UI/Coin store/coin store window").GetComponent<FCWindowBase>();
    _coinStore._expandFromPosition = _buttonCoinStore.transform;
    _coinStore._go.SetActive(false);

    // The prizes prefab's window component is looked up among its children, unlike the other
    // windows, and the prizes screen loads its content before being hidden.
    _prizes = CCSceneManager.loadUIPrefab("UI/Prizes/prizes window").GetComponentInChildren<FCWindowBase>();
    _prizes._expandFromPosition = _buttonPrizes.transform;

    ((PrizeScreen)_prizes).Load();

    _prizes._go.SetActive(false);
    
    _challenge = CCSceneManager.loadUIPrefab("UI/Challenge/challenge window").GetComponent<FCWindowBase>();
    _challenge._expandFromPosition = _buttonChallenge.transform;
    // Sizes the challenge window to the height limit computed in Awake.
    _challenge.GetComponent<ChallengeScreen>().Resize(_centerWindowMaxHeight);
    _challenge._go.SetActive(false);

    _bonusItems = CCSceneManager.loadUIPrefab("UI/Bonus Items Window/bonus item window").GetComponent<FCWindowBase>();
    _bonusItems._expandFromPosition = _buttonBonusItems.transform;
    _bonusItems._go.SetActive(false);

    GemConsumableManager.initialize();
    ConsoleLog.instance.AddMessage("all windows are loaded");
    _loaded = true;
  }

  /// **CHALLENGE MODE **
  public void StartGameModeNormal()
  {
    _gameModeChallenge.StopGameMode();
    _gameModeCurrent = _gameModeNormal;
    _gameModeNormal.StartGameMode();
    _bonusMeter.gameObject.SetActive(false);
    _friendScore.gameObject.SetActive(false);
  }

  /// <summary>
  /// Hands the shared bonus meter to challenge mode before starting it, then loads the opponent's
  /// photo at 120 by 120 into the friend score icon.
  /// </summary>
  public void StartGameModeChallenge()
  {
    _gameModeNormal.StopGameMode();
    _gameModeCurrent = _gameModeChallenge;
    _gameModeChallenge._bonusMeter = _bonusMeter;
    _gameModeChallenge.StartGameMode();
    CDServer.instance.LoadProfilePic(Challenge._currentChallenge.otherPhotoUrl, _friendScore._icon, null, 120, 120);
    _bonusMeter.gameObject.SetActive(true);
    _friendScore.gameObject.SetActive(true);
  }
  
  public void StopGameModeChallenge()
  {
    CDGameScene.instance.startGameMode(CDGameScene.GameMode.Normal, false);
  }

  /// <summary>
  /// Only the z of the dimming sprite moves; ShowWindow and HideWindow use this to keep it just
  /// behind the top window.
  /// </summary>
  void SetBlackZ(float z)
  {
    Vector3 pos = _black.transform.position;
    pos.z = z;
    _black.transform.position = pos;
  }
  
  public void HideBlack()
  {
    ShowBlack(false);
  }
  
  /// <summary>
  /// Showing pauses the game, blocks 3D touches and coin spawning, then fades to 62% black over
  /// _hideTime. Hiding unpauses at once but fades out after a 0.2 s delay, and touches, spawning
  /// and the sprite come back only in the tween's completion callback.
  /// </summary>
  public void ShowBlack(bool show)
  {
    if (show)
    {
      PauseManager.m_instance.Pause();
      TouchManager3d.instance.enabled = false;
      _black.gameObject.SetActive(true);
      CDCoinSpawnTouchManager._blockSpawning = true;
      // Killing running tweens first keeps a pending fade-out's completion from deactivating the
      // sprite right after it was shown.
      HOTween.Kill(_black);
      HOTween.To(_black, _hideTime, new TweenParms().Prop("color", new Color(0, 0, 0, .62f)).Ease(EaseType.Linear));        
    }
    else
    {
      PauseManager.m_instance.UnPause();
      
      HOTween.To(_black, _hideTime, new TweenParms().Prop("color", new Color(0, 0, 0, 0)).Ease(EaseType.Linear).Delay(0.2f).OnComplete(() => 
      {
        TouchManager3d.instance.enabled = true;
        _black.gameObject.SetActive(false);
        CDCoinSpawnTouchManager._blockSpawning = false;
      }));
    }
  }
  
  public void OpenChallengeWindow_TestAuthenticated()
  {
    StartCoroutine(OpenChallengesIfAuthenticated(0));
  }
  
  /// <summary>
  /// Tries only from level 4 up. Each retry waits 0.2 s, at most 10 tries.
  /// </summary>
  public IEnumerator OpenChallengesIfAuthenticated(int tryNumber)
  {
    // The level check is repeated on every try; below level 4 the coroutine ends without doing
    // anything.
    if (CDTuningManager._xpManager._currentLevel >= 4)
    {
      if (tryNumber < 10)
      {
        if (Tango.instance._authenticated)
        {
          instance.ButtonChallengeClicked();
        }
        else
        {
          yield return new WaitForSeconds(0.2f);
          // Each retry is a new coroutine with tryNumber one higher, so the try count lives in the
          // argument; tries 0 to 9 mean up to ten checks, roughly 1.8 s of waiting.
          StartCoroutine(OpenChallengesIfAuthenticated(tryNumber + 1));
        }
      }
    }
  }

  /// <summary>
  /// Unauthenticated players get the connect screen. Authenticated players get the challenge list
  /// when TangoHelper.openGames returns true, and the friend selector otherwise.
  /// </summary>
  public void ButtonChallengeClicked()
  {
    if (!_loaded)
      return;

    if (Tango.instance._authenticated)
    {
      if (!TangoHelper.openGames())
        ShowFriendSelectorForChallenge(_buttonChallenge.transform);  /// if local content for friends hasnt loaded, dirext to friend selector
      else
        ShowChallengeScreen();
    }
    else
    {
      ShowConnectToTango();
    }
  }
  
  /// <summary>
  /// Opens the challenge window only when the server has supplied a non-empty challenge list; null
  /// and empty both do nothing.
  /// </summary>
  public void ShowChallengeIfOpenChallenges()
  {
    if (CDServer.instance._challenges != null && CDServer.instance._challenges.Length > 0)
    {
      ShowChallengeScreen();
    }
  }

  public void ShowChallengeScreen()
  {
    _challenge._go.SetActive(true);
    ShowWindow(_challenge, 0, WindowAnchor.TOP);
  }

  /// <summary>
  /// The friend selector is loaded on first use and kept for later calls; each call re-aims its
  /// expand animation at the given transform.
  /// </summary>
  public void ShowFriendSelectorForChallenge(Transform expandFromPosition)
  {
    if (_friendSelector == null)
      _friendSelector = CCSceneManager.loadUIPrefab("UI/FriendSelector/friend selector window").GetComponent<FCWindowBase>();

    _friendSelector._go.SetActive(true);
    _friendSelector._expandFromPosition = expandFromPosition;
    ShowWindow(_friendSelector, 0, WindowAnchor.TOP);
    CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ui){sub1 = TrackingEventSub1.tango_friend_select});

  }

  public void FadeToBlackThenStartChallenge(TangoFriend friend)
  {
    // Random.Range with int arguments excludes the upper bound, so rand is a valid index from 0 to
    // Length - 1; it picks the coin pattern for the new challenge.
    int rand = Random.Range(0, CDGameScene.instance._coinPatterns.Length);
    Challenge challenge = Challenge.CreateChallengeWithPlayer(friend, CDGameScene.instance._coinPatterns[rand].name);
    // An empty or null pattern name falls back to "CoinPattern_spread1"; the chosen name is stored
    // on the game scene before the fade so the next challenge game uses it.
    if (string.IsNullOrEmpty(challenge.pattern))
      challenge.pattern = "CoinPattern_spread1";
    CDGameScene.instance._nextChallengeModeCoinPatternName = challenge.pattern;
    StartCoroutine(FadeToBlackThenStartChallengeCor(challenge));
  }
  
  public void FadeToBlackThenStartChallenge(Challenge challenge)
  {
    if (string.IsNullOrEmpty(challenge.pattern))
      challenge.pattern = "CoinPattern_spread1";
    CDGameScene.instance._nextChallengeModeCoinPatternName = challenge.pattern;
    StartCoroutine(FadeToBlackThenStartChallengeCor(challenge));
  }
  
  /// <summary>
  /// Fades the black sprite from its current color to opaque over 0.3 s, switches to challenge mode
  /// while the screen is fully black, fades back to 62% rather than clear, and then opens the
  /// loading screen for the challenge.
  /// </summary>
  public IEnumerator FadeToBlackThenStartChallengeCor(Challenge challenge)
  {
    HideAllWindows();
    
    // HideAllWindows has just started a fade-out tween on the sprite; killing it stops that tween
    // from fighting the manual fade and keeps its completion callback from deactivating the
    // sprite.
    HOTween.Kill(_black);
    
    Color currentColor = _black.color;
    Color fadeInColor = new Color(0, 0, 0, 1);
    
    float t = 0;
    float fadeInTime = 0.3f;
    _black.gameObject.SetActive(true);
    
    while (t < fadeInTime)
    {
      // Manual lerp driven by frame time; at 60 fps the 0.3 s fade takes about 18 frames, and t /
      // fadeInTime stays below 1 inside the loop.
      _black.color = Color.Lerp(currentColor, fadeInColor, t / fadeInTime);
      t += Time.deltaTime;
      yield return 0;
    }
    
    // The last frame inside the loop stops short of full opacity, so the target color is set
    // exactly after it.
    _black.color = fadeInColor;
    
    // The current challenge must be set before startGameMode, which starts challenge play with it.
    Challenge._currentChallenge = challenge;
    CDGameScene.instance.startGameMode(CDGameScene.GameMode.Challenge, true);
    
    Color fadeOutColor = new Color(0, 0, 0, .62f);
    currentColor = _black.color;
    
    t = 0;
    float fadeOutTime = 0.3f;
    
    CDCoinSpawnTouchManager.instance.DisableCoinTouchOverlay();
    
    while (t < fadeOutTime)
    {
      _black.color = Color.Lerp(currentColor, fadeOutColor, t / fadeOutTime);
      t += Time.deltaTime;
      yield return 0;
    }
    
    _black.color = fadeOutColor;
    
    // The loading screen opens through ShowWindow; with no window open it calls ShowBlack(true),
    // which pauses the game and keeps the dimming at 62%.
    ChallengeLoadingScreen challengeLoadingScreen = ShowChallengeLoadingScreen();
    challengeLoadingScreen.SetData(challenge);
  }
  
  public void FadeToBlackThenStartNormal()
  {   
    StartCoroutine(FadeToBlackThenStartNormalCor());
  }
  
  /// <summary>
  /// Same fade-in as the challenge version, but it switches to normal mode, fades fully clear and
  /// finishes by checking for waiting challenges.
  /// </summary>
  public IEnumerator FadeToBlackThenStartNormalCor()
  {
    HideAllWindows();
    
    // This kill also cancels the completion callback of the fade-out that HideAllWindows started,
    // which is why this coroutine re-enables touches, deactivates the sprite and unblocks spawning
    // itself at the end.
    HOTween.Kill(_black);

    Color currentColor = _black.color;
    Color fadeInColor = new Color(0, 0, 0, 1);
    
    float t = 0;
    float fadeInTime = 0.3f;
    _black.gameObject.SetActive(true);
    
    while (t < fadeInTime)
    {
      _black.color = Color.Lerp(currentColor, fadeInColor, t / fadeInTime);
      t += Time.deltaTime;
      yield return 0;
    }
    
    _black.color = fadeInColor;
    
    CDGameScene.instance.startGameMode(CDGameScene.GameMode.Normal, false);    
    
    Color fadeOutColor = new Color(0, 0, 0, 0);
    currentColor = _black.color;
    
    t = 0;
    float fadeOutTime = 0.3f;
    
    while (t < fadeOutTime)
    {
      _black.color = Color.Lerp(currentColor, fadeOutColor, t / fadeOutTime);
      t += Time.deltaTime;
      yield return 0;
    }
    
    _black.color = fadeOutColor;
    
    TouchManager3d.instance.enabled = true;
    _black.gameObject.SetActive(false);
    CDCoinSpawnTouchManager._blockSpawning = false;
    
    instance.ButtonChallengeClicked();  /// open challenge if you have challenges waiting
  }
  
  public void ShowBonusSelectionWindow()
  {
    StartCoroutine(ShowBonusSelectionWindowCor());
  }
  
  /// <summary>
  /// Only one bonus selection screen may exist; a new request waits frame by frame until
  /// HideBonusSelectionWindow clears the field, and stops if the game has left challenge mode in
  /// the meantime.
  /// </summary>
  IEnumerator ShowBonusSelectionWindowCor()
  {
    while (_bonusSelectionScreen != null)  /// need to wait for previous window to disappear
    {
      if (CDGameScene.instance.mode != CDGameScene.GameMode.Challenge)  /// abort if we quit out while waiting
        yield break;
      yield return 0;
    }
    
    _bonusSelectionScreen = CCSceneManager.loadUIPrefab("UI/BonusSelectionScreen").GetComponent<FCWindowBase>();
    _bonusSelectionScreen._expandFromPosition = _bonusMeter.transform;
    // The bonus selection screen cannot be closed by tapping the background and is destroyed after
    // hiding, so a fresh prefab is loaded each time.
    _bonusSelectionScreen._clickingBGcloses = false;
    _bonusSelectionScreen._destroyAfterHide = true;
    ShowWindow(_bonusSelectionScreen, 0, WindowAnchor.CENTER);
  }
  
  /// <summary>
  /// Opens the out-of-coins popup only when none exists and the 20-frame cooldown has run out; the
  /// tracking event is sent on every call, even when the popup is suppressed.
  /// </summary>
  public void ShowOutOfCoins()
  {
    if (FCOutOfCoins.instance == null && _cooldownOnOutOfCoins == 0)
    {
      // Starts the cooldown and ends all current touches, so a held finger cannot reopen the popup
      // on the following frames.
      _cooldownOnOutOfCoins = 20;
      InputManagerBridge._instance.EndTouchesManually();
      ShowWindow(CCSceneManager.loadUIPrefab("UI/out of coins").GetComponent<FCWindowBase>(), 0, WindowAnchor.CENTER);
    
      // The friend prompts open only together with the main window.
      if (!Tango.instance._authenticated)
      {
        // The connect screen is reused and switched to its ask-friends-for-coins mode, stacking on
        // top of the out-of-coins window.
        var connectToTango = ShowConnectToTango();
        connectToTango.SwitchToAskFriendsForCoins();
      }
      else if (TangoHelper.CanAskForCoins())
      {
        ShowAskFriends();
      }
    }

    CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.dialog){sub1 = TrackingEventSub1.out_of_coins, cnt=1});
  }
  
  public void ShowAskFriends()
  {
    ShowWindow(CCSceneManager.loadUIPrefab("UI/ask friends for coins").GetComponent<FCWindowBase>(), 0, WindowAnchor.CENTER);
  }
  
  public void ShowOutOfGems()
  {  
    // Only one out-of-gems popup at a time; _whatOpenedThis labels the source as an impulse buy.
    if (FCOutOfGems.instance == null)
    {
      FCOutOfGems fcOutOfGems = CCSceneManager.loadUIPrefab("UI/out of gems").GetComponent<FCOutOfGems>();
      fcOutOfGems._whatOpenedThis = "impulse buy";
      ShowWindow(fcOutOfGems, 0, WindowAnchor.CENTER);
    }
    
    CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.dialog){sub1 = TrackingEventSub1.out_of_gems, cnt=1});
  }
  
  public void ShowEndGameChallenge()
  {  
    if (FCPopupEndGameChallenge.instance == null)
    {
      ShowWindow(CCSceneManager.loadUIPrefab("UI/End Game").GetComponent<FCWindowBase>(), 0, WindowAnchor.BOTTOM);
      // Removes the dimming right after the end-game window is opened at the bottom.
      HideBlack();
    }
  }
  
  public void ShowPromptNewUpdate()
  {  
    if (FCPromptNewUpdate.instance == null)
    {
      ShowWindow(CCSceneManager.loadUIPrefab("UI/Prompts/New_Update_Prompt").GetComponent<FCWindowBase>(), 0, WindowAnchor.CENTER);
    }
  }

  /// <summary>
  /// Loaded fresh on each call and anchored at the bottom-left corner; the caller gets the
  /// component so it can pass in the challenge data.
  /// </summary>
  public ChallengeLoadingScreen ShowChallengeLoadingScreen()
  {  
    {
      var window = CCSceneManager.loadUIPrefab("UI/Challenge/challenge loading screen").GetComponent<ChallengeLoadingScreen>();
      ShowWindow(window, 0, WindowAnchor.BOTTOM_LEFT);
      return window;
    }
  }
  
  /// <summary>
  /// Clearing the field is what lets a waiting ShowBonusSelectionWindowCor continue; the game is
  /// unpaused here as well.
  /// </summary>
  public void HideBonusSelectionWindow()
  {
    if (_bonusSelectionScreen != null)
    {
      HideWindow(_bonusSelectionScreen);
      _bonusSelectionScreen = null;
      PauseManager.m_instance.UnPause();
    }
  }
  
  /// <summary>
  /// The end screen is destroyed after hiding and receives its data through its static instance
  /// after ShowWindow has run.
  /// </summary>
  public void ShowChallengeEndScreen(Challenge challenge, bool inChallengeGame = false)
  {
    {
      var window = CCSceneManager.loadUIPrefab("UI/Challenge/end of challenge").GetComponent<FCWindowBase>();
      window._destroyAfterHide = true;
      ShowWindow(window, 0, WindowAnchor.CENTER);
      ChallengeEndScreen.instance.SetData(challenge, inChallengeGame);
    }
  }

  /// **FACTORY**
  void ButtonBonusItemsClicked()
  {
    if (!_loaded)
      return;

    _bonusItems._go.SetActive(true);
    ShowWindow(_bonusItems, 0, WindowAnchor.CENTER);
  }

  /// <summary>
  /// The prizes window is kept loaded, so each open just reactivates it.
  /// </summary>
  void ButtonPrizesClicked()
  {
    if (!_loaded)
      return;

    _prizes._go.SetActive(true);
    ShowWindow(_prizes, 0, WindowAnchor.CENTER);
  }

  public void ButtonCoinStoreClicked()
  {
    if (!_loaded)
      return;

    // Ignores the click while the store is already active; otherwise the store expands from the
    // coin button and lists coin packs.
    if (!_coinStore._go.activeSelf)
    {
      _coinStore._go.SetActive(true);
      _coinStore._expandFromPosition = _buttonCoinStore.transform;
      ShowWindow(_coinStore, 0, WindowAnchor.CENTER);
      ((CoinStore)_coinStore).SetupInventoryCoins();
    }
  }
  
  /// <summary>
  /// sub2 reports main_game only in normal mode; any other mode is tracked as challenge.
  /// </summary>
  void TrackImpulseBuy(string name, int cost, bool success)
  {
    TrackingEventSub2 eventSub2;
    
    if (CDGameScene.instance.mode == CDGameScene.GameMode.Normal)
      eventSub2 = TrackingEventSub2.main_game;
    else
      eventSub2 = TrackingEventSub2.challenge;
      
    TrackingEventSub6 eventSub6;
    
    if (success)
      eventSub6 = TrackingEventSub6.success;
    else
      eventSub6 = TrackingEventSub6.fail;
    
    CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ui)
    {
      cnt=1,
      val=cost,
      sub1 = TrackingEventSub1.impulse_buy, 
      sub2 = eventSub2,
      sub3 = name,
      sub4 = "impulse buy",
      sub6 = eventSub6.ToString(),
    });
  }
  
  public void ButtonBuyCoinWallClicked()
  {
    if (!_loaded)
      return;

    // The amount is passed as a negative number equal to the price that is tracked, here 4; the
    // purchase runs only when this call returns true, and a false result opens the out-of-gems
    // popup instead.
    if (CDCoinBank.gems.balanceCoinCountIfNoOverdraft(-4))
    {
      CDGameScene.instance.setWallEnabled(true);
      GemConsumableManager.instance.hideCurrentConsumable();
      TrackImpulseBuy("coin wall", 4, true);
    }
    else
    {
      ShowOutOfGems();
      TrackImpulseBuy("coin wall", 4, false);
    }
  }

  /// <summary>
  /// Returns whether the refill went through, so callers can react; the refill size comes from
  /// GameModeNormal.GetMaxRegainableCoinCount even when the current mode is a challenge.
  /// </summary>
  public bool ButtonBuyCoinRefillClicked()
  {
    if (!_loaded)
      return false;

    if (CDCoinBank.gems.balanceCoinCountIfNoOverdraft(-9))
    {
      _gameModeCurrent._coinBank.balanceCoinCountUntilBottom(GameModeNormal.GetMaxRegainableCoinCount());

      // Three coin sounds at 0, 0.11 and 0.22 s give a staggered payout effect.
      AudioPlayer.instance.PlayRandomSound(1, AudioPlayer.SoundType.Extra_Coin);
      AudioPlayer.instance.PlayRandomSound(1, AudioPlayer.SoundType.Extra_Coin, 0.11f);
      AudioPlayer.instance.PlayRandomSound(1, AudioPlayer.SoundType.Extra_Coin, 0.22f);

      GemConsumableManager.instance.hideCurrentConsumable();
      TrackImpulseBuy("coin refill", 9, true);
      return true;
    }
    else
    {
      ShowOutOfGems();
      TrackImpulseBuy("coin refill", 9, false);
    }
    return false;
  }

  public void ButtonBuyMysteryCoinClicked()
  {
    if (!_loaded)
      return;

    if (CDCoinBank.gems.balanceCoinCountIfNoOverdraft(-3))
    {
      // The reward coroutine runs through CCSceneManager's global runner rather than on this
      // component.
      CCSceneManager.StartGlobalCoroutine(BonusItemsScreen.BoughtCoinCor());
      
      AudioPlayer.instance.PlayRandomSound(1, AudioPlayer.SoundType.Prize_Appear);

      GemConsumableManager.instance.hideCurrentConsumable();
      TrackImpulseBuy("mystery coin", 3, true);
    }
    else
    {
      ShowOutOfGems();
      TrackImpulseBuy("mystery coin", 3, false);
    }
  }
  
  public void ButtonBuyMysteryPrizeClicked()
  {
    if (!_loaded)
      return;

    if (CDCoinBank.gems.balanceCoinCountIfNoOverdraft(-4))
    {
      CCSceneManager.StartGlobalCoroutine(BonusItemsScreen.BoughtPrizeCor());
      AudioPlayer.instance.PlayRandomSound(1, AudioPlayer.SoundType.Prize_Appear);

      GemConsumableManager.instance.hideCurrentConsumable();
      TrackImpulseBuy("mystery prize", 4, true);
    }
    else
    {
      ShowOutOfGems();
      TrackImpulseBuy("mystery prize", 4, false);
    }
  }
  
  public void ButtonBigPushClicked()
  {
    if (!_loaded)
      return;

    if (CDCoinBank.gems.balanceCoinCountIfNoOverdraft(-6))
    {
      CDGameScene.instance._lvlPusher.BigPush();
      AudioPlayer.instance.PlayRandomSound(1, AudioPlayer.SoundType.Prize_Appear);

      GemConsumableManager.instance.hideCurrentConsumable();
      TrackImpulseBuy("big push", 6, true);
    }
    else
    {
      ShowOutOfGems();
      TrackImpulseBuy("big push", 6, false);
    }
  }
  
  /// <summary>
  /// The amount is positive here and passes through the same balance call the purchases use, and
  /// the data is saved before the reward window is shown.
  /// </summary>
  public void ShowEarnedGems(int amount)
  {
    CDCoinBank.gems.balanceCoinCountIfNoOverdraft(amount);
    DataPersister.instance.SaveData(false, true);
  
    ShowWindow(CCSceneManager.loadUIPrefab("UI/Auxilliary/earned gems").GetComponent<FCWindowBase>(), 0, WindowAnchor.CENTER);
  }
  
  public void ShowWatchVideoPrompt(bool videoAvailable)
  {
    // Sets a reward of 2 gems for the next watched video; the availability flag is handed to the
    // prompt after ShowWindow has created it.
    AdColonyHelper.SetNextGemReward(2);
    ShowWindow(CCSceneManager.loadUIPrefab("UI/Auxilliary/watch video to earn").GetComponent<FCWindowBase>(), 0, WindowAnchor.CENTER);
    FCEarnedGemsFromVideo.instance._videoAvailable = videoAvailable;
  }
  
  public void ButtonWatchVideoForGemsClicked()
  {
    if (!_loaded)
      return;

    if (AdColonyHelper._videoAvailable)
    {
      instance.ShowWatchVideoPrompt(true);
    }
    else
    {
      instance.ShowWatchVideoPrompt(false);
    }
  }

  public void ButtonOptionsClicked()
  {
    if (FCOptionsWindow.instance == null)
    {
      ShowWindow(CCSceneManager.loadUIPrefab("UI/Options/Options window").GetComponent<FCOptionsWindow>(), 0, WindowAnchor.CENTER);
    }
  }

  public FCWindowBase ShowGenericWindow(string text)
  {
    var w = CCSceneManager.loadUIPrefab("UI/genericWindow");
    w.GetComponent<FCPopupWindow>().ShowWindowWithText(text);
    ShowWindow(w.GetComponent<FCWindowBase>(), 0, WindowAnchor.CENTER);
    return w.GetComponent<FCWindowBase>();
  }
  
  public ConnectToTangoScreen ShowConnectToTango()
  {
    var w = CCSceneManager.loadUIPrefab("UI/connect to tango");
    ShowWindow(w.GetComponent<FCWindowBase>(), 0, WindowAnchor.CENTER);
    return w.GetComponent<ConnectToTangoScreen>();
  }

  public void ButtonGemStoreClicked()
  {
    if (!_loaded)
      return;

    // Same store window as the coin store but expanding from the gems display and listing gem
    // packs; a click is ignored while the store is already active.
    if (!_coinStore._go.activeSelf)
    {
      _coinStore._go.SetActive(true);
      _coinStore._expandFromPosition = _gems.transform;
      ShowWindow(_coinStore, 0, WindowAnchor.CENTER);
      ((CoinStore)_coinStore).SetupInventoryGems();
    }
  }

  public void ButtonBannerTangoClicked()
  {
    Tango.instance.InstallTango("Install Tango");
  }

  public bool WindowsOpen()
  {
    if (_windowStack.Count > 0)
      return true;
    return false;
  }

  /// <summary>
  /// Windows are tracked twice: the set answers "is it already open" and the stack gives close
  /// order.
  /// </summary>
  public void ShowWindow(FCWindowBase window, float zMod = 0, WindowAnchor windowAnchor = WindowAnchor.CENTER)
  {
    if (_activeWindows.Contains(window))
      return;
      
    if (_activeWindows.Count == 0) 
    {  
      ShowBlack(true);
    }
    else
    {
      if (zMod == 0)
        zMod = _activeWindows.Count * _zPerWindow;

      foreach (FCWindowBase activeWindow in _activeWindows)
      {
        activeWindow.SetBackgroundWindow();
      }
    }
    
    _activeWindows.Add(window);
    _windowStack.Push(window);
    window.BeforeShow();
    
    // Uses the count after adding, so with one window open the black sits at z 100 and with two at
    // -300, just behind the newest window.
    SetBlackZ(_activeWindows.Count * _zPerWindow + _zBlackMod);
    
    // Parks the window at z -5000 during the frames ShowWindowCor waits before placing and
    // tweening it.
    window._t.position = new Vector3(0, 0, -5000);
    StartCoroutine(ShowWindowCor(window, zMod, windowAnchor));
    
    if (window == _prizes)
      CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ui){sub1 = TrackingEventSub1.prizes, cnt = 1});
    else if (window == _bonusItems)
      CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ui){sub1 = TrackingEventSub1.bonus_items, cnt = 1});
    else if (window == _challenge)
      CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ui){sub1 = TrackingEventSub1.challenge_friends});
    else if (window == _bonusItems)
      CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ui){sub1 = TrackingEventSub1.free_coins});
  }

  /// <summary>
  /// Waits three frames, then polls every 0.1 s until no other transition is running, claims the
  /// transition flag, and scales the window from zero while moving it from its expand source to the
  /// anchor position. The flag is released in the tween's completion callback, after AfterShow.
  /// </summary>
  private IEnumerator ShowWindowCor(FCWindowBase window, float zMod, WindowAnchor windowAnchor)
  {
    yield return null;
    yield return null;
    yield return null;

    while (_windowInTransition)
    {
      yield return new WaitForSeconds(0.1f);
    }

    _windowInTransition = true;
    
    Vector3 finalPos = Vector3.zero;

    if (windowAnchor == WindowAnchor.CENTER)
    {
      // Centre of the band between the bottom ad strip and the top bar: 90 + 0.5 * (960 - 90 - 90)
      // = 480.
      float yPos = (_uiAdHeight + 0.5f * (_uiScreenHeight - _uiAdHeight - _uiTopHeight));
      finalPos = new Vector3(_uiScreenWidthHalf, yPos, 0);
    }
    else if (windowAnchor == WindowAnchor.BOTTOM)
    {
      finalPos = new Vector3(_uiScreenWidthHalf, _uiAdHeight, 0);
    }
    else if (windowAnchor == WindowAnchor.BOTTOM_LEFT)
    {
      finalPos = new Vector3(0, 0, 0);
    }
    else if (windowAnchor == WindowAnchor.TOP)
    {
      // TOP windows use the upper anchor's local y, which Awake placed just below the top bar.
      finalPos = new Vector3(_uiScreenWidthHalf, _upperAnchor.transform.localPosition.y, 0);
    }
    
    ConsoleLog.instance.AddMessage("show window at " + finalPos);

    // Without an expand source the window only scales up in place; both positions take zMod as
    // their depth.
    Vector3 startPos = window._expandFromPosition != null ? window._expandFromPosition.position : finalPos;
    startPos.z = zMod;
    finalPos.z = zMod;

    if (window._t != null)
    {
      window._t.localScale = new Vector3(0.0f, 0.0f, 1.0f);
      window._t.position = startPos;
      HOTween.To(window._t, _showTime, new TweenParms()
      .Prop("position", finalPos)
      .Prop("localScale", new Vector3(1.0f, 1.0f, 1.0f))
      .OnComplete(() =>
      {
        window.AfterShow();
        _windowInTransition = false;
      }));
    }
      
    AudioPlayer.instance.PlayFirstSound(1, AudioPlayer.SoundType.Window_Slide_In);
  }
  
  /// <summary>
  /// Runs when forced, immediate or no transition is running, and otherwise only logs. The open-set
  /// check is skipped when overrideActiveFlag is true, unless immediate is also set. The transition
  /// flag stays set until AfterWindowHideTween runs.
  /// </summary>
  public void HideWindow(FCWindowBase window, bool overrideActiveFlag = false, bool forceClose = false, bool immediate = false)
  {
    if (immediate || !_windowInTransition || forceClose)
    {
      if (!overrideActiveFlag || immediate) //ignore if overrideActiveFlag is true
      {
        if (!_activeWindows.Contains(window))
        {
          ConsoleLog.instance.AddMessage("HideWindow: not hiding because _activeWindows: " + window._go.name);
          return;
        }
      }
      _windowInTransition = true;
      
      _activeWindows.Remove(window);
      // Rebuilds the stack without the window. A stack enumerates top first, so Reverse gives
      // bottom-first order and the constructor pushes it back unchanged: top A, B, C with B
      // removed becomes top A, C.
      _windowStack = new Stack<FCWindowBase>(_windowStack.Where(w => w != window).Reverse());
      
      if (_activeWindows.Count == 0) 
      { 
        ShowBlack(false);
      }
      else
      {
        SetBlackZ(_activeWindows.Count * _zPerWindow + _zBlackMod);
        // The new top window is brought back to the foreground and the black moves behind it.
        _windowStack.Peek().SetForegroundWindow();
      }
      
      if (immediate)
      {
        // Immediate hides skip the animation and clean up in the same call.
        window._t.localScale = new Vector3(0, 0, 1);
        AfterWindowHideTween(window);
      }
      else
      {
        StartCoroutine(HideWindowCor(window));
      }
    }
    else
    {
      ConsoleLog.instance.AddMessage("HideWindow: not hiding because _windowInTransition: " + window._go.name);
    }
  }

  /// <summary>
  /// Waits until the end of the frame, then shrinks the window to zero scale and, if it has an
  /// expand source, moves it back there at depth 0. Only the scale tween, which ignores
  /// Time.timeScale, carries the completion callback.
  /// </summary>
  IEnumerator HideWindowCor(FCWindowBase window)
  {
    yield return new WaitForEndOfFrame();

    if (window._expandFromPosition != null)
    {
      Vector3 pos = window._expandFromPosition.position;
      pos.z = 0;

      HOTween.To(window._t, _hideTime, new TweenParms().Prop("position", pos));
    }

    HOTween.To(window._t, _hideTime, new TweenParms().Prop("localScale", new Vector3(0, 0, 1)).UpdateType(UpdateType.TimeScaleIndependentUpdate).OnComplete(AfterWindowHideTween, window));

    AudioPlayer.instance.PlayFirstSound(1, AudioPlayer.SoundType.Window_Slide_Out);
  }

  /// <summary>
  /// HOTween completion overload; the window arrives as the first extra parameter given to
  /// OnComplete.
  /// </summary>
  void AfterWindowHideTween(TweenEvent te)
  {
    FCWindowBase window = (FCWindowBase)te.parms[0];
    AfterWindowHideTween(window);
  }

  /// <summary>
  /// Destroys one-off windows and only deactivates the reusable ones, then releases the transition
  /// flag so queued shows and hides can go on.
  /// </summary>
  void AfterWindowHideTween(FCWindowBase window)
  {
    if (window._destroyAfterHide)
      Destroy(window._go);
    else
      window._go.SetActive(false);
    _windowInTransition = false;
  }
  
  /// <summary>
  /// Fills icons from the end of the array: with 5 timers and cnt 2, elements 4 and 3 are lit and
  /// 2, 1 and 0 greyed; cnt of 0 or less greys all, cnt of at least the length lights all.
  /// </summary>
  public void SetCoinsRemaining(int cnt)
  {
    for (int i = 0; i < _coinTimers.Length; i++)
    {
      if (i < cnt)
        _coinTimers[_coinTimers.Length - i - 1].SetSprite(_spriteIdRemaining);
      else
        _coinTimers[_coinTimers.Length - i - 1].SetSprite(_spriteIdConsumed);
    }
  }
  
  /// <summary>
  /// Resets the save data, sets the block-saving flag, zeroes the dropped coin and collected prize
  /// counters, removes local data, runs the data-loaded step again and shows a red popup.
  /// </summary>
  public void DeleteSaveGame()
  {
    DataPersister.instance.SetupNewData();
    DataPersister.instance._blockFromSaving = true;
    CDCoinSpawnTouchManager._droppedCoins = 0;
    CDCoinCollector._collectedPrizes = 0;
    DataPersister.instance.DeleteAllLocalData();
    DataPersister.instance.OnDataLoaded();
    CSpritePopups.SpawnTextPopupFromCenter("NUKED!", Color.red, 1.2f, 1, 0.5f);
  }
}
