/*
 * Shows a Heyzap incentivized video ad and reports the outcome to one caller-supplied callback.
 * The callback gets true on a complete result, and false when no ad is available or the ad ends
 * incomplete or failed. The public Show stores the callback in a static field. The private Show
 * then either registers HandleShowResultHeyzap as the display listener and plays the ad, or calls
 * back false at once.
 */
using System.Collections.Generic;
using Game.Screens;
using Heyzap;
using UnityEngine;

namespace Game
{
  public static class GameAds
  {
    public enum Zone
    {
      Rewarded = 0
    }

    private static readonly Dictionary<Zone, string> _zoneIds = new Dictionary<Zone, string>
                                                                {
                                                                {Zone.Rewarded, "rewardedVideo"}
                                                                };

    /// <summary>
    /// Only one callback is held. Each public Show call replaces it, and it is not cleared after
    /// being called.
    /// </summary>
    private static System.Action<bool> _onAdsFinishedCallback;

    public static void Show(Zone zone, System.Action<bool> onAdsFinishedCallback)
    {
      _onAdsFinishedCallback = onAdsFinishedCallback;
      Show(zone);
    }

    /// <summary>
    /// The "hide" state fetches the next ad and hides the loading screen without calling back. The
    /// two result branches also hide that screen before reporting.
    /// </summary>
    private static void HandleShowResultHeyzap(string state, string tag)
    {
      if (state.Equals("hide"))
      {
        HZIncentivizedAd.Fetch();
        ScreenControllerServerLoading.Hide();
      }
      if (state.Equals("incentivized_result_complete"))
      {
        ScreenControllerServerLoading.Hide();
      if(_onAdsFinishedCallback != null) _onAdsFinishedCallback(true);
      
      }

      if (state.Equals("incentivized_result_incomplete") || state.Equals("failed"))
      {
        ScreenControllerServerLoading.Hide();
        if(_onAdsFinishedCallback != null) _onAdsFinishedCallback(false);

      }
    }

    private static void Show(Zone zone)
    {
      Debug.Log("Ad Ready ???" + HZIncentivizedAd.IsAvailable());
      if (HZIncentivizedAd.IsAvailable())
      {
        HZIncentivizedAd.SetDisplayListener(HandleShowResultHeyzap);
        HZIncentivizedAd.Show();

      }
      else
      {
        if(_onAdsFinishedCallback != null) _onAdsFinishedCallback(false);
      }
    }
  }
}
