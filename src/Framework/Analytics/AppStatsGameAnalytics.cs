/*
 * Forwards the framework's analytics calls to the GameAnalytics Unity SDK as design, business,
 * resource, progression and error events. Each event method first checks the EnablePageEvents or
 * EnableEvents flag inherited from IAppStatsProvider and sends nothing when that flag is off. The
 * private Get helpers map framework enums to SDK enums, and event ids are built by joining their
 * parts with colons. Session start, session end and dispatch-time calls are accepted but do
 * nothing in this provider.
 */
using UnityEngine;

namespace Framework.Analytics
{
    public class AppStatsGameAnalytics : IAppStatsProvider
    {
        public AppStatsGameAnalytics()
        {
        }


        public override void OnStartSession()
        {
        }


        public override void OnEndSession()
        {

        }


        public override void SetDispatchTime(int seconds)
        {
        }


        /// <summary>
        /// Page views become design events under a Screen prefix, so NewPage("Options") sends
        /// "Screen:Options". Only EnablePageEvents gates this call, not EnableEvents.
        /// </summary>
        public override void NewPage(string name)
        {
            if (EnablePageEvents)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Screen:" + name);
            }
        }


        public override void NewEvent(string category, string eventName, string label, System.Nullable<float> value)
        {
            if (EnableEvents)
            {
                // A null or empty eventName or label is left out together with its colon. For
                // example, ("Menu", "", "Open") gives "Menu:Open" and ("Shop", "Buy", null) gives
                // "Shop:Buy".
                string stringEvent = category + (string.IsNullOrEmpty(eventName) ? string.Empty : ":" + eventName) + (string.IsNullOrEmpty(label) ? string.Empty : ":" + label);
                // When a value is given, the design event carries it as its number, such as
                // "Shop:Buy" with 2; otherwise only the id is sent.
                if (value != null && value.HasValue)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent(stringEvent, value.Value);
                }
                else
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent(stringEvent);
                }
            }
        }


        public override void NewEventBusiness(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            if (EnableEvents)
            {
                // Purchases are always reported as Google Play business events, with the store
                // receipt and signature passed through unchanged.
                GameAnalyticsSDK.GameAnalytics.NewBusinessEventGooglePlay(currency, amount, itemType, itemId, cartType, receipt, signature);
            }
        }


        public override void NewEventResource(AppStatsFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            if (EnableEvents)
            {
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GetFlowType(flowType), currency, amount, itemType, itemId);
            }
        }


        public override void NewEventProgression(AppStatsProgressionStatus progressionStatus, string progression01, string progression02, string progression03, int score)
        {
            if (EnableEvents)
            {
                // The SDK overload depends on which levels are filled. All three levels are sent
                // when progression02 and progression03 are set, and 01 with 02 when only
                // progression02 is set. Otherwise only progression01 is sent, which includes the
                // case where progression03 is set without progression02.
                if (!string.IsNullOrEmpty(progression03))
                {
                    if (!string.IsNullOrEmpty(progression02))
                    {
                        GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GetProgressionStatus(progressionStatus), progression01, progression02, progression03, score);
                    }
                    else
                    {
                        GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GetProgressionStatus(progressionStatus), progression01, score);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(progression02))
                    {
                        GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GetProgressionStatus(progressionStatus), progression01, progression02, score);
                    }
                    else
                    {
                        GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GetProgressionStatus(progressionStatus), progression01, score);
                    }
                }
            }
        }


        public override void NewEventError(AppStatsErrorSeverity severity, string message)
        {
            if (EnableEvents)
            {
                GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GetErrorSeverity(severity), message);
            }
        }


        // Translate enum types
        private GameAnalyticsSDK.GA_Resource.GAResourceFlowType GetFlowType(AppStatsFlowType flowType)
        {
            // Sink maps to the SDK sink; Source and any other value fall through to the default
            // and are reported as a source.
            switch (flowType)
            {
                case AppStatsFlowType.Sink: return GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink;
                case AppStatsFlowType.Source:
                default: return GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource;
            }
        }


        private GameAnalyticsSDK.GA_Progression.GAProgressionStatus GetProgressionStatus(AppStatsProgressionStatus progressionStatus)
        {
            // Start and Complete map directly; Fail and any unlisted value are reported as a
            // failure.
            switch (progressionStatus)
            {
                case AppStatsProgressionStatus.Start: return GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusStart;
                case AppStatsProgressionStatus.Complete: return GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusComplete;
                case AppStatsProgressionStatus.Fail:
                default: return GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusFail;
            }
        }


        private GameAnalyticsSDK.GA_Error.GAErrorSeverity GetErrorSeverity(AppStatsErrorSeverity errorSeverity)
        {
            // Each severity maps to the SDK value of the same name; Critical and any unlisted
            // value become critical.
            switch (errorSeverity)
            {
                case AppStatsErrorSeverity.Debug: return GameAnalyticsSDK.GA_Error.GAErrorSeverity.GAErrorSeverityDebug;
                case AppStatsErrorSeverity.Info: return GameAnalyticsSDK.GA_Error.GAErrorSeverity.GAErrorSeverityInfo;
                case AppStatsErrorSeverity.Warning: return GameAnalyticsSDK.GA_Error.GAErrorSeverity.GAErrorSeverityWarning;
                case AppStatsErrorSeverity.Error: return GameAnalyticsSDK.GA_Error.GAErrorSeverity.GAErrorSeverityError;
                case AppStatsErrorSeverity.Critical:
                default: return GameAnalyticsSDK.GA_Error.GAErrorSeverity.GAErrorSeverityCritical;
            }
        }
    }
}
