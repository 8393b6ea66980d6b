// Stand-in for the Prime31 Google IAB plugin: the GoogleIABManager events that
// src/Framework/GameServices/IAP/IAPProxy.cs subscribes to. GoogleIAB raises the unpaid answers
// (billing not supported, an empty inventory, failed purchase and consume); the success events
// for a purchase are declared so the proxy can subscribe, and never fire.
using System;
using System.Collections.Generic;

namespace Prime31
{
	// Events never raised here stay declared so that src/ can subscribe to them.
#pragma warning disable CS0067
	public static class GoogleIABManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void RaiseBillingNotSupported(string error)
		{
			Action<string> handler = billingNotSupportedEvent;
			if (handler != null)
				handler(error);
		}

		internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			Action<List<GooglePurchase>, List<GoogleSkuInfo>> handler = queryInventorySucceededEvent;
			if (handler != null)
				handler(purchases, skus);
		}

		internal static void RaisePurchaseFailed(string error, int response)
		{
			Action<string, int> handler = purchaseFailedEvent;
			if (handler != null)
				handler(error, response);
		}

		internal static void RaiseConsumePurchaseFailed(string error)
		{
			Action<string> handler = consumePurchaseFailedEvent;
			if (handler != null)
				handler(error);
		}
	}
#pragma warning restore CS0067
}
