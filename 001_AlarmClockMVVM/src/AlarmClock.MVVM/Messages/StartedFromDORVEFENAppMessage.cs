/*
 * Messenger signal without data; it carries nothing but its sender.
 */
using MvvmCross.Plugins.Messenger;

namespace AlarmClock.MVVM.Messages
{
    public class StartedFromDORVEFENAppMessage : MvxMessage
    {
        public StartedFromDORVEFENAppMessage(object sender) : base(sender)
        {
        }
    }
}
