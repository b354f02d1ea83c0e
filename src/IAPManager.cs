using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class IAPPackageData {
    public const string IAP_BUNDLE_PREFIX = "";

    public CoinStore.ProductType _productType;
    public float _productPrice;
    public int _productCount;
    public float _discountPercentage;
    public string _sku;
    public IAPPackageData(CoinStore.ProductType productType, float price, int count, float discount, string sku) {
        _productType = productType;
        _productPrice = price;
        _productCount = count;
        _discountPercentage = discount;
        _sku = IAP_BUNDLE_PREFIX + sku;
    }
}

public class IAPManager {
    public const string SKU_PREFIX = "";
    public Dictionary<string, string> _skuPrices = new Dictionary<string, string>();
    public HashSet<string> _unconsumedPurchases = new HashSet<string>();     // skus purchased but not consumed yet
    public IAPPackageData[] _coinPackages;
    public IAPPackageData[] _gemPackages;

    private bool _billingPreSupported;

    public bool _billingSupported;
    private IapStoreState _iapStoreState;
    private bool _dontConsumeNext;

    private bool _gotTuningData;
    private IapStoreState _pendingIapCommand;
    private string _pendingIapSku;
    private bool _pendingIapForceQueryInventory;
    private List<TrackingEvent> _pendingTrackingEvents;
    private string _purchaseError;
    private string _purchaseSku;
    private string _billingInitError;
    private List<TrackingEvent> _eventsToUploadOnReceiptVerification;
    public static IAPManager instance;

    private bool _restorePurchasesAttempt;

    private float _nextQueryInventoryTime;
    private float _pendingSkuMessageNextTime;     // to spam the user less, remember how often we tell them there's a gem/coin waiting for them
    private int _queryInventoryRetries;

    private class GenericStoreProduct {
        public string productId;
        public string price;
        [NonSerialized]
        public GooglePurchase.GooglePurchaseState purchaseState;
    }



