// The prefabs the game loads by path, built as the engine's assets would hold them: the game's components, the
// references the filler completes, and by hand only the values the jobs read (names, sizes, positions, tables).
using System;
using UnityEngine;
using Object = UnityEngine.Object;

static class Prefabs
{
	/// <summary>
	/// Each window path paired with the component type Window adds to its root. The type may be a
	/// base class, as FCWindowBase is for the bonus selection screen. One type may serve two paths,
	/// as FCEarnedGemsFromVideo does for both auxiliary windows.
	/// </summary>
	public static readonly (string path, Type type)[] Windows =
	{
		("UI/Coin store/coin store window", typeof(CoinStore)),
		("UI/Challenge/challenge window", typeof(ChallengeScreen)),
		("UI/Bonus Items Window/bonus item window", typeof(BonusItemsScreen)),
		("UI/FriendSelector/friend selector window", typeof(FriendSelectorScreen)),
		("UI/out of coins", typeof(FCOutOfCoins)),
		("UI/ask friends for coins", typeof(GetCoinsFromFriendsScreen)),
		("UI/out of gems", typeof(FCOutOfGems)),
		("UI/End Game", typeof(FCPopupEndGameChallenge)),
		("UI/Prompts/New_Update_Prompt", typeof(FCPromptNewUpdate)),
		("UI/Prompts/PopupNotification", typeof(FCNotification)),
		("UI/Prompts/PopupSendGoodies", typeof(FCPromptShareGoodies)),
		("UI/Challenge/challenge loading screen", typeof(ChallengeLoadingScreen)),
		("UI/Challenge/end of challenge", typeof(ChallengeEndScreen)),
		("UI/Auxilliary/earned gems", typeof(FCEarnedGemsFromVideo)),
		("UI/Auxilliary/watch video to earn", typeof(FCEarnedGemsFromVideo)),
		("UI/Options/Options window", typeof(FCOptionsWindow)),
		("UI/genericWindow", typeof(FCPopupWindow)),
		("UI/connect to tango", typeof(ConnectToTangoScreen)),
		("UI/BonusSelectionScreen", typeof(FCWindowBase)),
	};

	public static void RegisterAll()
	{
		SplashScreen();
		AudioPlayer();
		Tuning();
		Register<Tango>("tango");
		Register<ParticleEffectManager>("ParticleEffectHelper");
		// Five effects, each a bare ParticleSystem under particles/<name>.
		foreach (string fx in new[] { "CFX_coinCollected", "CFX_mudSplash", "FX_confetti", "CFXM_firework", "Prize Box Particle" })
			Register<ParticleSystem>("particles/" + fx);
		Register<tk2dTextMesh>("Popups/TextPopup");
		Register<tk2dSprite>("Popups/SpritePopup");
		Register<tk2dSprite>("Popups/Rays");
		// Register returns the component, so the bonus item is handed straight to Filler.Fill.
		Filler.Fill(Register<CDLevelUpBonusItem>("Popups/LevelUpBonusItem"));
		// Every CoinType from Normal up to but not including Prize gets Coins/Coin_<type>. Prize
		// prefabs are built by PrizeSets under Prizes/<set name>.
		for (CoinType t = CoinType.Normal; t < CoinType.Prize; t++) Coin(t);
		// One material per ExpType name is registered straight as a resource at
		// Prefabs/Coins/ExpCoin_<name>, without going through Root.
		foreach (string x in Enum.GetNames(typeof(CDCoinExpCoin.ExpType)))
			EngineHost.RegisterResource("Prefabs/Coins/ExpCoin_" + x, new Material("") { name = "ExpCoin_" + x });
		PrizeSets();
		foreach (var (path, type) in Windows) Window(path, type);
		PrizesWindow();
		GameUi();
		GameScene();
	}

	// A prefab root (outside the scene) named after the path's last part, registered under Prefabs/<path>.
	public static GameObject Root(string path)
	{
		// The object is named after the text past the last '/'. With no '/', LastIndexOf gives -1
		// and Substring(0) keeps the whole path. So "tango" names the root "tango", and "UI/out of
		// coins" names it "out of coins".
		GameObject g = EngineHost.CreatePrefab(path.Substring(path.LastIndexOf('/') + 1));
		EngineHost.RegisterResource("Prefabs/" + path, g);
		return g;
	}

