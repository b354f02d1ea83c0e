/*
 * Runs an in-app purchase window that fills its package slots from the IAP manager's coin or gem
 * lists, starts purchases and credits bought amounts to the matching bank. Showing the window
 * registers three callbacks with the IAP manager and requests a purchase-data refresh, and closing
 * removes them. The _waitingForStore flag blocks new purchases and closing while a store request
 * is pending. On refresh, the first owed SKU is credited at once, or else the first unconsumed SKU
 * is sent to be consumed.
 */
using UnityEngine;
using System.Collections.Generic;

public class CoinStore : FCWindowBase
{
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened CoinStore.
    /// </summary>
    public static CoinStore instance;

    public tk2dTextMesh _textTitle;
    public CoinPackage[] _packages;

    /// <summary>
    /// Set when a purchase or recovery starts, and cleared by PurchaseSuccess or PurchaseFail.
    /// While it is true, BuyCoinPack returns early and CanClose is false.
    /// </summary>
    bool _waitingForStore;

    void Awake()
    {
        instance = this;
    }

    public override void AfterShow()
    {
        base.AfterShow();

        // Callbacks are added before the refresh so RefreshPurchaseDataCallback is registered when
        // refreshed data arrives.
        IAPManager.instance.AddCallbacks(PurchaseSuccess, PurchaseFail, RefreshPurchaseDataCallback);
        IAPManager.instance.RefreshPurchaseData(null, true);
    }

    void RefreshPurchaseDataCallback()
    {
        ConsoleLog.instance.AddMessage("CoinStore: RefreshPurchaseDataCallback");

        foreach (CoinPackage pack in _packages)
        {
            string productID = pack._iap._sku;

            // Owed SKUs are checked before unconsumed ones for each package, and the loop stops
            // after the first hit, so at most one package is handled per refresh.
            if (IAPManager.instance.HasOwedSku(productID))
            {
                ConsoleLog.instance.AddMessage("IAPScreen: found owed sku: " + productID);
                _waitingForStore = true;
                // Credits the package as a completed purchase; PurchaseSuccess clears the flag set
                // just above.
                PurchaseSuccess(productID);
                break;
            }
            else if (IAPManager.instance.HasUnconsumedSku(productID))
            {
                ConsoleLog.instance.AddMessage("IAPScreen: found unconsumed sku: " + productID);
                _waitingForStore = true;
                // The flag stays set here, so the window cannot buy or close until a success or
                // fail callback runs.
                IAPManager.instance.ConsumeSku(productID);
                break;
            }
        }
    }

    public void SetTitle(string title)
    {
        _textTitle.text = title;
        _textTitle.Commit();
    }

    public override void OnClose()
    {
        base.OnClose();

        IAPManager.instance.RemoveCallbacks(PurchaseSuccess, PurchaseFail, RefreshPurchaseDataCallback);
    }

    void ButtonBackClicked()
    {
        if (!CanClose()) return;

        MainUi.instance.HideWindow(this);
    }

    public override bool CanClose()
    {
        return !_waitingForStore;
    }

    public enum Currency
    {
        US_Dollar = 0
    }

    public static char GetCurrencySymbol(Currency currency)
    {
        switch (currency)
        {
            case Currency.US_Dollar:
                return '$';
        }

        return '?';
    }

    public enum ProductType
    {
        Coin,
        Gem
    }

    public void BuyCoinPack(CoinPackage pack)
    {
        // Ignores a second purchase while one is still pending.
        if (_waitingForStore) return;

        _waitingForStore = true;

        // Any product type other than Coin is tracked as gems.
        TrackingEventSub1 t1 = (pack._iap._productType == ProductType.Coin) ? TrackingEventSub1.coins : TrackingEventSub1.gems;
        string sub5 = pack._iap._sku;
        // Two events go with the purchase: one records the product count bought, the other records
        // the price spent in USD.
        List<TrackingEvent> events = new List<TrackingEvent> {
            new TrackingEvent( TrackingEventCategory.purchase ) {
                sub1 = t1,
                sub2 = (CDGameScene.instance.mode == CDGameScene.GameMode.Normal ? TrackingEventSub2.store_nest : TrackingEventSub2.store_event),
                sub4 = pack._iap._productType.ToString(),
                sub5 = sub5,
                val = pack._iap._productCount,
                cnt = 1
            },
            new TrackingEvent( TrackingEventCategory.spend ) {
                sub1 = t1,
                sub4 = pack._iap._productType.ToString(),
                sub5 = sub5,
                sub6 = TrackingEventSub6.USD.ToString(),
                val = pack._iap._productPrice,
                cnt = 1
            }
        };

        IAPManager.instance.Purchase( pack._iap._sku, events );
    }

    void PurchaseSuccess(string sku)
    {
        _waitingForStore = false;
        // If no package has this SKU, the flag is still cleared but nothing is credited.
        foreach (CoinPackage pack in _packages)
        {
            if (pack._iap._sku == sku)
            {
                CoinPackPurchased(pack);
                break;
            }
        }
    }

    void PurchaseFail(string error)
    {
        _waitingForStore = false;

        ConsoleLog.instance.AddMessage(error);
    }

    void CoinPackPurchased(CoinPackage pack)
    {
        IAPManager.instance.AddPurchasedSku(pack._iap._sku);

        // For example, a Coin pack with _productCount 500 adds 500 to the normal-mode coin bank;
        // every other type goes to the gem bank.
        if (pack._iap._productType == ProductType.Coin)
            MainUi.instance._gameModeNormal._coinBank.balanceCoinCountUntilBottom(pack._iap._productCount);
        else
            CDCoinBank.gems.balanceCoinCountUntilBottom(pack._iap._productCount);

        // The flag is already false here, so CanClose passes and the window hides.
        ButtonBackClicked();
    }

    public void SetupInventoryCoins()
    {
        _textTitle.text = "Coin Store";
        _textTitle.Commit();

        CDServer.instance.UploadUserEvent( new TrackingEvent( TrackingEventCategory.ui ) {
            sub1 = TrackingEventSub1.buy_coins,
            cnt = 1
        } );

        for (int i = 0; i < _packages.Length; ++i)
        {
            // Slot i takes the manager's i-th coin package, so _coinPackages needs at least as
            // many entries as _packages.
            _packages[i]._iap = IAPManager.instance._coinPackages[i];
            _packages[i].Commit();
        }
    }

    public void SetupInventoryGems()
    {
        _textTitle.text = "Gem Store";
        _textTitle.Commit();

        CDServer.instance.UploadUserEvent( new TrackingEvent( TrackingEventCategory.ui ) {
            sub1 = TrackingEventSub1.buy_gems,
            cnt = 1
        } );

        for (int i = 0; i < _packages.Length; ++i)
        {
            _packages[i]._iap = IAPManager.instance._gemPackages[i];
            _packages[i].Commit();
        }
    }
}
