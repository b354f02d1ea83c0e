/*
 * A scrollable window that lists the player's challenges from CDServer in three sections: your
 * turn, their turn, and finished challenges that still hold a prize. It shows a connect UI until
 * Tango authentication succeeds. Loading runs GetData, then a server version check, then (if no
 * upgrade is required and the player is authenticated) a challenge-list request. The server's
 * list-updated event brings control back to OnDataLoaded and on to the base window, which uses
 * LoadCustomData to instantiate title and row prefabs. After each layout, the friend selector is
 * told to refresh its item states.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChallengeScreen : FCScrollableRefreshableWindow {

    public GameObject _uiOnUnconnect;
    public GameObject _uiOnConnect;
    public tk2dUIScrollableArea _uiScrollList;

    public ChallengeScreenItem _challengeItemPrefab;

    public tk2dTextMesh _yourTurnTitlePrefab;
    public tk2dTextMesh _theirTurnTitlePrefab;
    public tk2dTextMesh _completedTitlePrefab;

    public Transform _challengeButtonT;

    /// <summary>
    /// Replaced on each layout by LoadCustomData. _cachedListDone holds finished challenges only
    /// when they still have a prize.
    /// </summary>
    public List<Challenge> _cachedListYourTurn;
    public List<Challenge> _cachedListTheirTurn;
    public List<Challenge> _cachedListDone;

    public tk2dTextMesh _socialPushAmounts;

    public static ChallengeScreen instance;

    /// <summary>
    /// Set once a layout has run with a non-empty list, or with a non-null empty list while the
    /// friend selector exists.
    /// </summary>
    public bool _challengeDataLoaded;
    /// <summary>
    /// The array used for the last layout, compared by hash in OnDataLoaded.
    /// </summary>
    private Challenge[] _loadedChallenges;
    private const float TITLE_UPPER_BUFFER = 20f;
    private const float TITLE_LOWER_BUFFER = 10f;

    protected override void Awake() {
        base.Awake();
        instance = this;
        ConsoleLog.instance.AddMessage("challenge window awake");

        // When not yet authenticated, subscribes a handler that switches to the connected UI on
        // authentication without opening the friend selector.
        if( Tango.instance._authenticated ) {
            SetConnectState( true );
        } else {
            SetConnectState( false );
            Tango.instance._onAuthenticated += TangoAuthenticatedWithoutPopup;
        }

        CDServer.instance._onChallengeListUpdated += OnDataLoaded;
    }

    public void UpdateChallenges() {
        CCSceneManager.StartGlobalCoroutine(UpdateChallengesCor());
    }

    /// <summary>
    /// Polls once per second for up to 10 tries, about 10 seconds, waiting for authentication. If
    /// authentication never arrives, no data is requested.
    /// </summary>
    public IEnumerator UpdateChallengesCor() {
        int tries = 0;
        while (!Tango.instance._authenticated && tries < 10) {
            yield return new WaitForSeconds( 1 );
            tries++;
        }

        if (Tango.instance._authenticated) {
            GetData(true);
        }

    }

    private void TangoAuthenticatedWithoutPopup() {
        SetConnectState( true );
        // Unsubscribes itself so it runs only once.
        Tango.instance._onAuthenticated -= TangoAuthenticatedWithoutPopup;
    }

    /// <summary>
    /// Reached after the connect button's authentication. Besides switching the UI, it opens the
    /// friend selector, shows a notice and saves data.
    /// </summary>
    private void TangoAuthenticated() {
        SetConnectState( true );
        Tango.instance._onAuthenticated -= TangoAuthenticated;

        ButtonChallengeClicked();

        FCNotification.ShowNotification( "Successfully connected to Tango. Now you can play with your friends!", 5f, 0.1f );
        
        DataPersister.instance.SaveData(false, true);
    }

    /// <summary>
    /// forceRefresh asks the server to update its list. The version check always runs, and its
    /// callback requests the list.
    /// </summary>
    protected override void GetData( bool forceRefresh ) {

        if( forceRefresh ) {
            CDServer.instance.ForceChallengeListUpdate();
        }
        CDServer.instance.GetLatestVersion( FinishedVersionCheck );

        
    }

    /// <summary>
    /// A failed check does nothing. A required upgrade hides all windows and prompts for the update
    /// instead of loading challenges.
    /// </summary>
    private void FinishedVersionCheck( bool success ) {

        if( success ) {
            if( CDServer.instance._needsUpgradeRequired ) {

                ConsoleLog.instance.AddMessage( "ChallengeLoadingScreen: we need to upgrade" );

                MainUi.instance.HideAllWindows();
                MainUi.instance.ShowPromptNewUpdate();
            } else {
                if(Tango.instance._authenticated) {
                    GetChallenges();
                }
            }
        }
    }


    protected override void UnRegisterGetDataCallbacks() {
    }

    protected override void RegisterGetDataCallbacks() {
    }

    protected override void OnDataLoaded() {
        ConsoleLog.instance.AddMessage("---- challenge data loaded for ChallengeScreen");
        // A list whose challenges changed is laid out again even with the same number of them, so the
        // rows, the cached lists and the friend selector's buttons follow it.
        Challenge[] challenges = CDServer.instance._challenges;
        // _numItems is above zero only after LoadCustomData has stored _loadedChallenges, so the
        // array is set when this loop runs. Hashes are compared position by position up to the
        // shorter length.
        for( int i = 0; _numItems > 0 && challenges != null && i < challenges.Length && i < _loadedChallenges.Length; i++ ) {
            if( challenges[i].hash != _loadedChallenges[i].hash ) _numItems = 0;
        }
        base.OnDataLoaded();
    }

    private void GetChallenges() {
        CDServer.instance.ChallengeGetList();
    }

    protected override int GetCustomDataNumItems() {
        return CDServer.instance._challenges == null ? 0 : CDServer.instance._challenges.Length;
    }

    /// <summary>
    /// Lays out the sections top to bottom, starting at contentSize, and returns the new total
    /// height. Items sit at negative y, so each one is placed below the previous.
    /// </summary>
    protected override float LoadCustomData( float contentSize ) {
        Challenge[] challenges = CDServer.instance._challenges;
        _loadedChallenges = challenges;

        // A null or empty list builds no rows and leaves the height unchanged. The friend selector
        // is refreshed only when the list is non-null and empty.
        if( challenges == null || challenges.Length == 0 ) {
            _numItems = 0;

            if( challenges != null ) {
                if( FriendSelectorScreen.instance != null ) {
                    _challengeDataLoaded = true;
                    FriendSelectorScreen.instance.SetItemStates();
                }
            }

            return contentSize;
        }

        _numItems = challenges.Length;

        _challengeDataLoaded = true;

        List<Challenge> yourTurnList = new List<Challenge>();
        List<Challenge> theirTurnList = new List<Challenge>();
        List<Challenge> doneList = new List<Challenge>();

        // Finished challenges without a prize get no row, though they are still counted in
        // _numItems.
        for( int i = 0; i < challenges.Length; i++ ) {
            switch( challenges[i].State ) {
                case ChallengeState.yourTurn: yourTurnList.Add( challenges[i] ); break;
                case ChallengeState.theirTurn: theirTurnList.Add( challenges[i] ); break;
                case ChallengeState.finished: if( challenges[i].HasPrize() ) doneList.Add( challenges[i] ); break;
            }
        }

        _cachedListYourTurn = yourTurnList;
        _cachedListTheirTurn = theirTurnList;
        _cachedListDone = doneList;

        if( FriendSelectorScreen.instance != null ) {
            FriendSelectorScreen.instance.SetItemStates();
        }

        // Each section adds a gap of 20, places its title, then adds the title mesh height plus 4
        // (plus 8 in the other two sections) and a gap of 10. Each row then adds its background
        // height plus 4. For example, from 0 with a title 30 high and two rows 100 high: the title
        // sits at 20, the rows at 64 and 168, and the height returned is 272.
        if( yourTurnList.Count > 0 ) {
            contentSize += TITLE_UPPER_BUFFER;

            tk2dTextMesh titleA = Instantiate( _yourTurnTitlePrefab ) as tk2dTextMesh;
            titleA.transform.parent = _contentParent;
            titleA.transform.localPosition = new Vector3( 0f, -contentSize, 0f );
            titleA.transform.localScale = new Vector3( 1f, 1f, 1f );
            contentSize += titleA.GetComponent<MeshFilter>().sharedMesh.bounds.size.y + 4f;
            contentSize += TITLE_LOWER_BUFFER;

            for( int i = 0; i < yourTurnList.Count; i++ ) {
                ChallengeScreenItem item = Instantiate( _challengeItemPrefab ) as ChallengeScreenItem;
                item.SetData( yourTurnList[i] );
                item.transform.parent = _contentParent;
                item.transform.localPosition = new Vector3( 0f, -contentSize, 0f );
                item.transform.localScale = new Vector3( 1f, 1f, 1f );
                contentSize += item._bg.dimensions.y + 4f;
            }
        }

        if( theirTurnList.Count > 0 ) {
            contentSize += TITLE_UPPER_BUFFER;

            tk2dTextMesh titleB = Instantiate( _theirTurnTitlePrefab ) as tk2dTextMesh;
            titleB.transform.parent = _contentParent;
            titleB.transform.localPosition = new Vector3( 0f, -contentSize, 0f );
            titleB.transform.localScale = new Vector3( 1f, 1f, 1f );
            contentSize += titleB.GetComponent<MeshFilter>().sharedMesh.bounds.size.y + 8f;
            contentSize += TITLE_LOWER_BUFFER;

            for( int i = 0; i < theirTurnList.Count; i++ ) {
                ChallengeScreenItem item = Instantiate( _challengeItemPrefab ) as ChallengeScreenItem;
                item.SetData( theirTurnList[i] );
                item.transform.parent = _contentParent;
                item.transform.localPosition = new Vector3( 0f, -contentSize, 0f );
                item.transform.localScale = new Vector3( 1f, 1f, 1f );
                contentSize += item._bg.dimensions.y + 4f;
            }
        }

        if( doneList.Count > 0 ) {
            contentSize += TITLE_UPPER_BUFFER;

            tk2dTextMesh titleC = Instantiate( _completedTitlePrefab ) as tk2dTextMesh;
            titleC.transform.parent = _contentParent;
            titleC.transform.localPosition = new Vector3( 0f, -contentSize, 0f );
            titleC.transform.localScale = new Vector3( 1f, 1f, 1f );
            contentSize += titleC.GetComponent<MeshFilter>().sharedMesh.bounds.size.y + 8f;
            contentSize += TITLE_LOWER_BUFFER;

            for( int i = 0; i < doneList.Count; i++ ) {
                ChallengeScreenItem item = Instantiate( _challengeItemPrefab ) as ChallengeScreenItem;
                item.SetData( doneList[i] );
                item.transform.parent = _contentParent;
                item.transform.localPosition = new Vector3( 0f, -contentSize, 0f );
                item.transform.localScale = new Vector3( 1f, 1f, 1f );
                contentSize += item._bg.dimensions.y + 4f;
            }
        }

        return contentSize;
    }

    private void SetConnectState( bool connected ) {
        if( connected ) {
            _uiOnConnect.SetActive( true );
            _uiScrollList.gameObject.SetActive( true );
            _uiOnUnconnect.SetActive( false );
        } else {
            _uiOnConnect.SetActive( false );
            _uiScrollList.gameObject.SetActive( false );
            _uiOnUnconnect.SetActive( true );
        }
    }

    private void ButtonBackClicked() {
        MainUi.instance.HideWindow( this );
    }

    /// <summary>
    /// If already authenticated, this only shows the connected UI. Otherwise it authenticates, and
    /// the flow continues in TangoAuthenticated.
    /// </summary>
    private void ButtonConnectToTangoClicked() {
        if( Tango.instance._authenticated ) {
            SetConnectState( true );
        } else {            
            Tango.instance._onAuthenticated += TangoAuthenticated;
            Tango.instance.Authenticate( true );
        }
    }

    private void ButtonChallengeClicked() {
        MainUi.instance.ShowFriendSelectorForChallenge( _challengeButtonT );
        FriendSelectorScreen.instance._expandFromPosition = _challengeButtonT;
        FriendSelectorScreen.instance.Resize( MainUi._centerWindowMaxHeight );
    }

    public void StartChallengeWithPlayer( TangoFriend friend ) {
        // The integer Random.Range excludes its upper bound, so any pattern index from 0 to
        // Length-1 can be chosen.
        int level = Random.Range(0, CDGameScene.instance._coinPatterns.Length);
        Challenge challenge = Challenge.CreateChallengeWithPlayer( friend, CDGameScene.instance._coinPatterns[level].name );
        StartChallenge( challenge );
    }

    /// <summary>
    /// This window is hidden before the fade starts.
    /// </summary>
    public void StartChallenge( Challenge challenge ) {
        ButtonBackClicked();
        MainUi.instance.FadeToBlackThenStartChallenge( challenge );
    }
}
