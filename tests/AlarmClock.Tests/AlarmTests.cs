/*
 * Checks alarm timing rules without the UI. Each test opens a CoreSetup and either inserts alarms
 * through IAlarmDataService and reads GetNextAlarm, or drives the save and cancel commands of
 * AddEditAlarmViewModel. Now and Minute are read once when the class loads, so every test shares
 * one base time cut to the whole minute.
 */
using System;
using System.Linq;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.Support;
using AlarmClock.MVVM.ViewModels;
using MvvmCross.Platform;
using Xunit;

namespace AlarmClock.Tests
{
    public class AlarmTests
    {
        private static readonly DateTime Now = new CurrentTimeZone().Now();
        private static readonly DateTime Minute = new DateTime(Now.Year, Now.Month, Now.Day, Now.Hour, Now.Minute, 0);

        private static Alarm Add(DateTime time, string frequency, bool enabled = true, bool saved = true)
        {
            var alarm = new Alarm { Time = time, Frequency = frequency, Enabled = enabled, IsSaved = saved, IsAlarm = true };
            Mvx.Resolve<IAlarmDataService>().Insert(alarm);
            return alarm;
        }

        [Fact]
        public void NextAlarmOfAOnceAlarmIsItsTimeWhileAheadAndNoneOncePassed()
        {
            using (new CoreSetup())
            {
                var alarms = Mvx.Resolve<IAlarmDataService>();
                Add(Minute.AddHours(-3), "0000000");
                // A once alarm whose time has passed gives no next alarm, which is the default
                // DateTime.
                Assert.Equal(default(DateTime), alarms.GetNextAlarm());

                Add(Minute.AddDays(2), "0000000");
                Assert.Equal(Minute.AddDays(2), alarms.GetNextAlarm());
            }
        }

        [Fact]
        public void NextAlarmOfAWeeklyAlarmIsOnTheNextChosenDay()
        {
            using (new CoreSetup())
            {
                var day = Minute.AddDays(3);
                // Puts 1 at the weekday three days ahead and stores a date ten days back. The next
                // alarm is still exactly Minute plus three days, keeping the time of day.
                var frequency = new string('0', 7).Remove((int)day.DayOfWeek, 1).Insert((int)day.DayOfWeek, "1");
                Add(Minute.AddDays(-10), frequency);

                Assert.Equal(day, Mvx.Resolve<IAlarmDataService>().GetNextAlarm());
            }
        }

        [Fact]
        public void NextAlarmSkipsDisabledAndUnsavedAlarms()
        {
            using (new CoreSetup())
            {
                Add(Minute.AddHours(1), "0000000", enabled: false);
                Add(Minute.AddHours(2), "1111111", saved: false);
                Add(Minute.AddHours(5), "0000000");

                // The disabled alarm and the unsaved alarm are both skipped, leaving the one five
                // hours ahead.
                Assert.Equal(Minute.AddHours(5), Mvx.Resolve<IAlarmDataService>().GetNextAlarm());
            }
        }

        [Fact]
        public void SavingAOnceAlarmMovesAPassedTimeToTomorrowAndKeepsOneAhead()
        {
            using (new CoreSetup())
            {
                var alarms = Mvx.Resolve<IAlarmDataService>();
                // Each pair holds the time set in the editor and the time expected after saving.
                // An hour ago becomes 23 hours ahead, which is the same minute tomorrow; an hour
                // ahead is kept as it is.
                foreach (var (time, saved) in new[] { (Minute.AddHours(-1), Minute.AddHours(23)), (Minute.AddHours(1), Minute.AddHours(1)) })
                {
                    var editor = CoreSetup.Construct<AddEditAlarmViewModel>();
                    editor.Init(0);
                    editor.Time = time;
                    editor.SaveAndNavigateToFirstViewCommand.Execute(null);

                    var alarm = alarms.Get(editor.Id);
                    Assert.True(alarm.IsSaved);
                    Assert.Equal(saved, alarm.Time);
                }
            }
        }

        [Fact]
        public void CancellingANewAlarmRemovesIt()
        {
            using (new CoreSetup())
            {
                var editor = CoreSetup.Construct<AddEditAlarmViewModel>();
                editor.Init(0);
                // Init(0) already stores a new row, which cancel then removes.
                Assert.Equal(1, Mvx.Resolve<IAlarmDataService>().Count);

                editor.CancelAndNavigateToFirstViewCommand.Execute(null);

                Assert.Empty(Mvx.Resolve<IAlarmDataService>().GetAll());
            }
        }
    }
}
