/// <summary>
/// Persisted data types.
/// </summary>
public enum PersistedDataType {
	/// <summary>
	/// Explicit numbers keep stored kinds stable; append new kinds, never renumber.
	/// </summary>
	None = 0,
	PersistedData = 1,
	UserTrackingData = 2,
	SocialNetworkIdToGuidMap = 3,
	DeviceIdToGuidMap = 4,
	DeletedGuids = 5,
	GuidResponse = 6,
}
