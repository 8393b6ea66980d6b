// Stand-in for the Prime31 Google IAB plugin: GooglePurchase, read by
// src/Framework/GameServices/IAP/PurchaseInfo.cs and IAPProxy.cs. This stand-in never makes one
// (no purchase is granted); the fields are the ones those files read.
namespace Prime31
{
	public class GooglePurchase
	{
		public enum GooglePurchaseState
		{
			Purchased,
			Refunded
		}

		public string packageName { get; set; }
		public string orderId { get; set; }
		public string productId { get; set; }
		public string developerPayload { get; set; }
		public string purchaseToken { get; set; }
		public GooglePurchaseState purchaseState { get; set; }
		public string originalJson { get; set; }
		public string signature { get; set; }
	}
}