    public IAPManager () {
        instance = this;
        _billingPreSupported = false;
        _billingSupported = false;

        // set up products
        _coinPackages = new IAPPackageData[4];
        _coinPackages[0] = new IAPPackageData(CoinStore.ProductType.Coin, 0.99f, 55, 10.0f, "coins_55");
        _coinPackages[1] = new IAPPackageData(CoinStore.ProductType.Coin, 1.99f, 115, 15.0f, "coins_115");
        _coinPackages[2] = new IAPPackageData(CoinStore.ProductType.Coin, 9.99f, 600, 20.0f, "coins_600");
        _coinPackages[3] = new IAPPackageData(CoinStore.ProductType.Coin, 19.99f, 1300, 30.0f, "coins_1300");

        _gemPackages = new IAPPackageData[4];
        _gemPackages[0] = new IAPPackageData(CoinStore.ProductType.Gem, 0.99f, 11, 10.0f, "gems_11");
        _gemPackages[1] = new IAPPackageData(CoinStore.ProductType.Gem, 1.99f, 23, 15.0f, "gems_23");
        _gemPackages[2] = new IAPPackageData(CoinStore.ProductType.Gem, 9.99f, 120, 20.0f, "gems_120");
        _gemPackages[3] = new IAPPackageData(CoinStore.ProductType.Gem, 19.99f, 260, 30.0f, "gems_260");

        ConsoleLog.instance.AddMessage("IAPManager init", false);
        GoogleIABManager.billingSupportedEvent += BillingSupportedEvent;      // service has been started and is set up. Ready to process querys, purchases etc.
        GoogleIABManager.billingNotSupportedEvent += BillingNotSupportedEvent;    // Billing is not supported.  Taking this as a failure
        GoogleIABManager.queryInventorySucceededEvent += QueryInventoryEventAndroid;  // only doing 1 query at a time so any event should suffice
        GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailedEvent;    // There should not be any reason for a query failure but clear billingSupported flags.
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += PurchaseCompleteAwaitingVerificationEvent;    // will need to perform server-side validation with (data) then call PurchaseVerified to remove the SKU on the device.
        GoogleIABManager.purchaseSucceededEvent += PurchaseSucceededEvent;    // purchase confirmed and needs to be used.
        GoogleIABManager.purchaseFailedEvent += PurchaseFailedEvent;    // shouldn't happen but would require some recovery since user isn't sure what is owned

        GoogleIABManager.consumePurchaseSucceededEvent += ConsumePurchasedEventAndroid;    // should prompt the user to clear their SKU and if user is verified it will call back down this chain with PurchaseAttribute.Succeeded.
        GoogleIABManager.consumePurchaseFailedEvent += ConsumePurchasedFailEvent;    // this means the user purchased but the app didn't remove the SKU.

        _queryInventoryRetries = 0;

        if (_billingSupported == false) {
            if (_billingPreSupported) {
                BillingSupportedEvent();
            }
            else {
                GoogleIAB.enableLogging(false);
                GoogleIAB.setAutoVerifySignatures(true);
                GoogleIAB.init("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
            }
        }
    }

    public void AfterLoaded () {
    }
    public bool IsValidSku (string sku) {
        if (string.IsNullOrEmpty(sku)) {
            return false;
        }
        else if (_skuPrices != null &&
                 _skuPrices.ContainsKey(sku)) {
            return true;
        }
        else {
            return false;
        }
    }
    public void RestorePurchases () {
        string sku = HasOwedOrUnconsumedSku();
        if (string.IsNullOrEmpty(sku) == false) {
            ShowPendingSkuDialog(sku, true, true);
        }
        else {
            if (_billingPreSupported == false ||
                _billingSupported == false) {
                ShowAlert("Restore Purchases Failed", "Restore Purchases failed: billing is not supported. Restarting the app or your phone might fix this.", "OK");
            }
            else {
                _restorePurchasesAttempt = true;
                RefreshPurchaseData(null, true);
            }
        }
    }
    public void RefreshPurchaseData (string sku = null, bool force = true) {
        if (string.IsNullOrEmpty(sku) == false &&
            HasUnconsumedSku(sku)) {
            RunQueryInventoryCb();
        }
        else if (string.IsNullOrEmpty(sku) == false &&
                 HasOwedSku(sku)) {
            RunQueryInventoryCb();
        }
        else if (_billingPreSupported == true) {
            _billingInitError = null;
            _queryInventoryRetries = 0;
            QueryInventory(force);
        }
    }

    private void BillingSupportedEvent () {
        _billingPreSupported = true;
        ConsoleLog.instance.AddMessage("BillingSupportedEvent", false);
        QueryInventory();
    }
    private void QueryInventory (bool force = true) {
        IAPManagerBehavior.instance.StartCoroutine(QueryInventoryCor(force));
    }
    private IEnumerator QueryInventoryCor (bool force) {
        if (_iapStoreState != IapStoreState.nothing) {
            ConsoleLog.instance.AddMessage("QueryInventoryCor: not querying inventory because we're already doing something: " + _iapStoreState.ToString(), false);
            if (_iapStoreState != IapStoreState.doingQueryInventory) {
                _pendingIapCommand = IapStoreState.doingQueryInventory;
                _pendingIapForceQueryInventory = force;
            }
        }
        else if (_billingPreSupported == true) {
            if (force == true ||
                Time.time >= _nextQueryInventoryTime) {
                _nextQueryInventoryTime = Time.time + 30.0f;
                QueryInventoryInternal();
            }
            else {
                ConsoleLog.instance.AddMessage("QueryInventoryCor: not querying inventory because time. " + Time.time.ToString() + " vs " + _nextQueryInventoryTime, false);
            }
        }
        else {
            ConsoleLog.instance.AddMessage("QueryInventoryCor: not querying inventory because _billingPreSupported = false", false);
        }
        yield break;
    }
    private void QueryInventoryInternal () {
        // all known skus we want to ask the store about
        List<string> allSkus = new List<string>();
        for (int i = 0; i < _gemPackages.Length; ++i) {
            IAPPackageData package = _gemPackages[i];
            if (package._sku != null) {
                allSkus.Add(package._sku);
            }
        }
        for (int i = 0; i < _coinPackages.Length; ++i) {
            IAPPackageData package = _coinPackages[i];
            if (package._sku != null) {
                allSkus.Add(package._sku);
            }
        }
        if (_iapStoreState != IapStoreState.nothing) {
            ConsoleLog.instance.AddMessage("QueryInventoryInternal: not querying inventory because we're already doing something: " + _iapStoreState.ToString(), false);
            _pendingIapCommand = IapStoreState.doingQueryInventory;
            _pendingIapForceQueryInventory = true;
        }
        else {
            ConsoleLog.instance.AddMessage("QueryInventoryInternal: querying inventory", false);
            IAPManagerBehavior.instance.RunIapStoreWaiter();
            _iapStoreState = IapStoreState.doingQueryInventory;
            GoogleIAB.queryInventory(allSkus.ToArray());
        }
    }

    private void BillingNotSupportedEvent (string error) {
        _billingSupported = false;
        _iapStoreState = IapStoreState.nothing;   // just to be sure
        ConsoleLog.instance.AddMessage("BillingNotSupportedEvent", false);
        ConsoleLog.instance.AddMessage(error, false);
    }
    private void QueryInventoryEventAndroid (List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) {
        List<GenericStoreProduct> allSkus = new List<GenericStoreProduct>();
        foreach (GoogleSkuInfo info in skus) {
            allSkus.Add(new GenericStoreProduct() {
                productId = info.productId,
                price = info.price
            });
        }
        List<GenericStoreProduct> allPurchases = new List<GenericStoreProduct>();
        foreach (GooglePurchase purchase in purchases) {
            allPurchases.Add(new GenericStoreProduct() {
                productId = purchase.productId,
                purchaseState = purchase.purchaseState
            });
        }
        QueryInventoryEvent(allSkus, allPurchases);
    }
    private void QueryInventoryEvent (List<GenericStoreProduct> skus, List<GenericStoreProduct> purchases) {
        ConsoleLog.instance.AddMessage("QueryInventoryEvent success", false);
        _billingSupported = true;
        _iapStoreState = IapStoreState.nothing;

        // register all the known skus prices
        foreach (var product in skus) {
            if (!_skuPrices.ContainsKey(product.productId)) {
                _skuPrices.Add(product.productId, product.price);
            }
            ConsoleLog.instance.AddMessage("IAP: got product. sku(" + product.productId + ") price(" + product.price + ")", false);
        }

        // see if there's any unconsumed purchases and handle previously purchased SKUs
        bool ownedSkus = false;
        _unconsumedPurchases.Clear();
        string optaxSku = null;
        foreach (var purchase in purchases) {
            if (purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased) {
                ConsoleLog.instance.AddMessage("got unconsumed purchase. saving it. sku(" + purchase.productId + ") status(" + purchase.purchaseState + ")", false);
                _unconsumedPurchases.Add(purchase.productId);
                if (purchase.productId.Contains("promo")) {
                    // stash optax sku and use it last
                    optaxSku = purchase.productId;
                }
                else {
                    ShowPendingSkuDialog(purchase.productId, _restorePurchasesAttempt);
                    optaxSku = null;
                }
                ownedSkus = true;
            }
        }

        // show optax sku last
        if (!string.IsNullOrEmpty(optaxSku)) {
            ShowPendingSkuDialog(optaxSku, _restorePurchasesAttempt);
        }

        // if we have any owed SKUs then mark ourselves as owning them
        if (DataPersister.instance != null &&
            DataPersister.instance._data != null &&
            DataPersister.instance._data.owedSkus != null) {
            foreach (string sku in DataPersister.instance._data.owedSkus) {
                ShowPendingSkuDialog(sku);
                ownedSkus = true;
                break;
            }
        }

        // tell user they have no purchases to restore
        if (_restorePurchasesAttempt == true) {
            _restorePurchasesAttempt = false;
            if (ownedSkus == false) {
                ShowNoPurchasesToRestoreDialog();
            }
        }

        RunQueryInventoryCb();
    }
    public void ShowNoPurchasesToRestoreDialog () {
        ShowAlert("Restore Purchases Failed", "We couldn't find any purchases to be restored.", "OK");
    }
    public void ShowPendingSkuDialog (string sku, bool force = false, bool showNoPurchasesToRestoreForPromo = false) {
        bool show = false;
        if (force == true || Time.time >= _pendingSkuMessageNextTime) {
            show = true;
            _pendingSkuMessageNextTime = Time.time + 5 * 60.0f;   // repeat after 5 minutes
        }

        if (show == true) {
            string currencyText = null;
            if (sku.Contains("gem")) {
                currencyText = "To get your gems, open up the Gem Store.\n";
            }
            else {
                currencyText = "To get your coins, open up the Coin Store.\n";
            }

            if (show == true) {
                string msg = string.Format("You have a purchase waiting for you: {0}.\n{1}", sku, currencyText);
                ShowAlert("Found Pending Purchase!", msg, "OK");
            }
        }
    }
    private void ShowAlert (string title, string msg, string buttonText) {
#if !UNITY_EDITOR && UNITY_ANDROID
        EtceteraAndroid.showAlert(title, msg, buttonText);
#endif
    }
    //android note: this happens immediately upon querying inventory if there is a skuID that we don't know about
    // but a better example of this is when you have already bought something and purchase it again.
    public void QueryInventoryFailedEvent (string error) {
        ConsoleLog.instance.AddMessage("QueryInventoryFailedEvent", false);
        ConsoleLog.instance.AddMessage(error, false);
        _billingInitError = error;
        _iapStoreState = IapStoreState.nothing;
        _billingSupported = false;
        if (_restorePurchasesAttempt == true) {
            _restorePurchasesAttempt = false;
            ShowAlert("Restore Purchases Failed", "Restore Purchases failed: could not query the store. " + error, "OK");
        }

        if (_queryInventoryRetries <= 4) {
            _queryInventoryRetries++;
            QueryInventoryInternal();
        }
        else {
            RunFailCb(error);
        }
    }
    public void PurchaseWithoutConsume (string sku) {
        AddCallbacks(null, PurchaseWithoutConsumeFailCallback, null);
        Purchase(sku, null);
        _dontConsumeNext = true;
    }
    private void PurchaseWithoutConsumeFailCallback (string errorMsg) {
        RemoveCallbacks(null, PurchaseWithoutConsumeFailCallback, null);
        ConsoleLog.instance.AddMessage("PurchaseWithoutConsume error: " + errorMsg, false);
    }
    public void Purchase (IAPPackageData package, List<TrackingEvent> eventsToUploadOnReceiptVerification) {
        Purchase(package._sku, eventsToUploadOnReceiptVerification);
    }
    public void Purchase (string sku, List<TrackingEvent> eventsToUploadOnReceiptVerification) {
        ConsoleLog.instance.AddMessage("Purchase: " + sku, false);
        if (HasOwedSku(sku) == true) {
            ConsoleLog.instance.AddMessage("Purchase: already own sku. " + sku, false);
            RunSuccessCb(sku);
        }
        else if (HasUnconsumedSku(sku) == true) {
            ConsoleLog.instance.AddMessage("Purchase: already own sku, but need to consume it. " + sku, false);
            ConsumeSku(sku);
        }
        else {
            _dontConsumeNext = false;
            if (_iapStoreState != IapStoreState.nothing) {
                if (_iapStoreState == IapStoreState.doingQueryInventory) {
                    // no worries, was just trying to query
                }
                else {
                    RunFailCb("Error: invalid state for purchase: " + _iapStoreState.ToString());
                }
                _pendingIapCommand = IapStoreState.doingPurchase;
                _pendingIapSku = sku;
                _pendingTrackingEvents = eventsToUploadOnReceiptVerification;
            }
            else {
                if (_billingSupported == false) {
                    if (string.IsNullOrEmpty(_billingInitError)) {
                        RunFailCb("Error: Store initialization failed.");
                    }
                    else {
                        RunFailCb("Store error: " + _billingInitError);
                    }
                    RefreshPurchaseData(null, true);
                }
                else {
                    _iapStoreState = IapStoreState.doingPurchase;
                    _purchaseSku = sku;
                    _eventsToUploadOnReceiptVerification = eventsToUploadOnReceiptVerification;
                    IAPManagerBehavior.instance.RunIapStoreWaiter();
                    SocialNetworkFacebook.SetPortraitEnabled();
                    GoogleIAB.purchaseProduct(_purchaseSku, DataPersister.instance._data.guid);
                }
            }
        }
    }
    public void ConsumeSku (string sku) {
        ConsoleLog.instance.AddMessage("ConsumeSku: " + sku, false);

        if (_billingSupported == false) {
            if (string.IsNullOrEmpty(_billingInitError)) {
                RunFailCb("Error: Store initialization failed.");
            }
            else {
                RunFailCb("Store error: " + _billingInitError);
            }
            RefreshPurchaseData(null, true);
        }
        else {
            if (_iapStoreState != IapStoreState.nothing) {
                if (_iapStoreState == IapStoreState.doingQueryInventory) {
                    // no worries, was just trying to query
                }
                else {
                    RunFailCb("Error: invalid state for consume: " + _iapStoreState.ToString());
                }
                _pendingIapCommand = IapStoreState.doingConsume;
                _pendingIapSku = sku;
            }
            else {
                _iapStoreState = IapStoreState.doingConsume;
                _purchaseSku = sku;
                IAPManagerBehavior.instance.RunIapStoreWaiter();
                GoogleIAB.consumeProduct(sku);
            }
        }
    }
    //transactionData is json
    //signature is concat of base64
    private void PurchaseCompleteAwaitingVerificationEvent (string purchaseData, string signature) {
        ConsoleLog.instance.AddMessage("Purchase complete. awaiting verification. " + purchaseData, false);
    }
    private void PurchaseSucceededEvent (GooglePurchase purchase) {
        SocialNetworkFacebook.SetPortraitDisabled();
        if (purchase == null ||
            string.IsNullOrEmpty(purchase.productId) == true) {
            CDServer.instance.UploadUserError("IAP", "error: GooglePurchase or productId is null", 0);
            DataPersister.instance._data.shady = true;
            PurchaseFailedEvent("Store error. Please try again.");
        }
        else {
            PurchaseSucceededEvent(new GenericStoreProduct() {
                productId = purchase.productId,
            });
        }
    }
    private void PurchaseSucceededEvent (GenericStoreProduct purchase) {
        if (ConsoleLog.instance != null) {
            ConsoleLog.instance.AddMessage(string.Format("Purchase success. Now consuming product: {0}", purchase.productId), false);
        }
        else {
            Debug.Log(string.Format("Purchase success. Now consuming product: {0}", purchase.productId));
        }
        _purchaseError = null;
        if (_dontConsumeNext == true) {
            _dontConsumeNext = false;
            _iapStoreState = IapStoreState.nothing;
        }
        else {
            _iapStoreState = IapStoreState.doingConsume;
            IAPManagerBehavior.instance.RunIapStoreWaiter();
            GoogleIAB.consumeProduct(purchase.productId);
        }
    }

    public void PurchaseFailedEvent (string error) {
        if (ConsoleLog.instance != null) {
            ConsoleLog.instance.AddMessage("PurchaseFailedEvent: " + error, false);
        }
        else {
            Debug.Log("PurchaseFailedEvent: " + error);
        }

        if (error.Contains("-1002:Bad response received")) {
            _pendingIapCommand = _iapStoreState;
            _pendingIapSku = _purchaseSku;
            _pendingTrackingEvents = _eventsToUploadOnReceiptVerification;
        }
        else if (error.Contains("7:Item Already Owned")) {
            _pendingIapCommand = IapStoreState.doingConsume;
            _pendingIapSku = _purchaseSku;
        }
        else {
            SocialNetworkFacebook.SetPortraitDisabled();
            _purchaseError = error;
            _iapStoreState = IapStoreState.nothing;
            RunFailCb(error);
        }
    }

    // this case we haven't received a timeout nor did google call back to query or purchase
    //  meaning that the user has backgrounded the app and cancelled the store
    // we're waiting several seconds to give it a change to callback with an actual error
    //  if it doesn't, we run a generic 'purchase cancelled' cb
    public void OnResumePause () {
        IAPManagerBehavior.instance.RunIapFailWaiter("Purchase cancelled.");
    }
    public void AfterFailWait (string error) {
        if (ConsoleLog.instance != null) {
            ConsoleLog.instance.AddMessage("PurchaseFailedEvent - AfterFailWait: " + error, false);
        }
        else {
            Debug.Log("PurchaseFailedEvent - AfterFailWait: " + error);
        }
        SocialNetworkFacebook.SetPortraitDisabled();
        _purchaseError = error;
        _iapStoreState = IapStoreState.nothing;
        RunFailCb(error);
    }

    private void ConsumePurchasedEventAndroid (GooglePurchase purchase) {
        if (purchase == null ||
            string.IsNullOrEmpty(purchase.productId) == true) {
            CDServer.instance.UploadUserError("IAP", "error: GooglePurchase or productId is null", 0);
            DataPersister.instance._data.shady = true;
            PurchaseFailedEvent("Store error. Please try again.");
        }
        else {
            if (_unconsumedPurchases != null) {
                _unconsumedPurchases.Remove(purchase.productId);
            }

            if (DataPersister.instance._data.iapReceipts == null) {
                DataPersister.instance._data.iapReceipts = new HashSet<string>();
            }
            if (DataPersister.instance._data.iapReceipts.Contains(purchase.orderId)) {
                PurchaseFailedEvent("not a unique receipt");
                DataPersister.instance._data.shady = true;
            }
            else {
                DataPersister.instance._data.iapReceipts.Add(purchase.orderId);
                if (DataPersister.instance._data.iapReceipts.Count >= 50) {
                    DataPersister.instance._data.iapReceipts.Clear();
                }
                if (DataPersister.instance._data.shady) {
                    ConsoleLog.instance.AddMessage("IAP: shady. verifying receipt first", false);
                    CDServer.instance.VerifyReceipt(purchase, ReceiptVerified, PurchaseFailedEvent, _eventsToUploadOnReceiptVerification);
                    _eventsToUploadOnReceiptVerification = null;
                }
                else {
                    ConsoleLog.instance.AddMessage("IAP: not shady. verifying receipt after", false);
                    ReceiptVerified(purchase);
                    CDServer.instance.VerifyReceipt(purchase, null, null, _eventsToUploadOnReceiptVerification);
                    _eventsToUploadOnReceiptVerification = null;
                }
            }
        }
    }
    private void ReceiptVerified (GooglePurchase purchase) {
        ConsumePurchasedEvent(new GenericStoreProduct() {
            productId = purchase.productId
        });
    }
    private void ConsumePurchasedEvent (GenericStoreProduct purchase) {
        if (ConsoleLog.instance != null) {
            ConsoleLog.instance.AddMessage("Consume product success.", false);
        }
        else {
            Debug.Log("Consume product success.");
        }
        _iapStoreState = IapStoreState.nothing;
        RunSuccessCb(purchase.productId);
    }

    // we sometimes receive weird errors when trying to consume an already consummed purchase
    // we don't seem to receive a failure from Purchase() which means the user buys it and the game shows them the success dialog
    // but when it tries to consume it fails because it hasn't queried inventory so googleiab doesn't see it as needing to consume
    // so in this case we run down a query inventory => purchase => consume flow to handle this weird edge case
    private void ConsumePurchasedFailEvent (string error) {
        _iapStoreState = IapStoreState.nothing;
        ConsoleLog.instance.AddMessage("ConsumePurchasedFailEvent: " + error, false);
        if (error.Contains("you cannot consume a project that has not been purchased or if you have not first queried your inventory to retreive the purchases.")) {
            QueryInventoryInternal();
            _pendingIapSku = _purchaseSku;
            _pendingIapCommand = IapStoreState.doingConsume;
        }
        else {
            if (string.IsNullOrEmpty(_purchaseError)) {
                RunFailCb(error);
            }
            else {
                RunFailCb(_purchaseError);
            }
        }
    }

    private void RunPendingIapCommand () {
        if (_pendingIapCommand != IapStoreState.nothing) {
            if (_iapStoreState != IapStoreState.nothing) {
                ConsoleLog.instance.AddMessageError("IAPManager.RunPendingIapCommand: (" + _pendingIapCommand + ") iap store state is still doing something: " + _iapStoreState);
            }
            else {
                ConsoleLog.instance.AddMessage("IAPManager.RunPendingIapCommand: running it. command(" + _pendingIapCommand + ")", false);
                IapStoreState command = _pendingIapCommand;
                string sku = _pendingIapSku;
                bool forceQuery = _pendingIapForceQueryInventory;
                List<TrackingEvent> trackingEvents = _pendingTrackingEvents;
                _pendingIapCommand = IapStoreState.nothing;
                _pendingIapSku = null;
                _pendingIapForceQueryInventory = false;
                _pendingTrackingEvents = null;
                switch (command) {
                    case IapStoreState.doingQueryInventory:
                        RefreshPurchaseData(sku, forceQuery);
                        break;
                    case IapStoreState.doingPurchase:
                        Purchase(sku, trackingEvents);
                        break;
                    case IapStoreState.doingConsume:
                        ConsumeSku(sku);
                        break;
                }
                ConsoleLog.instance.AddMessage("IAPManager.RunPendingIapCommand: finished. command(" + command + ") newPendingCommand(" + _pendingIapCommand + ")", false);
            }
        }
    }

    public void ForcePurchaseError (string msg) {
        RunFailCb(msg);
    }

    private void RunFailCb (string msg) {
        IAPManagerBehavior.instance.CancelIapQueryInventoryWaiter();
        IAPManagerBehavior.instance.CancelIapStoreWaiter();
        IAPManagerBehavior.instance.CancelIapFailWaiter();
        if (_failCb != null) {
            if (msg == null) {
                msg = string.Empty;
            }
            else if (msg.ToLower().Contains("user cancelled")) {
                msg = string.Empty;
            }
            _failCb(msg);
        }
        RunPendingIapCommand();
    }
    private void RunSuccessCb (string sku) {
        IAPManagerBehavior.instance.CancelIapQueryInventoryWaiter();
        IAPManagerBehavior.instance.CancelIapStoreWaiter();
        IAPManagerBehavior.instance.CancelIapFailWaiter();
        AddOwedSku(sku);
        if (_successCb != null) {
            _successCb(sku);
        }
        RunPendingIapCommand();
    }
    private void RunQueryInventoryCb () {
        IAPManagerBehavior.instance.CancelIapQueryInventoryWaiter();
        if (_queryInventoryCb != null) {
            _queryInventoryCb();
        }
        if (_pendingIapCommand == IapStoreState.doingConsume &&
            HasUnconsumedSku(_pendingIapSku) == false) {
            _pendingIapCommand = IapStoreState.nothing;
            _pendingIapSku = null;
        }
        RunPendingIapCommand();
    }
    public void AddCallbacks (Action<string> purchaseSuccessCb, Action<string> purchaseFailCb, Action queryInventoryCb) {
        RemoveCallbacks(purchaseSuccessCb, purchaseFailCb, queryInventoryCb);
        if (purchaseSuccessCb != null) {
            _successCb += purchaseSuccessCb;
        }
        if (purchaseFailCb != null) {
            _failCb += purchaseFailCb;
        }
        if (queryInventoryCb != null) {
            _queryInventoryCb += queryInventoryCb;
        }
    }
    public void RemoveCallbacks (Action<string> purchaseSuccessCb, Action<string> purchaseFailCb, Action queryInventoryCb) {
        if (purchaseSuccessCb != null) {
            _successCb -= purchaseSuccessCb;
        }
        if (purchaseFailCb != null) {
            _failCb -= purchaseFailCb;
        }
        if (queryInventoryCb != null) {
            _queryInventoryCb -= queryInventoryCb;
        }
    }

    private event Action _queryInventoryCb;
    private event Action<string> _successCb;
    private event Action<string> _failCb;

    // true if anything has been purchased but not consumed or marked as ownable anywhere
    // calls actual unconsumed skus from google 'getPurchases' via queryInventory
    // also has owed skus that never got verified by apple/google
    public string HasOwedOrUnconsumedSku () {
        string optaxSku = null;
        if (_unconsumedPurchases != null) {
            foreach (string sku in _unconsumedPurchases) {
                if (sku.Contains("promo")) {
                    // stash optax sku and use it last
                    optaxSku = sku;
                }
                else {
                    return sku;
                }
            }
        }
        if (DataPersister.instance != null &&
            DataPersister.instance._data != null &&
            DataPersister.instance._data.owedSkus != null) {
            foreach (string sku in DataPersister.instance._data.owedSkus) {
                if (sku.Contains("promo")) {
                    // stash optax sku and use it last
                    optaxSku = sku;
                }
                else {
                    return sku;
                }
            }
        }
        if (!string.IsNullOrEmpty(optaxSku)) {
            return optaxSku;
        }
        return null;
    }
    // google knows about the sku, and we *think* it's unconsumed
    public bool HasUnconsumedSku (string sku) {
        if (_unconsumedPurchases != null) {
            if (_unconsumedPurchases.Contains(sku)) {
                return true;
            }
        }
        return false;
    }
    // we believe we own it, it hasn't been consumed yet, but we don't know if google knows we own it yet
    // only happens in rare case where user may have gotten weird IAP error
    public bool HasOwedSku (string sku) {
        if (DataPersister.instance._data.owedSkus == null) {
            return false;
        }
        return DataPersister.instance._data.owedSkus.Contains(sku);
    }
    public void AddOwedSku (string sku) {
        if (DataPersister.instance._data.owedSkus == null) {
            DataPersister.instance._data.owedSkus = new HashSet<string>();
        }
        DataPersister.instance._data.owedSkus.Add(sku);
    }
    private void RemoveOwedSku (string sku) {
        if (DataPersister.instance._data.owedSkus == null) {
            DataPersister.instance._data.owedSkus = new HashSet<string>();
        }
        DataPersister.instance._data.owedSkus.Remove(sku);
    }
    public void AddPurchasedSku (string sku) {
        RemoveOwedSku(sku);

        Dictionary<string, int> purchasedSkus = DataPersister.instance._data.purchasedSkus;
        if (purchasedSkus == null) {
            purchasedSkus = new Dictionary<string, int>();
            DataPersister.instance._data.purchasedSkus = purchasedSkus;
        }

        if (purchasedSkus.ContainsKey(sku) == false) {
            purchasedSkus.Add(sku, 1);
        }
        else {
            purchasedSkus[sku] += 1;
        }

        DataPersister.instance._data.numPurchases += 1;
    }

    private enum IapStoreState {
        nothing,
        doingPurchase,
        doingConsume,
        doingQueryInventory,
    }
}
