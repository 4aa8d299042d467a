/*
 * SQLite row holding one setting, whether R-rated content is allowed.
 */
using MvvmCross.Plugins.Sqlite;
using SQLite;

namespace AlarmClock.MVVM.Services
{
    public class PGRating
    {
        [PrimaryKeyAttribute]
        [AutoIncrementAttribute]
        public int Id { get; set; }
        public bool AllowRContent { get; set; }
    }
}
