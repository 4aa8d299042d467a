/*
 * Messenger payload carrying a single IsAlarm flag, given at construction and readable by any
 * subscriber.
 */
using MvvmCross.Plugins.Messenger;

namespace AlarmClock.MVVM.Messages
{
    public class AlarmTypeChangedMessage : MvxMessage
    {
        public AlarmTypeChangedMessage(object sender, bool isAlarm)
            : base(sender)
        {
            IsAlarm = isAlarm;
        }

        public bool IsAlarm { get; set; }
    }
}
