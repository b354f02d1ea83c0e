/*
 * A trigger that settles every coin or prize that enters it. When _isCollectingInBank is set, the
 * item is collected: its value feeds the combo, the game mode and OnCollect run, and effects play.
 * A collected prize shows the prize screen and uploads a "won" event. Otherwise the item is lost:
 * a sound and a mud splash play, and a lost prize may offer the help slideout and uploads a "lose"
 * event. Static counters tally won and lost normal and bonus coins across every collector until
 * Reset, which can upload them first.
 */
using UnityEngine;

public class CDCoinCollector : MonoBehaviour
{
    /// <summary>
    /// When true this trigger collects coins for the player; when false, whatever enters it counts
    /// as lost.
    /// </summary>
    public bool _isCollectingInBank = false;

    /// <summary>
    /// These counters are static, so every collector instance adds to the same totals, and they
    /// last until Reset.
    /// </summary>
    private static int _normalCoinsLost;
    private static int _normalCoinsWon;
    private static int _bonusCoinsLost;
    private static int _bonusCoinsWon;

    /// <summary>
    /// Running total of collected prizes passed to the tutorial popup; Reset does not clear it.
    /// </summary>
    public static int _collectedPrizes = 0;

    /// <summary>
    /// With tracking on, uploads one event per counter that is above zero. All four counters are
    /// then zeroed whether or not tracking was on.
    /// </summary>
    public static void Reset(bool tracking=false) {
        if (tracking) {
            if (_normalCoinsWon > 0) {
                CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.play) {
                    sub2 = TrackingEventSub2.coin,
                    sub3 = "won",
                    cnt = _normalCoinsWon
                });
            }

            if (_normalCoinsLost > 0) {
                CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.play) {
                    sub2 = TrackingEventSub2.coin,
                    sub3 = "lose",
                    cnt = _normalCoinsLost
                });
            }

            if (_bonusCoinsWon > 0) {
                CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.play) {
                    sub2 = TrackingEventSub2.bonus_coin,
                    sub3 = "won",
                    cnt = _bonusCoinsWon
                });
            }

            if (_bonusCoinsLost > 0) {
                CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.play) {
                    sub2 = TrackingEventSub2.bonus_coin,
                    sub3 = "lose",
                    cnt = _bonusCoinsLost
                });
            }


        }

        _normalCoinsLost = 0;
        _normalCoinsWon = 0;
        _bonusCoinsLost = 0;
        _bonusCoinsWon = 0;
    }

    void OnTriggerEnter(Collider other)
    {
        Coin tCollectableBasic = other.GetComponent<Coin>();
        // Setting _collected first makes each coin count once, even if it touches several
        // collector triggers.
        if (null != tCollectableBasic && tCollectableBasic._collected == false)
        {
            tCollectableBasic._collected = true;
            if (_isCollectingInBank == true)
            {
                CoinDataManager.instance.AddCoinForCombo(tCollectableBasic._value);

                MainUi.instance._gameModeCurrent.CoinCaptured(tCollectableBasic);
                tCollectableBasic.OnCollect();

                // Relies on CoinType ordering: types declared before Prize take the coin path, and
                // the rest are cast to Prize.
                if (tCollectableBasic._type < CoinType.Prize)
                {
                    // Normal, silver and giant coins count as normal; any other type below Prize
                    // counts as bonus.
                    if (tCollectableBasic._type == CoinType.Normal ||
                        tCollectableBasic._type == CoinType.SilverCoin ||
                        tCollectableBasic._type == CoinType.GiantCoin)
                    {
                        _normalCoinsWon += 1;
                    }
                    else
                    {
                        _bonusCoinsWon += 1;
                    }

                    /* extra coins */
                    if (tCollectableBasic._type == CoinType.Normal ||
                        tCollectableBasic._type == CoinType.SilverCoin ||
                        tCollectableBasic._type == CoinType.GiantCoin)
                    {
                        ParticleEffectManager.EffectAt(other.transform.position, ParticleEffectManager.EffectType.COIN_COLLECTED);
                        // Pitch is drawn between 0.98 and 1 for each pickup.
                        AudioPlayer.instance.PlayRandomSound(1f + Random.Range(-0.02f, 0f), AudioPlayer.SoundType.Extra_Coin, 0f, Random.Range(-0.01f, 0.01f));
                    }

                    /* bonus coins */
                    else
                    {
                        MainUi.instance._tutorialPopup.OnCoinCollected(1);

                        AudioPlayer.instance.PlayRandomSound(1f + Random.Range(-0.02f, 0f), AudioPlayer.SoundType.Special_Coin_Collect, 0f, Random.Range(-0.01f, 0.01f));
                    }
                }

                // if prize
                else
                {
                    // Incremented before the tutorial call, so the popup receives a count that
                    // includes this prize.
                    _collectedPrizes += 1;
                    CDTutorialPopup.instance.OnPrizeCollected(_collectedPrizes);
                    Prize prize = (Prize)tCollectableBasic;

                    PrizeScreenCollectedRollout.ShowPrizeScreenCollectedRollout( prize._set._prizeId, prize._id );

                    CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.play)
                    {
                        sub2 = TrackingEventSub2.prize,
                        sub3 = "won",
                        sub6 = prize._set._name + " " + prize._id,
                        cnt = 1
                    });
                }
            }
            else
            {
                // Show Help me popup
                if (tCollectableBasic._type == CoinType.Prize)
                {
                    AudioPlayer.instance.PlayRandomSound(1f, AudioPlayer.SoundType.Aww, 0f, 0f);

                    // The help slideout appears only when asking for help is allowed and the
                    // level-up popup is not showing.
                    if( TangoHelper.CanAskForHelp() && !CDLevelUpPopup.instance._isShowing) {
                        CDSaveThePrizeSlideout._instance.Show( (Prize)tCollectableBasic );
                    }

                    Prize prize = (Prize)tCollectableBasic;

                    CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.play)
                    {
                        sub2 = TrackingEventSub2.prize,
                        sub3 = "lose",
                        sub6 = prize._set._name + " " + prize._id,
                        cnt = 1
                    });
                }
                else
                {
                    // Only the exact Prize type takes the lost-prize path above; every other type
                    // lands here and is tallied as a normal or bonus loss.
                    if (tCollectableBasic._type == CoinType.Normal ||
                        tCollectableBasic._type == CoinType.SilverCoin ||
                        tCollectableBasic._type == CoinType.GiantCoin)
                    {
                        _normalCoinsLost += 1;
                    }
                    else
                    {
                        _bonusCoinsLost += 1;
                    }


                    AudioPlayer.instance.PlayRandomSound(1f, AudioPlayer.SoundType.Coin_Fall, 0f, 0f);
                }

                // The splash plays for every lost item, prize or coin.
                ParticleEffectManager.EffectAt(other.transform.position, ParticleEffectManager.EffectType.MUD_SPLASH);
            }
        }
    }
}
