/*
 * Wraps a Tango SDK session as a scene singleton. It initializes the session, signs the player in,
 * caches their own profile in _me and a platform-filtered list in _friends, and sends challenge,
 * gift, help, play and taunt messages. Each SDK call names its reply method by string. That method
 * later parses a Response and either updates the shared state and raises an event, or passes the
 * error to HandleTangoError for an alert. Sends require both _authenticated and a loaded _me.
 * Launch options are checked on start and on resume, so a free-gift launch pays coins at most once
 * a day.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using TangoSDK;
using SimpleJSON;

public class Tango : MonoBehaviour {
	
	/// <summary>
	/// The signed-in player's profile. It is null until GetMyProfileCallback parses one and again
	/// after Disconnect, and every send method refuses to run while it is null.
	/// </summary>
	public TangoFriend _me;
	public bool _authenticated;
	/// <summary>
	/// Friends whose supported platforms include ANDROID or IOS. The list is rebuilt from scratch
	/// on each successful friends reply and left as it was when a reply fails.
	/// </summary>
	public List<TangoFriend> _friends = new List<TangoFriend>();

	/// <summary>
	/// Raised after a fresh friends reply, or straight from GetFriends with the cached list while
	/// inside the throttle window.
	/// </summary>
	public event Action _onFriendsLoaded;
	public event Action _onAuthenticated;
	/// <summary>
	/// Raised each time a profile is parsed or GetMyProfile finds one cached. Awake attaches a
	/// permanent handler and the login path adds a one-shot one.
	/// </summary>
	public event Action _onMyProfileLoaded;
	
	/// <summary>
	/// Earliest UTC time another friends request may go out. MinValue lets the first call through,
	/// and GetFriendsCallback pushes it ten minutes ahead.
	/// </summary>
	private DateTime _nextGetFriendsTime = DateTime.MinValue;

	private string _launchOptions;
	public static Tango instance;
	/// <summary>
	/// True while a friends request awaits its reply, so repeat calls return without sending
	/// another.
	/// </summary>
	private bool _gettingFriends;
	/// <summary>
	/// Allows only one challenge message in flight; the caller's callback is held in the next field
	/// until the SDK replies.
	/// </summary>
	private bool _sendingChallengeMessage;
	private Action<bool> _sendChallengeMessageCallback;
	
	// Methods
	
	private void Awake () {
		instance = this;

		// This handler stays attached for the object's life, so every profile load copies the
		// account id into the persisted data.
		_onMyProfileLoaded += () => {
			DataPersister.instance._TangoUserId = _me.id;
		};
	}
	
	private void Start(){
		// Passes this GameObject's name along with the app identifiers. The result is only logged,
		// and Start carries on whether or not init succeeded.
		bool initialized = TangoSDK.SessionFactory.getSession().init("CoinFarmDozer", "coinfarmdozer", gameObject.name );
		ConsoleLog.instance.AddMessage( initialized.ToString(), false );
		
		// Picks up a session from before, so a returning player counts as signed in without
		// calling Authenticate.
		_authenticated = TangoSDK.SessionFactory.getSession().isAuthenticated();
		ConsoleLog.instance.AddMessage( _authenticated ? "Authenticated" : "Need To Authenticate", false );

		GetLaunchOptionsScript();
	}

	void OnApplicationQuit (){
		TangoSDK.SessionFactory.getSession().uninit();
	}
	
	void OnApplicationPause( bool pauseStatus ){
		// A pauseStatus of false means the app is resuming, so a launch that brings the app back
		// can still deliver its free gift.
		if( !pauseStatus ){
			GetLaunchOptionsScript ();
		}
	}
	
	private void GetLaunchOptionsScript()
	{
		_launchOptions = TangoSDK.SessionFactory.getSession().LaunchOptions;
		// A substring match on freeGift is enough; any other launch options are ignored.
		if ((!String.IsNullOrEmpty(_launchOptions)) && (_launchOptions.Contains("freeGift"))) {
			StartCoroutine( ReceiveGiftCor(string.Empty) );
		}
	}

	/// <summary>
	/// Waits one second, then grants five coins unless a gift arrived within the last day. Days
	/// counts whole days, so 23 hours gives 0 and returns, while 25 hours gives 1 and pays out.
	/// </summary>
	IEnumerator ReceiveGiftCor(string friendID){
		
		yield return new WaitForSeconds(1f);
		
		TimeSpan timeSpan = DateTime.UtcNow - BonusItemsScreen._lastGiftReceived;
		if (timeSpan.Days < 1){
			yield break;
		}
		
		MainUi.instance._gameModeNormal._coinBank.balanceCoinCountIfNoOverdraft(5);
		FCNotification.ShowNotification("You just received free coins from a friend!", 5f, 0.1f);
		
		// Stamped only after paying out, so an early return leaves the previous time in place.
		BonusItemsScreen._lastGiftReceived = DateTime.UtcNow;
	}

	/// <summary>
	/// Logs both values. A missing or outdated Tango app gets a two-button alert with an install or
	/// upgrade action; any other code gets a single Close alert.
	/// </summary>
	private void HandleTangoError(ErrorCode errorCode, string errorText) {
		ConsoleLog.instance.AddMessage(errorCode.ToString(), true);
		ConsoleLog.instance.AddMessage(errorText, true);

		string header = null;
		string exitButtonText = null;

		if (errorCode == ErrorCode.PACKAGE_NOT_INSTALLED) {
			header = "Tango App Not Installed";
			exitButtonText = "Install Tango";
		} else if (errorCode == ErrorCode.PACKAGE_NEEDS_UPGRADING) {
			header = "Tango App Upgrade";
			exitButtonText = "Upgrade Tango";
		} else {
			header = "Tango Error";
		}

		// Each branch subscribes its handlers before showing the alert. ClearCallbacks removes
		// them on every outcome, so they do not pile up across later errors.
		if (exitButtonText != null) {
			EtceteraAndroidManager.alertButtonClickedEvent += InstallTango;
			EtceteraAndroidManager.alertCancelledEvent += ClearCallbacks;
			EtceteraAndroid.showAlert(header, errorText, exitButtonText, "Cancel");
		} else if (header != null) {
			EtceteraAndroidManager.alertButtonClickedEvent += HideError;
			EtceteraAndroidManager.alertCancelledEvent += ClearCallbacks;
			EtceteraAndroid.showAlert(header, errorText, "Close");
		}
	}

	/// <summary>
	/// Routes a clicked label to its handler. Any label other than Cancel or Close goes to
	/// InstallTango, which ignores labels it does not know.
	/// </summary>
	private void AlertButtonClicked( string button) {
		if (button == "Cancel") {
			ClearCallbacks ();
		} else if (button == "Close") {
			HideError(button);
		} else {
			InstallTango (button);
		}
	}

	/// <summary>
	/// Unsubscribes first so the handlers do not outlive this alert, then starts the install only
	/// for the two button labels HandleTangoError uses.
	/// </summary>
	public void InstallTango(string button) {
		ClearCallbacks ();
		if (button == "Install Tango" || button == "Upgrade Tango") {
			TangoSDK.SessionFactory.getSession ().installTango ();
		}
	}

	private void HideError(string button) {
		ClearCallbacks ();
	}

	/// <summary>
	/// Removing a handler that was never added leaves a C# event unchanged, so this works whichever
	/// pair was attached.
	/// </summary>
	private void ClearCallbacks() {
		EtceteraAndroidManager.alertButtonClickedEvent -= InstallTango;
		EtceteraAndroidManager.alertButtonClickedEvent -= HideError;
		EtceteraAndroidManager.alertCancelledEvent -= ClearCallbacks;
	}

	public void Disconnect () {
		TangoSDK.SessionFactory.getSession().uninit();
		_authenticated = false;
		// The next sign-in, perhaps with another account, fetches its own profile and friends.
		_me = null;
		_nextGetFriendsTime = DateTime.MinValue;
		DataPersister.instance._TangoUserId = null;
	}

	/// <summary>
	/// When already signed in, this runs the same post-login steps as
	/// TangoLoggedIn_GetProfileAndFriends, without the connect event or re-reading the session.
	/// Otherwise it logs a connect attempt and asks the SDK to sign in. withErrorCallback only
	/// chooses the reply method; the no-popup one drops errors without an alert.
	/// </summary>
	public void Authenticate(bool withErrorCallback = true){
		if( _authenticated ){
			ConsoleLog.instance.AddMessage("already authenticated", false);
			if( _onAuthenticated != null )
				_onAuthenticated();
			ClaimTangoLoginReward ();
			// Attached before GetMyProfile, because that call raises the event at once when the
			// profile is already cached.
			_onMyProfileLoaded += MyTangoProfileLoaded;
			GetMyProfile ();
			GetFriends();
		}else{
			CDServer.instance.UploadUserEvent( new TrackingEvent( TrackingEventCategory.channel ){sub1=TrackingEventSub1.tango, sub2=TrackingEventSub2.connect_attempt, cnt=1} );

			if(withErrorCallback){
				TangoSDK.SessionFactory.getSession().authenticate("AuthenticateCallback");
			}else {
				TangoSDK.SessionFactory.getSession ().authenticate ("AuthenticateCallback_noPopup");
			}
		}
	}

	/// <summary>
	/// Feeds a canned four-friend reply into GetFriendsCallback after one second, bypassing the SDK
	/// and the _gettingFriends flag. Three of the entries list ANDROID or IOS and pass the platform
	/// filter.
	/// </summary>
	private IEnumerator TestGetFriends(){
		yield return new WaitForSeconds(1f);
		
		string json = "{ \"requestId\" : \"1\", \"errorCode\" : \"0\", \"errorText\" : \"\", \"result\" :  {    \"Friends\" : [       {          \"AccountId\" : \"testAccountId0001\",          \"AppInstalled\" : false,          \"FirstName\" : \"Alice\",          \"LastName\" : \"Example\",          \"ProfilePhotoSource\" : \"DEFAULT\",          \"ProfilePhotoUrl\" : \"http://cdn.example/FD_192x192.png\",          \"SupportedPlatforms\" : [ \"ANDROID\" ]       },       {          \"AccountId\" : \"testAccountId0002\",          \"AppInstalled\" : false,          \"FirstName\" : \"Bob\",          \"LastName\" : \"Sample\",          \"ProfilePhotoSource\" : \"DEFAULT\",          \"ProfilePhotoUrl\" : \"http://cdn.example/FD_192x192.png\",          \"SupportedPlatforms\" : [ \"ANDROID\", \"PC_WINDOWS\" ]       },       {          \"AccountId\" : \"testAccountId0003\",          \"AppInstalled\" : false,          \"FirstName\" : \"Carol\",          \"LastName\" : \"\",          \"ProfilePhotoSource\" : \"DEFAULT\",          \"ProfilePhotoUrl\" : \"http://cdn.example/FD_192x192.png\",          \"SupportedPlatforms\" : [ \"IOS\" ]       },       {          \"AccountId\" : \"testAccountId0004\",          \"AppInstalled\" : false,          \"FirstName\" : \"Dave\",          \"LastName\" : \"Tester\",          \"ProfilePhotoSource\" : \"DEFAULT\",          \"ProfilePhotoUrl\" : \"http://cdn.example/FD_192x192.png\",          \"SupportedPlatforms\" : [ \"WinPhone\" ]       }    ] } }";
		GetFriendsCallback(json);
	}

	/// <summary>
	/// Reply to the popup sign-in: success starts the post-login chain, and failure goes to
	/// HandleTangoError and its alert.
	/// </summary>
	void AuthenticateCallback(string message) {


		Response response = new Response(message);
		if (response.errorCode == ErrorCode.SUCCESS) {
			TangoLoggedIn_GetProfileAndFriends();
			ConsoleLog.instance.AddMessage(response.result, false);

		} else {
			HandleTangoError(response.errorCode, response.errorText);
		}
	}

	public void AuthenticateCallback_noPopup (string message) {
		
		
		Response response = new Response(message);
		if (response.errorCode == ErrorCode.SUCCESS) {
			TangoLoggedIn_GetProfileAndFriends();
			ConsoleLog.instance.AddMessage(response.result, false);
			
		} else {
		}
	}
	
	/// <summary>
	/// Shared by both sign-in replies. The connect event is logged only on a change from signed
	/// out. The reward, profile and friends steps then run in that order.
	/// </summary>
	public void TangoLoggedIn_GetProfileAndFriends () {
		
		if( !_authenticated )
			CDServer.instance.UploadUserEvent( new TrackingEvent( TrackingEventCategory.channel ){sub1=TrackingEventSub1.tango, sub2=TrackingEventSub2.connect, cnt=1} );

		// Re-read from the session, so the flag matches the session even after a success reply. If
		// it is false, GetMyProfile and GetFriends below only log.
		_authenticated = TangoSDK.SessionFactory.getSession().isAuthenticated();
		ConsoleLog.instance.AddMessage( _authenticated ? "Authenticated" : "Need To Authenticate", false );
		if( _onAuthenticated != null )
			_onAuthenticated();
	
		ClaimTangoLoginReward ();
		// Same ordering as in Authenticate: the handler is attached before a cached profile can
		// raise the event synchronously.
		_onMyProfileLoaded += MyTangoProfileLoaded;
		GetMyProfile();
		GetFriends();
	}
	
	/// <summary>
	/// One-shot handler. It detaches itself, so only the first profile load after sign-in forces a
	/// challenge list refresh.
	/// </summary>
	public void MyTangoProfileLoaded(){
		_onMyProfileLoaded -= MyTangoProfileLoaded;
		CDServer.instance.ForceChallengeListUpdate ();
	}
	
	/// <summary>
	/// Grants ten coins and ten gems once per saved game. The claimed flag is set before paying out
	/// and saved afterwards, so later sign-ins skip this block.
	/// </summary>
	public void ClaimTangoLoginReward(){
		
		if( !DataPersister.instance._data.loginRewardClaimed ) {
			DataPersister.instance._data.loginRewardClaimed = true;
			MainUi.instance._gameModeNormal._coinBank.balanceCoinCountIfNoOverdraft(10);
			CDCoinBank.gems.balanceCoinCountIfNoOverdraft(10);
			CDServer.instance.UploadUserEvent(new TrackingEvent( TrackingEventCategory.gain ){sub1=TrackingEventSub1.gems, sub2=TrackingEventSub2.tango_connect, val=10, cnt=1} );
			CDServer.instance.UploadUserEvent(new TrackingEvent( TrackingEventCategory.gain ){sub1=TrackingEventSub1.coins, sub2=TrackingEventSub2.tango_connect, val=10, cnt=1} );
			
			DataPersister.instance.SaveData(false,true);
			
		}
		
	}

	/// <summary>
	/// Has three outcomes: it logs when signed out, raises _onMyProfileLoaded at once from a cached
	/// profile, or asks the SDK, whose reply arrives in GetMyProfileCallback.
	/// </summary>
	public void GetMyProfile() {
		if (!_authenticated){
			ConsoleLog.instance.AddMessage("not authenticated", false);
		}
		else if (_me != null){
			ConsoleLog.instance.AddMessage("already have my profile", false);
			if( _onMyProfileLoaded != null )
				_onMyProfileLoaded();
		}
		else {
			TangoSDK.SessionFactory.getSession().getMyProfile("GetMyProfileCallback");
		}
	}

	/// <summary>
	/// Returns null when the photo source is DEFAULT, and the stored URL otherwise.
	/// </summary>
	private string GetPhotoUrl(JSONNode profile) {
		string photoUrl = null;
		if (profile["ProfilePhotoSource"].Value != "DEFAULT") {
			photoUrl = profile["ProfilePhotoUrl"].Value;
		}
		return photoUrl;
	}
	
	private void GetMyProfileCallback(string message) {
		Response response = new Response(message);
		if (response.errorCode == ErrorCode.SUCCESS) {
			ConsoleLog.instance.AddMessage(response.result, false);

			JSONNode node = JSON.Parse(response.result);
			JSONNode profiles = node["Profile"];
			// Only the first child under Profile is used, since the loop breaks after it. An empty
			// Profile node leaves _me null and leads to the parse error log below.
			foreach (JSONNode entry in profiles.Childs) {

				_me = new TangoFriend(entry["FirstName"].Value, entry["AccountId"].Value, GetPhotoUrl(entry), true, string.Empty);


				// Clears the uploaded flag just before requesting the tracking-data upload, so
				// both happen each time a profile is parsed.
				DataPersister.instance._log.uploadedUserData = false;				
				CDServer.instance.UploadUserTrackingData();

				break;
			}

			if (_me == null) {
				ConsoleLog.instance.AddMessage("could not parse profile json", true);
			}
			else {
				ConsoleLog.instance.AddMessage("got my profile. snId(" + _me.id + ") name(" + _me.name + ")", false);
				if( _onMyProfileLoaded != null )
					_onMyProfileLoaded();
			}
		} else {
			HandleTangoError(response.errorCode, response.errorText);
		}
	}
	
	/// <summary>
	/// Requests friends at most once per ten minutes. For example, a reply at 12:00 sets the next
	/// time to 12:10. A call at 12:05 then raises _onFriendsLoaded with the cached list, and a call
	/// at 12:10 goes to the SDK. While a request is pending the call returns silently; when signed
	/// out nothing is raised.
	/// </summary>
	public void GetFriends() {

		if (!_authenticated)
		{
			ConsoleLog.instance.AddMessage("not authenticated", true);
		}
		else if(_gettingFriends)
		{
			return;
		}
		else if (DateTime.UtcNow >= _nextGetFriendsTime)
		{
			_gettingFriends = true;
			TangoSDK.SessionFactory.getSession().getFriendsProfiles("GetFriendsCallback");
		}
		else if(_onFriendsLoaded != null)
		{
			_onFriendsLoaded();
		}

	}
	
	private void GetFriendsCallback(string message) {

		_gettingFriends = false;
		// Pushed ahead even on failure, so an error also delays the next request by ten minutes.
		_nextGetFriendsTime = DateTime.UtcNow.AddMinutes(10);
		
		Response response = new Response(message);
		if (response.errorCode == ErrorCode.SUCCESS) {

			JSONNode node = JSON.Parse(response.result);
			// Cleared only on success, so a failed reply keeps the previous list.
			_friends.Clear();

			foreach (JSONNode entry in node["Friends"].Childs) {
				JSONNode platforms = entry["SupportedPlatforms"];
				// A friend is added on the first ANDROID or IOS entry. The break prevents a second
				// add when both are listed, and entries with neither are skipped.
				for (int i = 0; i < platforms.Count; i++) {
					if (platforms[i].Value == "ANDROID" || platforms[i].Value == "IOS") {
						TangoFriend friend = new TangoFriend(entry["FirstName"].Value, entry["AccountId"].Value, GetPhotoUrl(entry), entry["AppInstalled"].AsBool, entry["LastName"].Value);
						_friends.Add(friend);
						break;
					}
				}
			}
			if( _onFriendsLoaded != null )
				_onFriendsLoaded();

		} else {
			HandleTangoError(response.errorCode, response.errorText);
		}
	}

	/// <summary>
	/// Reports failure through cb at once when a send is already in flight, when signed out, or
	/// before the profile loads. Otherwise cb is held until SendChallengeMessageCallback, which
	/// calls it once with the SDK result.
	/// </summary>
	public void SendChallengeMessage(Challenge ch, Action<bool> cb) {
		if (_sendingChallengeMessage)
		{
			ConsoleLog.instance.AddMessage("SendChallengeMessage: already sending challenge message", true);
			cb(false);
			return;
		}
		
		if (!_authenticated)
		{
			ConsoleLog.instance.AddMessage("SendChallengeMessage: not authenticated", true);
			cb(false);
			return;
		}
		
		if (_me == null)
		{
			ConsoleLog.instance.AddMessage("SendChallengeMessage: don't have my profile yet", true);
			cb(false);
			return;
		}

		_sendingChallengeMessage = true;
		_sendChallengeMessageCallback = cb;

		List<string> to = new List<string>();
		to.Add(ch.otherSnId);
		string headline;
		string image = null;
		string message;
		string messageTitle;
		string round;
		string action;

		// The first player sends an opening invitation tagged round_1/start, and the other player
		// sends a result tagged round_2/finish. These tags go into the tracking event below.
		if (ch.IsFirstPlayer())
		{
			headline = string.Format("{0} just challenged you to a match in Farm Dozer!", "I");
			image = "http://cdn.example/message-banners/Message_Banner_ChallengeFriend.png";
			message = "Yo, check out the great game I just had on Farm Dozer! Can you beat it?";
			messageTitle = "Tap to accept the challenge!";
			round = "round_1";
			action = "start";
		}
		else
		{
			headline = string.Format("Wow! Check out my score in Farm Dozer!");
			image = "http://cdn.example/message-banners/Message_Banner_ChallengeAccepted.png";
			message = "Wow! Check out my score against you in Farm Dozer!";
			messageTitle = "Tap to see score...";
			round = "round_2";
			action = "finish";
		}
		
		// The link carries the sender's account id, Base64-encoded, and the same action is
		// registered for Android and iOS recipients.
		string url = string.Format("coinfarmdozer://challenge?id={0}", HelperMethods.Base64Encode(_me.id));
		
		Dictionary<Platform, MessagingAction> actions = new Dictionary<Platform, MessagingAction>();
		actions.Add(Platform.ANDROID_USER, new MessagingAction(messageTitle, url, "text/url"));
		actions.Add(Platform.IOS_USER, new MessagingAction(messageTitle, url, "text/url"));
		
		ConsoleLog.instance.AddMessage( headline + ", " + image + ", " + message, false );
		TangoSDK.SessionFactory.getSession().sendMessageToRecipients(to, headline, image, message, actions, "SendChallengeMessageCallback");

		// Uploaded as soon as the send is requested, before the SDK reports success or failure.
		CDServer.instance.UploadUserEvent( new TrackingEvent( TrackingEventCategory.channel ){sub1=TrackingEventSub1.tango, sub2=TrackingEventSub2.challenge, sub3 = round, sub4 = action, sub6 = TrackingEventSub6.send.ToString(), target_snId=ch.otherSnId, cnt=1} );
	}
	
	/// <summary>
	/// The busy flag is cleared only after the stored callback returns, so a new challenge started
	/// inside that callback is refused as already sending.
	/// </summary>
	private void SendChallengeMessageCallback(string message) {
		Response response = new Response(message);
		if (response.errorCode == ErrorCode.SUCCESS) {
			ConsoleLog.instance.AddMessage("SendChallengeMessageCallback success: " + response.result, false);
			_sendChallengeMessageCallback(true);
		} else {
			HandleTangoError(response.errorCode, response.errorText);
			ConsoleLog.instance.AddMessage("SendChallengeMessageCallback failure", true);
			_sendChallengeMessageCallback(false);
		}
		
		_sendingChallengeMessage = false;
	}

	/// <summary>
	/// Returns true once the message is handed to the SDK, not when it is delivered. The outcome
	/// only reaches SendMessageCallback, which logs it or shows an error alert.
	/// </summary>
	public bool AskForHelp( string recipientTangoId ){
		
		if (!_authenticated){
			ConsoleLog.instance.AddMessage("SendMessage: not authenticated", false);
			return false;
		}
		
		if (_me == null){
			ConsoleLog.instance.AddMessage("SendMessage: don't have my profile yet", false);
			return false;
		}

		List<string> to = new List<string>();
		to.Add(recipientTangoId);
		string message = "Help! I just lost a prize. Can you help me get it back?";
		string image = "http://cdn.example/message-banners/Message_Banner_CoinGift.png";
		string messageBody = "Help! I just lost a prize. Can you help me get it back?";
		string url = string.Format("coinfarmdozer://helpWithGift?id={0}", HelperMethods.Base64Encode(_me.id));
		string messageTitle = string.Format("Tap to recover {0}'s gift!", _me.SafeName);
		
		Dictionary<Platform, MessagingAction> actions = new Dictionary<Platform, MessagingAction>();
		actions.Add(Platform.ANDROID_USER, new MessagingAction(messageTitle, url, "text/url"));
		actions.Add(Platform.IOS_USER, new MessagingAction(messageTitle, url, "text/url"));
		
		ConsoleLog.instance.AddMessage( message + ", " + image + ", " + messageBody, false );
		TangoSDK.SessionFactory.getSession().sendMessageToRecipients(to, message, image, messageBody, actions, "SendMessageCallback");
		
		return true;
	}

	/// <summary>
	/// Same checks and return meaning as AskForHelp, with a play link that carries the sender's
	/// encoded account id.
	/// </summary>
	public bool AskToPlayWithMe( string recipientTangoId ){
		
		if (!_authenticated){
			ConsoleLog.instance.AddMessage("SendMessage: not authenticated", false);
			return false;
		}
		
		if (_me == null){
			ConsoleLog.instance.AddMessage("SendMessage: don't have my profile yet", false);
			return false;
		}
		
		List<string> to = new List<string>();
		to.Add(recipientTangoId);
		string message = "Hey, come play Farm Dozer with me!";
		string image = "http://cdn.example/message-banners/Message_Banner_CoinGift.png";
		string messageBody = "Hey, come play Farm Dozer with me!";
		string url = string.Format("coinfarmdozer://playWithMe?id={0}", HelperMethods.Base64Encode(_me.id));
		string messageTitle = "Tap to play Farm Dozer!";
		
		Dictionary<Platform, MessagingAction> actions = new Dictionary<Platform, MessagingAction>();
		actions.Add(Platform.ANDROID_USER, new MessagingAction(messageTitle, url, "text/url"));
		actions.Add(Platform.IOS_USER, new MessagingAction(messageTitle, url, "text/url"));
		
		ConsoleLog.instance.AddMessage( message + ", " + image + ", " + messageBody, false );
		TangoSDK.SessionFactory.getSession().sendMessageToRecipients(to, message, image, messageBody, actions, "SendMessageCallback");
		
		return true;
	}


	/// <summary>
	/// Unlike the other sends, the link encodes giftId rather than the sender's id, and the caller
	/// supplies the body text.
	/// </summary>
	public bool SendFreeGift (string recipientTangoId, string message, string giftId) {

		if (!_authenticated)
		{
			ConsoleLog.instance.AddMessage("SendMessage: not authenticated", false);
			return false;
		}
		
		if (_me == null)
		{
			ConsoleLog.instance.AddMessage("SendMessage: don't have my profile yet", false);
			return false;
		}
		
		List<string> to = new List<string>();
		to.Add(recipientTangoId);
		string headline = string.Format("Check this out, {0} just sent you a free gift!", "I");
		string image = "http://cdn.example/message-banners/Message_Banner_CoinGift.png";
		string messageBody = message;
		string url = string.Format("coinfarmdozer://freeGift?id={0}", HelperMethods.Base64Encode(giftId));
		string messageTitle = "Tap to claim your gift!";
		
		Dictionary<Platform, MessagingAction> actions = new Dictionary<Platform, MessagingAction>();
		actions.Add(Platform.ANDROID_USER, new MessagingAction(messageTitle, url, "text/url"));
		actions.Add(Platform.IOS_USER, new MessagingAction(messageTitle, url, "text/url"));
		
		ConsoleLog.instance.AddMessage( headline + ", " + image + ", " + messageBody, false );
		TangoSDK.SessionFactory.getSession().sendMessageToRecipients(to, headline, image, messageBody, actions, "SendMessageCallback");
		
		return true;
	}
	
	/// <summary>
	/// Shared reply method for the help, play, gift and taunt sends. There is no caller callback,
	/// so results are only logged or shown through HandleTangoError.
	/// </summary>
	private void SendMessageCallback(string message) {
		Response response = new Response(message);
		if (response.errorCode == ErrorCode.SUCCESS) {
			ConsoleLog.instance.AddMessage("SendMessageCallback success: " + response.result, false);
		}
		else {
			HandleTangoError(response.errorCode, response.errorText);
			ConsoleLog.instance.AddMessage("SendMessageCallback failure.", true);
		}
	}

	public bool SendTaunt( string recipientTangoId, int day ){
		
		if (!_authenticated)
		{
			ConsoleLog.instance.AddMessage("SendTaunt: not authenticated", false);
			return false;
		}
		
		if (_me == null)
		{
			ConsoleLog.instance.AddMessage("SendTaunt: don't have my profile yet", false);
			return false;
		}

		// Alternates banners by day parity: day 4 picks the first and day 5 the second. day must
		// not be negative, since C# % keeps the sign and would give index -1.
		int bannerIndex = day % 2;

		string[] imageArr = new string[] {
			"https://cdn.example/message-banners/Message_Banner_Taunt1.png",
			"https://cdn.example/message-banners/Message_Banner_Taunt2.png"
		};

		List<string> to = new List<string>();
		to.Add(recipientTangoId);
		string headline = string.Format("Bet you can't beat me in challenge mode!", _me.SafeName);
		string image = imageArr[bannerIndex];
		string messageBody = "Bet you can't beat me in challenge mode!";
		string url = string.Format("coinfarmdozer://taunt?id={0}", HelperMethods.Base64Encode(_me.id));
		string messageTitle = "Tap to accept the challenge!";
		
		Dictionary<Platform, MessagingAction> actions = new Dictionary<Platform, MessagingAction>();
		actions.Add(Platform.ANDROID_USER, new MessagingAction(messageTitle, url, "text/url"));
		actions.Add(Platform.IOS_USER, new MessagingAction(messageTitle, url, "text/url"));
		
		ConsoleLog.instance.AddMessage( headline + ", " + image + ", " + messageBody, false );
		TangoSDK.SessionFactory.getSession().sendMessageToRecipients(to, headline, image, messageBody, actions, "SendMessageCallback");
		
		return true;
	}
	
	/// <summary>
	/// Parses the reply like SendMessageCallback, logging success and passing failures to
	/// HandleTangoError.
	/// </summary>
	private void SendTauntCallback(string message) {
		Response response = new Response(message);
		if (response.errorCode == ErrorCode.SUCCESS) {
			ConsoleLog.instance.AddMessage("SendTauntCallback success: " + response.result, false);
		}
		else {
			HandleTangoError(response.errorCode, response.errorText);
			ConsoleLog.instance.AddMessage("SendTauntCallback failure.", true);
		}
	}
	
}
