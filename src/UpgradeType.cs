/// <summary>
/// Upgrade kinds: All is -1, None is 0, and EndUpgradeTypes (10) sits one above every other value.
/// </summary>
public enum UpgradeType {
	All = -1,
	None = 0,
	SilverCoinChance = 1,
	ExpBoost = 2,
	CoinWallDuration = 3,
	GiantCoinValue = 4,
	PinataUpgrade = 5,
	CoinShowerUpgrade = 6,
	CoinRegenRate = 7,
	CoinRegenMax = 8,
	PrizeSpawnChance = 9,
	EndUpgradeTypes = 10
}
