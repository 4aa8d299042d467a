/*
 * Messenger payload naming one alarm by AlarmId, set by the publisher after construction.
 */
using MvvmCross.Plugins.Messenger;

namespace AlarmClock.MVVM.Messages
{
    public class ScheduleAlarmMessage : MvxMessage
    {
        public ScheduleAlarmMessage(object sender) : base(sender)
        {
        }

        public int AlarmId { get; set; }
    }
}
