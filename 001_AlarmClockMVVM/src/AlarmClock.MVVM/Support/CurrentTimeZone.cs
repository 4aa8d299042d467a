using System;
using NodaTime;

namespace AlarmClock.MVVM.Support {
    public class CurrentTimeZone {
        public DateTime Now() {
            // Build a Noda Time instant for the current UTC time.
            var now = Instant.FromDateTimeUtc(DateTime.UtcNow);
            // Get the system default time zone.
            var zone = NodaTime.DateTimeZoneProviders.Tzdb.GetSystemDefault();
            // Project the instant onto that time zone.
            var zoneNow = now.InZone(zone);
            // The Kind is Unspecified. The value is wall-clock time in the Tzdb system zone, not
            // UTC.
            return zoneNow.ToDateTimeUnspecified();
        } 
    }
}
