/// <summary>
/// Values are numbered explicitly, so a category keeps its number if reordered.
/// </summary>
public enum TrackingEventCategory {
	// DO NOT CHANGE OR REORDER THIS LIST
	ftue = 0,
	session = 1,
	play = 2,
	channel = 3,
	purchase = 4,
	gain = 5,
	spend = 6,
	collect_bonus = 7,
	debug = 8,
	settings = 9,
	dialog = 10,
	ui = 11
	// DO NOT CHANGE OR REORDER THIS LIST
}
