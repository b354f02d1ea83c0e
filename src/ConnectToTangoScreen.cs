/*
 * Connect-to-Tango window with two outcomes. By default it reports success, while ASK_FOR_COINS
 * waits for the friend list and then opens the ask-friends screen. The mode chooses which Tango
 * event the handler joins on click and leaves on callback, so the mode must not change between the
 * two.
 */
using UnityEngine;

public class ConnectToTangoScreen : FCWindowBase
{
    public enum CallbackMode
    {
        SUCCESS,
        ASK_FOR_COINS
    }

    CallbackMode _callbackMode;

    public void SwitchToAskFriendsForCoins()
    {
        _callbackMode = CallbackMode.ASK_FOR_COINS;
    }

    public void ButtonConnectToTangoClicked()
    {
        // An already authenticated player gets no action.
        if (Tango.instance._authenticated)
        {
            return;
        }
        if (_callbackMode == CallbackMode.ASK_FOR_COINS)
        {
            Tango.instance._onFriendsLoaded += TangoAuthenticated;
        }
        else
        {
            Tango.instance._onAuthenticated += TangoAuthenticated;
        }
        Tango.instance.Authenticate(true);
    }

    public void TangoAuthenticated()
    {
        if (_callbackMode == CallbackMode.ASK_FOR_COINS)
        {
            Tango.instance._onFriendsLoaded -= TangoAuthenticated;
        }
        else
        {
            Tango.instance._onAuthenticated -= TangoAuthenticated;
        }
        MainUi.instance.HideWindow(this);

        if (_callbackMode == CallbackMode.SUCCESS)
        {
            FCNotification.ShowNotification("Successfully connected to Tango. Now you can play with your friends!");
        }
        else
        {
            MainUi.instance.ShowAskFriends();
        }
        // Data is saved after either outcome.
        DataPersister.instance.SaveData();
    }

    public void ButtonBackClicked()
    {
        MainUi.instance.HideWindow(this);
    }
}
