/*
 * Runs the bonus window, where players spend gems on a mystery prize or a special coin, or send a
 * daily coin gift to Tango friends. Start writes the two gem costs into their labels. The gift
 * button needs Tango authentication, a non-empty friend list and a full day since the last send
 * before it hides the window and starts the sending coroutine. Purchases take gems first and then
 * start their reward coroutines through CCSceneManager, so the rewards play on after this window
 * is hidden.
 */
using UnityEngine;
using System;
using System.Collections;

public class BonusItemsScreen : FCWindowBase
{
    public int _costMysteryCoin;
    public int _costMysteryPrize;
    public tk2dTextMesh _costMysteryCoinText;
    public tk2dTextMesh _costMysteryPrizeText;

    public static System.DateTime _lastGiftSend;
    public static System.DateTime _lastGiftReceived;

    void Start()
    {
        _costMysteryCoinText.text = _costMysteryCoin.ToString();
        _costMysteryCoinText.Commit();
        _costMysteryPrizeText.text = _costMysteryPrize.ToString();
        _costMysteryPrizeText.Commit();
    }

    void ButtonBackClicked()
    {
        MainUi.instance.HideWindow(this);
    }

    void ButtonAddGemsClicked()
    {
        MainUi.instance.ButtonGemStoreClicked();
    }

    void ButtonSendCoinGifts()
    {
        // Days counts whole days only, so 23 hours 59 minutes since the last send gives 0 and the
        // gift is refused.
        TimeSpan span = DateTime.UtcNow - _lastGiftSend;
        Tango.instance.Authenticate(true);
        if (!Tango.instance._authenticated)
        {
            FCNotification.ShowNotification("You need to be connected to Tango.");
            return;
        }
        if (Tango.instance._friends == null || Tango.instance._friends.Count == 0)
        {
            FCNotification.ShowNotification("You don't have any contacts to send gifts to.");
            return;
        }

        if (span.Days > 0)
        {
            MainUi.instance.HideWindow(this);
            OnTangoGotFriends();
        }
        else
        {
            FCNotification.ShowNotification("You have already sent your friends a gift today.");
        }
    }

    void OnTangoGotFriends()
    {
        // Runs on the global coroutine host rather than on this window, which HideWindow has just
        // been asked to hide.
        CCSceneManager.StartGlobalCoroutine(SendMsgToAllFriends());
    }

    IEnumerator SendMsgToAllFriends()
    {
        string msg = "Did you know that money grows on trees? Here's some free coins!";
        bool success = false;
        // Only friends with the app installed get a gift and a tracking event, spaced 0.5 s apart;
        // the send time is saved only if at least one gift succeeded.
        foreach (TangoFriend friend in Tango.instance._friends)
        {
            if (friend.appInstalled)
            {
                if (Tango.instance.SendFreeGift(friend.id, msg, "coins")) success = true;
                CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.channel) { sub1 = TrackingEventSub1.tango, sub2 = TrackingEventSub2.gift, sub3 = "coins", sub6 = "send", cnt = 1, target_snId = friend.id });
                yield return new WaitForSeconds(0.5f);
            }
        }
        if (success)
        {
            FCNotification.ShowNotification("Your friends received your gifts!");
            _lastGiftSend = DateTime.UtcNow;
            DataPersister.instance.SaveData();
        }
        else
        {
            FCNotification.ShowNotification("Failed to send gifts, try again later.");
        }
    }

    void OnGiftsSent()
    {
        FCNotification.ShowNotification("Your friends have received your gifts!");
    }

    void ButtonBuyMysteryPrize()
    {
        // The negative cost is passed to the gem bank, and a false result leads to the out-of-gems
        // screen instead of a reward.
        if (CDCoinBank.gems.balanceCoinCountIfNoOverdraft(-_costMysteryPrize))
        {
            CCSceneManager.StartGlobalCoroutine(BoughtPrizeCor());
            MainUi.instance.HideWindow(this);
            return;
        }
        MainUi.instance.ShowOutOfGems();
    }
    void ButtonBuyMysteryCoin()
    {
        if (CDCoinBank.gems.balanceCoinCountIfNoOverdraft(-_costMysteryCoin))
        {
            CCSceneManager.StartGlobalCoroutine(BoughtCoinCor());
            MainUi.instance.HideWindow(this);
            return;
        }
        MainUi.instance.ShowOutOfGems();
    }

    public static IEnumerator BoughtPrizeCor()
    {
        yield return new WaitForSeconds(1.0f);
        Prize prize = PrizeCollectionManager.instance.SpawnPrizeItem();
        // Random vectors inside the unit sphere times 360 give Euler angles between -360 and 360
        // on each axis.
        prize.transform.rotation = Quaternion.Euler(UnityEngine.Random.insideUnitSphere * 360);
        ParticleEffectManager.EffectAt(prize.transform.position, ParticleEffectManager.EffectType.CONFETTI);
    }

    public static IEnumerator BoughtCoinCor()
    {
        CoinType type = CoinType.Normal;
        // Integer Random.Range excludes its upper bound, so draws fall on enum values 1 to 7,
        // repeating until a type with a special ability comes up.
        do
        {
            type = (CoinType)UnityEngine.Random.Range(1, 8);
        } while (!Coin.HasSpecialAbility(type));

        Coin coin = Instantiate(CoinDataManager.instance.GetCoinPrefabForType(type)) as Coin;
        // The coin is only a visual here: colliders, its script and gravity are all off, so it
        // cannot collide or fall.
        coin.SetCollidersEnabled(false);
        coin.enabled = false;
        coin.isManaged = true;
        coin._rb.useGravity = false;

        Vector3 posBegin = new Vector3(0, 20f, 0);
        Vector3 posEnd = new Vector3(0, 6f, 0);

        coin.transform.position = posBegin;
        // For about one second of frames, each frame moves the coin 3 × deltaTime of the remaining
        // distance toward posEnd (10% per frame at 30 fps) and turns it up to 270° about x; then
        // the ability fires and the coin is removed.
        for (float i = 0; i < 1; i += Time.deltaTime)
        {
            coin.transform.position += (posEnd - coin.transform.position) * Time.deltaTime * 3;
            coin.transform.rotation = Quaternion.AngleAxis(i * 270, Vector3.right) * Quaternion.AngleAxis(90, Vector3.forward);
            yield return 0;
        }

        Coin.SpecialAbility(type, false);
        ParticleEffectManager.EffectAt(coin.transform.position, ParticleEffectManager.EffectType.FIREWORK);
        Destroy(coin.gameObject);
    }
}
