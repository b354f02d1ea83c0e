/*
 * Out-of-coins popup that counts down to the next coin recharge and offers the coin store or a
 * gem-paid refill. A second instance hides itself in Awake. Every button that closes the window
 * goes through ButtonBackClick, which clears the static instance.
 */
using UnityEngine;

public class FCOutOfCoins : FCWindowBase
{
    public static FCOutOfCoins instance { get; private set; }

    public tk2dTextMesh _timer;

    bool _connectedToTango = false;

    public tk2dTextMesh _shareWithFriendsText;
    bool _canShare = false;

    public ButtonFeedback _verifyCoinsSent;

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

    void Update()
    {
        // Seconds left are the online regen interval minus the elapsed recharge timer, rounded
        // down.
        int totalsecs = Mathf.FloorToInt(MainUi.instance._gameModeNormal._coinRegenRateOnline - MainUi.instance._gameModeNormal._timerCoinRecharge);
        int minutes = 0;
        // Splits the seconds into minutes; e.g. 125 s becomes 2 minutes and 5 seconds, shown as
        // "2:05".
        while(totalsecs >= 60)
        {
            totalsecs -= 60;
            minutes ++;
        }
        _timer.text = minutes.ToString() + ((totalsecs < 10)?":0":":") + totalsecs.ToString();
        _timer.Commit();
    }

    void ButtonBackClick()
    {
        MainUi.instance.HideWindow(this, false);
        instance = null;
    }

    void ButtonBuyClick()
    {
        ButtonBackClick();
        MainUi.instance.ButtonCoinStoreClicked();
    }

    public void ButtonGemRefillClick()
    {
        // The window stays open when the refill call returns false.
        if(MainUi.instance.ButtonBuyCoinRefillClicked())
        {
            ButtonBackClick();
        }
    }

    void ButtonFreeClick()
    {
        ButtonBackClick();
    }

    void OnDestroy()
    {
    }
}
