/*
 * Static bootstrap for the game scene. main sets frame timing, picks a sprite platform from screen
 * height, starts HOTween, creates the UI root and loads the splash screen. Every prefab loaded
 * here is parented under that root, and the root's first MonoBehaviour also hosts coroutines that
 * must outlive windows. SetupUiRoot has to run before loadUIPrefab or StartGlobalCoroutine, since
 * both dereference _uiRoot; loadGame then creates the core managers, and loadGame2 starts play and
 * the ad loop.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class CCSceneManager
{
    private static MonoBehaviour _script;
    private static GameObject _uiRoot = null;
    public static GameObject _splashScreen;
    public static PlatformResolutionPlatform _platformResolution;
    public static int _scaleFactor;
    public static float _normalizeFactor;
    public static CDFlurryEventListener _flurryResponder = null;
    
    /// <summary>
    /// Loads from Resources/Prefabs/&lt;fileName&gt;, instantiates it and parents the copy under
    /// the UI root.
    /// </summary>
    public static GameObject loadUIPrefab(string fileName)
    {
        GameObject prefab = (GameObject)Object.Instantiate(Resources.Load("Prefabs/" + fileName));
        prefab.transform.parent = _uiRoot.transform;
        return prefab;
    }


    public static void unloadAll()
    {
        unloadAllFrom(_uiRoot);
    }

    public static void unloadAllFrom(GameObject startNode)
    {
        for (int i = startNode.transform.childCount - 1; i >= 0; i--)
        {
            GameObject go = startNode.transform.GetChild(i).gameObject;
            Object.Destroy(go);
        }
    }

    //starts a coroutine that isn't dependent on a game object
    public static Coroutine StartGlobalCoroutine(IEnumerator routine)
    {
        if (_script == null)
        {
            // GetComponent<MonoBehaviour> returns the first script of any derived type, such as
            // the IAPManagerBehavior added in SetupUiRoot; the result is cached.
            _script = _uiRoot.GetComponent<MonoBehaviour>();
            if (_script == null)
            {
                _script = _uiRoot.AddComponent<MonoBehaviour>();
            }
        }

        return _script.StartCoroutine(routine);
    }

    public static void main()
    {
        // Rendering targets 30 fps while physics steps at 60 Hz, about two fixed steps per frame;
        // maximumDeltaTime caps a slow frame at 0.1 s.
        Application.targetFrameRate = 30;
        Time.fixedDeltaTime = 1f / 60f;
        Time.maximumDeltaTime = 0.1f;
        ConsoleLog.instance.AddMessage("platform resolution setting: " + _platformResolution.ToString());

        if (_platformResolution == PlatformResolutionPlatform.AutoDetect)
        {
            // Screen heights up to 600 pick OneX; every taller screen picks TwoX, for example 1136
            // or 2048.
            if (Screen.height <= 600)
            {
                _platformResolution = PlatformResolutionPlatform.OneX;
            }
            else if (Screen.height < 1500)
            {
                _platformResolution = PlatformResolutionPlatform.TwoX;
            }
            else
            {
                _platformResolution = PlatformResolutionPlatform.TwoX; // retina mode disabled
            }
        }

        // Scale and normalize factors pair as 1x→2, 2x→1 and 4x→0.5, so their product is always 2.
        if (_platformResolution == PlatformResolutionPlatform.TwoX)
        {
            _scaleFactor = 2;
            _normalizeFactor = 1.0f;
        }
        else if (_platformResolution == PlatformResolutionPlatform.FourX)
        {
            _scaleFactor = 4;
            _normalizeFactor = 0.5f;
        }
        else
        {
            _scaleFactor = 1;
            _normalizeFactor = 2f;
        }

        // Produces platform names such as "1x", "2x" or "4x".
        tk2dSystem.CurrentPlatform = _scaleFactor.ToString() + "x";
        ConsoleLog.instance.AddMessage("loading platform for " + Screen.width + "x" + Screen.height + ": " + tk2dSystem.CurrentPlatform);

        HOTween.Init(true, true, true);
        SetupUiRoot();
        loadSplashScreen();
    }

    public static void SetupUiRoot()
    {
        if (_uiRoot == null)
        {
            _uiRoot = new GameObject("UI_Root");
            _uiRoot.AddComponent<IAPManagerBehavior>();
        }
    }

    public static void loadSplashScreen()
    {
        unloadAll();
        _splashScreen = loadUIPrefab("UI/SplashScreen");
    }

    public static void loadGame()
    {
        new PauseManager();

        if (CDCoinBank.gems == null)
            CDCoinBank.gems = new CDCoinBank();


        new DataPersister();
        new IAPManager();
        loadUIPrefab("audio player");
        loadUIPrefab("TuningManager");
        loadUIPrefab("tango");

        loadUIPrefab("UI/game ui");
        loadUIPrefab("ParticleEffectHelper");

    }
    //needs to be called after tuning manager is loaded
    public static void loadGame2()
    {
        loadUIPrefab("GameScene");
        CDGameScene.instance.startGame();

        if (CDGameScene.instance._enableAds)
        {
            StartGlobalCoroutine(UpdateAddState());
        }
    }

    static System.Collections.IEnumerator UpdateAddState()
    {
        // Ads start 15 s after launch, with 5 s gaps between MoPub setup, AdColony setup and the
        // first poll.
        yield return new WaitForSeconds(15f);
        bool isConnected = false;
        bool wasConnected = false;
        bool firstRun = true;

        MoPubHelper.InitializeAds();
        yield return new WaitForSeconds(5f);
        AdColonyHelper.Initialize();
        yield return new WaitForSeconds(5f);
        // Polls reachability every 5 s and acts only on the first poll or on a change: online
        // shows the MoPub banner and hides the Tango banner, offline does the reverse.
        while (true)
        {
            isConnected = Application.internetReachability != NetworkReachability.NotReachable;
            if (isConnected)
            {
                if (!wasConnected || firstRun)
                {
                    MoPubHelper.ShowBanner();
                    if (MainUi.instance != null)
                    {
                        MainUi.instance._bannerTango.SetActive(false);
                    }
                }
            }
            else if (wasConnected || firstRun)
            {
                MoPubHelper.HideBanner();
                if (MainUi.instance != null)
                {
                    MainUi.instance._bannerTango.SetActive(true);
                }
            }
            firstRun = false;
            wasConnected = isConnected;
            yield return new WaitForSeconds(5f);
        }
    }
}
