using UnityEngine;

/// <summary>
/// Static wrapper around the AdColony plugin. Initialize must run before any Play call, because it
/// registers the callbacks that restore sound and grant gems.
/// </summary>
public class AdColonyHelper
{
    public static int _nextGemAmount;
    public static bool _videoAvailable;
    //zone ID must be correct for ad to show
    public static string APP_ID = "YOUR_ADCOLONY_APP_ID";
    public static string V4VC_ID = "YOUR_ADCOLONY_ZONE_ID";
    public static string VIDEO_ID = "YOUR_ADCOLONY_ZONE_ID";
    public static string V4VC_SECRET = "YOUR_ADCOLONY_V4VC_SECRET";
    
    //Initializes plugin. One time only
    public static void Initialize()
    {
        ConsoleLog.instance.AddMessage("Initializing AdColony");
        
        //Callback for when video finishes, shown or not shown
        AdColony.OnVideoFinished = OnVideoResult;
        //Callback for when availability of videos change
        AdColony.OnAdAvailabilityChange = OnAdAvailabilityChange; 
            
        //Call configure function once when your app launches.
        AdColony.Configure("1.0-CoinDozer", APP_ID, VIDEO_ID);
        
        // The first shown video pays 2 gems. OnVideoResult then raises the reward to 5 for every
        // later video unless SetNextGemReward changes it.
        _nextGemAmount = 2;
    }
    
    public static bool PlayAVideo(string zoneID)
    {
        //Make sure video is available first.
        if (AdColony.IsVideoAvailable(zoneID))
        {
            ConsoleLog.instance.AddMessage("Play AdColony Video");
            AdColony.ShowVideoAd(zoneID);
            // Sound stays off until OnVideoResult runs, which re-enables it whether or not the ad
            // was shown.
            AudioPlayer.instance.DisableSoundAndMusic();
            return true;
        }
        else
        {
            ConsoleLog.instance.AddMessage("Video Not Available for zone " + zoneID);
            return false;
        }
    }
    
    public static bool PlayV4VCVideo(string zoneID)
    {
        //Make sure video is available first.
        if (AdColony.IsV4VCAvailable(zoneID))
        {
            AdColony.ShowV4VC(false, zoneID);
            AudioPlayer.instance.DisableSoundAndMusic();
            return true;
        }
        else
        {
            ConsoleLog.instance.AddMessage("V4Vc Not Available for zone " + zoneID);
            return false;
        }
    }
    
    public static void SetNextGemReward(int amount)
    {
        _nextGemAmount = amount;
    }

    //Callback for when ad availability changes
    public static void OnAdAvailabilityChange (bool available, string zone_id)
    {
       ConsoleLog.instance.AddMessage("ad for zone "+zone_id+" is now available:"+available);
       // One flag for all zones, so it holds whatever the most recent zone reported.
       _videoAvailable = available;
    }
     
    //Callback for when video has finished, with information about whether the ad was actually shown
    public static void OnVideoResult(bool ad_shown)
    {
       if(ad_shown)
       {
           // Any shown video pays out, whichever Play method started it.
           MainUi.instance.ShowEarnedGems(_nextGemAmount);
           ConsoleLog.instance.AddMessage("Awarded "+_nextGemAmount);
           SetNextGemReward(5);
       }
       AudioPlayer.instance.ReEnableSoundAndMusic();
    }
}
