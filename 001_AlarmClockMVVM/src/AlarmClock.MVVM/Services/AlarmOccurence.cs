using System;

namespace AlarmClock.MVVM.Services
{
    // One concrete fire time of an alarm
    public class AlarmOccurence
    {
        public int AlarmId { get; set; }

        public DateTime Occurence { get; set; }
    }
}
