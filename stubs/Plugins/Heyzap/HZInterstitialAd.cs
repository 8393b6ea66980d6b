// Stand-in for the Heyzap ads SDK: HZInterstitialAd, as src/Framework/GameServices/Tracking/AdsProxy.cs
// calls it for full-screen ads. No ad network is reachable, so no ad is ever available.
namespace Heyzap
{
	public static class HZInterstitialAd
	{
		public static bool IsAvailable()
		{
			return false;
		}

		public static void Show()
		{
		}
	}
}
