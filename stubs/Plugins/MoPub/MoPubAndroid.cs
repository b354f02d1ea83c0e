// Stand-in for the MoPub ad service plug-in (Android): keeps whether a banner exists and is shown; shows nothing.
public enum MoPubAdPlacement
{
	BottomCenter,
}

public class MoPubAndroid
{
	public static bool BannerCreated { get; private set; }
	public static bool BannerShown { get; private set; }

	static MoPubAndroid()
	{
		UnityEngine.EngineHost.Resetting += () => { BannerCreated = false; BannerShown = false; };
	}

	public static void createBanner(string adUnitId, MoPubAdPlacement position)
	{
		BannerCreated = true;
		BannerShown = true;
	}

	public static void hideBanner(bool shouldHide)
	{
		BannerShown = BannerCreated && !shouldHide;
	}
}
