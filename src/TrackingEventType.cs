/// <summary>
/// Kinds of tracking events, numbered 0 to 10; NamedEvent at zero is the default.
/// </summary>
public enum TrackingEventType {
	NamedEvent = 0,
	NewUser = 1,
	SessionComplete = 2,
	LevelUp = 3,
	FriendInvite = 4,
	PurchaseCoins = 5,
	PurchaseBoosts = 6,
	GetBonusChest = 7,
	Framerate = 8,
	DownloadTime = 9,
	RespondedToNotification = 10
}
