/*
 * Each test writes save and log files, boots the game, and checks what was restored, or pauses or
 * quits it and reads the written files back. Save builds a PersistedData with its hash computed
 * last, LogFile builds a log whose fileId names the save to load and whose version picks the load
 * path, and Coin builds the flat 14-float row that a board is stored as. Tests that compare gem
 * counts rely on each save having its own numGems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SaveTests : GameTest
{
	// A save as the game writes it: the player's data with its hash (numGems tells the files apart).
	static PersistedData Save(int actions, int gems = 0)
	{
		var d = new PersistedData { guid = "guid" + actions, deviceId = "device", numActions = actions, numGems = gems, numSessions = 1, music = true, sounds = true,
			numCoinsModeNormal = 40, numCoinsModeChallenge = 35, startedDate = DateTime.UtcNow, timeForBeginCoinRefillOffline = DateTime.UtcNow,
			challengeTauntTimestamp = new Dictionary<string, string>(), challengeRewardClaimed = new Dictionary<string, int>() };
		// The hash covers the fields set above, so any change after this call leaves it stale
		// unless SetHash runs again.
		d.SetHash();
		return d;
	}

	/// <summary>
	/// numActions is set to fileId; version defaults to the current game version, so the hash check
	/// applies.
	/// </summary>
	static PersistedDataLog LogFile(int fileId, int version = DataPersister.GAME_VERSION) => new PersistedDataLog { fileId = fileId, numActions = fileId, version = version };

	// 14 floats per coin: position, rotation, velocity, angular velocity, type, extra value.
	static float[] Coin(CoinType type, float x, float extra = 0f) => new[] { x, 0.5f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, (float)type, extra };

	/// <summary>
	/// Save_0 has more actions (9) than Save_2 (7), but the log names file 2, so Save_2 wins; its 9
	/// gems, not Save_0's 1, prove which file was read.
	/// </summary>
	[Fact]
	public void StartLoadsTheSaveTheLogNames()
	{
		PersistedData save = Save(7, gems: 9);
		save.music = false;
		save.lastGiftSend = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
		// prizeData is a flat int array; entry 13 comes back as _prizeInventory[13].
		save.prizeData = new int[32];
		save.prizeData[13] = 2;
		// upgradeData holds (type, level) pairs, the same layout the pause test reads at 2 * type
		// + 1.
		save.upgradeData = new[] { (int)UpgradeType.CoinWallDuration, 2 };
		save.xpLevelModeNormal = 3;
		save.xpAmountModeNormal = 5f;
		save.coinTimerCoinsRemainingModeNormal = 2;
		// The prize coin's extra value 3 + 2 * 100 + 0.5 = 203.5 comes back as prize set 3, id 2.
		save.saveGameModeNormal = Coin(CoinType.Normal, 1f).Concat(Coin(CoinType.Prize, -1f, 3 + 2 * 100 + 0.5f)).ToArray();
		// Fields changed after Save() would fail the hash check without rehashing.
		save.SetHash();
		WriteSave("Save_2", save);
		WriteSave("Save_0", Save(9, gems: 1));
		WriteSave("Save_Log", LogFile(2));

		Boot();

		Assert.Contains("complete success. loaded file id " + DataDir + "/Save_2.exe", Log);
		Assert.Equal(9, CDCoinBank.gems.getCoinCount());
		// music is false in this save, so the last AudioSource stays silent.
		Assert.False(AudioPlayer.instance.GetComponents<AudioSource>().Last().isPlaying);
		Assert.Equal(save.lastGiftSend, BonusItemsScreen._lastGiftSend);
		Assert.Equal(2, PrizeCollectionManager.instance._prizeInventory[13]);
		Assert.Equal(2, UpgradeSystem.instance._upgrades[UpgradeType.CoinWallDuration]._currentLevel);
		Assert.Equal(40, MainUi.instance._gameModeNormal._coinBank.getCoinCount());
		Assert.Equal(3, CDTuningManager._xpManager._currentLevel);
		Assert.Equal(5f, CDTuningManager._xpManager._currentXp);
		Assert.False(CDLevelUpPopup.instance.gameObject.activeSelf);
		Assert.Equal(2, CoinDataManager.instance._coinsRemaining);
		Coin[] board = CoinDataManager.instance._gameCoins.ToArray();
		Assert.Equal(new[] { CoinType.Normal, CoinType.Prize }, board.Select(c => c._type));
		Assert.Equal(new Vector3(1f, 0.5f, 2f), board[0].transform.position);
		var prize = (Prize)board[1];
		Assert.Equal((3, 2), (prize._set._prizeId, prize._id));
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void StartResumesASavedChallenge()
	{
		// Three coins of 14 floats each; the ExpCoin's extra 1f loads as the plus_15 exp type.
		PersistedData save = Save(3);
		save.saveGameModeChallenge = Coin(CoinType.Normal, 0f).Concat(Coin(CoinType.Normal, 1f)).Concat(Coin(CoinType.ExpCoin, 2f, 1f)).ToArray();
		save.numCoinsModeChallenge = 20;
		save.coinTimerCoinsRemainingModeChallenge = 3;
		save.challengeGameId = "game7";
		save.challengeOtherName = "Alice";
		save.challengeTheirScore = 12;
		save.challengeCoinPatternName = "CoinPattern_spread1";
		save.SetHash();
		WriteSave("Save_0", save);

		Boot();

		Assert.Equal(CDGameScene.GameMode.Challenge, CDGameScene.instance.mode);
		Assert.Same(MainUi.instance._gameModeChallenge, MainUi.instance._gameModeCurrent);
		Assert.Equal(("game7", "Alice", 12), (Challenge._currentChallenge.gameId, Challenge._currentChallenge.otherName, Challenge._currentChallenge.otherScore));
		Assert.Equal(20, MainUi.instance._gameModeChallenge._coinBank.getCoinCount());
		Assert.Equal(3, CoinDataManager.instance._coinsRemaining);
		Assert.Equal(new[] { CoinType.Normal, CoinType.Normal, CoinType.ExpCoin }, CoinDataManager.instance._gameCoins.Select(c => c._type));
		Assert.Equal(CDCoinExpCoin.ExpType.plus_15, ((CDCoinExpCoin)CoinDataManager.instance._gameCoins[2])._expType);
		Assert.Empty(Exceptions);

		// Loading 3 actions and pausing writes the save to Save_3, which is read back here.
		EngineHost.ApplicationPause(true);
		PersistedData saved = ReadSave<PersistedData>("Save_3");
		Assert.Equal(("game7", 20, 3 * 14), (saved.challengeGameId, saved.numCoinsModeChallenge, saved.saveGameModeChallenge.Length));
	}

	[Fact]
	public void WithoutALogTheSaveWithTheMostActionsIsLoaded()
	{
		// The largest count, 8, sits in Save_1; gems equal actions, so the gem count shows which
		// file was chosen.
		int[] actions = { 3, 8, 5, 1, 6 };
		for (int i = 0; i < 5; i++) WriteSave("Save_" + i, Save(actions[i], gems: actions[i]));

		Boot();

		Assert.Contains("found a working data file with actions(8)", Log);
		Assert.Equal(8, CDCoinBank.gems.getCoinCount());
	}

	// The log names the save with the most actions, but it is refused: the best of the others is used.
	[Theory]
	[InlineData("hash")]
	[InlineData("guid")]
	public void ARefusedSaveIsNotUsed(string fault)
	{
		// The hash fault edits numGems after hashing; the guid fault clears guid and rehashes, so
		// only the empty guid is wrong.
		PersistedData bad = Save(9, gems: 9);
		if (fault == "hash") bad.numGems = 99;
		else { bad.guid = ""; bad.SetHash(); }
		WriteSave("Save_1", bad);
		WriteSave("Save_2", Save(5, gems: 5));
		WriteSave("Save_3", Save(4, gems: 4));
		// The log names the refused Save_1, so the loader falls back to Save_2 (5 actions) over
		// Save_3 (4).
		WriteSave("Save_Log", LogFile(1));

		Boot();

		Assert.Equal(5, CDCoinBank.gems.getCoinCount());
		Assert.Equal("guid5", DataPersister.instance._data.guid);
	}

	// Version 4 saves (old format) and version 5 saves load without the hash check; the next save is a checked version 6 one.
	[Theory]
	[InlineData(4)]
	[InlineData(5)]
	public void AnOldVersionSaveIsMigrated(int version)
	{
		float[] coin = Coin(CoinType.Normal, 1f);
		// The version 4 layout stores the board as one array per coin, prizes as 8 lists of 4, and
		// rewards as bools, and carries a hash that does not match.
		if (version == 4)
			WriteSave("Save_0", new PersistedData_2012_10_03 { guid = "old", numActions = 4, numGems = 11, numCoinsModeNormal = 30, music = true, sounds = true,
				saveGameModeNormal = new[] { coin, coin }, prizeData = Enumerable.Range(0, 8).Select(s => new List<int> { s, 0, 0, 1 }).ToList(),
				challengeRewardClaimed = new Dictionary<string, bool> { ["g1"] = true }, hash = "stale" });
		else
			WriteSave("Save_0", new PersistedData { guid = "old", numActions = 4, numGems = 11, numCoinsModeNormal = 30, music = true, sounds = true,
				saveGameModeNormal = coin.Concat(coin).ToArray(), prizeData = Enumerable.Range(0, 32).Select(i => i % 4 == 3 ? 1 : i % 4 == 0 ? i / 4 : 0).ToArray(),
				challengeRewardClaimed = new Dictionary<string, int> { ["g1"] = 1 }, hash = "stale" });
		WriteSave("Save_Log", LogFile(0, version));

		Boot();

		Assert.Contains("upgrading data from version " + version + " to 6", Log);
		Assert.Equal(11, CDCoinBank.gems.getCoinCount());
		Assert.Equal(2, CoinDataManager.instance._gameCoins.Count);
		// Both layouts flatten to 0,0,0,1 then 1,0,0,1 for the first two groups.
		Assert.Equal(new[] { 0, 0, 0, 1, 1, 0, 0, 1 }, PrizeCollectionManager.instance._prizeInventory.Take(8));
		// The version 4 bool true is migrated to the int 1.
		Assert.Equal(1, DataPersister.instance._data.challengeRewardClaimed["g1"]);

		// Pausing after the load writes the 5th action to Save_4 with a fresh hash, which the
		// restart then checks.
		EngineHost.ApplicationPause(true);
		Restart();

		Assert.Contains("complete success. loaded file id " + DataDir + "/Save_4.exe", Log);
		Assert.DoesNotContain("ValidateMessage failed", Log);
		Assert.Equal(11, CDCoinBank.gems.getCoinCount());
	}

	// A downloaded save replaces the data, also on a fresh install before the first write; a corrupt one is refused and
	// the last written save comes back.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void ADownloadedSaveReplacesTheDataUnlessCorrupt(bool corrupt)
	{
		Boot();
		// Only the corrupt case writes a save first, which is the one restored after the truncated
		// JSON is refused.
		if (corrupt) EngineHost.ApplicationPause(true);
		string guid = DataPersister.instance._data.guid;

		// The call returns true in both cases; the outcome shows only in the loaded guid and the
		// log.
		Assert.True(DataPersister.instance.ReplaceDataWithDownloadedSave(corrupt ? "{\"guid\":" : JsonFx.Json.JsonWriter.Serialize(Save(4, gems: 4))));

		Assert.Equal(corrupt ? guid : "guid4", DataPersister.instance._data.guid);
		Assert.Equal(corrupt, Log.Contains("reverted to 'working' json"));
	}

	// Dates (to the tick), floats, dictionaries and sets written by a save read back with the same hash.
	[Fact]
	public void TheHashSurvivesASaveAndReload()
	{
		Boot();
		PersistedData data = DataPersister.instance._data;
		// Adding 1234567 ticks puts the time below millisecond precision, so a write that rounds
		// would fail the equality below.
		DateTime when = DateTime.UtcNow.AddTicks(1234567);
		BonusItemsScreen._lastGiftSend = when;
		data.timeOfLastGift = when.ToLocalTime();
		data.timeOfLastHelpRequest = when;
		CDTuningManager._xpManager._currentXp = 2.7f;
		// 1/3 has no short decimal form, and -0f is stored where the restored position is expected
		// as 0f.
		CoinDataManager.instance._gameCoins[0].transform.position = new Vector3(0.1f, 1f / 3f, -0f);
		// Keys are inserted out of order and sets are unordered, so the hash must not depend on
		// insertion order.
		data.challengeTauntTimestamp["b"] = "1";
		data.challengeTauntTimestamp["a"] = "2";
		data.challengeRewardClaimed["z"] = 1;
		data.purchasedSkus = new Dictionary<string, int> { ["gems_11"] = 2, ["coins_55"] = 1 };
		data.iapReceipts = new HashSet<string> { "r2", "r1" };
		data.owedSkus = new HashSet<string>();

		EngineHost.ApplicationPause(true);
		// The hash is taken from the file before the restart and compared with one recomputed from
		// the loaded data.
		string hash = ReadSave<PersistedData>("Save_0").hash;
		Restart();

		data = DataPersister.instance._data;
		Assert.Contains("complete success", Log);
		Assert.DoesNotContain("ValidateMessage failed", Log);
		Assert.Equal(hash, data.GetHash());
		Assert.Equal(when, data.lastGiftSend);
		Assert.Equal(when.ToLocalTime(), data.timeOfLastGift);
		Assert.Equal(2.7f, data.xpAmountModeNormal);
		Assert.Equal(new[] { "r1", "r2" }, data.iapReceipts.OrderBy(r => r));
		Assert.Equal(new Vector3(0.1f, 1f / 3f, 0f), CoinDataManager.instance._gameCoins[0].transform.position);
	}

	// Pausing saves the game state: the log names the file, the save holds the board, bank, gems and a valid hash.
	[Fact]
	public void PausingSavesTheGame()
	{
		Boot();
		// A fresh start has 6 gems and 25 normal coins, so the save should hold 6 + 3 = 9 gems and
		// 25 - 5 = 20 coins.
		CDCoinBank.gems.balanceCoinCountIfNoOverdraft(3);
		MainUi.instance._gameModeNormal._coinBank.balanceCoinCountUntilBottom(-5);
		PrizeCollectionManager.instance._prizeInventory[5] = 1;
		UpgradeSystem.instance._upgrades[UpgradeType.ExpBoost]._currentLevel = 2;

		EngineHost.ApplicationPause(true);

		Assert.Equal(new[] { "Save_0", "Save_Log" }, SaveFiles());
		Assert.Equal(0, ReadSave<PersistedDataLog>("Save_Log").fileId);
		PersistedData save = ReadSave<PersistedData>("Save_0");
		Assert.True(save.ValidateMessage());
		Assert.Equal(1, save.numActions);
		Assert.Equal(DataPersister.GAME_VERSION, save.gameVersion);
		Assert.Equal((9, 20), (save.numGems, save.numCoinsModeNormal));
		// A fresh board has 42 coins (39 normal, a wall coin, a present and a prize).
		Assert.Equal(42 * SCoinBinary.COIN_PROPERTY_COUNT, save.saveGameModeNormal.Length);
		Assert.Equal(CoinDataManager._COINS_REMAINING_MAX, save.coinTimerCoinsRemainingModeNormal);
		Assert.Equal((1, 1), (save.xpLevelModeNormal, save.prizeData[5]));
		Assert.Equal(2, save.upgradeData[2 * (int)UpgradeType.ExpBoost + 1]);
		Assert.True(save.tutorialPopupData[7]);
	}

	// Quitting saves too and counts the session that ended.
	[Fact]
	public void QuittingCountsTheSession()
	{
		Boot();
		// The boot started with 1 session; quitting adds the one that ended.
		EngineHost.ApplicationQuit();

		PersistedData newest = NewestSave();
		Assert.Equal(2, newest.numSessions);
		Assert.True(newest.ValidateMessage());
	}

	// Each save goes to Save_<actions % 5>: six saves fill the five files and overwrite the first; a restart loads the newest.
	[Fact]
	public void SavesRotateOverFiveFiles()
	{
		Boot();
		// The first pause writes numActions 1 to Save_0 and the sixth writes 6 back to Save_0,
		// leaving 2 to 5 in Save_1 to Save_4.
		for (int i = 0; i < 6; i++) EngineHost.ApplicationPause(true);

		Assert.Equal(new[] { 6, 2, 3, 4, 5 }, Enumerable.Range(0, 5).Select(i => ReadSave<PersistedData>("Save_" + i).numActions));
		Assert.Equal(0, ReadSave<PersistedDataLog>("Save_Log").fileId);
		Restart();
		Assert.Equal(6, DataPersister.instance._data.numActions);
	}

	// A pause while the game is still loading writes nothing.
	[Fact]
	public void NothingIsSavedBeforeTheDataIsLoaded()
	{
		// StartApp without Boot leaves the save data unloaded while the scene exists.
		StartApp();
		Assert.True(EngineHost.RunUntil(() => CDGameScene.instance != null, 5f));

		EngineHost.ApplicationPause(true);

		Assert.False(DataPersister.instance._loadedData);
		Assert.Empty(SaveFiles());
	}

	// The Q key wipes the saves and starts new data; saving stays blocked afterwards.
	[Fact]
	public void TheQKeyDeletesTheSave()
	{
		Boot();
		// The pause and resume write files, so the Q key has something to delete.
		EngineHost.ApplicationPause(true);
		EngineHost.ApplicationPause(false);
		string guid = DataPersister.instance._data.guid;
		CDCoinSpawnTouchManager._droppedCoins = 3;
		CDCoinCollector._collectedPrizes = 2;

		EngineHost.KeyUp(KeyCode.Q);
		// One step lets the key-up handler run.
		EngineHost.Step();

		Assert.Empty(SaveFiles());
		Assert.NotEqual(guid, DataPersister.instance._data.guid);
		Assert.True(DataPersister.instance._blockFromSaving);
		Assert.Equal((0, 0), (CDCoinSpawnTouchManager._droppedCoins, CDCoinCollector._collectedPrizes));
		Assert.Equal("NUKED!", GameObject.Find("TextPopup(Clone)").GetComponent<tk2dTextMesh>().text);
		// With _blockFromSaving set, this pause writes no files.
		EngineHost.ApplicationPause(true);
		Assert.Empty(SaveFiles());
		Assert.Empty(Exceptions);
	}
}
