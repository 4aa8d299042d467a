using Android.Content;
using AlarmClock.MVVM.Messages;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.Support;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;

namespace AlarmClock.Droid.Services
{
    /// <summary>
    /// Keeps AlarmManager in step with the alarms: the core publishes ScheduleAlarmMessage when an alarm is saved,
    /// switched on or off, or deleted; an enabled alarm is set for its next time, any other is cancelled.
    /// </summary>
    public class AlarmScheduler
    {
        private readonly Context context;
        private readonly MvxSubscriptionToken _token;

        public AlarmScheduler(Context context)
        {
            this.context = context;
            // The token is kept in a field because MvvmCross holds subscriptions weakly and drops
            // one once its token is collected.
            _token = Mvx.Resolve<IMvxMessenger>().SubscribeOnMainThread<ScheduleAlarmMessage>(OnScheduleAlarm);
        }

        private void OnScheduleAlarm(ScheduleAlarmMessage message)
        {
            IAlarmDataService alarmDataService = Mvx.Resolve<IAlarmDataService>();
            Alarm alarm = alarmDataService.Get(message.AlarmId);
            AlarmReceiver alarmReceiver = new AlarmReceiver();

            // A missing, disabled or unsaved alarm cancels any pending broadcast for its id.
            if (alarm == null || !alarm.Enabled || !alarm.IsSaved)
            {
                alarmReceiver.CancelAlarm(context, message.AlarmId);
                return;
            }

            // A passed time (an alarm switched back on) moves to its next day
            var now = new CurrentTimeZone().Now();
            // Frequency is indexed by DayOfWeek, with Sunday as 0. If Monday 07:00 has passed and
            // Frequency[2] is '0', Time becomes Wednesday 07:00.
            while (alarm.Time <= now || !alarm.IsOnce && alarm.Frequency[(int)alarm.Time.DayOfWeek] == '0')
            {
                alarm.Time = alarm.Time.AddDays(1);
            }

            // The alarm is saved first, so the stored time matches the one handed to AlarmManager.
            alarmDataService.Update(alarm);
            alarmReceiver.UpdateAlarm(context, alarm.Id, alarm.Time);
        }
    }
}
