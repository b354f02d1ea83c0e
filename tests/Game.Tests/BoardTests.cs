// The board, dropping coins, the pusher, collecting, special coins and coin regeneration (issue 9).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BoardTests : GameTest
{
	static CoinDataManager Coins => CoinDataManager.instance;
	static CDCoinBank Bank => MainUi.instance._gameModeNormal._coinBank;
	static int Count(CoinType t) => Coins._gameCoins.Count(c => c._type == t);
	static CDCoinCollector Collector(string name) => GameObject.Find(name).GetComponent<CDCoinCollector>();

	// The experience gathered over all levels so far.
	static float TotalXp(ExperienceManager xp) => xp._xpPerLevel.Take(xp._currentLevel).Sum() + xp._currentXp;

	// The engine tells the collector that the coin's collider entered its trigger.
	static void Enter(string collector, Coin coin)
	{
		coin._t.position = GameObject.Find(collector).transform.position;
		Collector(collector).SendMessage("OnTriggerEnter", coin._colliders[0]);
	}

	static Coin OnBoard(CoinType type) => Coins._gameCoins.First(c => c._type == type && !c._collected);

	// A finger on the touch area at (x, z), then frames until the next drop may come.
	static void Drop(float x, float z)
	{
		Touch(new Vector3(x, 0.1f, z));
		EngineHost.RunFrames(2);
	}

	// ---- 1. the board ----

	// A saved board comes back coin by coin from its 14 floats: a prize keeps its set and colour (saved as
	// set + colour*100 + 0.5), an exp coin its value.
	[Fact]
	public void ASavedBoardIsRebuiltCoinByCoin()
	{
		Boot();
		Prize prize = PrizeCollectionManager.instance.Create(3, 2, true, false);
		prize._rb.position = new Vector3(1f, 0.5f, 2f);
		var exp = (CDCoinExpCoin)Coins.Create(CoinType.ExpCoin);
		exp.SetData(CDCoinExpCoin.ExpType.plus_30);
		int coins = Coins._gameCoins.Count;
		EngineHost.ApplicationPause(true);

		float[] saved = DataPersister.instance._data.saveGameModeNormal;
		Assert.Equal(coins * 14, saved.Length);
		int at = Coins._gameCoins.IndexOf(prize) * 14;
		Assert.Equal(new[] { 1f, 0.5f, 2f, (float)CoinType.Prize, 203.5f }, new[] { saved[at], saved[at + 1], saved[at + 2], saved[at + 12], saved[at + 13] });

		Restart();
		Assert.Equal(coins, Coins._gameCoins.Count);
		Prize back = Coins._gameCoins.OfType<Prize>().Single(p => Vector3.Distance(p._rb.position, new Vector3(1f, 0.5f, 2f)) < 0.01f);
		Assert.Equal((3, 2), (back._set._prizeId, back._id));
		Assert.Contains(Coins._gameCoins.OfType<CDCoinExpCoin>(), c => c._expType == CDCoinExpCoin.ExpType.plus_30 && c.getExp() == 30);
		Assert.Empty(Exceptions);
	}

	// A challenge board is the pattern's coins with the pattern's bonus-meter table, on fresh pools; a board that comes
	// out empty is replaced by a new one: rows of 4, 5 and 6 coins from the spawn marker (z -6) on.
	[Fact]
	public void AChallengeBoardComesFromItsPatternAndAnEmptyBoardFallsBack()
	{
		Boot();
		Challenge._currentChallenge = new Challenge();
		CDGameScene.instance._nextChallengeModeCoinPatternName = "CoinPattern_spread1";
		CDGameScene.instance.startGameMode(CDGameScene.GameMode.Challenge, true);
		EngineHost.RunFrames(3);
		Assert.Equal(39, Coins._gameCoins.Count);
		Assert.All(Coins._gameCoins, c => Assert.Equal((CoinType.Normal, 1f), (c._type, c._t.position.y)));
		Assert.Equal(10f, CDBonusMeter._xpPerLevel[0]);
		Assert.Equal(5, Coins._pool[CoinType.CoinWalls].Count);
		Assert.All(PrizeCollectionManager.instance._pool.Values, q => Assert.Equal(6, q.Count));

		DataPersister.instance._data.saveGameModeNormal = new float[0];
		CDGameScene.instance.startGameMode(CDGameScene.GameMode.Normal);
		EngineHost.RunFrames(3);
		var rows = Coins._gameCoins.Where(c => c._type == CoinType.Normal).GroupBy(c => Mathf.Round(c._t.position.z * 10f));
		Assert.Equal(new[] { 4, 5, 6, 6, 6, 6, 6 }, rows.OrderBy(r => r.Key).Select(r => r.Count()));
		Assert.Equal(-60f, rows.Min(r => r.Key));
		Assert.Equal(42, Coins._gameCoins.Count);
		Assert.Empty(Exceptions);
	}

	// ---- 2. dropping coins ----

	// A touch on the drop area drops a coin from above the touch, paid with a coin from the bank and one of the five
	// drops, which comes back after 3.8 s.
	[Fact]
	public void ATouchDropsACoin()
	{
		Boot();
		int board = Coins._gameCoins.Count;
		Drop(0f, -9f);

		Coin coin = Coins._gameCoins.Last();
		Assert.Equal(board + 1, Coins._gameCoins.Count);
		Assert.True(Vector3.Distance(new Vector3(0f, 5.1f, -9f), coin._t.position) < 0.001f);
		Assert.Equal(Vector3.down * 9, coin._rb.velocity);
		Assert.Equal(24, Bank.getCoinCount());
		Assert.Equal(4, Coins._coinsRemaining);
		RunSeconds(3.8f);
		Assert.Equal(5, Coins._coinsRemaining);
		Assert.Empty(Exceptions);
	}

	// No drop within the spawn delay (0.1 s) of the last, without a drop left, or without a coin in the bank; an empty
	// bank opens the out-of-coins window.
	[Fact]
	public void ADropIsRefusedWithoutDelayDropsOrCoins()
	{
		NoMessengerAccount();
		Boot();
		int board = Coins._gameCoins.Count;
		Touch(new Vector3(0f, 0.1f, -9f));
		Touch(new Vector3(0f, 0.1f, -9f));
		Assert.Equal(board + 1, Coins._gameCoins.Count);
		EngineHost.RunFrames(2);
		for (int i = 0; i < 5; i++) Drop(0f, -9f);
		Assert.Equal(20, Bank.getCoinCount());
		Assert.Equal(0, Coins._coinsRemaining);

		RunSeconds(4f);
		Bank.ResetBank();
		board = Coins._gameCoins.Count;
		Drop(0f, -9f);
		Assert.Equal(board, Coins._gameCoins.Count);
		Assert.NotNull(FCOutOfCoins.instance);
		Assert.Empty(Exceptions);
	}

	// Each drop counts towards the next bonus coin and prize: at level 1 the 22nd drop brings a bonus coin, the 32nd a
	// prize.
	[Fact]
	public void DropsBringTheNextBonusCoinAndPrize()
	{
		Boot();
		Bank.balanceCoinCountUntilBottom(10);
		var extra = new List<(int drop, CoinType type)>();
		for (int drop = 1; drop <= 32; drop++)
		{
			Assert.True(EngineHost.RunUntil(() => Coins._coinsRemaining > 0, 5f));
			int board = Coins._gameCoins.Count;
			Drop(0f, -9f);
			extra.AddRange(Coins._gameCoins.Skip(board + 1).Select(c => (drop, c._type)));
		}
		Assert.Equal(new[] { 22, 32 }, extra.Select(e => e.drop));
		Assert.InRange(extra[0].type, CoinType.SilverCoin, CoinType.PinataCoin);
		Assert.Equal(CoinType.Prize, extra[1].type);
		Assert.Empty(Exceptions);
	}

	// A dropped coin is silver by the SilverCoinChance upgrade's chance.
	[Theory]
	[InlineData(0f, CoinType.Normal)]
	[InlineData(1f, CoinType.SilverCoin)]
	public void ADroppedCoinIsSilverByChance(float chance, CoinType type)
	{
		Boot();
		((UpgradeSilverCoin)UpgradeSystem.GetUpgradePower(UpgradeType.SilverCoinChance))._percentChanceForSilverCoin = chance;
		Drop(0f, -9f);
		Assert.Equal(type, Coins._gameCoins.Last()._type);
	}

	// The drop point stays on the board: x within +-2.35, z between the crop marker (-10) and -7.5.
	[Theory]
	[InlineData(2.9f, -8f, 2.35f, -8f)]
	[InlineData(-2.9f, -10.4f, -2.35f, -10f)]
	public void TheDropPointIsClampedToTheBoard(float x, float z, float clampedX, float clampedZ)
	{
		Boot();
		Drop(x, z);
		Vector3 p = Coins._gameCoins.Last()._t.position;
		Assert.Equal(clampedX, p.x, 3);
		Assert.Equal(clampedZ, p.z, 3);
	}

	// ---- 3. the pusher and the walls ----

	// The pusher moves back and forth; a big push pulls it back, pushes 2.6 further than usual and restores it. The
	// big push waits for the pusher to reach each end, so its curve rests a while at both (the stand-in's curves are
	// straight lines between the keys).
	[Fact]
	public void ThePusherMovesAndBigPushes()
	{
		Prefab("GameScene").GetComponentInChildren<CDCoinPusher>()._animCurve = new AnimationCurve(new Keyframe(0f, 0f),
			new Keyframe(0.1f, 0f), new Keyframe(0.4f, 1f), new Keyframe(0.6f, 1f), new Keyframe(0.9f, 0f), new Keyframe(1f, 0f));
		Boot();
		CDCoinPusher pusher = CDCoinPusher.instance;
		Transform t = pusher.transform;
		var seen = new List<float>();
		for (int i = 0; i < 150; i++) { EngineHost.Step(); seen.Add(t.position.z); }
		Vector3 fwd = pusher._fwdPosition;
		Assert.Equal(fwd.z, seen.Max(), 3);
		Assert.Equal(pusher._backPosition.z, seen.Min(), 3);

		Assert.True(EngineHost.RunUntil(() => Vector3.Distance(t.position, pusher._backPosition) > 3f, 5f));
		int gems = CDCoinBank.gems.getCoinCount();
		MainUi.instance.ButtonBigPushClicked();
		Assert.True(pusher._bigPushing);
		float furthest = float.MinValue;
		Assert.True(EngineHost.RunUntil(() => { furthest = Mathf.Max(furthest, t.position.z); return !pusher._bigPushing; }, 10f));
		Assert.Equal(fwd.z + 2.6f, furthest, 3);
		Assert.Equal(fwd, pusher._fwdPosition);
		Assert.Equal(0.25f, pusher._speed);
		Assert.Equal(gems - 6, CDCoinBank.gems.getCoinCount());

		// Less than 2 from the back the pull back is skipped; on a slope the counter's 0.01 steps pass the pusher's
		// point, so the stroke starts from the closest step: no jump, and the push ends.
		Assert.True(EngineHost.RunUntil(() => Vector3.Distance(t.position, pusher._backPosition) is > 0.5f and < 1.9f, 5f));
		MainUi.instance.ButtonBigPushClicked();
		float last = t.position.z, jump = 0f;
		Assert.True(EngineHost.RunUntil(() => { jump = Mathf.Max(jump, Mathf.Abs(t.position.z - last)); last = t.position.z; return !pusher._bigPushing; }, 10f));
		Assert.InRange(jump, 0f, 0.5f);
		Assert.Empty(Exceptions);
	}

	// The camera's height follows the curve over the screen's aspect, and it tilts to keep the path in view.
	[Fact]
	public void TheCameraFitsTheScreen()
	{
		Prefab<CDGameScene>("GameScene")._cameraHeightCurve = new AnimationCurve(new Keyframe(0.5f, 20f), new Keyframe(1.5f, 10f));
		Boot();
		Camera cam = CDGameScene.instance._lvlCamera;
		float tallFov = cam.fieldOfView, tallTilt = cam.transform.eulerAngles.x;
		Assert.Equal(20f - 10f / 6f, cam.transform.position.y, 3);

		EngineHost.SetScreenSize(960, 640);
		EngineHost.Step();
		Assert.Equal(10f, cam.transform.position.y, 3);
		Assert.True(cam.fieldOfView < tallFov);
		Assert.NotEqual(tallTilt, cam.transform.eulerAngles.x);
		Assert.Empty(Exceptions);
	}

	// ---- 4. collecting ----

	// A coin in the bank collector is banked with its value and experience; once it has fallen below y -10 it goes back
	// to its pool.
	[Fact]
	public void ACoinInTheBankIsCollected()
	{
		Boot();
		ExperienceManager xp = MainUi.instance._gameModeNormal._xpManager;
		float before = TotalXp(xp);
		int pooled = Coins._pool[CoinType.Normal].Count;
		Coin coin = OnBoard(CoinType.Normal);
		Enter("bank collector", coin);
		Assert.Equal(26, Bank.getCoinCount());
		Assert.Equal(before + 1f, TotalXp(xp));
		Assert.Equal(1, Coins._coinStreak);

		coin._t.position = new Vector3(0f, -11f, 8f);
		EngineHost.Step();
		Assert.DoesNotContain(coin, Coins._gameCoins);
		Assert.Equal(pooled + 1, Coins._pool[CoinType.Normal].Count);
		Assert.False(coin._go.activeSelf);
		Assert.Empty(Exceptions);
	}

	// A banked prize goes to the inventory; a lost one offers the save-the-prize slideout.
	[Fact]
	public void APrizeIsBankedOrOfferedToBeSaved()
	{
		Boot();
		Prize prize = (Prize)OnBoard(CoinType.Prize);
		Enter("bank collector", prize);
		Assert.Equal(1, PrizeCollectionManager.instance._prizeInventory[prize._set._prizeId * 4 + prize._id]);
		Assert.Equal(prize._set._name + " " + (prize._id + 1) + "/4", GameObject.Find("TextPopup(Clone)").GetComponent<tk2dTextMesh>().text);

		Prize lost = PrizeCollectionManager.instance.Create(5, 1, true, true);
		Enter("lost coins left", lost);
		Assert.True(CDSaveThePrizeSlideout._instance.gameObject.activeSelf);
		Assert.Equal(1, PrizeCollectionManager.instance.GetPrizeCount());
		Assert.Empty(Exceptions);
	}

	// Coins banked within 1.5 s of each other make a streak: 4 or more bring a bonus coin, 6 or more a prize instead.
	[Theory]
	[InlineData(3, 0, 0)]
	[InlineData(4, 1, 0)]
	[InlineData(6, 0, 1)]
	public void AStreakBringsABonusCoinOrAPrize(int banked, int bonusCoins, int prizes)
	{
		Boot();
		int others = Coins._gameCoins.Count(c => c._type != CoinType.Normal && c._type != CoinType.Prize), prizesBefore = Count(CoinType.Prize);
		for (int i = 0; i < banked; i++) { Enter("bank collector", OnBoard(CoinType.Normal)); RunSeconds(1f); }
		RunSeconds(1.6f);
		Assert.Equal(others + bonusCoins, Coins._gameCoins.Count(c => c._type != CoinType.Normal && c._type != CoinType.Prize));
		Assert.Equal(prizesBefore + prizes, Count(CoinType.Prize));
		Assert.Empty(Exceptions);
	}

	// Culled coins go back to their pool only up to its maximum (normal coins 50, other coins 10); the rest are destroyed.
	[Theory]
	[InlineData(CoinType.Normal, 60, 50)]
	[InlineData(CoinType.CoinShower, 12, 10)]
	public void PoolsKeepAtMostTheirMaximum(CoinType type, int created, int max)
	{
		Boot();
		for (int i = 0; i < created; i++) Coins.Create(type);
		List<Coin> all = Coins._gameCoins.Where(c => c._type == type).ToList();
		foreach (Coin c in all) c._t.position = new Vector3(0f, -11f, 0f);
		EngineHost.Step();
		Assert.Equal(max, Coins._pool[type].Count);
		Assert.Equal(all.Count - max, all.Count(c => c == null));
		Assert.Empty(Exceptions);
	}

	// ---- 5. special coins ----

	// Banked, the wall coin raises the walls for the CoinWallDuration time (10 s), then they fall again.
	[Fact]
	public void TheWallCoinRaisesTheWalls()
	{
		Boot();
		GameObject wall = CDGameScene.instance._lvlWall;
		Enter("bank collector", OnBoard(CoinType.CoinWalls));
		RunSeconds(1f);
		Assert.True(wall.activeSelf);
		Assert.Equal(0f, wall.transform.position.y, 3);
		RunSeconds(8.5f);
		Assert.True(wall.activeSelf);
		RunSeconds(1.5f);
		Assert.False(wall.activeSelf);
		Assert.Equal(-6f, wall.transform.position.y, 3);
		Assert.Empty(Exceptions);
	}

	// After a new round that came while the walls rose, the next wall coin raises them again, and they fall on time.
	[Fact]
	public void TheWallsRiseAgainAfterANewRound()
	{
		Boot();
		GameObject wall = CDGameScene.instance._lvlWall;
		Enter("bank collector", OnBoard(CoinType.CoinWalls));
		EngineHost.RunFrames(5);
		CDGameScene.instance.startGameMode(CDGameScene.GameMode.Normal);
		RunSeconds(1f);
		Enter("bank collector", Coins.SpawnBonusCoinRandom(CoinType.CoinWalls));
		RunSeconds(1f);
		Assert.Equal((true, 0f), (wall.activeSelf, wall.transform.position.y));
		RunSeconds(10f);
		Assert.False(wall.activeSelf);
		Assert.Empty(Exceptions);
	}

	// Banked, the shower drops 7 coins and the present 4 bonus coins.
	[Theory]
	[InlineData(CoinType.CoinShower, 7)]
	[InlineData(CoinType.CoinPresent, 4)]
	public void ShowerAndPresentDropCoins(CoinType type, int added)
	{
		Boot();
		Coin special = type == CoinType.CoinPresent ? OnBoard(type) : Coins.SpawnBonusCoinRandom(type);
		int board = Coins._gameCoins.Count;
		Enter("bank collector", special);
		Assert.Equal(board + added, Coins._gameCoins.Count);
		if (type == CoinType.CoinPresent)
			Assert.All(Coins._gameCoins.Skip(board), c => Assert.InRange(c._type, CoinType.SilverCoin, CoinType.PinataCoin));
		Assert.Empty(Exceptions);
	}

	// Banked, the pinata coin brings the pinata: each tap drops a coin, the third breaks it into four coins, and it
	// leaves.
	[Fact]
	public void ThePinataGivesCoinsWhenTapped()
	{
		Boot();
		Enter("bank collector", Coins.SpawnBonusCoinRandom(CoinType.PinataCoin));
		RunSeconds(1.5f);
		CDPinata pinata = GameObject.Find("pinata").GetComponent<CDPinata>();
		Assert.True(pinata.gameObject.activeSelf);
		int board = Coins._gameCoins.Count;
		for (int i = 0; i < 3; i++) { Touch(pinata._collider1.transform.position); EngineHost.Step(); }
		Assert.Equal(board + 2 + 4, Coins._gameCoins.Count);
		RunSeconds(1.5f);
		Assert.False(pinata.gameObject.activeSelf);
		Assert.Empty(Exceptions);
	}

	// A giant coin from the bonus drop slams the other coins up when it lands, and shakes the camera; once only.
	[Fact]
	public void TheGiantCoinSlamsTheBoard()
	{
		Boot();
		RunSeconds(1f);
		Coin giant = Coins.SpawnBonusCoinRandom(CoinType.GiantCoin);
		Transform cam = CDGameScene.instance._lvlCamera.transform;
		Vector3 camAt = cam.position;
		giant.SendMessage("OnCollisionStay", new Collision());
		Assert.All(Coins._gameCoins.Where(c => c != giant), c => Assert.True(c._rb.velocity.y > 7f));
		EngineHost.Step();
		Assert.NotEqual(camAt, cam.position);
		RunSeconds(1.1f);
		Assert.Equal(camAt, cam.position);

		foreach (Coin c in Coins._gameCoins) c._rb.velocity = Vector3.zero;
		RunSeconds(1f);
		giant.SendMessage("OnCollisionStay", new Collision());
		Assert.All(Coins._gameCoins, c => Assert.Equal(Vector3.zero, c._rb.velocity));
		Assert.Empty(Exceptions);
	}

	// Banked, an exp coin gives the experience of its kind: 5, 15 or 30.
	[Fact]
	public void AnExpCoinGivesItsExperience()
	{
		Boot();
		ExperienceManager xp = MainUi.instance._gameModeNormal._xpManager;
		var coin = (CDCoinExpCoin)Coins.SpawnBonusCoinRandom(CoinType.ExpCoin);
		float before = TotalXp(xp);
		Enter("bank collector", coin);
		Assert.Equal(before + new[] { 5f, 15f, 30f }[(int)coin._expType], TotalXp(xp));
		Assert.Empty(Exceptions);
	}

	// ---- 6. regenerating coins ----

	// While playing, a coin comes every 120 s while the bank is below 25 (35 when connected), and is saved at once.
	[Theory]
	[InlineData(false, 25)]
	[InlineData(true, 35)]
	public void CoinsRegenerateWhilePlaying(bool connected, int max)
	{
		if (!connected) NoMessengerAccount();
		Boot();
		RunSeconds(1.5f);
		Assert.Equal(connected, Tango.instance._authenticated);
		Bank.ResetBank();
		Bank.balanceCoinCountUntilBottom(max - 2);
		RunSeconds(121f);
		Assert.Equal(max - 1, Bank.getCoinCount());
		Assert.Equal(max - 1, NewestSave().numCoinsModeNormal);
		RunSeconds(240f);
		Assert.Equal(max, Bank.getCoinCount());
		Assert.Empty(Exceptions);
	}

	// A bought CoinRegenRate level sets the interval after a restart too: 105 s at level 1.
	[Fact]
	public void TheRegenRateUpgradeHoldsAfterARestart()
	{
		NoMessengerAccount();
		Boot();
		UpgradeSystem.instance.DoUpgradeForType(UpgradeType.CoinRegenRate);
		EngineHost.ApplicationPause(true);
		Restart();
		Bank.balanceCoinCountUntilBottom(-2);
		RunSeconds(106f);
		Assert.Equal(24, Bank.getCoinCount());
		Assert.Empty(Exceptions);
	}

	// Away, a coin is earned every 2 minutes up to the 25: paid on resume and on the next start. Pausing schedules
	// the refill notification for when the bank would be full.
	[Fact]
	public void CoinsEarnedWhileAwayArePaid()
	{
		NoMessengerAccount();
		Boot();
		Bank.balanceCoinCountUntilBottom(-5);
		EngineHost.ApplicationPause(true);
		PersistedData data = DataPersister.instance._data;
		EtceteraAndroid.Notification note = Assert.Single(EtceteraAndroid.Notifications);
		Assert.Equal((data.etceteraNotifIDofflineCoinRefill, 600L), (note.Id, note.SecondsFromNow));

		data.timeForBeginCoinRefillOffline = DateTime.UtcNow.AddSeconds(-250);
		EngineHost.ApplicationPause(false);
		Assert.Empty(EtceteraAndroid.Notifications);
		RunSeconds(3f);
		Assert.Equal(22, Bank.getCoinCount());

		data.timeForBeginCoinRefillOffline = DateTime.UtcNow.AddSeconds(-500);
		DataPersister.instance.SaveData(false, true);
		Restart();
		RunSeconds(3f);
		Assert.Equal(25, Bank.getCoinCount());
		Assert.Empty(Exceptions);
	}

	// The offline arithmetic: coins = floor(seconds away / 120), capped at what is missing from 25; the time until the
	// bank is full is missing * 120 - seconds away.
	[Theory]
	[InlineData(500, 20, 4, 100)]
	[InlineData(100, 22, 0, 260)]
	[InlineData(10000, 20, 5, -9400)]
	[InlineData(500, 25, 0, 0)]
	public void OfflineRegenArithmetic(int secondsAway, int bank, int coins, int secondsUntilRefill)
	{
		NoMessengerAccount();
		Boot();
		Bank.ResetBank();
		Bank.balanceCoinCountUntilBottom(bank);
		DataPersister.instance._data.timeForBeginCoinRefillOffline = DateTime.UtcNow.AddSeconds(-secondsAway);
		CDGameScene.instance.GetCoinRegenOfflineData(out float until, out int earned);
		Assert.Equal(coins, earned);
		Assert.InRange(until, secondsUntilRefill - 1f, secondsUntilRefill + 0.01f);
	}
}
