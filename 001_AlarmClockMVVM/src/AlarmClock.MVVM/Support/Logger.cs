/*
 * Sends exceptions and named events to the MetricsManager event tracker. Report flattens an
 * exception into one text block holding its type, message and stack trace, plus the inner
 * exception when there is one, and tracks that whole text as an event name. Track passes its
 * arguments through unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using HockeyApp;

namespace AlarmClock.MVVM.Support
{
    public static class Logger
    {
        public static void Report(Exception ex, IDictionary extraData = null,
            LoggerSeverity severity = LoggerSeverity.Warning)
        {
            // A null exception sends nothing.
            if (ex != null)
            {
                var exceptionDetail = new StringBuilder();
                exceptionDetail.AppendLine(ex.GetType().FullName + ": " + ex.Message);
                exceptionDetail.AppendLine(ex.StackTrace);
                if (ex.InnerException != null)
                {
                    exceptionDetail.AppendLine();
                    exceptionDetail.AppendLine("Inner Exception:");
                    // The inner exception uses ToString, which already includes its own type,
                    // message and stack trace.
                    exceptionDetail.AppendLine(ex.InnerException.ToString());
                }

                MetricsManager.TrackEvent(exceptionDetail.ToString());
            }
        }

        public static void Track(string trackIdentifier, Dictionary<string, string> properties = null,
            Dictionary<string, double> measurements = null)
        {
            MetricsManager.TrackEvent(trackIdentifier, properties, measurements);
        }
    }
}
