// Stand-in for the Google Play billing service plug-in (Prime31 GoogleIAB): unpaid unless a test approves; events a frame later.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleIAB
{
	static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
	static readonly List<(string sku, string orderId)> approved = new List<(string, string)>();

	static GoogleIAB()
	{
		EngineHost.Resetting += () => { owned.Clear(); approved.Clear(); };
	}

	// Test hook (the stand-in's own API): the next purchaseProduct of this sku is paid (with orderId if given: a replayed receipt).
	public static void ApproveNextPurchase(string sku, string orderId = null)
	{
		approved.Add((sku, orderId));
	}

	public static void enableLogging(bool shouldEnable)
	{
	}

	/// <summary>
	/// Empty: no purchase here carries a signature, so there is nothing to verify.
	/// </summary>
	public static void setAutoVerifySignatures(bool shouldVerify)
	{
	}

	/// <summary>
	/// Always reports billing supported on the next frame and ignores the key. The real plug-in
	/// connects to Google Play and can raise billingNotSupportedEvent instead.
	/// </summary>
	public static void init(string publicKey)
	{
		GoogleIABManager.billingSupported();
	}

	/// <summary>
	/// Gives every requested sku the fixed price "$0.99", unknown ones included, and never fails;
	/// Google Play returns its own prices and leaves unknown skus out.
	/// </summary>
	public static void queryInventory(string[] skus)
	{
		List<GoogleSkuInfo> info = new List<GoogleSkuInfo>();
		foreach (string sku in skus)
			info.Add(new GoogleSkuInfo { productId = sku, price = "$0.99" });
		GoogleIABManager.queryInventorySucceeded(new List<GooglePurchase>(owned), info);
	}

	public static void purchaseProduct(string sku, string developerPayload)
	{
		if (owned.Exists(p => p.productId == sku)) {
			GoogleIABManager.purchaseFailed("Unable to buy item (response: 7:Item Already Owned)");
		} else if (approved.Exists(a => a.sku == sku)) {
			(string, string orderId) approval = approved.Find(a => a.sku == sku);
			approved.Remove(approval);
			string id = Guid.NewGuid().ToString("N");
			GooglePurchase purchase = new GooglePurchase {
				productId = sku, orderId = approval.orderId ?? "GPA." + id.Substring(0, 16), purchaseToken = id,
				developerPayload = developerPayload, purchaseState = GooglePurchase.GooglePurchaseState.Purchased
			};
			owned.Add(purchase);
			GoogleIABManager.purchaseSucceeded(purchase);
		} else {
			GoogleIABManager.purchaseFailed("User cancelled. (response: -1005:User cancelled)");
		}
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase purchase = owned.Find(p => p.productId == sku);
		if (purchase == null) {
			GoogleIABManager.consumePurchaseFailed("you cannot consume a project that has not been purchased or if you have not first queried your inventory to retreive the purchases.");
		} else {
			owned.Remove(purchase);
			GoogleIABManager.consumePurchaseSucceeded(purchase);
		}
	}
}

public class GoogleIABManager : MonoBehaviour
{
	public static event Action billingSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;
#pragma warning disable CS0414 // the game subscribes to these; this stand-in never raises them
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
#pragma warning restore CS0414

	static GoogleIABManager()
	{
		EngineHost.Resetting += () => {
			billingSupportedEvent = null; billingNotSupportedEvent = null;
			queryInventorySucceededEvent = null; queryInventoryFailedEvent = null;
			purchaseCompleteAwaitingVerificationEvent = null; purchaseSucceededEvent = null; purchaseFailedEvent = null;
			consumePurchaseSucceededEvent = null; consumePurchaseFailedEvent = null;
		};
	}

	internal static void billingSupported() { NextFrame.Run(() => billingSupportedEvent?.Invoke()); }
	internal static void queryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { NextFrame.Run(() => queryInventorySucceededEvent?.Invoke(purchases, skus)); }
	internal static void purchaseSucceeded(GooglePurchase purchase) { NextFrame.Run(() => purchaseSucceededEvent?.Invoke(purchase)); }
	internal static void purchaseFailed(string error) { NextFrame.Run(() => purchaseFailedEvent?.Invoke(error)); }
	internal static void consumePurchaseSucceeded(GooglePurchase purchase) { NextFrame.Run(() => consumePurchaseSucceededEvent?.Invoke(purchase)); }
	internal static void consumePurchaseFailed(string error) { NextFrame.Run(() => consumePurchaseFailedEvent?.Invoke(error)); }
}

public class GooglePurchase
{
	public enum GooglePurchaseState
	{
		Purchased,
	}

	public string productId { get; set; }
	public string orderId { get; set; }
	public string purchaseToken { get; set; }
	public string developerPayload { get; set; }
	public GooglePurchaseState purchaseState { get; set; }
}

public class GoogleSkuInfo
{
	public string productId { get; set; }
	public string price { get; set; }
}
