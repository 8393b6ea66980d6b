using Heyzap;

namespace Framework.GameServices.Tracking
{
    /// <summary>
    /// Full-screen ads between screens, shown only when the ad network has one ready.
    /// </summary>
    public static class AdsProxy
    {
        public static void TryShowInsterstitial()
        {
            if (HZInterstitialAd.IsAvailable())
            {
                HZInterstitialAd.Show();
            }
        }
    }
}
