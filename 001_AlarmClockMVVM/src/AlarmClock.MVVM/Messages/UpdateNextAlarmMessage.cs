/*
 * Messenger signal without payload; only its sender travels with it.
 */
using MvvmCross.Plugins.Messenger;

namespace AlarmClock.MVVM.Messages
{
    public class UpdateNextAlarmMessage : MvxMessage
    {
        public UpdateNextAlarmMessage(object sender) : base(sender)
        {
        }
    }
}
