using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// This class handles all calls to our server
/// </summary>
public class CDServer : MonoBehaviour
{
    //save stuff
    public const string SAVE_HOST = "http://api.example";
    public const bool TEST_HOST = false;
    public const string VERSION_HOST = "http://cdn.example";
    public const string VERSION_URL = VERSION_HOST + "/version-android.txt";
    public const string IAP_VERIFICATION_URL = SAVE_HOST + "/rv/a";
    public const string CHALLENGE_URL = SAVE_HOST + "/challenge";
    public const string LOG_DUMP_URL = SAVE_HOST + "/logs/postLog";
    public const string USER_TRACKING_DATA_URL = SAVE_HOST + "/utd";

    //user event tracking
    public bool _trackingEnabled = true;
    private GenericQueueHandler<TrackingEvent> _trackingEventQueue;

    public static CDServer instance;

    //variables
    public string _newVersionText = null;
    public bool _checkingVersion = false;           //flag that we check until success
    public bool _connected = false;
    public bool _needsUpgradeRequired = false;
    public bool _needsUpgradeOptional = false;

    //challenges
    public Challenge[] _challenges;
    public System.DateTime _nextChallengeListRefresh = System.DateTime.MinValue;

    //profile pics stuff
    private Dictionary<string, tk2dSpriteFromTexture> profilePics;
    private Dictionary<string, Vector3> scaleMods;
    private Dictionary<string, UsesData> profilePicUses;
    private GameObject profilePics_go;
    private int _loadingProfilePic;

    //handling of data upload
    System.DateTime _nextLogDumpTime = System.DateTime.MinValue;

    void Awake()
    {
        //save instance
        instance = this;

        //call our delayed awake cor
        StartCoroutine(DelayedAwake());

        //make the queue handler and assign our processing function
        _trackingEventQueue = new GenericQueueHandler<TrackingEvent>("trackingEvent", ProcessUserEvent);
    }

    IEnumerator DelayedAwake()
    {
        yield return new WaitForSeconds(.5f);
    }
    
    /// <summary>
    /// Sends any data that is waiting to upload to disk to persist
    /// </summary>
    public void SaveDataToDisk()
    {
        //when the persister is deloaded it makes the call to save all the queues to disk in case they werent empty
        //save our event queue
        if (_trackingEventQueue != null)
            _trackingEventQueue.SaveToDisk();
    }

    /// <summary>
    /// This will check the server version url until it responds
    /// It then calls the callback with true or false
    /// </summary>
    public void GetLatestVersion(System.Action<bool> cb = null)
    {
        StartCoroutine(CheckingVersion(new VersionCallback(cb)));
    }

    IEnumerator CheckingVersion(VersionCallback cb)
    {
        //flag that we are checking the version
        _checkingVersion = true;
        // Starts a new request every 5 seconds until one completes. A slow network can leave
        // several requests in flight, all sharing one VersionCallback.
        while (_checkingVersion && cb._cb != null)
        {
            //start the version check cor
            StartCoroutine(GetLatestVersionCor(cb));

            //wait the interval
            yield return new WaitForSeconds(5);
        }
    }

