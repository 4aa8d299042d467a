/*
 * Messenger signal without data; only the sender and the arrival itself reach subscribers.
 */
using MvvmCross.Plugins.Messenger;

namespace AlarmClock.MVVM.Messages
{
    public class HasRContentMessage : MvxMessage
    {
        public HasRContentMessage(object sender) : base(sender)
        {
        }
    }
}
