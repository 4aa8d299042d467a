/*
 * Messenger signal without payload, carrying only the sender reference.
 */
using MvvmCross.Plugins.Messenger;

namespace AlarmClock.MVVM.Messages
{
    public class VideoImageSetMessage : MvxMessage
    {
        public VideoImageSetMessage(object sender) : base(sender)
        {
        }
    }
}
