/*
 * Messenger payload carrying two doubles, Lat and Lng, fixed at construction because both setters
 * are private.
 */
using MvvmCross.Plugins.Messenger;

namespace AlarmClock.MVVM.Messages
{
    public class LocationMessage : MvxMessage
    {
        public LocationMessage(object sender, double lat, double lng) : base(sender)
        {
            Lat = lat;
            Lng = lng;
        }

        public double Lat { get; private set; }

        public double Lng { get; private set; }
    }
}
