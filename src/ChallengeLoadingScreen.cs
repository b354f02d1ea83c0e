/*
 * Pre-challenge screen. Awake anchors the children to the UI camera, starts a version check and
 * starts challenge mode; the Begin button is enabled only after a successful check that needs no
 * upgrade, and failed checks are retried. SetData writes the opponent line.
 */
using UnityEngine;
using System.Collections;

public class ChallengeLoadingScreen : FCWindowBase
{
	public tk2dTextMesh _gameName;
	public tk2dTextMesh _buttonText;
	public tk2dUIItem _button;

	/// <summary>
	/// Gate for ButtonBeginClicked, set only by a successful version check with no upgrade needed.
	/// </summary>
	bool _canStart;

	void Awake()
	{
		_canStart = false;

		tk2dCameraAnchor[] anchors = GetComponentsInChildren<tk2dCameraAnchor>(false);
		foreach( tk2dCameraAnchor anchor in anchors)
		{
			anchor.AnchorCamera = MainUi.instance._uiCamera.camera;
		}

		CDServer.instance.GetLatestVersion(FinishedVersionCheck);

        MainUi.instance.StartGameModeChallenge();
	}

	void FinishedVersionCheck(bool success)
	{
		if(success)
		{
			// A required upgrade drops the current challenge and shows the update prompt instead
			// of enabling Begin.
			if(CDServer.instance._needsUpgradeRequired)
			{
				ConsoleLog.instance.AddMessage("ChallengeLoadingScreen: we need to upgrade", false);
				Challenge._currentChallenge = null;
				MainUi.instance.ShowPromptNewUpdate();
			}
			else
			{
				_canStart = true;
				
				_buttonText.text = "Begin Challenge";
				_buttonText.Commit();
				_button.enabled = true;
			}
		}
		else
		{
			ConsoleLog.instance.AddMessage("ChallengeLoadingScreen: error getting version", false);
			// On failure this asks again one check interval later, while the screen is shown, until it succeeds.
			StartCoroutine(CheckVersionAgainCor());
		}
	}

	IEnumerator CheckVersionAgainCor()
	{
		yield return new WaitForSeconds(5);
		CDServer.instance.GetLatestVersion(FinishedVersionCheck);
	}

	void ButtonBeginClicked()
	{
		if(!_canStart)
			return;

		// Progress is saved before the challenge starts.
		DataPersister.instance.SaveData(false, true);

		CSpritePopups.SpawnSpritePopupFromCenter(CSpritePopups.PopupType.CHALLENGE_BEGAN, 1.2f, 1.0f, 0.5f);
		CDCoinSpawnTouchManager.instance.EnableCoinTouchOverlay();

		MainUi.instance.HideTopWindow();

		CDServer.instance.UploadUserEvent (new TrackingEvent (TrackingEventCategory.play) {
			sub2 = TrackingEventSub2.challenge, sub3 = "round_" + (Challenge._currentChallenge.IsFirstPlayer() ? "1" : "2"), sub4 = "start",
			target_snId = Challenge._currentChallenge.otherSnId
		});

		MainUi.instance.HideWindow(this, false, false, false);
	}

	void ButtonBackClicked()
	{
		MainUi.instance.FadeToBlackThenStartNormal();
	}

	public void SetData(Challenge challenge)
	{
		// A null challenge or an empty first name leaves the text as it was.
		if(challenge == null)
			return;

		if(string.IsNullOrEmpty(challenge.otherName))
		{
			return;
		}

		string otherName = string.Empty;
		if(string.IsNullOrEmpty(challenge.otherLastName))
		{
			otherName = challenge.otherName;
		}
		else if(challenge.otherName.Length + challenge.otherLastName.Length +1 <= 10 )
		{
			otherName = challenge.otherName + " " + challenge.otherLastName;
		}
		else
		{
			otherName = challenge.otherName + " " + challenge.otherLastName[0];
		}

        if(_gameName != null)
        {
            // -1 means the opponent has not played, so the local player is the one who challenged.
            if(challenge.otherScore == -1)
            {
                _gameName.text = string.Format("You challenged\n{0}!", otherName);
            }
            else
            {
                _gameName.text = string.Format("{0}\nhas challenged you!\nTheir score: {1}", otherName, challenge.otherScore.ToString("N0"));
            }
            _gameName.Commit();
        }
	}
}
