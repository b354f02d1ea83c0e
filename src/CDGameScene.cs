/*
 * Runs the coin-pusher playfield scene as a single MonoBehaviour. It starts play once persisted
 * data has loaded, builds or restores the coin field for the normal or challenge mode, and drives
 * the rising wall, the camera framing and the challenge end check each frame. Startup goes from
 * startGame through a coroutine to RestoreData, which picks a mode and calls startGameMode; that
 * method resets pools, coroutines and wall state, then loads coins from save arrays, a JSON
 * pattern file or a built-in cone layout. The wall uses two coroutines, one counting down time and
 * one animating position, each guarded by a flag. On pause or quit the scene pauses, schedules an
 * offline coin refill notification and saves; on resume it cancels that notification and may close
 * the analytics session.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using System.Linq;

/// <summary>
/// Registered with PauseManager in Awake. The IPausable pause only disables this component, so
/// Update (fps tracking, camera, challenge end check) stops while coroutines started here keep
/// running; that is why tickWalls checks the pause flag itself.
/// </summary>
public class CDGameScene : MonoBehaviour, IPausable
{
	/// <summary>
	/// Selects the save slot (saveGameModeNormal or saveGameModeChallenge), the consumable list,
	/// the music and the UI entry point in startGameMode and PlayMusic.
	/// </summary>
	public enum GameMode : int
	{
		Normal = 0,
		Challenge = 1
	};

	/// <summary>
	/// Only Update stops; physics, other components and running coroutines carry on.
	/// </summary>
	void IPausable.Pause()
	{
		// pause this script but not the object
		this.enabled = false;
	}
	
	void IPausable.UnPause()
	{
		this.enabled = true;
	}

	//##########################################################################	
	// settings
	//##########################################################////////////
	#region settings
	public bool _musicEnabled = true;
	// stuff specific to the level
	public TextAsset[] _coinPatterns;
	/// <summary>
	/// Rotated each frame in Update by the sine of real time in degrees, so it sways back and forth
	/// instead of spinning.
	/// </summary>
	public GameObject _lvlBarnAssetRight;
	/// <summary>
	/// Spun about its local z axis at 60 degrees per second in Update.
	/// </summary>
	public GameObject _lvlWindmillWheel;
	/// <summary>
	/// Placed by moveWalls at (0,-6,0) times the _animCurveWall value; startGameMode parks it at y
	/// = -25.
	/// </summary>
	public GameObject _lvlWall;
	
	public float _timeToSettleDownCoinsBeforeGameOver = 7.0f;
	
	/// <summary>
	/// Reset by startGameMode; while CDCoinPusher.IsBigPushing() is true, the challenge end
	/// countdown in Update keeps restarting.
	/// </summary>
	public CDCoinPusher _lvlPusher;
    public Camera _lvlCamera;

	/// <summary>
	/// This marker and its mirror in x are the two points whose angle from the camera sets the
	/// field of view in UpdateCamera, and they are drawn by OnDrawGizmos.
	/// </summary>
	public Transform _markerPathEdge;
	/// <summary>
	/// Origin of the starting cone of coins and of the bonus positions in setupFieldWithCoinsCor.
	/// </summary>
	public Transform _markerCoinSpawnMiddleTop;

	/// <summary>
	/// Changed only by startGameMode and exposed read-only through mode.
	/// </summary>
	private GameMode _mode = GameMode.Normal;
	public GameMode mode { get { return _mode; } }

	/// <summary>
	/// Sampled at 1 - _wallPos, so its value at 0 gives the raised placement and its value at 1 the
	/// lowered one.
	/// </summary>
	public AnimationCurve _animCurveWall;
	/// <summary>
	/// Only their bounds are used. Awake copies them into _spawnBounds and _spawnHeights and
	/// destroys the collider components, so spawn code must read the cached arrays.
	/// </summary>
	public BoxCollider[] _spawnAreas;
	
	/// <summary>
	/// When not empty, this name replaces the one passed to setupFieldWithCoinPatternFile for both
	/// the pattern and its tuning file.
	/// </summary>
	public string _coinPatternToLoadOnChallenge = "";
	public bool _challengeEnded = false;
	
	/// <summary>
	/// Set in Awake; the last instance to wake is the one stored.
	/// </summary>
	public static CDGameScene instance;
	
	/// <summary>
	/// Maps the screen aspect ratio (width / height) to the camera height in UpdateCamera.
	/// </summary>
	public AnimationCurve _cameraHeightCurve;
	/// <summary>
	/// These four values are copied into static fields on Coin and CDCoinHitSoundResponder in
	/// Start, so changing them afterwards has no effect.
	/// </summary>
	public float _soundCutOffCoinVsGround = 3.0f;
	public float _soundVolumeCoinVsGround = 1;
	public float _soundCutOffCoinVsCoin = 3.0f;
	public float _soundVolumeCoinVsCoin = 1;
	
	/// <summary>
	/// One entry per spawn area: x = min x, y = max x, z = min z, w = max z of the collider bounds.
	/// </summary>
	private Vector4[] _spawnBounds = null;
	/// <summary>
	/// Bounds-centre y of each spawn area, the height at which coins appear.
	/// </summary>
	private float[] _spawnHeights = null;

	// wall-logic
	private bool _wallEnabled = false;
	/// <summary>
	/// True while a moveWalls loop runs, so a second start returns at once and the running loop
	/// follows _wallEnabled.
	/// </summary>
	private bool _wallsMoving = false;
	/// <summary>
	/// Wall progress from 0 (down) to 1 (up), stepped by 0.05 per frame.
	/// </summary>
	private float _wallPos = 0.0f;
	/// <summary>
	/// Seconds left before the wall drops. Each setWallEnabled(true) adds the upgrade duration, so
	/// triggers stack: 10 seconds left plus a 15-second duration gives 25.
	/// </summary>
	private float _wallUpTimer = 0.0f;
	/// <summary>
	/// True while tickWalls is counting, so extra calls only add time to _wallUpTimer.
	/// </summary>
	private bool _wallUpTimerRunning = false;
	/// <summary>
	/// Guard for setupFieldWithCoins, cleared when its coroutine finishes or by startGameMode.
	/// </summary>
	private bool _settingUpCoinField = false;
	
	private float _timeSinceLastCoinDropped = 0;
	[HideInInspector] public float _coinSpawnDelay = 0.1f;
	
	/// <summary>
	/// Set once the challenge end screen is shown so Update stops rechecking; cleared by
	/// startGameMode.
	/// </summary>
	private bool _didShowChallengeEndScreen;
	/// <summary>
	/// Time.time deadline, pushed two seconds ahead on each frame that coins still move.
	/// </summary>
	private float countoutTimeAfterSettled;
	public Color _popupColorBonusCoinDrop;
	public Color _popupColorPrizeDrop;
	public Color _popupColorAmazing;
	public Color _popupColorCoinWall;
	public Color _popupColorPinata;
	public Color _popupColorGiantCoinDrop;
	public Color _popupColorLevelUp;
	public Color[] _popupColorListCoinCollect;
	
	public bool _enableAds = true;
	
	/// <summary>
	/// Pattern used when a challenge starts on a new board; overwritten from the save when a
	/// challenge is restored.
	/// </summary>
	[HideInInspector] public string _nextChallengeModeCoinPatternName;
	public Transform _extraCoinMessageSpawnPos = null;
	
	public AnimationCurve _gameOverCounterGameModeChallenge = null;
	public Transform _coinCropSpawnPositionMarker = null;
	
	public bool _testEtceteraOnAndroid = false;
	
	/// <summary>
	/// UTC start of the current analytics session; reset after a long background stay.
	/// </summary>
	System.DateTime		_sessionStartTime;
	System.TimeSpan		_sessionTime;
	
	#endregion
	
	//##########################################################################
	// startup //////////////////////////////////////////////////////////////////
	//##########################################################################
	
	private bool extendHorizontallyWSPointToScreenEdge(Vector3 wsPoint, out Vector3 result, float side)
	{
		// Finds the world point at wsPoint's screen height on the left (side = -1) or right (side
		// = 1) screen edge. Viewport x is 0.5*side+0.5, so -1 gives 0 and 1 gives 1; the ray
		// through that edge is intersected with a horizontal plane (up normal, distance term
		// wsPoint.y). Returns false if the ray misses the plane, and callers then leave the object
		// unchanged.
		Vector3 viewportCoord = _lvlCamera.WorldToViewportPoint(wsPoint);
		Ray viewportRay = _lvlCamera.ViewportPointToRay(new Vector3(0.5f*side + 0.5f,viewportCoord.y));
		Plane worldOriginPlane = new Plane(new Vector3(0,1,0),wsPoint.y); // looking from the top at the fruhstuckglass, there arent bending so the Y axises remains the same
		float distanceFromRayOrigin;
		bool raycastSucceeded = worldOriginPlane.Raycast(viewportRay, out distanceFromRayOrigin);
		result = viewportRay.origin + viewportRay.direction*distanceFromRayOrigin;
		return raycastSucceeded;
	}
	
	private void rescaleObjectToScreenWidth(GameObject obj, Vector3 startScale, Vector3 referencePos)
	{
		Vector3 cropEdgeWSpos;
		if(extendHorizontallyWSPointToScreenEdge(referencePos,out cropEdgeWSpos,-1))
		{
			// Stretches x by the ratio of the left-edge x to the reference x: a reference at x =
			// -4 whose edge point is x = -6 gives 1.5 times startScale.x.
			obj.transform.localScale = new Vector3(cropEdgeWSpos.x/referencePos.x*startScale.x,
													obj.transform.localScale.y,
													obj.transform.localScale.z);
		}
	}
	
	private void repositionObjectToScreenWidth(GameObject obj, Vector3 startPos, Vector3 referencePos, float side)
	{
		// CropCircleOuterEdge reposition transform.position
		Vector3 cropEdgeWSpos;
		if(extendHorizontallyWSPointToScreenEdge(referencePos,out cropEdgeWSpos,side))
		{
			// Shifts x so the reference point lands on the screen edge: startPos.x 10, reference x
			// 8 and edge x 11 give 13.
			obj.transform.position = new Vector3(	startPos.x-referencePos.x+cropEdgeWSpos.x,
													obj.transform.position.y,
													obj.transform.position.z);
		}
	}
	
	private void Awake ()
	{
		PauseManager.m_instance.AddObject(this,null);
		instance = this;
		_sessionStartTime = System.DateTime.UtcNow;
		
		// Each spawn BoxCollider becomes an x/z rectangle plus a height: centre (2,5,0) and size
		// (4,1,6) give bounds (0,4,-3,3) and height 5.
		_spawnBounds = new Vector4[_spawnAreas.Length];
		_spawnHeights = new float[_spawnAreas.Length];
		
		for (int i = 0; i < _spawnAreas.Length; ++i)
		{
			Vector3 spawnAreaCenter = _spawnAreas[i].bounds.center;
			Vector3 spawnAreaSize = _spawnAreas[i].bounds.size;
			_spawnHeights[i] = spawnAreaCenter.y;
			_spawnBounds[i] = new Vector4(spawnAreaCenter.x - spawnAreaSize.x * 0.5f, spawnAreaCenter.x + spawnAreaSize.x * 0.5f, spawnAreaCenter.z - spawnAreaSize.z * 0.5f, spawnAreaCenter.z + spawnAreaSize.z * 0.5f);
			// Destroys only the collider component, not its GameObject; after this only the cached
			// values describe the area.
			Destroy(_spawnAreas[i]);
		}
	}
	
	//##########################################################################
	// wall logic ///////////////////////////////////////////////////////////////
	//##########################################################################
	
	private IEnumerator tickWalls()
	{
		// A second call while counting returns at once; the added time is picked up by the running
		// loop.
		if(_wallUpTimerRunning) { yield break; }
		_wallUpTimerRunning = true;
		while(_wallUpTimer>0.0f)
		{
			if(!PauseManager.m_instance.m_paused)
			{
				// Counts down only while PauseManager is not paused, because disabling this
				// component does not stop its coroutines; yield 0 waits one frame.
				_wallUpTimer-=Time.deltaTime;
			}
			yield return 0;
		}
		_wallUpTimer = 0.0f;
		_wallUpTimerRunning = false;
		// When time runs out the wall is lowered through the normal path.
		setWallEnabled(false);
	}

	private IEnumerator moveWalls()
	{
		if(_wallsMoving) { yield break; }
		_wallsMoving = true;
		while(true)
		{
			// Steps 0.05 per frame, so a full travel takes 20 frames. Clamp01 makes the ends
			// exactly 0 or 1, which lets the equality tests below end the loop.
			_wallPos = Mathf.Clamp01(_wallPos + 0.05f*(_wallEnabled?1:-1));
			float lerp = _animCurveWall.Evaluate(1.0f-_wallPos);
			_lvlWall.transform.position = new Vector3(0,-6,0)*lerp;
			if((_wallEnabled && _wallPos == 1.0f)
				||(!_wallEnabled && _wallPos == 0.0f)) { break; }
			// Below 0.1 the wall object is hidden; when the loop breaks at the target, the active
			// state from the previous frame stays.
			if(_wallPos>0.1f)
			{
				_lvlWall.SetActive(true);
			}
			else
			{
				_lvlWall.SetActive(false);
			}
			yield return 0;
		}
		_wallsMoving = false;
	}
	
	//##########################################################################
	// game logic ///////////////////////////////////////////////////////////////
	//##########################################################################
	public void startGameMode(GameMode gameMode, bool forceNewBoard=false)
	{
		// Any field setup, wall mover or wall timer still running from before is dropped by
		// StopAllCoroutines below, so their guard flags have to be cleared here.
		_settingUpCoinField = false;
		_wallsMoving = false;
		_wallUpTimerRunning = false;
		_mode = gameMode;
		// Coins and pools are cleared before the data check, so with no loaded data the board is
		// left empty.
		CoinDataManager.instance.clearActiveCoins();
		PersistedData data = DataPersister.instance._data;
		// relink mode values
		StopAllCoroutines();
		
		CoinDataManager.instance.ResetPools();
		PrizeCollectionManager.instance.ResetPools();
		
		// With no persisted data the method ends here, and the UI, music, pusher and wall are not
		// reset.
		if(data==null)
		{
			return;
		}
		
		// A new board is built when forced or when the chosen mode's save slot is null: Normal
		// gets the cone layout, Challenge the pattern named by _nextChallengeModeCoinPatternName.
		if(forceNewBoard || (_mode == GameMode.Normal && data.saveGameModeNormal == null) || (_mode == GameMode.Challenge && data.saveGameModeChallenge == null))
		{
			data.DeleteGame(_mode);
			if(_mode == GameMode.Normal)
			{
				setupFieldWithCoins();
			}
			else
			{
				setupFieldWithCoinPatternFile(_nextChallengeModeCoinPatternName);
			}
		}
		else
		{
			// read state from save data  coin and value for normal mode      
			float[] values = null;
			if (_mode == GameMode.Normal)
			{
				values = data.saveGameModeNormal;
			}
			else if (_mode == GameMode.Challenge)
			{
				values = data.saveGameModeChallenge;
				// A restored challenge reloads the tuning text for its saved pattern so the bonus
				// meter matches, and remembers the name for later new boards; a missing tuning
				// asset is skipped.
				TextAsset loadedCoinTuningData = Resources.Load("CoinPatternsTuning/" + data.challengeCoinPatternName) as TextAsset;
				_nextChallengeModeCoinPatternName = data.challengeCoinPatternName;
				if (loadedCoinTuningData != null)
				{
					CDBonusMeter.ReadTuningData(loadedCoinTuningData.text);
				}
			}
			
			// Save arrays are flat: coin i takes COIN_PROPERTY_COUNT floats starting at
			// i*COIN_PROPERTY_COUNT. With a count of 14 and 30 values, two coins are read from
			// offsets 0 and 14, and integer division drops the last 2.
			SCoinBinary[] coinToCreate = new SCoinBinary[values.Length/SCoinBinary.COIN_PROPERTY_COUNT];
			for(int i=0; i<coinToCreate.Length; i++)
			{
				coinToCreate[i] = new SCoinBinary(values, i*SCoinBinary.COIN_PROPERTY_COUNT);
			}
			
			CoinDataManager.instance.createCoinsFromCoinBinary(ref coinToCreate);
		}
		
		if(_mode == GameMode.Normal)
		{
			GemConsumableManager.instance.SetConsumableList(GemConsumableManager.GameMode.NORMAL);
			GemConsumableManager.instance.ShowConsumables();
			MainUi.instance.StartGameModeNormal();
		}
		else
		{
			GemConsumableManager.instance.SetConsumableList(GemConsumableManager.GameMode.CHALLENGE);
			GemConsumableManager.instance.ShowConsumables();
			MainUi.instance.StartGameModeChallenge();
		}
		
		// Relies on _mode having been set above.
		PlayMusic();
		
		_lvlPusher.resetPusher();
		// StartCoroutine runs moveWalls up to its first yield here, so the direct placement below
		// comes after that first step; a later step by a still-running mover overwrites it.
		setWallEnabled(false);
		_wallPos = 0.0f;
		_lvlWall.transform.position = new Vector3(0,-25,0);
		
		CDPinata.DeactivatePinata();
		
		MainUi.instance.HideBonusSelectionWindow();
		
		MainUi.instance._textCoinsSettlingDown.gameObject.SetActive(false);
		CDLevelUpPopup.instance.Hide(0f);
		
		CoinDataManager.instance._coinStreak = 0;
		
		_didShowChallengeEndScreen = false;
		
		// Reached on every path. A fresh Normal board has no coins yet because its coroutine waits
		// a frame, and the _settingUpCoinField guard keeps that case from starting a second
		// layout.
		if(CoinDataManager.instance._gameCoins.Count == 0)
		{
			setupFieldWithCoins();
		}
	}
	
	public void PlayMusic()
	{
		// Picks the track from the current mode; startGameMode calls this after setting it.
		if(mode == GameMode.Normal)
		{
			AudioPlayer.instance.PlayFirstSound(1.0f, AudioPlayer.SoundType.Music_GoodTimes, 0, null, 1.0f, 0.0f);
		}
		else
		{
			AudioPlayer.instance.PlayFirstSound(1.0f, AudioPlayer.SoundType.Music_RebelMeetsRebel, 0, null, 1.0f, 0.0f);
		}
	}
	
	// START ##################################################################
	
	public void startGame()
	{
		StartCoroutine(startGameCor());
	}
	private IEnumerator startGameCor()
	{
		// Effects (false) and music (true) start at volume 0 until RestoreData applies the saved
		// settings.
		AudioPlayer.instance.SetSoundStatus(0f, false, false);
		AudioPlayer.instance.SetSoundStatus(0f, false, true);
		
		// Each yield waits one frame before the next startup step.
		yield return 1;
		
		DataPersister.instance.Start();
		yield return 1;
		
		Destroy(CCSceneManager._splashScreen);
		
		if(CDCoinBank.gems == null)
		{
			CDCoinBank.gems = new CDCoinBank();
		}
		
		// RestoreData runs through this callback once DataPersister reports loaded data.
		DataPersister.instance.AddOnDataLoadedCallback(RestoreData);
	}
	
	void RestoreData(PersistedData data)
	{
		// With null data only the delayed auto-connect and purchase refresh below run, and no mode
		// is started.
		if ( data != null )
		{
			PushNotificationsAndroid.SetGuid();
			CDCoinBank.gems.balanceCoinCountIfNoOverdraft(data.numGems);
			AudioPlayer.instance.SetSoundStatus(1.0f, data.sounds, false);
			AudioPlayer.instance.SetSoundStatus(1.0f, data.music, true);
			BonusItemsScreen._lastGiftSend = data.lastGiftSend;
			BonusItemsScreen._lastGiftReceived = data.lastGiftReceived;
			
			// Null dictionaries from the save are replaced with empty ones so later lookups have
			// an object to use.
			if(data.challengeTauntTimestamp == null)
			{
				data.challengeTauntTimestamp = new System.Collections.Generic.Dictionary<string, string>();
			}
			if(data.challengeRewardClaimed == null)
			{
				data.challengeRewardClaimed = new System.Collections.Generic.Dictionary<string, int>();
			}
			
			// The player is back, so any pending offline refill reminder is cancelled; -1 marks
			// that none is scheduled.
			if(data.etceteraNotifIDofflineCoinRefill>-1)
			{
				EtceteraAndroid.cancelNotification(data.etceteraNotifIDofflineCoinRefill);
				data.etceteraNotifIDofflineCoinRefill = -1;
			}
			
			if(data.connectedToTango)
			{
				Tango.instance.Authenticate(true);
			}
			
			if(data.prizeData != null)
			{
				PrizeCollectionManager.instance._prizeInventory = data.prizeData;
			}
			
			UpgradeSystem.instance.SetFromSeriazableData(ref data.upgradeData);
			
			// A challenge save takes priority over a normal one. The remaining coin count is
			// applied after startGameMode has rebuilt the board.
			if(data.saveGameModeChallenge!=null)
			{
				Challenge._currentChallenge = new Challenge();
				Challenge._currentChallenge.RestoreData(data);
				startGameMode(GameMode.Challenge);
				CoinDataManager.instance.SetCoinsRemaining(data.coinTimerCoinsRemainingModeChallenge);
			}
			else if(data.saveGameModeNormal!=null)
			{
				startGameMode(GameMode.Normal);
				CoinDataManager.instance.SetCoinsRemaining(data.coinTimerCoinsRemainingModeNormal);
			}
			else
			{
				// With no save of either mode, a forced new Normal board starts.
				startGameMode(GameMode.Normal, true);
			}
		}
		
		// Runs through CCSceneManager's global runner, so it is not tied to this component's
		// enabled state or its StopAllCoroutines.
		CCSceneManager.StartGlobalCoroutine( AutoconnectToTango() );
		
		IAPManager.instance.RefreshPurchaseData(null, false);
	}
	
	public static IEnumerator AutoconnectToTango()
	{
		// Waits one second, then authenticates only if that has not happened yet.
		yield return new WaitForSeconds(1f);
		
		if (!Tango.instance._authenticated)
		{
			Tango.instance.Authenticate(false);
		}
	}
	
	// WALL CONTROL ############################################################################################################
	public void setWallEnabled(bool enabled)
	{
		// Raising plays the sound only when the wall is mostly down (position below 0.5), so
		// triggers while it is up are silent. Lowering plays its sound only when mostly up and
		// zeroes the timer, so a running tickWalls ends on its next frame.
		if(enabled)
		{
			if(_wallPos < 0.5f)
			{
				AudioPlayer.instance.PlayRandomSound(1, AudioPlayer.SoundType.coin_wall_up, 0, 0);
			}
			UpgradeCoinWallDuration upgradeCoinWallDuration = UpgradeSystem.GetUpgradePower(UpgradeType.CoinWallDuration) as UpgradeCoinWallDuration;
			_wallUpTimer+=upgradeCoinWallDuration._duration;
			StartCoroutine(tickWalls());
		}
		else
		{
			if(_wallPos > 0.5f)
			{
				AudioPlayer.instance.PlayRandomSound(1, AudioPlayer.SoundType.coin_wall_down, 0, 0);
			}
			_wallUpTimer=0.0f;
		}
		// The direction is set before the mover starts, because its first step runs inside this
		// call.
		_wallEnabled = enabled;
		StartCoroutine(moveWalls());
	}
	
	public void setupFieldWithCoins(bool withBonus = true, bool honeyComb = false)
	{
		// Ignores calls while a layout is still being built.
		if(!_settingUpCoinField)
		{
			_settingUpCoinField = true;
			StartCoroutine(setupFieldWithCoinsCor(withBonus, honeyComb));
		}
	}
	
	private IEnumerator setupFieldWithCoinsCor(bool withBonus, bool honeyComb)
	{
		yield return 1;
		
		float _coinPadding = 0.05f;
		int _coinBeginConeSize = 4;
		int _coinEndConeSize = 6;
		float _coinSize = 1.55f;
		int _coinNumRows = 7;
		
		// Row spacing for hex packing: with pitch d = 1.6, sqrt(d² - (d/2)²) = d·√3/2 ≈ 1.386.
		float _coinRowSize = Mathf.Sqrt(Mathf.Pow(_coinSize+_coinPadding,2)-Mathf.Pow((_coinSize+_coinPadding)*0.5f,2));
		
		for(int y = 0; y < _coinNumRows; y++)
		{
			int rowWidth = 0;
			if(honeyComb)
			{
				// Honeycomb widths run 4,5,6,5,6,5,6 (37 coins), since odd (4+y) caps the row at
				// 5; the plain cone runs 4,5,6,6,6,6,6 (39 coins).
				rowWidth = Math.Min(_coinBeginConeSize + y, _coinEndConeSize - ((_coinBeginConeSize + y) % 2));
			}
			else
			{
				rowWidth = Math.Min(_coinBeginConeSize + y, _coinEndConeSize);
			}
			for(int x = 0; x < rowWidth; x++)
			{
				Coin coin = CoinDataManager.instance.Create(CoinType.Normal, true);
				coin.rigidbody.transform.Rotate(new Vector3(UnityEngine.Random.value*360,0));
				// X is centred on the marker: a row of 4 sits at -1.5, -0.5, 0.5 and 1.5 pitches.
				// Z advances one pitch per row, or half a row plus y rows of the hex spacing in
				// honeycomb mode.
				coin.rigidbody.position = new Vector3(_markerCoinSpawnMiddleTop.position.x + (rowWidth*-0.5f+x+0.5f)*(_coinSize+_coinPadding), _markerCoinSpawnMiddleTop.position.y, _markerCoinSpawnMiddleTop.position.z + (y+(honeyComb?0.5f:0))*(honeyComb?_coinRowSize:(_coinSize+_coinPadding)));
				// The transform is synced to the rigidbody position so the coin shows there at
				// once instead of after the next physics step.
				coin.transform.position = coin.rigidbody.position;
			}
		}
		
		if(withBonus)
		{
			// Three (x, z) spots: 1.8 pitches left on row 1, 1.8 pitches right on row 2, and world
			// x 0 on row 4.
			Vector2[] bonusPositions = new Vector2[]{
				new Vector2(_coinEndConeSize*-0.3f*(_coinSize+_coinPadding) + _markerCoinSpawnMiddleTop.position.x, 1*(_coinSize+_coinPadding) + _markerCoinSpawnMiddleTop.position.z),
				new Vector2(_coinEndConeSize*0.3f*(_coinSize+_coinPadding) + _markerCoinSpawnMiddleTop.position.x, 2*(_coinSize+_coinPadding) + _markerCoinSpawnMiddleTop.position.z),
				new Vector2(0, 4*(_coinSize+_coinPadding) + _markerCoinSpawnMiddleTop.position.z)
			};
			
			yield return 1;
			
			// Index 2 gets the wall coin, index 1 the present coin, and index 0 places the prize 1
			// unit right of it and 4 units below its current height.
			CoinDataManager.instance.SpawnBonusCoin(bonusPositions[2], CoinType.CoinWalls);
			CoinDataManager.instance.SpawnBonusCoin(bonusPositions[1], CoinType.CoinPresent);
			
			Prize tmpPrize = PrizeCollectionManager.instance.SpawnPrizeItem();
			tmpPrize._rb.MovePosition(new Vector3(bonusPositions[0].x+1.0f,tmpPrize._rb.position.y-4,bonusPositions[0].y));
		}
		
		// Reached only if the coroutine finishes; StopAllCoroutines in startGameMode skips it,
		// which is why startGameMode clears the flag too.
		_settingUpCoinField = false;
	}
	
	private void setupFieldWithPrefabCoinPattern(int patternID)
	{
		// A missing prefab for the ID does nothing.
		GameObject loadPrefab = Resources.Load("Prefabs/CoinPatterns/Pattern_"+patternID) as GameObject;
		if(loadPrefab!=null)
		{
			StartCoroutine(setupFieldWithPrefabCoinPatternCor(loadPrefab));
		}
	}
	
	private void setupFieldWithCoinPatternFile(string patternName)
	{
		float[][] coins = null;
		
		TextAsset newPatternAsset;
		TextAsset newCoinTuningData;
		
		if (_coinPatternToLoadOnChallenge == "")
		{
			newPatternAsset = Resources.Load("CoinPatterns/" + patternName) as TextAsset;
			newCoinTuningData = Resources.Load("CoinPatternsTuning/" + patternName) as TextAsset;
		}
		else
		{
			newPatternAsset = Resources.Load("CoinPatterns/" + _coinPatternToLoadOnChallenge) as TextAsset;
			newCoinTuningData = Resources.Load("CoinPatternsTuning/" + _coinPatternToLoadOnChallenge) as TextAsset;
		}
		
		// The pattern is a JsonFx-parsed array of float arrays, one inner array per coin; the
		// tuning text goes to the bonus meter.
		coins = JsonReader.Deserialize<float[][]>(newPatternAsset.text);
		CDBonusMeter.ReadTuningData(newCoinTuningData.text);
		
		if(coins != null)
		{
			SCoinBinary[] coinToCreate = new SCoinBinary[coins.Length];
			for(int i=0;i<coins.Length;i++) // each coin has 14 values in an array at this point
			{
				// Each inner array holds one coin, so it is read from offset 0, unlike the flat
				// save arrays.
				coinToCreate[i] = new SCoinBinary(coins[i],0);
			}
			
			CoinDataManager.instance.createCoinsFromCoinBinary(ref coinToCreate);
		}
	}
	
	private IEnumerator setupFieldWithPrefabCoinPatternCor(GameObject prefab)
	{
		yield return new WaitForFixedUpdate();
		
		// The coins are moved to the scene root, so the delayed Destroy removes only the empty
		// container. They start frozen (script off, no gravity, colliders off) and are released
		// together after the next physics step.
		GameObject go = Instantiate(prefab) as GameObject;
		Coin[] coins = go.GetComponentsInChildren<Coin>(true);
		foreach (var coin in coins)
		{
			Transform trans = coin._t;
			trans.parent = transform.root;
			trans.Rotate(UnityEngine.Random.value * 360, 0, 0, Space.World);
			coin.enabled = false;
			coin._rb.useGravity = false;
			coin.SetCollidersEnabled(false);
		}
		
		Destroy(go, 3);
		
		yield return new WaitForFixedUpdate();
		
		foreach (var coin in coins)
		{
			coin._rb.useGravity = true;
			coin._rb.isKinematic = false;
			coin.SetCollidersEnabled(true);
			coin.enabled = true;
		}
	}
	
	//##################################################################################
	// UNITY ###########################################################################
	//##################################################################################
	
	private const float	_fpsTrackingInterval = 30.0f;
	/// <summary>
	/// Frames and seconds counted since the last report.
	/// </summary>
	float _fpsTrackingTimer;
	float _fpsTrackingFrameCounter;
	
	/// <summary>
	/// Lowest running average seen in the current window, not the slowest single frame.
	/// </summary>
	private float _fpsMinValue = float.MaxValue;

	void Start()
    {
		// realtimeSinceStartup here is reported as the loading time.
		CDServer.instance.UploadUserEvent(	new TrackingEvent(TrackingEventCategory.debug){sub1=TrackingEventSub1.loading_time, val=Time.realtimeSinceStartup});
		
		MainUi.instance._fpsCounter.text="Startup "+Time.realtimeSinceStartup;
		MainUi.instance._fpsCounter.Commit();
		
		Coin._soundCutBelowVelocity = _soundCutOffCoinVsCoin;
		Coin._soundVolume = _soundVolumeCoinVsCoin;
		
		CDCoinHitSoundResponder._soundCutBelowVelocity = _soundCutOffCoinVsGround;
		CDCoinHitSoundResponder._soundVolume = _soundVolumeCoinVsGround;
		
		InputManagerBridge.Init();
		
		// Lowers the wall and starts the mover at scene start.
		setWallEnabled(false);
    }
	
	private void Update()
	{
		_fpsTrackingFrameCounter++;
		_fpsTrackingTimer += Time.deltaTime;
		// The running average swings most early in a window: 10 frames in 0.5 seconds gives 20.
		_fpsMinValue = Mathf.Min(_fpsTrackingFrameCounter/_fpsTrackingTimer,_fpsMinValue);
		
		// Every 30 seconds the average and minimum are uploaded and shown. The interval is
		// subtracted instead of zeroing, so 30.02 leaves 0.02 for the next window.
		if(_fpsTrackingTimer>_fpsTrackingInterval)
		{
			CDServer.instance.UploadUserEvent(	new TrackingEvent(TrackingEventCategory.debug){sub1=TrackingEventSub1.average_frame_rate, val=_fpsTrackingFrameCounter/_fpsTrackingTimer});
			CDServer.instance.UploadUserEvent(	new TrackingEvent(TrackingEventCategory.debug){sub1=TrackingEventSub1.min_frame_rate, val=_fpsMinValue});
			MainUi.instance._fpsCounter.text=(_fpsTrackingFrameCounter/_fpsTrackingTimer).ToString()+" - "+_fpsMinValue.ToString();
			MainUi.instance._fpsCounter.Commit();
			
			_fpsTrackingFrameCounter = 0.0f;
			_fpsTrackingTimer-=_fpsTrackingInterval;
			_fpsMinValue = float.MaxValue;
		}
		
		_lvlBarnAssetRight.transform.Rotate(new Vector3(0,Mathf.Sin(Time.realtimeSinceStartup)));
		_lvlWindmillWheel.transform.Rotate(new Vector3(0,0,-60)*Time.deltaTime);
		
		// In a challenge with an empty coin bank, pulsing text is shown until coins are settled
		// and no big push runs for two seconds in a row; the end screen then appears once.
		if (_mode == GameMode.Challenge)
		{
			if (_didShowChallengeEndScreen == true)
			{
			}
			else if (MainUi.instance._gameModeCurrent._coinBank.getCoinCount() <= 0)
			{
				tk2dTextMesh text = MainUi.instance._textCoinsSettlingDown;
				if(text.gameObject.activeSelf == false)
				{
					CDCoinSpawnTouchManager.instance.DisableCoinTouchOverlay();
					text.gameObject.SetActive(true);
					text.text = "Settling Coins...";
				}
				
				// Brightness pulses between 0.6 and 1.0 at 3 radians per second.
				float pulse = 0.8f + 0.2f * Mathf.Sin(Time.time * 3);
				text.color = new Color(pulse, pulse, pulse, 1);
				text.Commit();
				
				if(CoinDataManager.instance.CoinsSettled()==false || CDCoinPusher.IsBigPushing())
				{
					countoutTimeAfterSettled = Time.time + 2;
				}
				else if (Time.time>countoutTimeAfterSettled)
				{
					if(_didShowChallengeEndScreen==false)
					{
						_didShowChallengeEndScreen = true;
						text.gameObject.SetActive(false);
						MainUi.instance.ShowChallengeEndScreen(Challenge._currentChallenge, true);
						GemConsumableManager.instance.HideConsumables();
					}
				}
			}
			else if(MainUi.instance._textCoinsSettlingDown.gameObject.activeSelf==true)
			{
				MainUi.instance._textCoinsSettlingDown.gameObject.SetActive(false);
			}
		}
		
		UpdateCamera();
	}
	
	private void UpdateCamera()
	{
		Vector3 frustumCorner = new Vector3(-1f,1f,1f);
		
		float frustumAspect = (float)Screen.width/(float)Screen.height;
		
        Vector3 camPosition = _lvlCamera.transform.position;
        // Camera height comes from the aspect ratio curve.
        camPosition.y = _cameraHeightCurve.Evaluate(frustumAspect);
        _lvlCamera.transform.position = camPosition;
		
		// vertical frustum-size-scaling     
        _lvlCamera.fieldOfView = Vector3.Angle( (_markerPathEdge.position - _lvlCamera.transform.position).normalized, (Vector3.Scale(_markerPathEdge.position,frustumCorner) - _lvlCamera.transform.position).normalized ) * ((float)Screen.height/(float)Screen.width);
		
		// vertical frustum-rotation 
		float FOVtraingleHeightOffsetAngle = 0.5f*_lvlCamera.fieldOfView;
		float zAxisRotation = 180.0f;
		
        Vector3 camDirection = new Vector3(0, _markerPathEdge.position.y, _markerPathEdge.position.z) - _lvlCamera.transform.position;
        float camRotation = Vector3.Angle(new Vector3(0, 0, -1), camDirection.normalized);
		
        // Pitch is the angle between -z and the direction to the marker's centre line (x = 0),
        // offset by half the FOV, with 180 degrees added on x and z.
        _lvlCamera.transform.rotation = Quaternion.Euler(-camRotation + zAxisRotation + FOVtraingleHeightOffsetAngle, 0, zAxisRotation);
	}
	
	public IEnumerator scaleIn(Coin coin)
	{
		Vector3 originalScale = coin._startScale;
		float scaleTime = 0.15f;
		
		// Grows from near zero to full scale over 0.15 seconds, about 9 frames at 60 fps. It stops
		// without touching the coin if the coin is destroyed or inactive.
		for (float i = 0.0001f; i < 1; i += Time.deltaTime / scaleTime)
		{
			if(coin == null || coin._go == null || coin._go.activeInHierarchy==false) { yield break; }
			coin._t.localScale = originalScale * i;
			yield return 0;
		}
		if(coin == null || coin._go == null || coin._go.activeInHierarchy==false) { yield break; }
		// The loop ends just short of 1, so the exact start scale is set last.
		coin._t.localScale = originalScale;
		
		yield break;
	}
	
	//##################################################################################
	// coin handling ###################################################################
	//##################################################################################
	private void setSpawnPosition_noCo(Coin coin, float bodySize, int spawnAreaTypeID=0) 
	{
		Vector4 spawnRect = _spawnBounds[spawnAreaTypeID];
		float spawnHeight = _spawnHeights[spawnAreaTypeID];
		// The coin is moved while inactive, reactivated, then scaled in from this component.
		coin.gameObject.SetActive(false);
		
		// The area index must be below the number of spawn areas; x and z are drawn uniformly
		// inside the cached rectangle.
		Vector3 newPos = new Vector3(UnityEngine.Random.Range(spawnRect.x, spawnRect.y), spawnHeight, UnityEngine.Random.Range(spawnRect.z, spawnRect.w));
		coin._rb.transform.position = newPos;
		coin.gameObject.SetActive(true);
		StartCoroutine(scaleIn(coin));
	}
	
	private IEnumerator setSpawnPositionCoroutine(Coin coin, float bodySize, int spawnAreaTypeID=0) 
	{
		Vector4 spawnRect = _spawnBounds[spawnAreaTypeID];
		float spawnHeight = _spawnHeights[spawnAreaTypeID];
		coin.gameObject.SetActive(false);
		
		Vector3 newPos = new Vector3(UnityEngine.Random.Range(spawnRect.x, spawnRect.y), spawnHeight, UnityEngine.Random.Range(spawnRect.z, spawnRect.w));
		coin._rb.transform.position = newPos;
		
		StartCoroutine(scaleIn(coin));
		
		yield break;
	}
	
	public void setSpawnPosition(Coin coin, float bodySize = 3, int spawnAreaTypeID=0)
	{
		// The public entry uses the immediate variant; area 0 is the default.
		setSpawnPosition_noCo(coin, bodySize, spawnAreaTypeID);
	}
	
	public IEnumerator shakeCamera(float length, float strength)
	{
		Vector3 camPos = _lvlCamera.transform.position;
		while(length>0)
		{
			// The offset shrinks linearly with the remaining time, so the shake fades out; the
			// start position is restored at the end.
			_lvlCamera.transform.position = camPos + UnityEngine.Random.insideUnitSphere*strength*length;
			length-=Time.deltaTime;
			yield return 0;
		}
		_lvlCamera.transform.position = camPos;
		yield break;
	}
	
	void OnDrawGizmos()
	{
		Vector3 frustumCorner = new Vector3(-1,1,1);
		// Draws the two lines whose angle UpdateCamera turns into the field of view.
		Gizmos.DrawLine(_lvlCamera.transform.position,_markerPathEdge.position);
		Gizmos.DrawLine(_lvlCamera.transform.position,Vector3.Scale(_markerPathEdge.position,frustumCorner));
	}
	
	// QUIT/RESUME /////////////////////////////////////////////////////////////

	public void UpdateTimeForBeginCoinRefillOffline()
	{
		if(DataPersister.instance._data != null)
		{
			// UTC start point for offline refill; GetCoinRegenOfflineData measures from it.
			DataPersister.instance._data.timeForBeginCoinRefillOffline = System.DateTime.UtcNow;
		}
	}
	
	public void GetCoinRegenOfflineData(out float secondsUntilRefill, out int coinsEarnedUntilNow)
	{
		// Both outputs stay 0 when no data is loaded.
		secondsUntilRefill = 0.0f;
		coinsEarnedUntilNow = 0;
		
		if(DataPersister.instance != null)
		{
			PersistedData dta = DataPersister.instance._data;
			if(dta != null)
			{
				//	get current regain rate
				UpgradeCoinRegenRate upgradeCoinRegenRate = UpgradeSystem.instance._upgrades[UpgradeType.CoinRegenRate].GetUpgradePower() as UpgradeCoinRegenRate;	//	const value
				float regenRateInMinutes = upgradeCoinRegenRate._offlineRegenRate;
				
				TimeSpan timeInBackground = DateTime.UtcNow-dta.timeForBeginCoinRefillOffline;
				float secondsInBackground = (float)timeInBackground.TotalSeconds;
				
				//	normalize to seconds and math a bit..
				float regenrateInSec = regenRateInMinutes*60.0f;
				// Whole coins only: 500 seconds at 120 seconds per coin gives 4.
				int tmpCoinsEarnedUntilNow = Mathf.FloorToInt(secondsInBackground/regenrateInSec);
				
				// Room left in the normal-mode bank, which caps the earned count.
				int regainableCoins = GameModeNormal.GetMaxRegainableCoinCount()-MainUi.instance._gameModeNormal._coinBank.getCoinCount();
				
				coinsEarnedUntilNow = Math.Min(tmpCoinsEarnedUntilNow, regainableCoins);
				
				if(regainableCoins>0)
				{
					// Time left until the bank is full, counted from the refill start; with 3
					// coins missing at 120 seconds each and 100 seconds already gone, this gives
					// 3*120-100 = 260 seconds.
					secondsUntilRefill = regainableCoins*regenrateInSec-secondsInBackground;
				}
			}
		}
	}
	
	
	private void ScheduleOfflineMessages()
	{
		// Only normal mode schedules a reminder. The timestamp is refreshed just before the
		// calculation, so the delay comes out as missing coins times the per-coin time.
		if(instance.mode == GameMode.Normal)
		{
			UpdateTimeForBeginCoinRefillOffline();
			float secondsUntilRefill = 0;
			int coinsEarnedUntilNow = 0;
			GetCoinRegenOfflineData(out secondsUntilRefill, out coinsEarnedUntilNow);
			
			// A full bank gives no positive delay, so one hour is used.
			if(secondsUntilRefill<1f)
			{
				//	regenerate in 1 hour if the run is over
				secondsUntilRefill = 3600f;
			}
			
			// The integer Range excludes its max, so one of the three messages is picked.
			int messageRandomIndex = UnityEngine.Random.Range(0, 3);
			string message = "";
			switch(messageRandomIndex)
			{
			case 0:
				message = "Your coins have been refilled. Play now!";
				break;
			case 1:
				message = "Your coins are maxed out! Hurry up and use them!";
				break;
			case 2:
				message = "Your coins are maxed out and ready to be played!";
				break;
			}
			
			// cancel old notification
			if(DataPersister.instance._data != null && DataPersister.instance._data.etceteraNotifIDofflineCoinRefill>-1)
			{
				EtceteraAndroid.cancelNotification(DataPersister.instance._data.etceteraNotifIDofflineCoinRefill);
				DataPersister.instance._data.etceteraNotifIDofflineCoinRefill = -1;
			}

			if(secondsUntilRefill>0)
			{
				// The delay is rounded up to whole seconds; "coinRefill" is the tag checked in
				// OpenAppFromScheduleMessage.
				int notificationID =
				EtceteraAndroid.scheduleNotification(	Convert.ToInt64(Mathf.CeilToInt(secondsUntilRefill)),
													message, "You coins have been refilled in Farm Dozer!",
													message, "coinRefill");
				
				// The handler removes itself when it runs, so it is added again with each
				// scheduled reminder; one still added from a reminder cancelled before it ran is
				// removed first.
				EtceteraAndroidManager.notificationReceivedEvent -= OpenAppFromScheduleMessage;
				EtceteraAndroidManager.notificationReceivedEvent += OpenAppFromScheduleMessage;
				
				if(DataPersister.instance._data != null)
				{
					DataPersister.instance._data.etceteraNotifIDofflineCoinRefill = notificationID;
				}
			}
		}
	}
	
	private void OpenAppFromScheduleMessage(string extraData)
	{
		// Unsubscribes first, so each scheduled reminder triggers it at most once.
		EtceteraAndroidManager.notificationReceivedEvent -= OpenAppFromScheduleMessage;
		
		if(extraData=="coinRefill")
		{
			//	only for debugging, if user click notification
		}
	}
	
	private void PauseAndSave()
	{
		//	Pause game
		PauseManager.m_instance.Pause();
		// Local pause time, read on resume to decide whether the session ends.
		_pausedTime = System.DateTime.Now;

		ScheduleOfflineMessages();
		
		// Data is saved after the reminder ID is stored, so the ID is persisted with it.
		DataPersister.instance.SaveData(false,true); // save everything
		CDServer.instance.SaveDataToDisk();
	}
	
	void OnApplicationQuit()
	{
		// SessionOver saves again after adding the session count.
		PauseAndSave();
		SessionOver();
	}
	
	void SessionOver()
	{
		// With no data the session is neither counted nor uploaded.
		if(DataPersister.instance==null || DataPersister.instance._data==null) { return; }
		
		// The count is raised before saving so it is persisted.
		DataPersister.instance._data.numSessions++;
		_sessionTime = System.DateTime.UtcNow.Subtract(_sessionStartTime);
		
		CDServer.instance.UploadUserEvent(
			new TrackingEvent(TrackingEventCategory.session){sub1=TrackingEventSub1.session_complete, val=(float)_sessionTime.TotalMinutes,cnt=1}
		);
		ConsoleLog.instance.AddMessage("total sessions:"+DataPersister.instance._data.numSessions+"  sessionLength:"+_sessionTime.TotalMinutes);
		DataPersister.instance.SaveData(false,true); // save everything
		CDServer.instance.SaveDataToDisk();
	}
	
	DateTime _pausedTime;
	TimeSpan _backgroundTime;
	
	void OnApplicationPause(bool paused)
	{
		// Ignores pause callbacks outside play mode.
		if (!Application.isPlaying)
    	{
        	return;
    	}
		
		ConsoleLog.instance.AddMessage("OnApplicationPause: "+paused);
		
		PushNotificationsAndroid.instance.clearLocalNotifications();  // remove notifications
		
		//	cancel auto schedule when app is up again and update last date to now
		if(	DataPersister.instance != null && DataPersister.instance._data != null &&
			DataPersister.instance._data.etceteraNotifIDofflineCoinRefill>-1)
		{
			EtceteraAndroid.cancelNotification(DataPersister.instance._data.etceteraNotifIDofflineCoinRefill);
			DataPersister.instance._data.etceteraNotifIDofflineCoinRefill = -1;
		}
		
		if(paused)
		{
			PauseAndSave();
		}
		else
		{
			// A UI window left open keeps the game paused after resume.
			if(!MainUi.instance.WindowsOpen())
			{
				PauseManager.m_instance.UnPause();
			}
			
			DateTime nowDate = DateTime.UtcNow;
			// Background time is measured from the pause stamp set in PauseAndSave.
			_backgroundTime = System.DateTime.Now.Subtract(_pausedTime);
			
			// A background stay of 30 minutes or more closes the session and starts a new one; a
			// shorter one continues it.
			if(_backgroundTime.TotalMinutes >= 30)
			{
				SessionOver();
				_sessionStartTime = nowDate;
			}
		}
	}
}
