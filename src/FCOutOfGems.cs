/*
 * Out-of-gems popup that sends the player to the gem store or to a rewarded video. A second
 * instance hides itself in Awake. The buy and back buttons each upload a buy_gems tracking event
 * with yes or no, the game mode and _whatOpenedThis, then hide the window.
 */
using UnityEngine;

public class FCOutOfGems : FCWindowBase
{
    public static FCOutOfGems instance { get; private set; }
    public string _whatOpenedThis;

    void Awake()
    {
        _destroyAfterHide = true;

        if(instance == null)
        {
            instance = this;
        }
        else
        {
            MainUi.instance.HideWindow(this, false);
        }
    }

    void ButtonBuyClick()
    {
        Tracking(true);
        MainUi.instance.HideWindow(this, false);
        // Only clears the static instance when it refers to this window.
        if(instance == this) instance = null;
        MainUi.instance.ButtonGemStoreClicked();
    }

    void ButtonBackClick()
    {
        Tracking(false);
        MainUi.instance.HideWindow(this, false);
        if(instance == this) instance = null;
    }

    public void ButtonFreeClick()
    {
        MainUi.instance.ButtonWatchVideoForGemsClicked();
        // Since this goes through ButtonBackClick, choosing the video is tracked as "no".
        ButtonBackClick();
    }

    void Tracking(bool yesNo)
    {
		
        TrackingEventSub2 sub2;
        // Any mode other than Normal is reported as challenge.
        if(CDGameScene.instance.mode == CDGameScene.GameMode.Normal) sub2 = TrackingEventSub2.main_game; else sub2 = TrackingEventSub2.challenge;
        TrackingEventSub6 sub6;
        if(yesNo) sub6 = TrackingEventSub6.yes; else sub6 = TrackingEventSub6.no;

        CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ui)
                                          {sub1 = TrackingEventSub1.buy_gems,
                                            sub2 = sub2, 
                                            sub4 = _whatOpenedThis,
                                            sub6 = sub6.ToString()
                                          }
                                         );
       
    }
}
