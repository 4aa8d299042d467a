/*
 * Keeps the content-rating preference as one PGRating row in the shared SQLite database. The
 * constructor creates the table and seeds AllowRContent true when it is empty, so R content is
 * allowed until changed. Each member locks on the instance, logs exceptions through Mvx.Error and
 * returns 0 or a new object instead of throwing.
 */
using MvvmCross.Plugins.Sqlite;
using MvvmCross.Platform;

namespace AlarmClock.MVVM.Services
{
    public class PGRatingDataService : IPGRatingDataService
    {
        private readonly SQLite.SQLiteConnection _connection;
        private readonly object _lockObject = new object();
        public PGRatingDataService(IMvxSqliteConnectionFactory factory)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection = factory.GetConnection("fenvetroAlarm.sql");
                    _connection.CreateTable<PGRating>();
                    // Runs under the constructor's lock; the locks taken again inside Count and
                    // Insert re-enter it on the same thread.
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
                        return _connection.Table<PGRating>().Count();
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
        /// Returns the first row, null for an empty table, or a new PGRating with AllowRContent
        /// false after a query error, which is the opposite of the seeded default.
        /// </summary>
        public PGRating Get()
        {
            lock (_lockObject)
            {
                try
                {
                    return _connection.Table<PGRating>().FirstOrDefault();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
                return new PGRating();
            }
        }

        public void Insert(PGRating pgRating)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Insert(pgRating);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Update matches the row by Id, so pass the object returned by Get.
        /// </summary>
        public void Update(PGRating pgRating)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Update(pgRating);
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
                    _connection.DeleteAll<PGRating>();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        private void Init()
        {
            // Count returns 0 on errors too, so a failing table also leads to an insert attempt
            // whose failure is logged.
            if (Count == 0)
            {
                Insert(new PGRating
                {
                    AllowRContent = true
                });
            }
        }
    }
}
