/// <summary>
/// Platform kinds with explicit values; Test is zero, so it is the default.
/// </summary>
public enum PlatformType {
    Test = 0,
    iOS = 1,
    Android = 2,
}
