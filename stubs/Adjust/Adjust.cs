// Stand-in for the Adjust attribution SDK wrapper (there is no attribution server: the events it is sent go nowhere), written for this game's calls.
namespace com.adjust.sdk
{
    public enum AdjustLogLevel
    {
        Debug,
        Suppress,
    }

    public static class Adjust
    {
        public enum AdjustTrackingEvents
        {
            session_3,
            level_5,
            level_10,
            first_purchase,
            revenue,
            luther,
        }

        /// <summary>
        /// There is no attribution server to register with, so starting takes no action.
        /// </summary>
        public static void Init(bool isProduction, AdjustLogLevel logLevel, bool eventBuffering, bool sendInBackground, bool launchDeferredDeeplink, string appToken)
        {
        }

        public static void SendEvent(AdjustTrackingEvents trackingEvent)
        {
        }

        public static void SendEvent(AdjustTrackingEvents trackingEvent, double revenue, string currency, string transactionId)
        {
        }

        /// <summary>
        /// Takes the bought shop item as it is; nothing here reads its fields.
        /// </summary>
        public static void ValidatePurchaseEvent(object purchase)
        {
        }
    }
}
