/*
 * Declares the alarm store: lookup by id, a list of all alarms, insert and update, delete by
 * object or by id, and a DateTime query for the next alarm.
 */
using System;
using System.Collections.Generic;

namespace AlarmClock.MVVM.Services
{
    public interface IAlarmDataService
    {
        int Count { get; }

        Alarm Get(int id);

        List<Alarm> GetAll();

        void Insert(Alarm alarm);

        void Update(Alarm alarm);

        void Delete(Alarm alarm);

        void Delete(int id);

        void ClearUnsaved();

        void DisableOnce(int alarmId);

        void Clear();

        DateTime GetNextAlarm();
    }
}
