/*
 * Messenger signal without data; subscribers get only the sender reference with it.
 */
using MvvmCross.Plugins.Messenger;

namespace AlarmClock.MVVM.Messages
{
    public class UpdateAlarmContextMessage : MvxMessage
    {
        public UpdateAlarmContextMessage(object sender) : base(sender)
        {
        }
    }
}
