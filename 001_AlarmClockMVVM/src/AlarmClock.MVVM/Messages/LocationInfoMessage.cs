/*
 * Messenger payload with three status flags (Started, Finished and HasError) and a text Message,
 * all filled in after construction.
 */
using MvvmCross.Plugins.Messenger;

namespace AlarmClock.MVVM.Messages
{
    public class LocationInfoMessage : MvxMessage
    {
        public LocationInfoMessage(object sender) : base(sender)
        {
        }

        public bool HasError { get; set; }
        public bool Finished { get; set; }
        public bool Started { get; set; }
        public string Message { get; set; }
    }
}
