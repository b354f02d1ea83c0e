/*
 * End-of-challenge window. SetData picks the title, reward and player panels from the result;
 * SetPrizeData grants the reward as soon as it is first shown, marks the game's claim state 2 so
 * later displays grant nothing, and stores the amount and prize ids. ButtonCollectRewardClicked
 * then marks the claim 1, plays the collect animation from those stored values and closes. SetData
 * must run before the button handlers, which read _challenge.
 */
using UnityEngine;

public class ChallengeEndScreen : FCWindowBase
{
	/// <summary>
	/// Gem price and coin amount for ButtonBuyMoreCoinsClicked.
	/// </summary>
	public int _moreCoinCost = 0;
	public int _moreCoinAmount = 0;
	public tk2dTextMesh _moreCoinCostText;
	public tk2dTextMesh _moreCoinAmountText;
	public tk2dTextMesh _title;
	public tk2dTextMesh _overText;
	public tk2dUIItem _buttonBack;
	public tk2dUIItem _buttonSendGift;
	public tk2dUIItem _buttonClaimPrize;
	public tk2dUIItem _buttonPrizes;
	public tk2dUIItem _buttonBuyCoins;
	public tk2dUIItem _buttonClose;

	public ChallengePlayerStats _player1;
	public ChallengePlayerStats _player2;

	public tk2dSprite _iconPrize;
	public tk2dSlicedSprite _iconPrizeFrame;
	public tk2dTextMesh _textPrizeCount;
	bool _inChallengeGame;
	Challenge _challenge;
	/// <summary>
	/// Kept by SetPrizeData for the later CollectPrizeVisualisation call; _prizeData0 and
	/// _prizeData1 hold the spawned prize's set id and item id.
	/// </summary>
	string _prizeType;
	int _prizeCount;
	int _prizeData0;
	int _prizeData1;

	public static ChallengeEndScreen instance;

	public ButtonFeedback _buttonFeedback;
	
	void Awake()
	{
		instance = this;
		_buttonPrizes.gameObject.SetActive(false);
	}

	void Start()
	{
	}
	
	/// <summary>
	/// Runs every frame while the window is active, so the bonus selection window stays hidden.
	/// </summary>
	void Update()
	{
		//hack to hide bonus buttons
		MainUi.instance.HideBonusSelectionWindow();		
	}

	void SetPrizeData(int amount, string prizeType, Challenge challenge)
	{
		_prizeType = prizeType;
		_prizeCount = amount;

		// "none" shows the text instead of the icon and returns before any claim bookkeeping or
		// save.
		if(prizeType == "none")
		{
			_iconPrize.gameObject.SetActive(false);
			_iconPrizeFrame.gameObject.SetActive(false);
			_overText.gameObject.SetActive(true);
			return;
		}
		else
		{
			_iconPrize.gameObject.SetActive(true);
			_iconPrizeFrame.gameObject.SetActive(true);
			_overText.gameObject.SetActive(false);
		}

		bool alreadyCollected = false;
		//make sure data is not null -- because we are testing via challenge loading screen
		if(DataPersister.instance != null && DataPersister.instance._data != null)
		{
			// HasPrize adds a 0 entry for a new game. First display: 0 gives false, the entry
			// becomes 2 and the reward is granted. Later displays find 2 or 1 and give true.
			alreadyCollected = !challenge.HasPrize() || DataPersister.instance._data.challengeRewardClaimed[challenge.gameId] == 2;
			if(!alreadyCollected) DataPersister.instance._data.challengeRewardClaimed[challenge.gameId] = 2;
		}

		// A zero or negative amount grants nothing and shows "No Rewards".
		if(amount <= 0)
		{
			_iconPrize.gameObject.SetActive(false);
			_iconPrizeFrame.gameObject.SetActive(false);
			_textPrizeCount.text = "No Rewards";
			_textPrizeCount.anchor = TextAnchor.MiddleCenter;
			_textPrizeCount.Commit();
		}
		else
		{
			if(prizeType == "coin")
			{
                _iconPrize.SetSprite("coinsRemaining_UI");
                _iconPrize.scale = Vector3.one * 1.3f;

				if(!alreadyCollected)
				{
					// Coins are credited here, on display, not when the player presses collect.
					MainUi.instance._gameModeNormal._coinBank.balanceCoinCountIfNoOverdraft(amount);

					CDServer.instance.UploadUserEvent (new TrackingEvent (TrackingEventCategory.play) {
						sub1 = TrackingEventSub1.coins,
						sub2 = TrackingEventSub2.challenge,
						cnt = 1,
						val = amount
					});
				}
				else
				{
					// Zeroing the count makes CollectPrizeVisualisation show nothing; the label
					// below still shows amount.
					_prizeCount = 0;
				}
			}
			else if(prizeType == "prize")
			{
                _iconPrize.SetSprite("present_UI");

                _iconPrize.scale = Vector3.one * 0.5f;

				if(!alreadyCollected)
				{
                    // The prize is spawned and collected at once, with colliders and the component
                    // disabled, then moved 1000 units below the origin out of view.
                    Prize p = PrizeCollectionManager.instance.SpawnPrizeItem();
                    p.isManaged = true;
                    p.SetCollidersEnabled(false);
                    p.enabled = false;
                    p.OnCollect();
					_prizeData0 = p._set._prizeId;
					_prizeData1 = p._id;
                    p.transform.position = Vector3.up * -1000f;

					CDServer.instance.UploadUserEvent (new TrackingEvent (TrackingEventCategory.play) {
						sub1 = TrackingEventSub1.prizes,
						sub2 = TrackingEventSub2.challenge,
						cnt = 1,
						val = 1
					});
				}
				else
				{
					_prizeCount = 0;
				}
			}
			_iconPrize.gameObject.SetActive(true);
			_iconPrizeFrame.gameObject.SetActive(true);
			_textPrizeCount.text = "x" + amount.ToString();
			_textPrizeCount.anchor = TextAnchor.MiddleRight;
			_textPrizeCount.gameObject.transform.localScale = Vector3.one;
			_textPrizeCount.Commit();
		}

		ConsoleLog.instance.AddMessage(prizeType + " " + _prizeCount, false);
		DataPersister.instance.SaveData(false, true);
	}

