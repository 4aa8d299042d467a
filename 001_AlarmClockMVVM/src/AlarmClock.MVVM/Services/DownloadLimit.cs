/*
 * SQLite row with an auto-increment Id and a single long Limit value.
 */
using MvvmCross.Plugins.Sqlite;
using SQLite;

namespace AlarmClock.MVVM.Services
{
    public class DownloadLimit
    {
        [PrimaryKeyAttribute]
        [AutoIncrementAttribute]
        public int Id { get; set;
        }
        public long Limit { get; set; }
    }
}
