// Stand-in for the GameAnalytics Unity SDK (namespace GameAnalyticsSDK): the New*Event calls
// that src/Framework/Analytics/AppStatsGameAnalytics.cs makes. Nothing is sent anywhere: each
// call is written as one line to RecordedEvents ("Kind|arg|arg...", numbers in invariant
// culture) and dropped.
using System.Collections.Generic;
using System.Globalization;

namespace GameAnalyticsSDK
{
	public static class GameAnalytics
	{
		private static readonly List<string> _recorded = new List<string>();

		// Every event recorded so far, oldest first.
		public static IReadOnlyList<string> RecordedEvents
		{
			get { return _recorded; }
		}

		public static void NewDesignEvent(string eventName)
		{
			Record("Design", eventName);
		}

		public static void NewDesignEvent(string eventName, float eventValue)
		{
			Record("Design", eventName, Number(eventValue));
		}

		public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
		{
			Record("BusinessGooglePlay", currency, Number(amount), itemType, itemId, cartType, receipt, signature);
		}

		public static void NewResourceEvent(GA_Resource.GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
		{
			Record("Resource", flowType.ToString(), currency, Number(amount), itemType, itemId);
		}

		public static void NewProgressionEvent(GA_Progression.GAProgressionStatus progressionStatus, string progression01, int score)
		{
			Record("Progression", progressionStatus.ToString(), progression01, Number(score));
		}

		public static void NewProgressionEvent(GA_Progression.GAProgressionStatus progressionStatus, string progression01, string progression02, int score)
		{
			Record("Progression", progressionStatus.ToString(), progression01, progression02, Number(score));
		}

		public static void NewProgressionEvent(GA_Progression.GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03, int score)
		{
			Record("Progression", progressionStatus.ToString(), progression01, progression02, progression03, Number(score));
		}

		public static void NewErrorEvent(GA_Error.GAErrorSeverity severity, string message)
		{
			Record("Error", severity.ToString(), message);
		}

		private static string Number(float value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		private static string Number(int value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// No argument is checked here. The GameAnalytics SDK validates event ids and values and
		/// drops invalid events, while this stub records any input, null or empty strings included.
		/// </summary>
		private static void Record(string kind, params string[] args)
		{
			_recorded.Add(kind + "|" + string.Join("|", args));
		}
	}
}
