/*
 * Persists the clock layout choice as one ClockLayout row in the shared SQLite database.
 * Construction creates the table and seeds a row with IsDigital true if it is empty, so Get
 * normally returns that row. Every member locks on the instance, sends exceptions to Mvx.Error and
 * returns 0 or a fresh object instead of throwing.
 */
using AlarmClock.MVVM;
using MvvmCross.Plugins.Sqlite;
using MvvmCross.Platform;
using AlarmClock.MVVM.Services;

namespace AlarmClock.MVVM.Services
{
    public class LayoutDataService : ILayoutDataService
    {
        private readonly SQLite.SQLiteConnection _connection;
        private readonly object _lockObject = new object();
        public LayoutDataService(IMvxSqliteConnectionFactory factory)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection = factory.GetConnection("fenvetroAlarm.sql");
                    _connection.CreateTable<ClockLayout>();
                    // Init runs inside the constructor's lock. Count and Insert lock again, which
                    // C# allows because its locks are reentrant on one thread.
                    Init();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        private void Init()
        {
            // Count reports 0 on failure as well as on an empty table, so either case leads to
            // seeding.
            if (Count == 0)
            {
                Insert(new ClockLayout {
                    IsDigital = true
                });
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
                        return _connection.Table<ClockLayout>().Count();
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
        /// Returns the first row, null if there are none, or a new ClockLayout when the query
        /// throws. The error case returns the same type as a real row, so callers cannot tell them
        /// apart by type.
        /// </summary>
        public ClockLayout Get()
        {
            lock (_lockObject)
            {
                try
                {
                    return _connection.Table<ClockLayout>().FirstOrDefault();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
                return new ClockLayout();
            }
        }

        public void Insert(ClockLayout clockLayout)
        {
            lock(_lockObject)
            {
                try
                {
                    _connection.Insert(clockLayout);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Rows are matched by primary key, so pass the object from Get with its Id intact.
        /// </summary>
        public void Update(ClockLayout clockLayout)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Update(clockLayout);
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
                    _connection.DeleteAll<ClockLayout>();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }
    }
}
