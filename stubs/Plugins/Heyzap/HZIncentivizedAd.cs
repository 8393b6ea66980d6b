// Stand-in for the Heyzap ads SDK: HZIncentivizedAd, as src/Game/GameAds.cs calls it for rewarded
// video. No ad network is reachable, so no ad is ever available: IsAvailable() is false, Fetch()
// does nothing, and Show() reports "failed" to the display listener at once (synchronously).
using System;

namespace Heyzap
{
	public static class HZIncentivizedAd
	{
		private static Action<string, string> _displayListener;

		public static bool IsAvailable()
		{
			return false;
		}

		public static void Fetch()
		{
		}

		public static void Show()
		{
			Action<string, string> listener = _displayListener;
			if (listener != null)
				listener("failed", string.Empty);
		}

		// The listener gets (state, tag); GameAds reads only the state.
		public static void SetDisplayListener(Action<string, string> listener)
		{
			_displayListener = listener;
		}
	}
}
