/*
 * Holds a coin balance that changes by signed amounts. After each applied change it fires
 * _onBalanceChangedCallback with the new total.
 */
using UnityEngine;

public class CDCoinBank
{
    public static CDCoinBank gems = null;

    public event System.Action<int> _onBalanceChangedCallback;

    private int _coinCount = 0;

    public int getCoinCount(){
        return _coinCount;
    }

    public void Reset () {
        _coinCount = 0;
    }


    /// <summary>
    /// Applies the change only if the result stays at or above zero. A refused change leaves the
    /// balance alone, fires no callback and returns false.
    /// </summary>
    public bool balanceCoinCountIfNoOverdraft( int balanceSum ){
        if( _coinCount + balanceSum >= 0 ) {
            _coinCount += balanceSum;

            OnBalanceChanged();

            return true;
        }
        return false;
    }

    /// <summary>
    /// The change is always applied, and the balance is clamped to 0. Any shortfall comes back as a
    /// negative number: a balance of 10 with -15 returns -5 and leaves 0.
    /// </summary>
    public int balanceCoinCountUntilBottom( int balanceSum ){
        _coinCount += balanceSum;
        if( _coinCount < 0 ) {
            int overdraft = _coinCount;
            _coinCount = 0;

            OnBalanceChanged();

            return overdraft;
        }

        OnBalanceChanged();
        return 0;
    }

    public void ResetBank() {
        _coinCount = 0;
    }

    private void OnBalanceChanged() {
        if( _onBalanceChangedCallback != null ) {
            _onBalanceChangedCallback( _coinCount );
        }
    }
}
