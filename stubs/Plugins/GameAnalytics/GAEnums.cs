// Stand-in for the GameAnalytics Unity SDK (namespace GameAnalyticsSDK): the three holders of
// the nested enums that src/Framework/Analytics/AppStatsGameAnalytics.cs maps its own enums to.
namespace GameAnalyticsSDK
{
	public static class GA_Resource
	{
		public enum GAResourceFlowType
		{
			GAResourceFlowTypeSource,
			GAResourceFlowTypeSink
		}
	}

	public static class GA_Progression
	{
		public enum GAProgressionStatus
		{
			GAProgressionStatusStart,
			GAProgressionStatusComplete,
			GAProgressionStatusFail
		}
	}

	public static class GA_Error
	{
		public enum GAErrorSeverity
		{
			GAErrorSeverityDebug,
			GAErrorSeverityInfo,
			GAErrorSeverityWarning,
			GAErrorSeverityError,
			GAErrorSeverityCritical
		}
	}
}
