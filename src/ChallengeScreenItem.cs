/*
 * One row in the challenge list. It shows the opponent's name, a score, a button label and a
 * notification marker chosen by the challenge's state, and it loads the opponent's profile
 * picture. SetData calls made before Start are deferred, and Start replays them. While enabled,
 * the row re-renders whenever the server's challenge list is updated. Its button starts the
 * challenge, sends a taunt or opens the end screen, depending on state.
 */
using UnityEngine;

public class ChallengeScreenItem : MonoBehaviour {

    public tk2dSlicedSprite _bg;
    public tk2dTextMesh _name;
    public tk2dTextMesh _score;
    public tk2dTextMesh _buttonText;
    public tk2dSpriteFromTexture _profilePic;
    public GameObject _pushNotification;
    public ButtonFeedback _buttonFeedback;

    private Challenge _challenge;

    private bool _started;
    private bool _setDataOnStart;

    public void Start() {
        _started = true;
        if( _setDataOnStart ) {
            SetData( _challenge );
        }
    }

    /// <summary>
    /// Subscribes only while enabled, paired with OnDisable, and only if the server instance exists
    /// at that moment.
    /// </summary>
    private void OnEnable() {
        if( CDServer.instance != null ) {
            CDServer.instance._onChallengeListUpdated += ChallengeListUpdated;
        }
    }

    private void OnDisable() {
        if( CDServer.instance != null ) {
            CDServer.instance._onChallengeListUpdated -= ChallengeListUpdated;
        }
    }

    /// <summary>
    /// Re-renders with the stored challenge, so after a taunt's PingChallengeListUpdatedCallback
    /// the Taunt label turns grey when taunting is no longer allowed.
    /// </summary>
    public void ChallengeListUpdated() {
        SetData( _challenge );
    }

    public void SetData( Challenge challenge ) {

        _challenge = challenge;

        // Before Start, only the challenge is stored, so a row configured right after Instantiate
        // still draws once Start has run.
        if( !_started ) {
            _setDataOnStart = true;
            return;
        }

        if( _name != null ) {
            // A missing opponent name falls back to "Challenger".
            _name.text = challenge.otherName != null ? challenge.otherName : "Challenger";
            _name.Commit();
        }

        if( _buttonText != null && _score != null ) {
            // The label is white unless a taunt must wait (grey, below).
            _buttonText.color = Color.white;
            switch( challenge.State ) {
                case ChallengeState.yourTurn:
                    // yourTurn shows the opponent's score, theirTurn shows the player's own score,
                    // and finished shows the result.
                    _score.text = challenge.otherScore.ToString("N0");
                    _buttonText.text = "Accept";
                    _pushNotification.SetActive( true );
                    break;
                case ChallengeState.theirTurn:
                    _score.text = challenge.yourScore.ToString( "N0" );
                    _buttonText.text = "Taunt";
                    if( ChallengeHelper.CanTaunt(_challenge)) {
                        _buttonText.color = Color.white;
                        _pushNotification.SetActive( true );
                    } else {
                        _buttonText.color = Color.gray;
                        _pushNotification.SetActive( false );
                    }
                    break;
                case ChallengeState.finished:
                    _score.text = challenge.GetResult().ToString();
                    if( _challenge.HasPrize() ) {
                        _buttonText.text = "Reward";
                        _pushNotification.SetActive( true );
                    } else {
                        _buttonText.text = "View";
                        _pushNotification.SetActive( false );
                    }
                    break;
            }
            _buttonText.Commit();
            _score.Commit();
        }

        challenge.checkUpdatePhoto();
        CDServer.instance.LoadProfilePic( challenge.otherPhotoUrl, _profilePic, null, 57f, 57f );
    }

    private void ButtonAcceptClicked() {
        switch( _challenge.State ) {
            case ChallengeState.yourTurn:
                // do the challenge
                ChallengeScreen.instance.StartChallenge( _challenge );
            break;
            case ChallengeState.theirTurn:
                if( ChallengeHelper.CanTaunt(_challenge)) {
                    _buttonFeedback.Show("Sent");

                    // send the push taunt message
                    ChallengeHelper.UpdateTaunt( _challenge );

                    // The weekday difference (0 to 6) plus 7, so the value is 7 to 13. For
                    // example, today Monday (1) and created on Friday (5) give |1-5|+7 = 11.
                    int dayOffset = Mathf.Abs((int)System.DateTime.Today.DayOfWeek - (int)_challenge.createdDate.DayOfWeek) + 7;
                    Tango.instance.SendTaunt( _challenge.otherSnId, dayOffset );

                    // refresh the challenges so the buttons will dim out
                    CDServer.instance.PingChallengeListUpdatedCallback();
                }
                break;
            case ChallengeState.finished:
                // open challenge end screen
                MainUi.instance.ShowChallengeEndScreen( _challenge );
                break;
        }
    }
}
