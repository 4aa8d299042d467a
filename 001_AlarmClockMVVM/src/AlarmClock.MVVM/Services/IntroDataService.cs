/*
 * Records in the shared SQLite database whether the intro movie has been played, as one IntroMovie
 * row. Construction creates the table and seeds a row with IsPlayed false when none exists. All
 * members lock on the instance, log exceptions with Mvx.Error and fall back to 0 or a new object
 * rather than throwing.
 */
using System;
using MvvmCross.Plugins.Sqlite;
using MvvmCross.Platform;

namespace AlarmClock.MVVM.Services
{
    public class IntroDataService : IIntroDataService
    {
        private readonly SQLite.SQLiteConnection _connection;
        private readonly object _lockObject = new object();
        public IntroDataService(IMvxSqliteConnectionFactory factory)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection = factory.GetConnection("fenvetroAlarm.sql");
                    _connection.CreateTable<IntroMovie>();
                    // Called under the constructor's lock; the nested locks in Count and Insert
                    // re-enter it on the same thread.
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
            // Count returns 0 on failure too, so a broken table also triggers an insert attempt,
            // which then logs its own error.
            if (Count == 0)
            {
                Insert(new IntroMovie { IsPlayed = false });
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
                        return _connection.Table<IntroMovie>().Count();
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
        /// Returns the first row, null for an empty table, or a new IntroMovie with IsPlayed false
        /// when the query throws.
        /// </summary>
        public IntroMovie Get()
        {
            lock (_lockObject)
            {
                try
                {
                    return _connection.Table<IntroMovie>().FirstOrDefault();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
                return new IntroMovie();
            }
        }

        public void Insert(IntroMovie introMovie)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Insert(introMovie);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Update matches by primary key, so the object passed must carry the Id read from Get.
        /// </summary>
        public void Update(IntroMovie introMovie)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Update(introMovie);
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
                    _connection.DeleteAll<IntroMovie>();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }
    }
}
