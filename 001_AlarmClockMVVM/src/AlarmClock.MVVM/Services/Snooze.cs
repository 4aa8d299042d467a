/*
 * SQLite row holding the snooze setting: whether snooze is on, and its length in minutes.
 */
using MvvmCross.Plugins.Sqlite;
using SQLite;

namespace AlarmClock.MVVM.Services
{
    public class Snooze
    {
        [AutoIncrementAttribute]
        [PrimaryKeyAttribute]
        public int Id { get; set; }
        public bool IsEnabled { get; set; }
        public int Minutes { get; set; }
    }
}
