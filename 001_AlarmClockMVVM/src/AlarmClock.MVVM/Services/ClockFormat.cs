/*
 * SQLite row holding the single clock display setting, whether to use 24-hour time.
 */
using SQLite;

namespace AlarmClock.MVVM.Services
{
    public class ClockFormat
    {
        [AutoIncrementAttribute]
        [PrimaryKeyAttribute]
        public int Id { get; set; }
        public bool Use24Hour { get; set; }
    }
}
