/*
 * Settings window for music, sound and a Tango connection. On Awake it restores the two toggles
 * from persisted data, either now or once loading finishes. Each toggle updates its checkmark, the
 * audio player and the persisted data. Closing uploads the final music and sound states as
 * tracking events. The connect button subscribes to Tango's authentication callback;
 * CheckTangoStatus removes that handler, shows a notice on success and refreshes the button.
 */
using UnityEngine;

public class FCOptionsWindow : FCWindowBase
{
    public static FCOptionsWindow instance { get; private set; }
    public GameObject _connectToTango;
    public GameObject _disconnectFromTango;

    public tk2dSprite _ckeckMusic;
    public tk2dSprite _ckeckSound;

    private bool _enabledMusic = true;
    private bool _enabledSound = true;

    void Awake()
    {
        _destroyAfterHide = true;
        instance = this;

        // Persisted data may not be loaded when the window opens, so restoring waits for the
        // loaded callback.
        if(DataPersister.instance._data == null)
        {
            DataPersister.instance.AddOnDataLoadedCallback(RestoreData);
        }
        else
        {
            RestoreData(DataPersister.instance._data);
        }

        // The disconnect button always starts hidden; only the connect button follows the
        // authentication state.
        _disconnectFromTango.SetActive(false);
        UpdateConnectButton();
        CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ui) {sub1 = TrackingEventSub1.settings});
    }

    void RestoreData(PersistedData data)
    {
        setMusicEnabled(data.music);
        setSoundEnabled(data.sounds);
    }

    void OnButtonClickedBack()
    {
        MainUi.instance.HideWindow(this, false);
        instance = null;
        // OnClose is called directly here so the settings tracking events are sent when the back
        // button closes the window.
        OnClose();
    }

	void OnEmailClicked()
	{
		HelperMethods.SendFeedback(string.Empty, "OptionsScreen");
	}

    public override void OnClose()
    {
        CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.settings) {
                                                            sub2 = TrackingEventSub2.music,
                                                            sub6= (_enabledMusic ? "on":"off"),
                                                            cnt = 1 });
        CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.settings)
                                                            {
                                                                sub2 = TrackingEventSub2.sound,
                                                                sub6 = (_enabledSound ? "on" : "off"),
                                                                cnt = 1
                                                            });
    }

    void OnButtonClickedMusic()
    {
        setMusicEnabled(!_enabledMusic);
    }

    void OnButtonClickedSound()
    {
        setSoundEnabled(!_enabledSound);
    }

    void setMusicEnabled(bool enabled)
    {
        _enabledMusic = enabled;
        _ckeckMusic.gameObject.SetActive(_enabledMusic);

        AudioPlayer.instance.SetSoundStatus(1.0f, _enabledMusic, true);
        // Music is restarted through the game scene after its status changes.
        CDGameScene.instance.PlayMusic();

        // Toggles made before data has loaded change the UI and audio but are not persisted.
        if(DataPersister.instance._data != null)
        {
            DataPersister.instance._data.music = _enabledMusic;
        }
    }

    void setSoundEnabled(bool enabled)
    {
        _enabledSound = enabled;
        _ckeckSound.gameObject.SetActive(_enabledSound);

        AudioPlayer.instance.SetSoundStatus(1.0f, _enabledSound, false);

        if(DataPersister.instance._data != null)
        {
            DataPersister.instance._data.sounds = _enabledSound;
        }
    }

    void OnButtonClickedConnectToTango()
    {
        // Already authenticated means nothing to do; otherwise CheckTangoStatus runs when
        // authentication reports back.
        if(Tango.instance._authenticated) return;

        Tango.instance._onAuthenticated += CheckTangoStatus;
        Tango.instance.Authenticate(true);
    }

    void UpdateConnectButton()
    {
        if (Tango.instance._authenticated)
        {
            _connectToTango.SetActive(false);
        } 
        else
        {
            _connectToTango.SetActive(true);
        }
    }

    void CheckTangoStatus()
    {
        // Removes the handler added by the connect click, so one attempt gets one status check.
        Tango.instance._onAuthenticated -= CheckTangoStatus;
        if (Tango.instance._authenticated)
        {
            FCNotification.ShowNotification("Successfully connected to Tango. Now you can play with your friends!", 5);
            // Persists data after a successful connection.
            DataPersister.instance.SaveData(false, true);
        }
        UpdateConnectButton();
    }
}
