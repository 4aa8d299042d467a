/*
 * Messenger payload whose AlarmId and CurrentFireDate are set after construction, since the
 * constructor takes only the sender.
 */
using System;
using MvvmCross.Plugins.Messenger;

namespace AlarmClock.MVVM.Messages
{
    public class AlarmReceivedMessage : MvxMessage
    {
        public AlarmReceivedMessage(object sender) : base(sender)
        {
        }

        public int AlarmId { get; set; }
        public DateTime CurrentFireDate { get; set; } 
    }
}