	/// <summary>
	/// Returns the added component, so callers set its fields and reach the object through
	/// gameObject.
	/// </summary>
	public static T Register<T>(string path) where T : Component => Root(path).AddComponent<T>();

	static void SplashScreen()
	{
		CSplashScreen s = Register<CSplashScreen>("UI/SplashScreen");
		// Two entries: a logo sprite on white, then a loading sprite on black.
		s._diaShowBuffer = new[]
		{
			new CSSplashScreenDataObject { spriteName = "splash_logo", backgroundColor = Color.white },
			new CSSplashScreenDataObject { spriteName = "splash_loading", backgroundColor = new Color(0f, 0f, 0f) },
		};
		// The camera child carries both a Unity Camera and a tk2dCamera, and _camera points at the
		// tk2dCamera. Fill comes after these hand-set fields.
		GameObject cam = Filler.Child(s.gameObject, "camera");
		cam.AddComponent<Camera>();
		s._camera = cam.AddComponent<tk2dCamera>();
		Filler.Fill(s);
	}

	static void AudioPlayer()
	{
		AudioPlayer a = Register<AudioPlayer>("audio player");
		foreach (AudioPlayer.SoundType t in Enum.GetValues(typeof(AudioPlayer.SoundType)))
		{
			// A value whose name starts with "Music" gets a 60-long clip named after it, in a
			// looping collection. Every other value gets a 1-long clip that doesn't loop.
			bool music = t.ToString().StartsWith("Music");
			a._clipCollections.Add(new AudioPlayerClipCollectionData(0, t, music, new[] { new AudioClip(t.ToString(), music ? 60f : 1f) }) { _looping = music });
		}
	}

	static void Tuning()
	{
		CDTuningManager m = Register<CDTuningManager>("TuningManager");
		// Each of the five tables is loaded from Resources under Tuning/ and cast to TextAsset.
		m._txtBonusCoinAbilities = (TextAsset)Resources.Load("Tuning/BonusCoinAbilities");
		m._txtPrizeDropChance = (TextAsset)Resources.Load("Tuning/PrizeDropChance");
		m._txtLevelExperience = (TextAsset)Resources.Load("Tuning/LevelExperience");
		m._txtCoinDropsUntilBonusCoin = (TextAsset)Resources.Load("Tuning/CoinDropsUntilBonusCoin");
		m._txtCoinDropsUntilPrize = (TextAsset)Resources.Load("Tuning/CoinDropsUntilPrize");
	}

	// A coin: the type's component with its body, box collider and renderer on the one object.
	public static Coin Coin(CoinType type, string path = null)
	{
		// The default path matches what RegisterAll's coin loop expects; PrizeSets passes
		// Prizes/<name> instead.
		path ??= "Coins/Coin_" + type;
		// ExpCoin maps to CDCoinExpCoin and GiantCoin to CDCoinGiantCoin. Any value at or past
		// Prize maps to Prize, and every other type to the base Coin. The two named cases are
		// tested first, so they win wherever they sit in the enum.
		Type t = type == CoinType.ExpCoin ? typeof(CDCoinExpCoin) : type == CoinType.GiantCoin ? typeof(CDCoinGiantCoin) : type >= CoinType.Prize ? typeof(Prize) : typeof(Coin);
		GameObject g = Root(path);
		// The cast to Coin holds because every type the line above picks is treated as a Coin, as
		// PrizeSets' cast back to Prize shows.
		var c = (Coin)g.AddComponent(t);
		g.AddComponent<MeshRenderer>().material = new Material("");
		c._type = type;
		c._go = g;
		c._t = g.transform;
		c._rb = g.AddComponent<Rigidbody>();
		BoxCollider box = g.AddComponent<BoxCollider>();
		// Giant coins get a 3 by 0.3 by 3 box, others 1.5 by 0.2 by 1.5. That is twice the width
		// and depth and 1.5 times the height.
		box.size = type == CoinType.GiantCoin ? new Vector3(3f, 0.3f, 3f) : new Vector3(1.5f, 0.2f, 1.5f);
		// ProgressTests.Catch sends _colliders[0] to the bank collector, so this single box is
		// what a catch reports.
		c._colliders = new Collider[] { box };
		// Silver coins are worth 2; every other type is worth 1.
		c._value = type == CoinType.SilverCoin ? 2 : 1;
		return c;
	}

