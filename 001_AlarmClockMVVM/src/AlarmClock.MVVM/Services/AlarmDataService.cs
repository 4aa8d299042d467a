/*
 * Stores Alarm rows in the shared SQLite database and computes the next time any saved, enabled
 * alarm should fire. Every data method takes the instance lock, logs exceptions through Mvx.Error
 * and returns a fallback instead of throwing. GetNextAlarm reads through GetAll and turns each
 * alarm into either its fixed time or a cron expression evaluated over the coming week. It keeps
 * the earliest occurrence in Session.NextAlarm and publishes AlarmTimeChangedMessage when that
 * changes.
 */
using System;
using System.Linq;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.Support;
using MvvmCross.Plugins.Sqlite;
using MvvmCross.Platform;
using System.Collections.Generic;
using NCrontab;
using MvvmCross.Plugins.Messenger;
using AlarmClock.MVVM.Messages;

namespace AlarmClock.MVVM.Services
{
    public class AlarmDataService : IAlarmDataService
    {
        private readonly SQLite.SQLiteConnection _connection;
        /// <summary>
        /// Serialises calls on this instance only; the other services open their own connections to
        /// the same file and use their own locks.
        /// </summary>
        private readonly object _lockObject = new object();
        public AlarmDataService(IMvxSqliteConnectionFactory factory)
        {
            lock (_lockObject)
            {
                try
                {
                    // If this fails, the error is logged and _connection stays null, so every
                    // later call throws inside its own try and returns its fallback.
                    _connection = factory.GetConnection("fenvetroAlarm.sql");  
                    _connection.CreateTable<Alarm>();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Returns null when no row has the id, but a new empty Alarm when the query throws, so
        /// callers must handle both.
        /// </summary>
        public Alarm Get(int id)
        {
            lock (_lockObject)
            {
                try
                {
                    return _connection.Table<Alarm>().FirstOrDefault(a => a.Id == id);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
                return new Alarm();
            }
        }

        public List<Alarm> GetAll()
        {
            lock (_lockObject)
            {
                try
                {
                    return _connection.Table<Alarm>().ToList();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
                return new List<Alarm>();
            }
        }

        public void Insert(Alarm alarm)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Insert(alarm);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        public void Update(Alarm alarm)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Update(alarm);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        public void Delete(Alarm alarm)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Delete(alarm);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Get takes the same lock again on this thread, which C# locks allow, so this does not
        /// block.
        /// </summary>
        public void Delete(int id)
        {
            lock (_lockObject)
            {
                try
                {
                    var alarm = Get(id);
                    _connection.Delete(alarm);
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
                    _connection.DeleteAll<Alarm>();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Loads every row and then deletes those with IsSaved false one by one. Delete(Alarm)
        /// catches and logs its own failures, so one failed delete does not stop the rest.
        /// </summary>
        public void ClearUnsaved()
        {
            lock (_lockObject)
            {
                try
                {
                    var alarms = _connection.Table<Alarm>().ToList();
                    var unsavedAlarms = alarms.Where(a => a.IsSaved == false).ToList();
                    foreach (var unsaved in unsavedAlarms)
                    {
                        Delete(unsaved);
                    }
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Get&lt;Alarm&gt; with a predicate throws when no row matches, so an unknown id is only
        /// logged and no message is sent. On success the alarm is disabled, saved, and
        /// AlarmDisabledMessage is published with the id.
        /// </summary>
        public void DisableOnce(int alarmId)
        {
            lock (_lockObject)
            {
                try
                {
                    var alarm = _connection.Get<Alarm>(a => a.Id == alarmId);
                    alarm.Enabled = false;
                    Update(alarm);
                    Mvx.Resolve<IMvxMessenger>().Publish(new AlarmDisabledMessage(this, alarmId));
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
                        return _connection.Table<Alarm>().Count();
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
        /// No lock is held across this method. It reads rows through GetAll, which returns an empty
        /// list on failure, so a read error yields default(DateTime).
        /// </summary>
        public DateTime GetNextAlarm()
        {
            var currentTime = new CurrentTimeZone().Now();
            // Drops seconds and smaller parts so the comparison and the cron search start on a
            // whole minute; for example, 07:29:45 becomes 07:29:00.
            currentTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, currentTime.Minute, 0);
            var alarms = new List<AlarmOccurence>();
          
            var enabledAlarms = GetAll().Where(a => a.Enabled && a.IsSaved).ToList();

            foreach (var a in enabledAlarms)
            {
                // A one-off alarm still in the future is used as is. A past one falls through to
                // the cron path below, which fixes month, day and weekday from its Time.
                if (a.IsOnce)
                {
                    if ((a.Time - currentTime).TotalSeconds > 0)
                    {
                        alarms.Add(new AlarmOccurence
                        {
                            AlarmId = a.Id,
                            Occurence = a.Time
                        });
                        continue;
                    }
                }

                var months = a.IsOnce ? a.Time.Month.ToString() : "*";
                var days = a.IsOnce ? a.Time.Day.ToString() : "*";
                var frequency = a.IsOnce ? a.Time.DayOfWeek.ToString() : CreateCronFrequency(a);

                // Fields are minute, hour, day of month, month and day of week. Example: Time
                // 07:30 with Frequency "0100010" gives "30 7 * * 1,5".
                var cron = string.Format("{0} {1} {2} {3} {4}", a.Time.Minute, a.Time.Hour, days, months, frequency);
                var schedule = CrontabSchedule.Parse(cron);
                var from = currentTime;
                // Only occurrences inside the next seven days are collected.
                var to = currentTime.AddDays(7);

                var occurrences = schedule.GetNextOccurrences(from, to);
                foreach (var o in occurrences.ToList())
                {
                    alarms.Add(new AlarmOccurence
                    {
                        AlarmId = a.Id,
                        Occurence = o
                    });
                }
            }
            // The earliest occurrence wins; with none, the result is default(DateTime).
            var occurence = alarms.OrderBy(a => a.Occurence).FirstOrDefault();
            var fireDate = occurence == null ? default(DateTime) : occurence.Occurence;
            // Session.NextAlarm caches the last result, so the message goes out only when the fire
            // date changes. It is also skipped when the device record says Android.
            if (Session.NextAlarm != fireDate)
            {
                Session.NextAlarm = fireDate;

                var device = Mvx.Resolve<IDeviceDataService>().Get();

                if (device == null || device.OS != OperatingSystem.Android)
                {
                    Mvx.Resolve<IMvxMessenger>().Publish(new AlarmTimeChangedMessage(this)
                    {
                        FireDate = fireDate
                    });
                }
            }
            return fireDate;                                           
        }  

        /// <summary>
        /// Each position holding '1' becomes its index as a cron day-of-week number, joined by
        /// commas; "1000001" yields "0,6".
        /// </summary>
        private static string CreateCronFrequency(Alarm alarm)
        {
            var list = new List<string>();
            for (var i = 0; i < alarm.Frequency.Length; i++)
            {
                if (alarm.Frequency[i] == '1')
                {
                    list.Add(i.ToString());
                }
            }
            return string.Join(",", list.ToArray());
        }
    }           
}          
