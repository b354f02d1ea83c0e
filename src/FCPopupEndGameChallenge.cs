/*
 * Popup shown when a challenge game ends. Clicking it hides the window and runs OnClose. OnClose
 * advances the current challenge and saves it, then messages the opponent through Tango. Last, it
 * deletes the locally saved challenge game and fades back to normal mode.
 */
using UnityEngine;

public class FCPopupEndGameChallenge : FCWindowBase
{
    public static FCPopupEndGameChallenge instance { get; private set; }

    void Awake()
    {
        _destroyAfterHide = true;
        instance = this;
    }

    void OnClick()
    {
        MainUi.instance.HideWindow(this, false);
        OnClose();
    }

    public override void OnClose()
    {
        Challenge chlg = Challenge._currentChallenge;

        // The first player hands the turn over; when the second player finishes, the challenge
        // ends and the challenge list is refreshed.
        if(chlg.IsFirstPlayer())
        {
            chlg.State = ChallengeState.theirTurn;
        }
        else
        {
            chlg.State = ChallengeState.finished;
            CDServer.instance.ForceChallengeListUpdate();
        }

        CDServer.instance.ChallengeSave(Challenge._currentChallenge);
        // The message result is only written to the console log.
        Tango.instance.SendChallengeMessage(Challenge._currentChallenge, delegate(bool messageStatus){
            ConsoleLog.instance.AddMessage("sent challenge message: " + messageStatus.ToString(), false); 
        });

        DataPersister.instance._data.DeleteGame(CDGameScene.GameMode.Challenge);
        MainUi.instance.FadeToBlackThenStartNormal();
    }
}
