/*
 * Shows a badge counting challenges that need the player's attention. It is recounted whenever
 * CDServer raises its challenge-list event and is hidden when the count is zero. The handler is
 * attached in Awake and detached in OnDestroy; the null check there covers a server that has
 * already been destroyed.
 */
using UnityEngine;
using Holoville.HOTween;
public class ChallengePushBadge : MonoBehaviour {

    public tk2dTextMesh pushCount;
    public AnimationCurve bounceCurve;

    void Awake () {
        pushCount = GetComponentInChildren<tk2dTextMesh>();
        CDServer.instance._onChallengeListUpdated += ChallengeListUpdated;
        UpdatePush(0);
    }

    void OnDestroy () {
        if( CDServer.instance != null ) {
            CDServer.instance._onChallengeListUpdated -= ChallengeListUpdated;
        }
    }
	
	public void ChallengeListUpdated()
    {
        int newPushNumbers = 0;
        // States are compared against three different values, so each challenge adds at most one:
        // a taunt-ready theirTurn, a finished one with a prize, or a yourTurn.
        for (int i = 0; i < CDServer.instance._challenges.Length; i++)
        {
            if (CDServer.instance._challenges[i].State == ChallengeState.theirTurn && ChallengeHelper.CanTaunt(CDServer.instance._challenges[i]))
            {
                newPushNumbers++;
            }
            if (CDServer.instance._challenges[i].State == ChallengeState.finished && CDServer.instance._challenges[i].HasPrize())
            {
                newPushNumbers++;
            }
            if (CDServer.instance._challenges[i].State == ChallengeState.yourTurn)
            {
                newPushNumbers++;
            }
        }
        UpdatePush(newPushNumbers);
    }

    public void UpdatePush(int amount)
    {
        if (amount == 0)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
            // The click sound and scale pop happen only when no window is open; the tween ignores
            // time scale, so it still plays while the game is paused.
            if (!MainUi.instance.WindowsOpen())
            {
                AudioPlayer.instance.PlayRandomSound(1f, AudioPlayer.SoundType.Button_Click, 0f, 0f);
                HOTween.To(gameObject.transform, 0.12f, new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1f)).Ease(bounceCurve).UpdateType(UpdateType.TimeScaleIndependentUpdate));
            }
            pushCount.text = amount.ToString();
            pushCount.Commit();

        }
    }
}
