/*
 * Keeps the snooze setting as one Snooze row in the shared SQLite database. The constructor
 * creates the table and, if it is empty, seeds a row with snooze off and 10 minutes. Each member
 * locks on the instance, logs exceptions with Mvx.Error and falls back to 0 or a new object rather
 * than throwing.
 */
using AlarmClock.MVVM.Services;
using MvvmCross.Plugins.Sqlite;
using MvvmCross.Platform;

namespace AlarmClock.MVVM.Services
{
    public class SnoozeDataService : ISnoozeDataService
    {
        private readonly SQLite.SQLiteConnection _connection;
        private readonly object _lockObject = new object();
        public SnoozeDataService(IMvxSqliteConnectionFactory factory)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection = factory.GetConnection("fenvetroAlarm.sql");
                    _connection.CreateTable<Snooze>();
                    // Called while the constructor holds the lock; Count and Insert re-enter it,
                    // which C# allows on the same thread.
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
                        return _connection.Table<Snooze>().Count();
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
        /// Returns the first row, null if there are none, or a new Snooze with IsEnabled false and
        /// Minutes 0 when the query throws. A 0-minute value can therefore mean a failed read.
        /// </summary>
        public Snooze Get()
        {
            lock (_lockObject)
            {
                try
                {
                    return _connection.Table<Snooze>().FirstOrDefault();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
                return new Snooze();
            }
        }

        public void Insert(Snooze snooze)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Insert(snooze);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Update finds the row by Id, so pass the object returned by Get.
        /// </summary>
        public void Update(Snooze snooze)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Update(snooze);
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
                    _connection.DeleteAll<Snooze>();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        private void Init()
        {
            // An error in Count also reads as 0, so a broken table leads to an insert attempt
            // whose error is then logged.
            if (Count == 0)
            {
                Insert(new Snooze
                {
                    IsEnabled = false,
                    Minutes = 10
                });
            }
        }
    }
}
