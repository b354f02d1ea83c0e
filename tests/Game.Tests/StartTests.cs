using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	// With no save files the first start sets up a new player (25 coins, 6 gems, 35 challenge coins, music and sounds
	// on) and builds a new normal board: 39 coins, a wall coin, a present and a prize.
	[Fact]
	public void FirstStartRunsANewNormalGame()
	{
		Boot();

		PersistedData data = DataPersister.instance._data;
		Assert.False(string.IsNullOrEmpty(data.guid));
		Assert.Equal(SystemInfo.deviceUniqueIdentifier, data.deviceId);
		Assert.True(data.music && data.sounds);
		Assert.Equal(35, data.numCoinsModeChallenge);
		Assert.Equal(CDGameScene.GameMode.Normal, CDGameScene.instance.mode);
		Assert.Same(MainUi.instance._gameModeNormal, MainUi.instance._gameModeCurrent);
		Assert.Equal(25, MainUi.instance._gameModeNormal._coinBank.getCoinCount());
		Assert.Equal(6, CDCoinBank.gems.getCoinCount());
		var board = CoinDataManager.instance._gameCoins.GroupBy(c => c._type).ToDictionary(g => g.Key, g => g.Count());
		Assert.Equal(new Dictionary<CoinType, int> { [CoinType.Normal] = 39, [CoinType.CoinWalls] = 1, [CoinType.CoinPresent] = 1, [CoinType.Prize] = 1 }, board);
		Assert.True(AudioPlayer.instance.GetComponents<AudioSource>().Last().isPlaying);
		Assert.Empty(Exceptions);
	}
}
