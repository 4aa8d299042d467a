/*
 * Stores power-nap settings as PowerNap rows in the shared SQLite database and makes sure a first
 * row exists after construction. The constructor does not catch exceptions, so a connection or
 * table failure reaches whoever resolves the service. The other members lock on the instance and
 * log errors through Mvx.Error, and Get returns null when it fails.
 */
using MvvmCross.Plugins.Sqlite;
using MvvmCross.Platform;

namespace AlarmClock.MVVM.Services
{
    public class PowerNapDataService : IPowerNapDataService
    {
        private readonly SQLite.SQLiteConnection _connection;
        private readonly object _lockObject = new object();
        public PowerNapDataService(IMvxSqliteConnectionFactory factory)
        {
            // These steps run without the lock; Count and Insert below take it themselves.
            _connection = factory.GetConnection("fenvetroAlarm.sql");
            _connection.CreateTable<PowerNap>();
            if (Count == 0)
            {
                // The seed describes a random video with no chosen media (MediaId 0) and PopupTime
                // at default(DateTime).
                Insert(new PowerNap
                {
                    FileName = "RANDOM VIDEO",
                    IsAudio = false,
                    IsRandom = true,
                    MediaId = 0,
                    PopupTime = new System.DateTime()
                });
            }
        }

        public PowerNap Get()
        {
            lock (_lockObject)
            {
                try
                {
                    // First throws on an empty table. The catch turns this into null, so callers
                    // must check for null.
                    return _connection.Table<PowerNap>().First();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                    return null;
                }
            }
        }

        public void Insert(PowerNap powerNap)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Insert(powerNap);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }

            }
        }

        public void Update(PowerNap powerNap)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Update(powerNap);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        public void Delete(PowerNap powerNap)
        {
            lock (_lockObject)
            {
                try
                {
                    // Delete matches by primary key, so only the Id of the passed object matters.
                    _connection.Delete(powerNap);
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
                    _connection.DeleteAll<PowerNap>();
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
                        return _connection.Table<PowerNap>().Count();
                    }
                    catch (System.Exception ex)
                    {
                        Mvx.Error(ex.ToString());
                        // A failure reads as 0, the same as an empty table, so the constructor
                        // would then try to seed.
                        return 0;
                    }
                }
            }
        }
    }
}
