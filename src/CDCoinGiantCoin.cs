/*
 * A giant coin that fires the giant-coin slam ability on its first contact with something, unless
 * it is managed or came from a pattern. A static timestamp spaces slams from all giant coins at
 * least half a second apart.
 */
using UnityEngine;
using System.Collections;

public class CDCoinGiantCoin : Coin
{
    public bool _didOnCollisionmGroundEvent;

    private static float _timeAtLastSlam = 0f;
    private static float _timeDelayForNextSlam = 0.5f;

    protected override void SetIsManaged (bool managed) {
        base.SetIsManaged(managed);
        if(managed) {
            // giant coins from patterns don't activate the onhitground effect
            _didOnCollisionmGroundEvent = true;
        }
    }

    private void OnCollisionStay(Collision collision ){
        if (!_didOnCollisionmGroundEvent && !_isLoadedFromPattern) {
            // The flag is set before the time check, so a slam skipped for timing is never
            // retried. For example, with the last slam at 10.0, contact at 10.4 gives 9.9, which
            // is not above 10.0.
            _didOnCollisionmGroundEvent = true;

            if (Time.time - _timeDelayForNextSlam > _timeAtLastSlam)
            {
                _timeAtLastSlam = Time.time;
                OnHitGround();
            }
        }
    }

    private IEnumerator AutoTrigger(){
        yield return new WaitForSeconds( 2f );
        _didOnCollisionmGroundEvent = true;
    }

    private void OnHitGround()
    {
        Coin.SpecialAbility(CoinType.GiantCoin);
    }

}
