// Stand-in for the Adjust attribution SDK wrapper (keeps the events it is sent and sends them nowhere), written for this game's calls.
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public enum AdjustLogLevel
    {
        Debug,
        Suppress,
    }

    /// <summary>
    /// One tracked event: a named tracking event (with revenue details for purchases), or a
    /// purchase handed in for validation.
    /// </summary>
    public class AdjustEvent
    {
        public Adjust.AdjustTrackingEvents? TrackingEvent;
        public double Revenue;
        public string Currency;
        public string TransactionId;
        public object Purchase;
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

        private static readonly List<AdjustEvent> sentEvents = new List<AdjustEvent>();

        /// <summary>
        /// The events sent so far, oldest first.
        /// </summary>
        public static IReadOnlyList<AdjustEvent> SentEvents
        {
            get { return sentEvents; }
        }

        /// <summary>
        /// There is no attribution server to register with, so starting takes no action; events
        /// are kept whether or not it was called.
        /// </summary>
        public static void Init(bool isProduction, AdjustLogLevel logLevel, bool eventBuffering, bool sendInBackground, bool launchDeferredDeeplink, string appToken)
        {
        }

        public static void SendEvent(AdjustTrackingEvents trackingEvent)
        {
            sentEvents.Add(new AdjustEvent { TrackingEvent = trackingEvent });
        }

        public static void SendEvent(AdjustTrackingEvents trackingEvent, double revenue, string currency, string transactionId)
        {
            sentEvents.Add(new AdjustEvent
            {
                TrackingEvent = trackingEvent,
                Revenue = revenue,
                Currency = currency,
                TransactionId = transactionId,
            });
        }

        /// <summary>
        /// Takes the bought shop item as it is; nothing here reads its fields.
        /// </summary>
        public static void ValidatePurchaseEvent(object purchase)
        {
            sentEvents.Add(new AdjustEvent { Purchase = purchase });
        }
    }
}
