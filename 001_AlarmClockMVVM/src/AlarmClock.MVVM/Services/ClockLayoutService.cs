/*
 * Persists small settings and login rows in the shared SQLite file fenvetroAlarm.sql through
 * sqlite-net. LoginDataService wraps Login rows with plain calls that let database errors reach
 * the caller. LowBandwidthDataService instead guards every member with one instance lock, and it
 * logs failures through Mvx.Error and returns fallback values rather than throwing. Its
 * constructor creates the BandwidthFormat table and seeds one row with LowBandwidth false when the
 * table is empty, so Get normally finds that row and callers change it with Update rather than
 * Insert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Plugins.Sqlite;
using MvvmCross.Platform;
using SQLite;

namespace AlarmClock.MVVM.Services
{
    /// <summary>
    /// Table row with an auto-incremented key and a single IsDigital flag.
    /// </summary>
    public class ClockLayout
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public bool IsDigital { get; set; }
    }

    /// <summary>
    /// Setting row kept by LowBandwidthDataService; SQLite assigns Id on insert, so new objects
    /// leave it at 0.
    /// </summary>
    public class BandwidthFormat
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public bool LowBandwidth { get; set; }
    }

    public class LoginDataService : ILoginDataService
    {
        private readonly SQLiteConnection _connection;

        public LoginDataService(IMvxSqliteConnectionFactory factory)
        {
            // Opens the database file that the other data services also use, then creates the
            // Login table if it is absent; CreateTable leaves an existing table and its rows in
            // place.
            _connection = factory.GetConnection("fenvetroAlarm.sql", true);
            _connection.CreateTable<Login>();
        }


        /// <summary>
        /// With no argument every Login row is returned; otherwise only rows whose UserName equals
        /// the argument by exact comparison.
        /// </summary>
        public List<Login> LoginsMatching(string username = null)
        {
            return username == null ? 
                _connection.Table<Login>().ToList() : _connection.Table<Login>().Where(x => x.UserName == username).ToList();
        }

        public void Insert(Login login)
        {
            _connection.Insert(login);
        }

        public void Update(Login login)
        {
            _connection.Update(login);
        }

        public void Delete(Login login)
        {
            _connection.Delete(login);
        }

        /// <summary>
        /// Deletes matching rows one at a time; passing null takes the no-filter branch of
        /// LoginsMatching and so removes every Login row.
        /// </summary>
        public void Delete(string username)
        {
            foreach (var login in LoginsMatching(username))
            {
                Delete(login);
            }
        }

        /// <summary>
        /// Runs a SQL count on each read; nothing is cached.
        /// </summary>
        public int Count
        {
            get { return _connection.Table<Login>().Count(); }
        }
    }

    public class LowBandwidthDataService : ILowBandwidthDataService
    {
        private readonly SQLiteConnection _connection;
        /// <summary>
        /// Serializes this instance's use of the connection; Init re-enters it from the constructor
        /// through Count and Insert, which C# lock allows on the same thread.
        /// </summary>
        private readonly object _lockObject = new object();

        public LowBandwidthDataService(IMvxSqliteConnectionFactory factory)
        {
            lock (_lockObject)
            {
                // Any failure while opening, creating or seeding is only logged, and the object is
                // still constructed; later calls then fail inside their own try blocks and return
                // their fallbacks.
                try
                {
                    _connection = factory.GetConnection("fenvetroAlarm.sql", true);
                    _connection.CreateTable<BandwidthFormat>();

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
                        return _connection.Table<BandwidthFormat>().Count();
                    }
                    catch (System.Exception ex)
                    {
                        Mvx.Error(ex.ToString());
                    }

                    // Reached only after a logged exception, so a database error reads the same as
                    // an empty table.
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns the first row, or null when the table is empty; a fresh BandwidthFormat with
        /// LowBandwidth false comes back only when the query throws.
        /// </summary>
        public BandwidthFormat Get()
        {
            lock (_lockObject)
            {
                try
                {
                    return _connection.Table<BandwidthFormat>().FirstOrDefault();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }

                return new BandwidthFormat();
            }
        }

        public void Insert(BandwidthFormat lowBandwidth)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Insert(lowBandwidth);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        public void Update(BandwidthFormat lowBandwidth)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Update(lowBandwidth);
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
                    // Removes every row, including the seeded one, so Get returns null until a row
                    // is inserted again.
                    _connection.DeleteAll<BandwidthFormat>();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Seeds exactly one row so the setting has a stored value from the first run; a later
        /// construction sees Count 1 and inserts nothing.
        /// </summary>
        private void Init()
        {
            if (Count == 0)
                Insert(new BandwidthFormat { LowBandwidth = false });
        }
    }
}
