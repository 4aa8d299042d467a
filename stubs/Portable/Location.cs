// Replaces the types of the MvvmCross 4 Location plugin (MvvmCross.Plugins.Location) and of the MvxPlugins.Geocoder
// plugin; the device implementations are in stubs/Android.
using System;
using System.Threading.Tasks;

namespace MvvmCross.Plugins.Location
{
    public interface IMvxLocationWatcher
    {
        bool Started { get; }
        void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error);
        void Stop();
    }

    /// <summary>
    /// Carries none of the plugin's accuracy or interval settings.
    /// </summary>
    public class MvxLocationOptions
    {
    }

    public class MvxCoordinates
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class MvxGeoLocation
    {
        public MvxCoordinates Coordinates { get; set; }
    }

    public class MvxLocationError
    {
    }
}

namespace MvxPlugins.Geocoder
{
    public interface IGeocoder
    {
        Task<Address[]> GetAddressesAsync(double latitude, double longitude);
    }

    public class Address
    {
        public string Locality { get; set; }
    }
}
