// Stand-in for the AdColony ad service plug-in (legacy static API): no ad is ever available.
public class AdColony
{
	public delegate void VideoFinishedDelegate(bool ad_shown);
	public delegate void AdAvailabilityChangeDelegate(bool available, string zone_id);

	public static VideoFinishedDelegate OnVideoFinished;
	public static AdAvailabilityChangeDelegate OnAdAvailabilityChange;

	static AdColony()
	{
		UnityEngine.EngineHost.Resetting += () => { OnVideoFinished = null; OnAdAvailabilityChange = null; };
	}

	/// <summary>
	/// Does nothing, so neither delegate ever fires; the real call starts the ad SDK.
	/// </summary>
	public static void Configure(string app_version, string app_id, params string[] zone_ids)
	{
	}

	public static bool IsVideoAvailable(string zone_id)
	{
		return false;
	}

	public static bool IsV4VCAvailable(string zone_id)
	{
		return false;
	}

	public static bool ShowVideoAd(string zone_id)
	{
		return false;
	}

	public static bool ShowV4VC(bool popup_result, string zone_id)
	{
		return false;
	}
}
