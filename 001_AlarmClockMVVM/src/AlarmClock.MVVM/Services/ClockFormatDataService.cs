/*
 * Keeps the clock-format setting as one ClockFormat row in the shared SQLite database. The
 * constructor creates the table and, through Init, seeds a row with Use24Hour true when the table
 * is empty, so Get normally finds a row. Every member takes the instance lock and logs exceptions
 * through Mvx.Error instead of throwing, returning 0 or a new object as the fallback.
 */
using AlarmClock.MVVM;
using AlarmClock.MVVM.Services;
using MvvmCross.Plugins.Sqlite;
using MvvmCross.Platform;

namespace AlarmClock.MVVM.Services
{
    public class ClockFormatDataService : IClockFormatDataService
    {
        private readonly SQLite.SQLiteConnection _connection;
        private readonly object _lockObject = new object();
        public ClockFormatDataService(IMvxSqliteConnectionFactory factory)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection = factory.GetConnection("fenvetroAlarm.sql");
                    _connection.CreateTable<ClockFormat>();
                    // Init runs while the constructor holds the lock; Count and Insert take the
                    // same lock again, which C# allows on the same thread.
                    Init();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        public int Count
        {
            get
            {
                lock (_lockObject)
                {
                    try
                    {
                        return _connection.Table<ClockFormat>().Count();
                    }
                    catch (System.Exception ex)
                    {
                        Mvx.Error(ex.ToString());
                    }
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns the first row, null if the table is empty, or a new ClockFormat with Use24Hour
        /// false if the query throws.
        /// </summary>
        public ClockFormat Get()
        {
            lock (_lockObject)
            {
                try
                {
                    return _connection.Table<ClockFormat>().FirstOrDefault();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
                return new ClockFormat();
            }
        }

        public void Insert(ClockFormat clockFormat)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Insert(clockFormat);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        public void Update(ClockFormat clockFormat)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Update(clockFormat);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        public void Clear()
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.DeleteAll<ClockFormat>();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Seeding only when Count is 0 keeps repeated construction from adding more rows. A
        /// failing Count also reports 0 and so leads to an insert attempt.
        /// </summary>
        private void Init()
        {
            if (Count == 0)
            {
                Insert(new ClockFormat { Use24Hour = true });
            }
        }
    }
}
