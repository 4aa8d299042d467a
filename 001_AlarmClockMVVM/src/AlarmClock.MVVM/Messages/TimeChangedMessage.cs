/*
 * Messenger payload carrying a time as text, given at construction, with no parsing or format
 * check.
 */
using MvvmCross.Plugins.Messenger;

namespace AlarmClock.MVVM.Messages
{
    public class TimeChangedMessage : MvxMessage
    {
        public TimeChangedMessage(object sender, string time) : base(sender)
        {
            Time = time;
        }

        public string Time { get; set; }
    }
}
