/*
 * Media categories numbered from 1, so the default zero value matches no named member.
 */
namespace AlarmClock.MVVM.Services
{
    public enum MediaTypes
    {
        Alarm = 1,

        Reminder = 2,

        Snooze = 3,

        Motivational = 4,

        Default = 5
    }
}
