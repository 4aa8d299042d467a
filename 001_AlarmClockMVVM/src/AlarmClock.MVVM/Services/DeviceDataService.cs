/*
 * Keeps a single Device row, which holds an OS value, in the shared SQLite file. The constructor
 * creates the table and, when it is empty, seeds one row with OS set to OperatingSystem.IOS, so
 * Get usually returns that row and callers change it with Update. Every member logs database
 * errors through Mvx.Error and returns a fallback instead of throwing. All members except Get take
 * the instance lock.
 */
using System;
using System.Linq;
using MvvmCross.Platform;
using MvvmCross.Plugins.Sqlite;
using SQLite;

namespace AlarmClock.MVVM.Services
{
    public class Device
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public OperatingSystem OS { get; set; }
    }

    public class DeviceDataService : IDeviceDataService
    {
        private readonly SQLiteConnection _connection;
        private readonly object _lockObject = new object();

        public DeviceDataService(IMvxSqliteConnectionFactory factory)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection = factory.GetConnection("fenvetroAlarm.sql", true);
                    _connection.CreateTable<Device>();

                    Init();
                }
                catch (Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        private void Init()
        {
            // Seeds only when the table is empty, so constructing the service again never adds a
            // second row.
            if (Count == 0)
            {
                Insert(new Device 
                { 
                    OS = OperatingSystem.IOS 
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
                        return _connection.Table<Device>().Count();
                    }
                    catch (Exception ex)
                    {
                        Mvx.Error(ex.ToString());
                    }

                    // Reached only after a logged exception, so a failed query looks like an empty
                    // table and Init would try to seed again.
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns null when the table is empty, and a default-constructed Device only when the
        /// query throws.
        /// </summary>
        public Device Get()
        {
            try
            {
                return _connection.Table<Device>().FirstOrDefault();
            }
            catch (Exception ex)
            {
                Mvx.Error(ex.ToString());
            }

            return new Device();
        }

        public void Insert(Device device)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Insert(device);
                }

                catch (Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        public void Update(Device device)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Update(device);
                }

                catch (Exception ex)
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
                    // Deletes the seeded row too; nothing reseeds it until the service is
                    // constructed again and finds the table empty.
                    _connection.DeleteAll<Device>();
                }
                catch (Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }
    }
}
