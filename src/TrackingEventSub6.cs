/// <summary>
/// Further tracking event qualifiers, 0 to 14 with no gaps; none is zero.
/// </summary>
public enum TrackingEventSub6 {
	none = 0,
	NewUser = 1,
	click = 2,
	send = 3,
	USD = 4,
    on = 5,
    off = 6,
    yes = 7,
    no = 8,
    later = 9,
    claim = 10,
	view = 11,
	success = 12,
	fail = 13,
	iapReceipt = 14
}
