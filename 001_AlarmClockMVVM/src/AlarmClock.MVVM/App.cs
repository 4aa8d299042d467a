/*
 * Configures the MvvmCross core at startup: Initialize registers each data service and the
 * location service as a lazily built singleton under its interface, then makes FirstViewModel the
 * screen the app opens on.
 */
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace AlarmClock.MVVM
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            // Lazy registration builds each service on its first resolve and hands that same
            // instance to every later caller, so no service constructor runs during Initialize.
            Mvx.LazyConstructAndRegisterSingleton<IAlarmDataService, AlarmDataService>();
            Mvx.LazyConstructAndRegisterSingleton<IClockFormatDataService, ClockFormatDataService>();
            Mvx.LazyConstructAndRegisterSingleton<IDeviceDataService, DeviceDataService>();
            Mvx.LazyConstructAndRegisterSingleton<IDownloadLimitService, DownloadLimitService>();
            Mvx.LazyConstructAndRegisterSingleton<IIntroDataService, IntroDataService>();
            Mvx.LazyConstructAndRegisterSingleton<ILayoutDataService, LayoutDataService>();
            Mvx.LazyConstructAndRegisterSingleton<ILoginDataService, LoginDataService>();
            Mvx.LazyConstructAndRegisterSingleton<ILowBandwidthDataService, LowBandwidthDataService>();
            Mvx.LazyConstructAndRegisterSingleton<IMediaDataService, MediaDataService>();
            Mvx.LazyConstructAndRegisterSingleton<IPGRatingDataService, PGRatingDataService>();
            Mvx.LazyConstructAndRegisterSingleton<IPowerNapDataService, PowerNapDataService>();
            Mvx.LazyConstructAndRegisterSingleton<ISnoozeDataService, SnoozeDataService>();
            Mvx.LazyConstructAndRegisterSingleton<ILocationService, LocationService>();

            RegisterAppStart<FirstViewModel>();
        }
    }
}
