/*
 * Starts the MvvmCross location watcher if it is not already running and republishes each position
 * fix as a LocationMessage with latitude and longitude. Location errors are ignored.
 */
using AlarmClock.MVVM.Messages;
using MvvmCross.Plugins.Location;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;

namespace AlarmClock.MVVM.Services
{
    public class LocationService : ILocationService
    {
        private readonly IMvxMessenger _messenger;
        private readonly IMvxLocationWatcher _watcher;

        public LocationService(IMvxLocationWatcher watcher, IMvxMessenger messenger)
        {
            _watcher = watcher;
            _messenger = messenger;

            // If the watcher was already started elsewhere, this instance registers no callbacks
            // and so publishes nothing.
            if (_watcher.Started == false)
            {
                _watcher.Start(new MvxLocationOptions(), OnLocation, OnError);
            }
        }

        private void OnLocation(MvxGeoLocation location)
        {
            var message = new LocationMessage(this, location.Coordinates.Latitude, location.Coordinates.Longitude);
            _messenger.Publish<LocationMessage>(message);
        }

        private static void OnError(MvxLocationError error) { }
    }
}