	public static void CollectPrizeVisualisation(int amount, string prizeType, int prizeData0, int prizeData1)
	{
		if(amount > 0)
		{
			if(prizeType == "coin")
			{
				tk2dCamera cam = MainUi.instance._uiCamera;
				// Start point: one unit in front of the camera, shifted by half the native
				// resolution to the centre, 10 further forward and up by 20% of the screen height;
				// the call below adds another 50 on z.
				Vector3 startPos = tk2dCamera.Instance.transform.localToWorldMatrix.MultiplyPoint(Vector3.forward) + new Vector3(cam.nativeResolutionWidth/2, cam.nativeResolutionHeight/2, 0) + 10 * Vector3.forward + Vector3.up * cam.nativeResolutionHeight * 0.2f;

				CCSceneManager.StartGlobalCoroutine(CSpritePopups.SpawnCollectedItemCor(
					amount,
					"coinsRemaining_UI",
					startPos - new Vector3(0,0,-50),
					MainUi.instance._gameModeCurrent._coinBankUi.transform.position - Vector3.forward * 10
				));
			}
			else if(prizeType == "prize")
			{
				PrizeScreenCollectedRollout.ShowPrizeScreenCollectedRollout(prizeData0, prizeData1);
			}
		}
	}

	public void SetData(Challenge challenge, bool inChallengeGame)
	{
		_inChallengeGame = inChallengeGame;
		_challenge = challenge;

		tk2dTextMesh collectText = _buttonClaimPrize.GetComponentInChildren<tk2dTextMesh>();
		// Grays the collect label once the prize is claimed; on first display this HasPrize call
		// also creates the 0 entry and saves.
		if(challenge.HasPrize())
		{
			collectText.color = Color.white;
		}
		else
		{
			collectText.color = Color.gray;
		}
		collectText.Commit();

		// Only when both sides have scored: a win gives 1 prize, a loss 3 coins and a draw 10
		// coins.
		if(!challenge.IsFirstPlayer())
		{
			switch(challenge.GetResult())
			{
			case ChallengeResult.Won:
				_title.text = "You won!";
				SetPrizeData(1, "prize", challenge);
				break;
			case ChallengeResult.Lost:
				_title.text = "You lost..";
				SetPrizeData(3, "coin", challenge);
				break;
			case ChallengeResult.Tied:
				_title.text = "Draw!";
				SetPrizeData(10, "coin", challenge);
				break;
			}
			_title.Commit();


			if(Tango.instance != null && Tango.instance._me != null)
			{
				_player1.SetData(Tango.instance._me.name, Tango.instance._me.lastName, challenge.yourScore.ToString("N0"), Tango.instance._me.photoUrl);
			}
			_player2.SetData(challenge.otherName, challenge.otherLastName, challenge.otherScore.ToString("N0"), challenge.otherPhotoUrl);
		}
		else
		{
			_title.text = "Done";
			_title.Commit();
			_buttonClaimPrize.gameObject.SetActive(false);
			_textPrizeCount.gameObject.SetActive(false);
			// Scores below 20 give "Not Bad.", 20 to 49 "Nice Round!", 50 and up "Amazing!".
			if(challenge.yourScore < 20)
			{
				_overText.text = "Not Bad.";
			}
			else if(challenge.yourScore < 50)
			{
				_overText.text = "Nice Round!";
			}
			else
			{
				_overText.text = "Amazing!";
			}
			_overText.Commit();
			SetPrizeData(0, "none", challenge);

			if(Tango.instance != null && Tango.instance._me != null)
			{
				_player1.SetData(Tango.instance._me.name, Tango.instance._me.lastName, challenge.yourScore.ToString("N0"), Tango.instance._me.photoUrl);
			}
			// The opponent has not played, so "??" stands in for their score.
			_player2.SetData(challenge.otherName, challenge.otherLastName, "??", challenge.otherPhotoUrl);
		}

	}

