// NOTE: Serialized assets instances depend on the order of the enum values. Be sure to add to end when editing.
public enum PlatformResolutionPlatform {
    /// <summary>
    /// Values equal the scale factor, so there is no 3; AutoDetect is zero.
    /// </summary>
    AutoDetect = 0,
    OneX = 1,
    TwoX = 2,
    FourX = 4,
}
