using System;
using System.Collections.Generic;
using AlarmClock.MVVM.Services;

namespace AlarmClock.MVVM
{
    public static class Session
    {
        public static readonly object RemoteContentFetchLock = new object();

        public static bool ShouldReverseTransition { get; set; }

        // Working copy of the alarm being edited, carried across the media picker and frequency screens
        public static Alarm Alarm { get; set; }

        // Snapshot taken when editing starts, written back on cancel
        public static Alarm MemoizedAlarm { get; set; }

        public static DateTime NextAlarm { get; set; }

        public static bool LowBandwidth { get; set; }

        public static bool HasExpectationFailed { get; set; }

        public static List<RemoteContentResult> RemoteContent { get; set; } = new List<RemoteContentResult>();

        public static bool RemoteContentReady { get; set; }

        public static bool StartedFromDORVEFENYogaApp { get; set; }
    }
}
