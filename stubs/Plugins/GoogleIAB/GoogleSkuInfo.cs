// Stand-in for the Prime31 Google IAB plugin: GoogleSkuInfo, read by
// src/Framework/GameServices/IAP/ProductData.cs (SetInfoFromPlatform) and IAPProxy.cs. The
// stand-in's inventory answer carries none; the fields are the ones those files read.
namespace Prime31
{
	public class GoogleSkuInfo
	{
		public string productId { get; set; }
		public string title { get; set; }
		public string price { get; set; }
		public string description { get; set; }
		public string priceCurrencyCode { get; set; }
		public long priceAmountMicros { get; set; }
	}
}