	public void ClickSendGift()
	{
		// At most once per 24 hours per game; the taunt time is recorded only after the gift is
		// sent.
		if(ChallengeHelper.CanTaunt(_challenge))
		{
			_buttonFeedback.Show("Sent");

			string message = "You just received a gift from a friend!";
			string currency = "coins";

			Tango.instance.SendFreeGift(_challenge.otherSnId, message, currency);

			CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.channel)
			{
			                                  sub1 = TrackingEventSub1.tango, sub2 = TrackingEventSub2.gift, sub3 = currency, sub6 = "send", 
			                                  cnt = 1, target_snId = _challenge.otherSnId
			});
			ChallengeHelper.UpdateTaunt(_challenge);
		}
	}
	
	void ButtonMoreGemsClicked()
	{
		MainUi.instance.ButtonGemStoreClicked();
		return;
	}
	
	void ButtonBuyMoreCoinsClicked()
	{
		// Gems are deducted only if the balance covers the cost; the coins then go to the
		// challenge mode bank and _challengeEnded is cleared.
		if(CDCoinBank.gems.balanceCoinCountIfNoOverdraft(-_moreCoinCost))
		{
			MainUi.instance.HideWindow(this, false, false, false);
			MainUi.instance._gameModeChallenge._coinBank.balanceCoinCountIfNoOverdraft(_moreCoinAmount);
			CDGameScene.instance._challengeEnded = false;
		}
		else
		{
			MainUi.instance.ShowOutOfGems();
		}

		return;
	}
	
	void ButtonBackClicked()
	{
		MainUi.instance.HideWindow(this, false, false, false);
		OnClose();
		return;
	}

	public void ButtonCollectRewardClicked()
	{
		// The animation must run before SetData, because SetData calls SetPrizeData again, which
		// now finds the claim at 1 and zeroes _prizeCount and grays the label.
		if(_challenge.HasPrize())
		{
			_challenge.CollectPrize();

			CollectPrizeVisualisation(_prizeCount, _prizeType, _prizeData0, _prizeData1);
			SetData(_challenge, _inChallengeGame);
			CDServer.instance.PingChallengeListUpdatedCallback();

			MainUi.instance.HideWindow(this, false, false, false);
			OnClose();
		}
		else
		{
			//button is supposed to be grayed out
		}
	}

	/// <summary>
	/// Reports the round from Challenge._currentChallenge, not _challenge, and only when opened
	/// from a challenge game.
	/// </summary>
	public override void OnClose()
	{
		if(_inChallengeGame)
		{
			CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.play)
			                                  {
			                                      sub2 = TrackingEventSub2.challenge, sub3 = "round_" + (Challenge._currentChallenge.IsFirstPlayer() ? "1" : "2"), sub4 = "finish", 
			                                      target_snId = Challenge._currentChallenge.otherSnId
			                                  });

			//show who won the challenge
			MainUi.instance.ShowEndGameChallenge();
		}
	}
}
