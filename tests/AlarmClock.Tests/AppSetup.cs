using System;
using System.IO;
using AlarmClock.Droid;
using StandIn;

namespace AlarmClock.Tests
{
    // The app started from its launcher on the Android stand-in, on a fresh data folder; closed as the device closes it
    internal sealed class AppSetup : IDisposable
    {
        private readonly string _folder = CoreSetup.NewFolder();

        public AppSetup()
        {
            Environment.SetEnvironmentVariable("ALARMCLOCK_DATA", _folder);
            Device.Start(typeof(SplashScreen));
        }

        public void Dispose()
        {
            while (Device.Current != null)
            {
                Device.Current.Finish();
                Device.Pump();
            }
            Directory.Delete(_folder, true);
        }
    }
}
