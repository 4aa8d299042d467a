/*
 * The global alias makes OperatingSystem mean this enum in every file, not System.OperatingSystem.
 */
global using OperatingSystem = AlarmClock.MVVM.Services.OperatingSystem;

namespace AlarmClock.MVVM.Services
{
    public enum OperatingSystem
    {
        Android,

        IOS
    }
}