	// Eight sets, each a prize prefab in four colours, tied to the upgrades 1..8.
	static void PrizeSets()
	{
		string[] names = { "Gnomes", "Bottles", "Ducks", "Hats", "Boots", "Pigs", "Apples", "Stars" };
		// Index i gives prize id i and upgrade i + 1, so Gnomes is tied to upgrade 1 and Stars to
		// upgrade 8. The tests read the Gnomes row as the silver coin upgrade.
		for (int i = 0; i < names.Length; i++)
		{
			PrizeSet s = Register<PrizeSet>("Prizes/Prize sets/" + names[i]);
			s._prizeId = i;
			s._name = names[i];
			s._upgrade = (UpgradeType)(i + 1);
			// The four colours are red, green, blue and yellow, in that order.
			s._colors = new[] { new Color(1f, 0f, 0f), new Color(0f, 1f, 0f), new Color(0f, 0f, 1f), new Color(1f, 1f, 0f) };
			// Coin picks the Prize component for CoinType.Prize, so the cast holds. The prefab is
			// registered at Prizes/<name>, where tests look up Prizes/Gnomes.
			s._prefab = (Prize)Coin(CoinType.Prize, "Prizes/" + names[i]);
		}
	}

	public static FCWindowBase Window(string path, Type type)
	{
		GameObject g = Root(path);
		var w = (FCWindowBase)g.AddComponent(type);
		w._go = g;
		w._t = g.transform;
		Filler.Fill((Component)w);
		// This runs after Fill because it walks _dragToRefreshPrefab, _spinner and _tickPrefab,
		// the references Fill completes.
		if (w is FCScrollableRefreshableWindow list) list._dragToRefreshPrefab._spinner._tickPrefab.AddComponent<tk2dSprite>();
		return w;
	}

