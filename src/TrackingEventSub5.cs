/// <summary>
/// Tracking event qualifier values numbered 0 to 7 without gaps; none is the default.
/// </summary>
public enum TrackingEventSub5 {
	none = 0,
	bet = 1,
	win = 2,
	big_win = 3,
	bonus_game = 4,
	scatter = 5,
	admin = 6,
	bonus_game_pachinko = 7
}
