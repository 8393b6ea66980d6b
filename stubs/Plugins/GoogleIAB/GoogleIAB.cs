// Stand-in for the Prime31 Google IAB (Play billing) plugin: the GoogleIAB calls that
// src/Framework/GameServices/IAP/IAPProxy.cs makes. It answers as a device with no store
// account: billing is unavailable, and no purchase is ever granted. Every answer is raised
// synchronously through a GoogleIABManager event, on the caller's (Unity's main) thread:
//   init            -> billingNotSupportedEvent(message)
//   queryInventory  -> queryInventorySucceededEvent(no purchases, no sku details)
//   purchaseProduct -> purchaseFailedEvent(message, 3)
//   consumeProduct  -> consumePurchaseFailedEvent(message)
using System.Collections.Generic;

namespace Prime31
{
	public static class GoogleIAB
	{
		// BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE, from the response codes listed in IAPProxy.cs.
		// IAPProxy retries only on 1 (user canceled) and 7 (already owned); 3 ends the purchase
		// as failed.
		internal const int BillingUnavailable = 3;
		internal const string NoStore = "billing unavailable: no store account on this device";

		public static void init(string publicKey)
		{
			GoogleIABManager.RaiseBillingNotSupported(NoStore);
		}

		public static void enableLogging(bool shouldEnable)
		{
		}

		public static void setAutoVerifySignatures(bool shouldVerify)
		{
		}

		public static void queryInventory(string[] skus)
		{
			GoogleIABManager.RaiseQueryInventorySucceeded(new List<GooglePurchase>(), new List<GoogleSkuInfo>());
		}

		public static void purchaseProduct(string sku, string developerPayload)
		{
			GoogleIABManager.RaisePurchaseFailed(NoStore + " (purchase of " + sku + ")", BillingUnavailable);
		}

		public static void consumeProduct(string sku)
		{
			GoogleIABManager.RaiseConsumePurchaseFailed(NoStore + " (" + sku + " is not owned)");
		}
	}
}
