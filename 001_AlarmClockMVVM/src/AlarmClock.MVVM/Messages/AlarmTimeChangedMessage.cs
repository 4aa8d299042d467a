/*
 * Messenger payload carrying a FireDate that is set after construction, not through the
 * constructor.
 */
using System;
using MvvmCross.Plugins.Messenger;

namespace AlarmClock.MVVM.Messages
{
    public class AlarmTimeChangedMessage : MvxMessage
    {
        public AlarmTimeChangedMessage(object sender) : base(sender)
        {
        }

        public DateTime FireDate { get; set; }
    }
}
