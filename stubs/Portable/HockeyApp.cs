// Stands in for HockeyApp's metrics service (HockeySDK.Xamarin, HockeyApp.MetricsManager): a remote analytics
// service, so the events are dropped.
using System.Collections.Generic;

namespace HockeyApp
{
    public static class MetricsManager
    {
        /// <summary>
        /// Drops the event, which HockeyApp would send.
        /// </summary>
        public static void TrackEvent(string eventName)
        {
        }

        public static void TrackEvent(string eventName, Dictionary<string, string> properties, Dictionary<string, double> measurements)
        {
        }
    }
}