    //start a new version cor
    IEnumerator GetLatestVersionCor(VersionCallback cb)
    {
        ConsoleLog.instance.AddMessage("########################## GetLatestVersionCor: " + CDServer.VERSION_URL);
        WWW request = new WWW(CDServer.VERSION_URL);
        yield return request;
        // Cleared as soon as any response arrives, success or not, so the CheckingVersion loop
        // stops after the first request that completes.
        _checkingVersion = false;
        bool success = false;
        int versionRequired = 0;
        int versionOptional = 0;
        string myError = string.Empty;
        if (request.error != null)
        {
            myError = request.error;
        }
        else if (string.IsNullOrEmpty(request.text))
        {
            myError = "request.text is empty";
        }
        else if (request.text.Length >= 8)
        {
            myError = "request.text is more than 8 characters: " + request.text;
        }
        else
        {
            // Stores the raw text before parsing, so it holds the server text even when parsing
            // then fails.
            _newVersionText = request.text;
            // Empty pieces are dropped, so "12,,13" still yields two entries, while "12," yields
            // one and fails.
            string[] versions = request.text.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (versions.Length != 2)
            {
                myError = "parsed version file has less than 2 entries: " + request.text;
            }
            else
            {
                if (!int.TryParse(versions[0], out versionRequired))
                {
                    myError = "Could not parse required version. '" + versions[0] + "'";
                    // The fallbacks never reach the upgrade flags, because success stays false on
                    // this path.
                    versionRequired = DataPersister.instance._VersionNumberRequired;
                }
                else
                {
                    if (!int.TryParse(versions[1], out versionOptional))
                    {
                        myError = "Could not parse optional version. '" + versions[1] + "'";
                        versionOptional = DataPersister.instance._VersionNumberOptional;
                    }
                    else
                    {
                        ConsoleLog.instance.AddMessage("user needs version:" + versionRequired);
                        success = true;
                    }
                }
            }
        }
        if (success)
        {
            ConsoleLog.instance.AddMessage("GetLatestVersionCor: versionRequired(" + versionRequired + ") versionOptional(" + versionOptional + ")  request.text:" + request.text);
            _connected = true;
            // With installed required 10 and server required 11, an upgrade is required. Equal or
            // lower values clear the flag.
            if (DataPersister.instance._VersionNumberRequired < versionRequired)
                _needsUpgradeRequired = true;
            else
                _needsUpgradeRequired = false;

            if (DataPersister.instance._VersionNumberOptional < versionOptional)
                _needsUpgradeOptional = true;
            else
                _needsUpgradeOptional = false;
        }
        else
        {
            ConsoleLog.instance.AddMessage("GetLatestVersionCor: " + CDServer.VERSION_URL + " => " + myError);
            _connected = false;

            //let the user know we could not connect
            string title = "Internet Connection Required";
            string desc = "Playing with friends requires an active internet connection. Please connect and try again.";
            // This alert shows on every failed attempt, not only the first one.
            EtceteraAndroid.showAlert(title, desc, "OK");
        }

        //run our callback
        if (cb._cb != null)
        {
            cb._cb(success);
            // Nulling the shared callback means later overlapping responses never call it a second
            // time. It also ends the CheckingVersion loop.
            cb._cb = null;
        }
    }

    /// <summary>
    /// This will save the challenge to the server.
    /// If we pass in a null challenge the save will create a new one for use
    /// </summary>
    public void ChallengeSave(Challenge ch)
    {
        StartCoroutine(ChallengeSaveCor(ch));
    }

