/*
 * Displays a coin bank's balance, pushed through the callback hooked in AddCoinBank, and a
 * per-frame recharge countdown. CoinBankChallengeUi declares an empty Update, which Unity calls in
 * place of the base one, so its timer text never refreshes.
 */
using UnityEngine;

public class CoinBankChallengeUi : CoinBankUi {
	void Update(){}
}

public class CoinBankUi : MonoBehaviour {
	
	public tk2dTextMesh _txtTimer;
	public tk2dTextMesh _txtBalance;

	private int _remainingTime;
	private int _lastTime;
	
	private CDCoinBank _bank;

	public void AddCoinBank(CDCoinBank bank) {
		_bank = bank;
		_bank._onBalanceChangedCallback += CoinBalanceUpdated;
	}
	
	void Update(){
		if (_txtTimer != null)
		{
			// Regen rate rounded, minus the recharge timer rounded up: for example, 60 and 12.3
			// give 60 - 13 = 47.
			_remainingTime = Mathf.RoundToInt(
                MainUi.instance._gameModeNormal._coinRegenRateOnline) -
				Mathf.CeilToInt(MainUi.instance._gameModeNormal._timerCoinRecharge);
			
			// The text is rewritten and committed only when the whole-number value changes.
			if (_remainingTime != _lastTime)
			{
				_txtTimer.text = _remainingTime.ToString();
				_txtTimer.Commit();
				_lastTime = _remainingTime;
			}
		}
			
	}

	void CoinBalanceUpdated(int balance){
		_txtBalance.text = balance.ToString();
		_txtBalance.Commit();
	}
}
