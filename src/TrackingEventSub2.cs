/// <summary>
/// Qualifier values for tracking events, numbered 0 through 22 without gaps; none, at zero, is what
/// an unassigned field of this type holds.
/// </summary>
public enum TrackingEventSub2 {
	none = 0,
	level_up = 1,
	invite = 2,
	enter_game = 3,
	spin = 4,
	wins = 5,
	sound = 6,
	music = 7,
	unlock = 8,
	gift = 9,
	ask_for_help = 10,
	ask_to_play_with_me = 11,
	coin = 12,
	bonus_coin = 13,
	challenge = 14,
	main_game = 15,
	prize = 16,
	connect = 17,
	connect_attempt = 18,
	tango_connect = 19,
	offerwall = 20,
	store_nest = 21,
	store_event = 22
}
