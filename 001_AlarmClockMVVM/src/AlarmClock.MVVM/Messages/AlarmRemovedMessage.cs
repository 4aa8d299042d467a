/*
 * Messenger payload naming one alarm by AlarmId, which the publisher sets after construction.
 */
using MvvmCross.Plugins.Messenger;

namespace AlarmClock.MVVM.Messages
{
    public class AlarmRemovedMessage : MvxMessage
    {
        public AlarmRemovedMessage(object sender) : base(sender)
        {
        }

        public int AlarmId { get; set; }
    }
}
