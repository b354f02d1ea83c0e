/// <summary>
/// Social network kinds with fixed values; None is zero and therefore the default.
/// </summary>
public enum SocialNetworkType {
	None = 0,
	Facebook = 1,
	Tango = 2,
}
