// Stand-in for Mono.Android's Android.Locations, and the device side of the MvvmCross Location plugin and of
// MvxPlugins.Geocoder: the position is the setting ALARMCLOCK_LOCATION = "lat,lng" (no setting, no fix), and
// the geocoder names the nearest city of the places list below.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using MvvmCross.Plugins.Location;
using StandIn;

namespace Android.Locations
{
    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class Location : Java.Lang.Object
    {
        public double Latitude { get; internal set; }
        public double Longitude { get; internal set; }

        /// <summary>The device's position from ALARMCLOCK_LOCATION, or null.</summary>
        internal static Location Fix()
        {
            var parts = System.Environment.GetEnvironmentVariable("ALARMCLOCK_LOCATION")?.Split(',');
            if (parts?.Length != 2)
                return null;
            return new Location { Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture), Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture) };
        }
    }

    /// <summary>Gives each listener the position once, on the UI queue, while it is registered.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string NetworkProvider = "network";
        internal static readonly List<ILocationListener> Listeners = new List<ILocationListener>();

        /// <summary>
        /// Always answers "gps", whatever the criteria and enabledOnly; Android gives the enabled
        /// provider that best meets the criteria, or null when none does.
        /// </summary>
        public string GetBestProvider(Criteria criteria, bool enabledOnly) => "gps";

        /// <summary>
        /// Provider, minTime and minDistance are ignored, and the listener gets at most one
        /// position, posted once; Android keeps sending updates for as long as the listener stays
        /// registered.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (Listeners)
                Listeners.Add(listener);
            var fix = Location.Fix();
            if (fix != null)
                Device.Post(() =>
                {
                    bool registered;
                    lock (Listeners)
                        registered = Listeners.Contains(listener);
                    if (registered)
                        listener.OnLocationChanged(fix);
                });
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (Listeners)
                Listeners.RemoveAll(l => l == listener);
        }
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
        public Power PowerRequirement { get; set; }
    }

    public enum Accuracy { Fine = 1 }

    public enum Power { Medium = 2 }

    public enum Availability { OutOfService = 0 }

    public class Geocoder : Java.Lang.Object
    {
        private static readonly (string City, double Lat, double Lng)[] Places =
        {
            ("Amsterdam", 52.37, 4.90), ("Athens", 37.98, 23.73), ("Bangkok", 13.76, 100.50), ("Berlin", 52.52, 13.40),
            ("Buenos Aires", -34.60, -58.38), ("Cairo", 30.04, 31.24), ("Cape Town", -33.92, 18.42), ("Chicago", 41.88, -87.63),
            ("Delhi", 28.61, 77.21), ("Dubai", 25.20, 55.27), ("Istanbul", 41.01, 28.98), ("Lagos", 6.52, 3.38),
            ("London", 51.51, -0.13), ("Los Angeles", 34.05, -118.24), ("Madrid", 40.42, -3.70), ("Mexico City", 19.43, -99.13),
            ("Moscow", 55.76, 37.62), ("Mumbai", 19.08, 72.88), ("New York", 40.71, -74.01), ("Paris", 48.86, 2.35),
            ("Rome", 41.90, 12.50), ("San Francisco", 37.77, -122.42), ("São Paulo", -23.55, -46.63), ("Seoul", 37.57, 126.98),
            ("Singapore", 1.35, 103.82), ("Sydney", -33.87, 151.21), ("Tokyo", 35.68, 139.69), ("Toronto", 43.65, -79.38)
        };

        /// <summary>
        /// The context is ignored.
        /// </summary>
        public Geocoder(Context context) { }

        /// <summary>
        /// Answers from the fixed city list, nearest first, with only Locality set, so it is never
        /// empty when maxResults is above zero; Android's geocoder looks the point up in a backend
        /// service and may find nothing.
        /// </summary>
        public Task<IList<Address>> GetFromLocationAsync(double latitude, double longitude, int maxResults) =>
            Task.FromResult<IList<Address>>(Places
                .OrderBy(p => Distance(latitude, longitude, p.Lat, p.Lng))
                .Take(maxResults).Select(p => new Address { Locality = p.City }).ToList());

        // Great-circle angle between two points.
        private static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            double r = Math.PI / 180;
            return Math.Acos(Math.Clamp(Math.Sin(lat1 * r) * Math.Sin(lat2 * r) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Cos((lng1 - lng2) * r), -1, 1));
        }
    }

    public class Address : Java.Lang.Object
    {
        public string Locality { get; internal set; }
        public string SubLocality { get; internal set; }
    }
}

namespace MvvmCross.Plugins.Location.Droid
{
    using Android.Locations;

    /// <summary>IMvxLocationWatcher on the device's location manager; no position → the error callback.</summary>
    public class MvxAndroidLocationWatcher : IMvxLocationWatcher, ILocationListener
    {
        private Action<MvxGeoLocation> success;

        public bool Started { get; private set; }

        public void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error)
        {
            this.success = success;
            Started = true;
            if (Android.Locations.Location.Fix() == null)
                Device.Post(() => error(new MvxLocationError()));
            else
                new LocationManager().RequestLocationUpdates("gps", 0, 0, this);
        }

        public void Stop()
        {
            Started = false;
            new LocationManager().RemoveUpdates(this);
        }

        void ILocationListener.OnLocationChanged(Android.Locations.Location location) =>
            success(new MvxGeoLocation { Coordinates = new MvxCoordinates { Latitude = location.Latitude, Longitude = location.Longitude } });

        void ILocationListener.OnProviderDisabled(string provider) { }
        void ILocationListener.OnProviderEnabled(string provider) { }
        void ILocationListener.OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras) { }
    }
}

namespace MvxPlugins.Geocoder.Droid
{
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>IGeocoder on the device's geocoder.</summary>
    public class DroidGeocoder : IGeocoder
    {
        public async Task<Address[]> GetAddressesAsync(double latitude, double longitude) =>
            (await new Android.Locations.Geocoder(null).GetFromLocationAsync(latitude, longitude, 1))
                .Select(a => new Address { Locality = a.Locality }).ToArray();
    }
}