	// The prizes window holds its PrizeScreen below the root; each row shows a set's four prizes.
	static void PrizesWindow()
	{
		// The screen sits on a child below the root named "prizes window". Tests find the clone
		// "prizes window(Clone)" and reach the rows with GetComponentsInChildren.
		PrizeScreen p = Filler.Child(Root("UI/Prizes/prizes window"), "prize screen").AddComponent<PrizeScreen>();
		p._go = p.gameObject;
		p._t = p.transform;
		Filler.Fill(p, "_parent", "_prizeSet");
		// After Fill, the row prefab's expand button gets a collider. Its description gets a mesh
		// whose bounds are 300 by 40 around the origin.
		p._prizePrefab._buttonExpand.gameObject.AddComponent<BoxCollider>();
		p._prizePrefab._prizeDescription.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(300f, 40f, 0f)) };
	}

	static void GameUi()
	{
		MainUi ui = Register<MainUi>("UI/game ui");
		GameObject go = ui.gameObject;
		GameObject cam = Filler.Child(go, "ui camera");
		cam.AddComponent<Camera>();
		ui._uiCamera = cam.AddComponent<tk2dCamera>();
		ui._bonusMeter = Filler.Add<CDBonusMeter>(go, "bonus meter");
		ui._gameModeNormal = Filler.Add<GameModeNormal>(go, "game mode normal");
		GameModeChallenge gmc = Filler.Child(go, "game mode challenge").AddComponent<GameModeChallenge>();
		gmc._coinBankUi = Filler.Add<CoinBankChallengeUi>(gmc.gameObject, "coin bank");
		gmc._bonusMeter = ui._bonusMeter;
		ui._gameModeChallenge = Filler.Fill(gmc);
		// The normal mode starts out as the current one.
		ui._gameModeCurrent = ui._gameModeNormal;
		// There is one timer sprite per slot up to CoinDataManager._COINS_REMAINING_MAX.
		ui._coinTimers = new tk2dSprite[CoinDataManager._COINS_REMAINING_MAX];
		for (int i = 0; i < ui._coinTimers.Length; i++) ui._coinTimers[i] = Filler.Add<tk2dSprite>(go, "coin timer " + i);
		ui._gems = Filler.Child(go, "gems");
		// The gem count's text mesh sits two levels down: gems, then sprite, then count.
		Filler.Child(Filler.Child(ui._gems, "sprite"), "count").AddComponent<tk2dTextMesh>();
		// The gem consumables slide in by their camera anchors; GemConsumableManager finds them by name.
		foreach (var (name, method) in new[] { ("coin refill", "ButtonBuyCoinRefillClicked"), ("coin wall", "ButtonBuyCoinWallClicked"),
			("mystery coin", "ButtonBuyMysteryCoinClicked"), ("mystery prize", "ButtonBuyMysteryPrizeClicked"), ("big push", "ButtonBigPushClicked") })
			Button(go, go, "button buy " + name, method).gameObject.AddComponent<tk2dCameraAnchor>();
		// All four buttons send their method to the game UI object itself.
		ui._buttonPrizes = Button(go, go, "button prizes", "ButtonPrizesClicked");
		ui._buttonCoinStore = Button(go, go, "button coin store", "ButtonCoinStoreClicked");
		ui._buttonChallenge = Button(go, go, "button challenge", "ButtonChallengeClicked");
		ui._buttonBonusItems = Button(go, go, "button bonus items", "ButtonBonusItemsClicked");
		// The popup and slideout get no field here; ProgressTests reaches the popup through
		// GetComponentsInChildren on this prefab.
		Filler.Add<CDLevelUpPopup>(go, "level up popup");
		Filler.Add<CDSaveThePrizeSlideout>(go, "save the prize slideout");
		Filler.Fill(ui);
	}

	// A 2D Toolkit button that sends method to target when pressed; its child "button_buy" holds a text.
	public static tk2dUIItem Button(GameObject parent, GameObject target, string name, string method)
	{
		GameObject b = Filler.Child(parent, name);
		Filler.Child(b, "button_buy").AddComponent<tk2dTextMesh>();
		b.AddComponent<BoxCollider>();
		tk2dUIItem item = b.AddComponent<tk2dUIItem>();
		// The button's click sends method by name to target.
		item.sendMessageTarget = target;
		item.SendMessageOnClickMethodName = method;
		return item;
	}

	// The board: the pusher at the back (-z) pushes the coins towards the bank collector at the front (+z); coins are
	// dropped behind z -7.5 by touching the touch area; the lost-coins collectors lie along the sides.
	static void GameScene()
	{
		CDGameScene s = Register<CDGameScene>("GameScene");
		GameObject go = s.gameObject;
		go.AddComponent<TouchManager3d>();
		CoinDataManager data = go.AddComponent<CoinDataManager>();
		data._coinParent = Filler.Child(go, "coins").transform;

		GameObject camGo = Filler.Child(go, "level camera");
		// The MainCamera tag is what Unity's Camera.main looks for.
		camGo.tag = "MainCamera";
		camGo.transform.position = new Vector3(0f, 14f, 16f);
		s._lvlCamera = camGo.AddComponent<Camera>();
		// Both keys are at 14, so the curve gives a height of 14 anywhere between 0 and 1.
		s._cameraHeightCurve = new AnimationCurve(new Keyframe(0f, 14f), new Keyframe(1f, 14f));
		s._markerPathEdge = Marker(go, "path edge", new Vector3(4f, 0f, 6f));
		s._markerCoinSpawnMiddleTop = Marker(go, "coin spawn middle top", new Vector3(0f, 0.5f, -6f));
		s._coinCropSpawnPositionMarker = Marker(go, "coin crop spawn position", new Vector3(0f, 0f, -10f));
		s._extraCoinMessageSpawnPos = Marker(go, "extra coin message", new Vector3(0f, 2f, 6f));
		// There are Filler.ArrayCount spawn areas at height 4. Each sits one unit further along z
		// starting at -4, so areas 0, 1 and 2 sit at z -4, -3 and -2. Each is a flat 4 by 3 box.
		s._spawnAreas = new BoxCollider[Filler.ArrayCount];
		for (int i = 0; i < s._spawnAreas.Length; i++)
		{
			s._spawnAreas[i] = Marker(go, "spawn area " + i, new Vector3(0f, 4f, -4f + i)).gameObject.AddComponent<BoxCollider>();
			s._spawnAreas[i].size = new Vector3(4f, 0f, 3f);
		}
		s._popupColorListCoinCollect = new Color[6];
		// The colour runs from (1, 1, 0) at i 0 to (1, 1/6, 5/6) at i 5. Green falls and blue
		// rises by 1/6 per step.
		for (int i = 0; i < 6; i++) s._popupColorListCoinCollect[i] = new Color(1f, 1f - i / 6f, i / 6f);
		s._coinPatterns = new[] { (TextAsset)Resources.Load("CoinPatterns/CoinPattern_spread1") };

		GameObject pusher = Marker(go, "pusher", new Vector3(0f, 0.5f, -8f)).gameObject;
		pusher.transform.localScale = new Vector3(6f, 1f, 4f);
		s._lvlPusher = pusher.AddComponent<CDCoinPusher>();
		s._lvlPusher._speed = 0.25f;
		// The curve rises from 0 to 1 at its midpoint and falls back to 0 at its end.
		s._lvlPusher._animCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));

		CDCoinSpawnTouchManager touch = Filler.Child(go, "coin spawn touch manager").AddComponent<CDCoinSpawnTouchManager>();
		// The box is 6 by 0.2 by 3, centred at (0, 0, -9), so its top face is at y 0.1.
		// ProgressTests.Drop touches (0, 0.1, -9), on that face.
		CDCoinSpawnTouchArea area = Marker(touch.gameObject, "touch area", new Vector3(0f, 0f, -9f)).gameObject.AddComponent<CDCoinSpawnTouchArea>();
		area._collider = area.gameObject.AddComponent<BoxCollider>();
		area._collider.size = new Vector3(6f, 0.2f, 3f);
		touch._touchAreas = new[] { area };
		// The touch manager uses the same CoinDataManager that sits on the scene root.
		touch._coinDataManager = data;
		Filler.Fill(touch);

		// The bank collector is 8 wide at z 8. The side collectors sit at x plus and minus 5 and
		// run 20 along z. ProgressTests.Catch finds the bank collector by this name.
		Collector(go, "bank collector", true, new Vector3(0f, -1f, 8f), new Vector3(8f, 1f, 2f));
		Collector(go, "lost coins left", false, new Vector3(-5f, -1f, 0f), new Vector3(2f, 1f, 20f));
		Collector(go, "lost coins right", false, new Vector3(5f, -1f, 0f), new Vector3(2f, 1f, 20f));

		CDPinata pinata = Filler.Child(go, "pinata").AddComponent<CDPinata>();
		// The pinata halves are siblings of the pinata under the scene root, each with its own
		// collider and rigidbody.
		pinata._collider1 = Filler.Child(go, "pinata half 1").AddComponent<BoxCollider>();
		pinata._collider2 = Filler.Child(go, "pinata half 2").AddComponent<BoxCollider>();
		pinata._collider1.gameObject.AddComponent<Rigidbody>();
		pinata._collider2.gameObject.AddComponent<Rigidbody>();
		Filler.Fill(pinata);
		// The scene's own Fill comes last, after all its hand-set children and fields.
		Filler.Fill(s);
	}

	static Transform Marker(GameObject parent, string name, Vector3 position)
	{
		Transform t = Filler.Child(parent, name).transform;
		// Transform.position sets the world position, not the position relative to parent.
		t.position = position;
		return t;
	}

	static void Collector(GameObject parent, string name, bool bank, Vector3 position, Vector3 size)
	{
		CDCoinCollector c = Marker(parent, name, position).gameObject.AddComponent<CDCoinCollector>();
		c._isCollectingInBank = bank;
		BoxCollider box = c.gameObject.AddComponent<BoxCollider>();
		// The box is a trigger, so coins pass into it and the collector's OnTriggerEnter is
		// called.
		box.isTrigger = true;
		box.size = size;
	}
}
