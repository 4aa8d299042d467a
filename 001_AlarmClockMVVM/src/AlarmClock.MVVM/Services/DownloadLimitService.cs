/*
 * Keeps the DownloadLimit record in the app's SQLite database through one connection, which the
 * constructor opens and uses to create the table. Every member takes the same lock, so calls from
 * different threads run one at a time on that connection. No failure is thrown: each member logs
 * the exception through Mvx.Error and then returns null, 0 or nothing, so callers cannot tell an
 * error from an empty table. Get reads only the first row, so the table works as one stored record
 * that Insert or Update writes and Delete wipes.
 */
using System;
using System.Linq;
using AlarmClock.MVVM.Support;
using MvvmCross.Platform;
using MvvmCross.Plugins.Sqlite;

namespace AlarmClock.MVVM.Services
{
    public class DownloadLimitService : IDownloadLimitService
    {
        /// <summary>
        /// Guards the shared connection, and every member locks it, so reads and writes never
        /// overlap.
        /// </summary>
        private readonly object _lockObject = new object();
        private readonly SQLite.SQLiteConnection _connection;

        public DownloadLimitService(IMvxSqliteConnectionFactory factory)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection = factory.GetConnection(TextResources.DbFileName);
                    _connection.CreateTable<DownloadLimit>();
                }
                catch (Exception ex)
                {
                    // If opening the file or creating the table fails, _connection stays null;
                    // each later call then throws inside its own try block, gets logged and
                    // returns its fallback.
                    Mvx.Error(ex.ToString());
                }
            }
        }

        public DownloadLimit Get()
        {
            lock (_lockObject)
            {
                try
                {
                    return _connection.Table<DownloadLimit>().FirstOrDefault();
                }
                catch (Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }

                return null;
            }
        }

        public void Insert(DownloadLimit downloadLimit)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Insert(downloadLimit);
                }
                catch (Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        public void Update(DownloadLimit downloadLimit)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Update(downloadLimit);
                }
                catch (Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        public void Delete()
        {
            lock (_lockObject)
            {
                try
                {
                    // Removes every row, so the next Get returns null until Insert runs again.
                    _connection.DeleteAll<DownloadLimit>();
                }
                catch (Exception ex)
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
                        return _connection.Table<DownloadLimit>().Count();
                    }
                    catch (Exception ex)
                    {
                        Mvx.Error(ex.ToString());
                    }

                    return 0;
                }
            }
        }
    }
}
