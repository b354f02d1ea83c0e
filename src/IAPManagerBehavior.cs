/*
 * Runs timed coroutines on behalf of the IAPManager singleton and calls back into it when they
 * expire. Each Run method stops the same-named coroutine before starting it, so a restart resets
 * the timer. Awake must set instance before IAPManager uses it.
 */
using System.Collections;
using UnityEngine;

public class IAPManagerBehavior : MonoBehaviour {
	public static IAPManagerBehavior instance;

	void Awake () {
		instance = this;
	}

	public void CancelIapFailWaiter () {
		StopCoroutine("IapFailWaiter");
	}
	public void RunIapFailWaiter (string error) {
		StopCoroutine("IapFailWaiter");
		StartCoroutine("IapFailWaiter", error);
	}
	/// <summary>
	/// Waits 2 seconds so a real store error can arrive first. Stopping this coroutine skips the
	/// generic error.
	/// </summary>
	IEnumerator IapFailWaiter (string error) {
		yield return new WaitForSeconds(2.0f);
		IAPManager.instance.AfterFailWait(error);
	}

	public void CancelIapQueryInventoryWaiter () {
		StopCoroutine("IapStoreWaiter");
	}
	public void RunIapQueryInventoryWaiter () {
		StopCoroutine("IapQueryInventoryWaiter");
		StartCoroutine("IapQueryInventoryWaiter");
	}
	IEnumerator IapQueryInventoryWaiter () {
		yield return new WaitForSeconds(30.0f);
		IAPManager.instance.QueryInventoryFailedEvent("Query Inventory timeout.");
	}

	public void CancelIapStoreWaiter () {
		StopCoroutine("IapStoreWaiter");
	}
	public void RunIapStoreWaiter () {
		StopCoroutine("IapStoreWaiter");
		StartCoroutine("IapStoreWaiter");
	}
	/// <summary>
	/// After 30 seconds with no store callback, reports "Store timeout." as a purchase failure.
	/// </summary>
	IEnumerator IapStoreWaiter () {
		yield return new WaitForSeconds(30.0f);
		IAPManager.instance.PurchaseFailedEvent("Store timeout.");
	}
}
