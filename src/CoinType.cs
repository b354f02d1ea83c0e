// NOTE: the numbers are stored in save games and the names are the coin prefab names
// (Coin_<name>). Every type from Prize on is a prize; LENGTH is the count.
public enum CoinType
{
	Normal = 0,
	SilverCoin = 1,
	ExpCoin = 2,
	CoinShower = 3,
	GiantCoin = 4,
	CoinWalls = 5,
	CoinPresent = 6,
	PinataCoin = 7,
	Prize = 8,
	LENGTH = 9
}
