/*
 * Messenger payload carrying the id of one alarm, given at construction and readable by any
 * subscriber.
 */
using MvvmCross.Plugins.Messenger;

namespace AlarmClock.MVVM.Messages
{
    public class AlarmDisabledMessage : MvxMessage
    {
        public AlarmDisabledMessage(object sender, int alarmId)
            : base(sender)
        {
            AlarmId = alarmId;
        }

        public int AlarmId { get; set; }
    }
}
