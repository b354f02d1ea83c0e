/*
 * Challenge game mode. Saved coins and XP are restored into a ScoreManager. The bank's balance is
 * watched so the challenge ends at zero coins, and the score of the current Challenge is updated
 * as coins are caught.
 */
using System;
using UnityEngine;
public class GameModeChallenge : GameModeBase
{
	public const int _startCoinCount = 35;
	public CDBonusMeter _bonusMeter;
	protected override void Awake()
	{
		base.Awake();
		this._xpManager = new ScoreManager();
		this._xpManager.AddUi(this._experience);
	}
	protected override void RestoreData(PersistedData data)
	{
		// The bank and the XP are reset before saved values are added, so restoring twice does not
		// double them.
		this._coinBank.ResetBank();
		this._coinBank.balanceCoinCountUntilBottom(data.numCoinsModeChallenge);
		this._xpManager.Reset();
		this._xpManager.AddExperience(data.xpAmountModeChallenge);
		MainUi.instance._bonusMeter.SetBonusMeterOnXP(this._xpManager._currentXp);
	}
	public override void StartGameMode()
	{
		base.StartGameMode();
		CDGameScene.instance._challengeEnded = false;
		// StopGameMode removes this handler. Without that, each restart would add it again.
		this._coinBank._onBalanceChangedCallback += this.Handle_coinBank_onBalanceChangedCallback;
		MainUi.instance._friendScore.SetScoreValue(Challenge._currentChallenge.otherScore);
	}
	private void Handle_coinBank_onBalanceChangedCallback(int balance)
	{
		// At zero or fewer coins the challenge is marked ended and the BIG_PUSH consumable is
		// offered, with 8 passed as the last argument.
		if (balance <= 0)
		{
			CDGameScene.instance._challengeEnded = true;
			GemConsumableManager.instance.show(GemConsumableManager.Consumable.BIG_PUSH, false, 8f);
		}
	}
	public override void StopGameMode()
	{
		base.StopGameMode();
		if (this._coinBank != null)
		{
			this._coinBank._onBalanceChangedCallback -= this.Handle_coinBank_onBalanceChangedCallback;
		}
		tk2dTextMesh textCoinsSettlingDown = MainUi.instance._textCoinsSettlingDown;
		if (textCoinsSettlingDown.gameObject.activeSelf)
		{
			textCoinsSettlingDown.gameObject.SetActive(false);
		}
		CDCoinCollector.Reset(false);
	}
	public override void CoinCaptured(Coin coin)
	{
		float exp = coin.getExp();
		this._xpManager.AddExperience(exp);
		// The challenge score is set to the XP manager's current level, not to the raw XP total.
		Challenge._currentChallenge.yourScore = this._xpManager._currentLevel;
		this._bonusMeter.UpdateBar(exp);
	}
}