    IEnumerator ChallengeSaveCor(Challenge ch)
    {
        //post the lil bit of data
        PostData pd = new PostData();
        pd.json = JsonWriter.Serialize(ch);
        ConsoleLog.instance.AddMessage("ChallengeSaveCor: " + pd.json);
        WWW post = new WWW(CHALLENGE_URL + "/update", pd.HashMessageAndGetForm());
        yield return post;

        /*
         * If our challenge was just successfully saved then we will get
         * the newest version of it back from the server + some other
         * games id and game state will get updated.
         */ 
        bool success = false;
        string errorMsg = string.Empty;
        bool reportError = false;
        if (post.error == null)
        {
            // Empty text with no error leaves success false and errorMsg empty, so it is retried
            // silently.
            if (!string.IsNullOrEmpty(post.text))
            {
                // "1" is the server's failure code. It is retried but not reported.
                if (post.text == "1")
                {
                    errorMsg = "ChallengeSaveCor: got bad response code: " + post.text;
                }
                else
                {
                    Challenge tempChallenge = Challenge.CreateChallengeFromJson(post.text);
                    if (tempChallenge == null)
                    {
                        errorMsg = "ChallengeSaveCor: could not parse challenge json: " + post.text;
                        reportError = true;
                    }
                    else if (!tempChallenge.ValidateMessage())
                    {
                        errorMsg = "ChallengeSaveCor: could not validate message. " + post.text;
                        reportError = true;
                    }
                    else
                    {
                        success = true;
                        ConsoleLog.instance.AddMessage("ChallengeSaveCor: successfully saved challenge and got returned challenge from the server.", true);

                        //a null challenge asked for a new one: keep the one the server made
                        if (ch == null)
                            ch = tempChallenge;
                        // Server fields are copied onto the caller's object, so anyone holding
                        // this reference sees the new id and state.
                        ch.gameId = tempChallenge.gameId;
                        ch.state = tempChallenge.state;
                        ch.updatedDate = tempChallenge.updatedDate;
                    }
                }
            }
        }
        else
        {
            errorMsg = post.error + ", " + CHALLENGE_URL + "/update : " + pd.ToString();
        }

        //retry on failure
        if (!success)
        {
            ConsoleLog.instance.AddMessage("ChallengeSaveCor error from " + CHALLENGE_URL + "/update : " + errorMsg, true);
            // A random 10 to 20 second delay spreads retries out. Retries have no attempt limit
            // and reserialize ch each time.
            yield return new WaitForSeconds(Random.Range(10f, 20f));
            StartCoroutine(ChallengeSaveCor(ch));

            // Runs after the wait. The log dump itself is throttled by UploadLogDump to once per
            // 10 minutes.
            if (reportError)
            {
                string msg = ConsoleLog.instance.GetLogDump();
                instance.UploadLogDump(msg);
                instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.debug) { sub1 = TrackingEventSub1.error, sub6 = errorMsg, val = 1 });
            }
        }
    }

    public void ForceChallengeListUpdate()
    {
        // MinValue puts the refresh time in the past, so the cached list is bypassed.
        _nextChallengeListRefresh = System.DateTime.MinValue;
        ChallengeGetList();
    }

    public event System.Action _onChallengeListUpdated;

    public void PingChallengeListUpdatedCallback()
    {
        if (_onChallengeListUpdated != null)
            _onChallengeListUpdated();
    }

    public void ChallengeGetList()
    {
        ConsoleLog.instance.AddMessage("ChallengeGetList has been called");
        // A successful fetch is reused for one minute. Listeners are still notified, so callers
        // get the event either way. A null list always fetches.
        if (_nextChallengeListRefresh >= System.DateTime.UtcNow && _challenges != null)
        {
            ConsoleLog.instance.AddMessage("NOT UPDATING CHALLENGE LIST");
            //dont recheck the challenge list check if its the first time getting it.
            if (_onChallengeListUpdated != null)
                _onChallengeListUpdated();
        }
        else
        {
            ConsoleLog.instance.AddMessage("UPDATING CHALLENGE LIST");
            StartCoroutine(ChallengeGetListCor());
        }
    }

    /// <summary>
    /// This coroutine will get a list of challenges involving us and a tango competitor.
    /// </summary>
    IEnumerator ChallengeGetListCor()
    {
        // Ends without retrying or firing the update event. A later ChallengeGetList call is
        // needed once Tango is ready.
        if (!Tango.instance._authenticated || Tango.instance._me == null)
        {
            ConsoleLog.instance.AddMessage("trying to get our challenge list but we arent authenticated with tango or we dont have our tango profile data yet", true);
            yield break;
        }

        if (string.IsNullOrEmpty(Tango.instance._me.id))
        {
            ConsoleLog.instance.AddMessage("trying to get our challenge list but our tango id is null or empty", true);
            yield break;
        }

        PostData pd = new PostData();
        ConsoleLog.instance.AddMessage("ChallengeGetListCor");
        WWW post = new WWW(CHALLENGE_URL + "/list", pd.HashMessageAndGetForm());
        yield return post;
        bool success = false;
        string errorMsg = string.Empty;
        if (post.error == null)
        {
            if (!string.IsNullOrEmpty(post.text))
            {
                // Anything under 30 characters cannot hold the 30-character hash prefix that comes
                // before the json.
                if (post.text == "1" || post.text.Length < 30)
                {
                    errorMsg = "ChallengeGetListCor: got bad response code: " + post.text;
                }
                else
                {
                    ConsoleLog.instance.AddMessage("===== here is the challenge list:\n" + post.text);

                    /*
                     * We will have a value validating the value up front then the json string
                     */
                    string hash = post.text.Substring(0, 30);
                    string json = post.text.Substring(30);

                    // The hash covers this device's id plus the json, so a list hashed for another
                    // device fails the check.
                    string newHash = ValidatingMessage.GetHash(HelperMethods.DeviceId + json);
                    // Pads with zeros and cuts to 30 characters so both sides compare at a fixed
                    // length. A 28-character hash gets two '0's appended.
                    newHash = (newHash + "000000000000000000000000000000").Substring(0, 30);

                    if (!HelperMethods.ValidateMessage(newHash, hash, "ChallengeGetList"))
                        errorMsg = "ChallengeGetListCor: return challenge hash did not match or device id is wrong.";
                    else
                    {
                        // Assigned before the null check. A failed parse leaves _challenges null,
                        // which makes the next ChallengeGetList fetch again.
                        _challenges = Challenge.CreateChallengeListFromJson(json);

                        if (_challenges == null)
                            errorMsg = "ChallengeGetListCor: could not parse challenge json: " + json;
                        else
                        {
                            //success
                            ConsoleLog.instance.AddMessage("ChallengeGetListCor: successfully got challenge list");
                            ConsoleLog.instance.AddMessage(post.text);
                            success = true;

                            //dont update again for a minute
                            _nextChallengeListRefresh = System.DateTime.UtcNow.AddMinutes(1);

                            //publish an updated event about the challege list
                            if (_onChallengeListUpdated != null)
                                _onChallengeListUpdated();
                        }
                    }
                }
            }
        }
        else
        {
            errorMsg = post.error + ", " + CHALLENGE_URL + "/list : " + pd.ToString();
        }

        //retry on failure
        if (!success)
        {
            ConsoleLog.instance.AddMessage("ChallengeGetListCor error from " + CHALLENGE_URL + "/list : " + errorMsg, true);
            yield return new WaitForSeconds(Random.Range(10f, 20f));
            // Retries with no attempt limit, 10 to 20 seconds apart, until a validated list
            // arrives.
            StartCoroutine(ChallengeGetListCor());
        }
    }

    /// <summary>
    /// This method will upload our tracking data. setting position
    /// via table or 3d person. or anything of that sort
    /// </summary>
    public void UploadUserTrackingData()
    {
        if (!_trackingEnabled)
            return;

        StartCoroutine(UploadUserTrackingDataCor());
    }

    IEnumerator UploadUserTrackingDataCor()
    {
        //wait for guid to be populated
        while (string.IsNullOrEmpty(DataPersister.instance._data.guid))
            yield return new WaitForSeconds(1);

        UserTrackingData uData = new UserTrackingData();
        // Without a Tango profile, first_name and snid keep their defaults.
        if (Tango.instance != null && Tango.instance._me != null)
        {
            uData.first_name = Tango.instance._me.name;
            uData.snid = Tango.instance._me.id;
        }
        uData.guid = DataPersister.instance._data.guid;
        uData.osVersion = SystemInfo.operatingSystem;
        uData.os = HelperMethods.OperatingSystem;
        uData.screenRes = Screen.width.ToString() + "x" + Screen.height.ToString();
        uData.device = HelperMethods.DeviceId;

        //make message
        PostData pd = new PostData();
        string json = JsonWriter.Serialize(uData);
        pd.json = json;

        WWW post = new WWW(USER_TRACKING_DATA_URL + "/user", pd.HashMessageAndGetForm());
        yield return post;

        bool success = false;
        string error = string.Empty;
        if (post.error == null)
        {
            // Only the exact text "0" counts as success. Any other body is retried 60 to 120
            // seconds later with no attempt limit.
            if (post.text == "0")
            {
                success = true;
                ConsoleLog.instance.AddMessage("uData uploaded successfully");
                DataPersister.instance._log.uploadedUserData = true;
            }
            else
            {
                error = "non-zero response: " + post.text;
            }
        }
        else
        {
            error = "error in request: " + post.error;
        }

        //retry
        if (!success)
        {
            ConsoleLog.instance.AddMessage("uData upload failed. (" + error + "). retrying soon.");
            ConsoleLog.instance.AddMessage(pd.ToString());
            ConsoleLog.instance.AddMessage(USER_TRACKING_DATA_URL + "/user");
            yield return new WaitForSeconds(Random.Range(60f, 120f));
            StartCoroutine(UploadUserTrackingDataCor());
        }
    }

    public void UploadUserError(string error_category, string error, float optionalValue = 0)
    {
        TrackingEvent e = new TrackingEvent(TrackingEventCategory.debug)
        { 
            sub1 = TrackingEventSub1.error,
            sub6 = error_category,
            txt_val = (error),
            cnt = 1,
            val = optionalValue
        };
        UploadUserEvent(e);
    }

    /// <summary>
    /// This method will upload a user event right now.
    /// </summary>
    public void UploadUserEvent(TrackingEvent uEvent)
    {
        // this == null uses Unity's overloaded equality, which is true once the component is
        // destroyed. Events sent through a stale instance are dropped.
        if (!_trackingEnabled || this == null || this.gameObject == null)
            return;

        //add it to the queue handler
        if (_trackingEventQueue != null)
            _trackingEventQueue.Add(uEvent);
    }

    void ProcessUserEvent(TrackingEvent uEvent)
    {
        //make sure the persisted data is loaded.
        if (!DataPersister.instance._loadedData)
        {
            ConsoleLog.instance.AddMessage("not sending user event because our persisted data is not loaded yet.");
            // Every path reports each queued item exactly once, through QItemProcessed, either
            // here or when the upload finishes.
            _trackingEventQueue.QItemProcessed(false, uEvent);
            return;
        }

        //start our process cor
        StartCoroutine(UploadUserEventCor(uEvent));
    }

    IEnumerator UploadUserEventCor(TrackingEvent uEvent)
    {
        //wait for guid to be populated
        while (string.IsNullOrEmpty(DataPersister.instance._data.guid))
            yield return 1;

        //set the user info
        uEvent.playerGuid = DataPersister.instance._data.guid;
        uEvent.playerSnId = DataPersister.instance._TangoUserId;

        //calculate about how long ago he event happened based on the client time and the date of the event.
        //this is due to iOS being free to write on disk after the app dies even when we are told it should).
        System.TimeSpan span = System.DateTime.UtcNow - uEvent.createdDate;
        uEvent.secondsAgo = Mathf.RoundToInt((float)span.TotalSeconds);

        //create our post data
        PostData pd = new PostData();
        string json = JsonWriter.Serialize(uEvent);
        pd.json = json;

        //post event
        WWW post = new WWW(USER_TRACKING_DATA_URL + "/event2", pd.HashMessageAndGetForm());
        yield return post;
        // Only a transport error counts as failure. The response text is not inspected.
        if (post.error == null)
        {
            ConsoleLog.instance.AddMessage("uEvent uploaded successfully: " + uEvent.ToString());
            _trackingEventQueue.QItemProcessed(true, uEvent);
        }
        else
        {
            ConsoleLog.instance.AddMessage("uEvent upload failed. " + post.error, true);
            ConsoleLog.instance.AddMessage(pd.ToString(), true);
            ConsoleLog.instance.AddMessage(USER_TRACKING_DATA_URL + "/event2", true);
            //mark fail
            _trackingEventQueue.QItemProcessed(false, uEvent);
        }
    }

    //this will upload the console log stuff into it
    public void UploadLogDump(string msg, bool isError = true)
    {
        //avoid spamming this if there are a lot of exceptions or events happening
        if (System.DateTime.UtcNow >= _nextLogDumpTime)
        {
            // The window is set before the upload starts, so calls within 10 minutes are dropped
            // even if this upload fails. A failed upload retries itself every 60 s.
            _nextLogDumpTime = System.DateTime.UtcNow.AddMinutes(10);
            StartCoroutine(UploadLogDumpCor(msg, isError));
        }
    }

    IEnumerator UploadLogDumpCor(string msg, bool isError)
    {
        //package log
        PostData pd = new PostData();
        if (DataPersister.instance._data == null || string.IsNullOrEmpty(DataPersister.instance._data.guid))
            pd.guid = "no-guid-yet-" + SystemInfo.deviceUniqueIdentifier;
        pd.log = msg;
        // The dump is also queued into the console log, so a later dump can contain it again,
        // subject to the 200-message cap and the 50000-byte trim.
        ConsoleLog.instance.AddMessage(pd.log, true);
        pd.gameVersion = DataPersister.STRING_VERSION;
        pd.isError = (isError) ? "1" : "0";

        //upload
        WWW post = new WWW(LOG_DUMP_URL, pd.HashMessageAndGetForm());
        yield return post;
        if (post.error == null)
        {
            ConsoleLog.instance.AddMessage("log upload successful: " + post.text, true);
        }
        else
        {
            ConsoleLog.instance.AddMessage("log upload failed: " + post.error, true);
            yield return new WaitForSeconds(60);
            StartCoroutine(UploadLogDumpCor(msg, isError));
        }
    }

    #region Profile Pic Code
    public void UnloadAllProfilePics()
    {
        if (profilePics == null)
            return;

        foreach (KeyValuePair<string, tk2dSpriteFromTexture> entry in profilePics)
        {
            if (entry.Value != null)
                entry.Value.Clear();
        }
        profilePics.Clear();
        scaleMods.Clear();
        profilePicUses.Clear();
    }

    public delegate void CallBack();

    /// <summary>
    /// This will load the profile pic at the specified url
    /// It will also optionally supply a callback 
    /// </summary>
    /// <param name="callBack">the method called when the pic is loaded</param>
    public void LoadProfilePic(string url, tk2dSpriteFromTexture sprite, CallBack callBack = null, float width = 64, float height = 64)
    {
        if (profilePics == null)
        {
            profilePics_go = new GameObject("ProfilePics");
            profilePics = new Dictionary<string, tk2dSpriteFromTexture>();
            scaleMods = new Dictionary<string, Vector3>();
            profilePicUses = new Dictionary<string, UsesData>();
        }

        // Empty urls map to the default picture. UnloadProfilePic uses the same mapping, so load
        // and unload calls pair up.
        if (string.IsNullOrEmpty(url))
            url = VERSION_HOST + "/FD_192x192.png";

        if (profilePics.ContainsKey(url))
            //use texture
            StartCoroutine(UseLoadedProfilePicCor(url, sprite, callBack, width, height));
        else
        {
            UsesData usesData;
            usesData = new UsesData();
            // The null entry marks the url as loading, so later calls wait in
            // UseLoadedProfilePicCor instead of downloading it again.
            profilePics.Add(url, null);
            profilePicUses.Add(url, usesData);
            GameObject sprite_go = new GameObject(url);
            sprite_go.transform.parent = profilePics_go.transform;
            tk2dSpriteFromTexture spriteFromTexture = sprite_go.AddComponent<tk2dSpriteFromTexture>();
            usesData._spriteFromTexture = spriteFromTexture;

            //load texture
            StartCoroutine(LoadProfilePicCor(url, spriteFromTexture, null, width, height));
            StartCoroutine(UseLoadedProfilePicCor(url, sprite, callBack, width, height));
        }
    }

    /// <summary>
    /// Allows you to cancel all loading of profile pics.
    /// Good for if you are moving between scenes and dont want to
    /// load all of your charactors' pics at once.
    /// </summary>
    public void StopLoadingPics()
    {
        //stop coroutine
        StopCoroutine("LoadProfilePicCor");
        StopCoroutine("UseLoadedProfilePicCor");
    }

    /// <summary>
    /// This will unload a character's profile pic.
    /// It will only remove a particular picture if its user count
    /// hits zero.
    /// 
    /// This only decreases the count if its a valid url
    /// </summary>
    public void UnloadProfilePic(string url)
    {
        if (string.IsNullOrEmpty(url))
            url = VERSION_HOST + "/FD_192x192.png";

        if (url != null)
        {
            // The url must still be in profilePicUses from LoadProfilePic. Otherwise the
            // Dictionary indexer throws KeyNotFoundException.
            UsesData usesData = profilePicUses[url];
            // UsesData is a struct, so this edits a copy that must be written back to the
            // dictionary.
            usesData.useCount--;

            //remove it from the scene
            if (usesData.useCount == 0)
            {
                Destroy(profilePicUses[url]._spriteFromTexture);
                profilePicUses.Remove(url);

                Destroy(profilePics[url].gameObject);
                profilePics.Remove(url);

                scaleMods.Remove(url);
            }
            else
                profilePicUses[url] = usesData;
        }
    }

    /// <summary>
    /// This will load a single profile picture and cache it.
    /// </summary>
    /// <param name="url">the url at which the pic is located</param>
    /// <param name="callBack">the callback that is called if the texture loads</param>
    IEnumerator LoadProfilePicCor(string url, tk2dSpriteFromTexture spriteFromTexture, CallBack callBack, float width, float height)
    {
        //limit how many pics load at once
        while (_loadingProfilePic >= 4)
            yield return 1;

        //load this picture
        _loadingProfilePic++;
        WWW dl = new WWW(url);
        yield return dl;
        _loadingProfilePic--;

        // On error the slot stays null, so waiting users give up after 120 one-second checks.
        if (!string.IsNullOrEmpty(dl.error))
            yield break;

        if (dl == null || dl.texture == null || spriteFromTexture == null || spriteFromTexture.gameObject == null || !spriteFromTexture.gameObject.activeInHierarchy)
            yield break;

        //apply texture to sprite
        tk2dSpriteCollectionSize sc = new tk2dSpriteCollectionSize();
        sc.type = tk2dSpriteCollectionSize.Type.PixelsPerMeter;
        // At 1 pixel per meter the sprite is as many units wide as the texture is in pixels. A 128
        // px texture with width 64 gets scale 0.5.
        sc.pixelsPerMeter = 1;
        spriteFromTexture.Create(sc, dl.texture, tk2dBaseSprite.Anchor.MiddleCenter);

        tk2dSprite realSprite = spriteFromTexture.GetComponent<tk2dSprite>();
        realSprite.scale = new Vector3(1.0f / dl.texture.width * width, 1.0f / dl.texture.height * height, 1);

        //cache the texture
        spriteFromTexture.gameObject.GetComponent<MeshRenderer>().enabled = false;

        //callback
        if (callBack != null)
            callBack();

        // scaleMods holds 1/size. It is written before profilePics[url] becomes non-null, so
        // waiters always find it.
        scaleMods.Add(url, new Vector3(1.0f / dl.texture.width, 1.0f / dl.texture.height, 1));
        profilePics[url] = spriteFromTexture;
    }

    /// <summary>
    /// This calls after a new texture has been loaded
    /// It will apply the pic to a specific tk2dSprite
    /// </summary>
    IEnumerator UseLoadedProfilePicCor(string url, tk2dSpriteFromTexture spriteFromTexture, CallBack callBack, float width, float height)
    {
        int countOut = 0;
        // Polls once a second for up to 120 seconds while the download fills the slot.
        while (profilePics[url] == null)
        {
            countOut++;
            if (countOut >= 120)
                yield break;

            yield return new WaitForSeconds(1f);
        }

        tk2dSprite realSprite = spriteFromTexture.GetComponent<tk2dSprite>();
        ConsoleLog.instance.AddMessage(realSprite + " " + spriteFromTexture);
        tk2dSprite cachedSprite = profilePics[url].GetComponent<tk2dSprite>();
        realSprite.scale = Vector3.Scale(scaleMods[url], new Vector3(width, height, 1));

        // The target shares the cached sprite's collection rather than copying the texture.
        realSprite.SetSprite(cachedSprite.Collection, cachedSprite.spriteId);

        UsesData usesData = profilePicUses[url];
        // Counts one use per sprite that actually received the picture.
        usesData.useCount++;
        profilePicUses[url] = usesData;

        if (callBack != null)
            callBack();
    }
    #endregion

    private class VersionCallback
    {
        public System.Action<bool> _cb;

        public VersionCallback(System.Action<bool> cb)
        {
            _cb = cb;
        }
    }

    private struct UsesData
    {
        public tk2dSpriteFromTexture _spriteFromTexture;
        public int useCount;
    }

    public void VerifyReceipt(GooglePurchase purchase, System.Action<GooglePurchase> cb, System.Action<string> failCb, List<TrackingEvent> eventsToUploadOnReceiptVerification)
    {
        StartCoroutine(VerifyReceiptCor(purchase, cb, failCb, eventsToUploadOnReceiptVerification, 1));
    }

    IEnumerator VerifyReceiptCor(GooglePurchase purchase, System.Action<GooglePurchase> cb, System.Action<string> failCb, List<TrackingEvent> eventsToUploadOnReceiptVerification, int attemptNumber)
    {
        //wait for guid to be populated
        while (string.IsNullOrEmpty(DataPersister.instance._data.guid))
            yield return new WaitForSeconds(1);

        //validate the purchase
        PostData pd = new PostData();
        // The purchase fields travel in these PostData slots: token, order id, product id and
        // payload.
        pd.snId = (purchase.purchaseToken);
        pd.giftGuid = purchase.orderId;
        pd.forcePromo = purchase.productId;
        pd.log = purchase.developerPayload;//receipt id

        ConsoleLog.instance.AddMessage("IAP: verifying receipt: " + purchase.productId + ", " + purchase.orderId);

        WWW post = new WWW(IAP_VERIFICATION_URL, pd.HashMessageAndGetForm());
        yield return post;

        bool success = false;
        string error = string.Empty;
        bool retry = false;
        // Only transport errors retry. attemptNumber starts at 1, so at most 5 requests are made,
        // 3 to 6 seconds apart.
        if (string.IsNullOrEmpty(post.error))
        {
            if (!string.IsNullOrEmpty(post.text))
            {
                ReceiptVerificationResponse response = HelperMethods.ParseJson<ReceiptVerificationResponse>(post.text);
                if (response != null)
                {
                    if (!response.valid)
                        error = "iap receipt was not valid.";
                    else if (!response.ValidateMessage())
                        error = "iap receipt validate message failed.";
                    else if (response.deviceId == HelperMethods.DeviceId
                        && response.guid == DataPersister.instance._data.guid
                        && response.receiptId == purchase.developerPayload)
                    {
                        success = true;
                        ConsoleLog.instance.AddMessage("IAP: receipt validation success: " + purchase.productId + ", " + purchase.orderId + ", " + attemptNumber);
                        // Cleared on success and set on every failed attempt, including ones that
                        // are retried.
                        DataPersister.instance._data.shady = false;
                        if (cb != null)
                            cb(purchase);

                        // Sandbox purchases skip uploading the store events.
                        if (!response.sandbox)
                        {
                            //upload the appstore/googleplay events for this.
                            if (eventsToUploadOnReceiptVerification != null)
                            {
                                //tag on the transaction id
                                for (int i = 0; i < eventsToUploadOnReceiptVerification.Count; i++)
                                {
                                    // Each event is tagged with the order id before upload.
                                    eventsToUploadOnReceiptVerification[i].txt_val = pd.giftGuid;
                                    TrackingEngine.UploadEvent(eventsToUploadOnReceiptVerification[i]);
                                }
                            }
                        }
                    }
                    else
                    {
                        error = "iap receipt is not valid or the data doesnt match up with our device id, guid, or receipt";
                    }
                }
                else
                {
                    error = "iap receipt json could not be parsed: " + post.text;
                }
            }
            else
            {
                error = "post.text is null or empty";
            }
        }
        else
        {
            error = "error in request: " + post.error;
            retry = true;
        }

        //abort
        if (!success)
        {
            DataPersister.instance._data.shady = true;
            ConsoleLog.instance.AddMessage("IAP: receipt verification failed. attemptNumber(" + attemptNumber + ") error(" + error + ")");
            ConsoleLog.instance.AddMessage(purchase.ToString());
            ConsoleLog.instance.AddMessage(IAP_VERIFICATION_URL);
            if (retry &&  attemptNumber < 5)
            {
                yield return new WaitForSeconds(Random.Range(3f, 6f));
                StartCoroutine(VerifyReceiptCor(purchase, cb, failCb, eventsToUploadOnReceiptVerification, attemptNumber + 1));
            }
            else
            {
                if (failCb != null)
                    failCb("IAP receipt verification failure: " + error);
            }
        }
    }
}

public static class SocialNetworkFacebook
{
    public static void SetPortraitEnabled() { }
    public static void SetPortraitDisabled() { }
}
