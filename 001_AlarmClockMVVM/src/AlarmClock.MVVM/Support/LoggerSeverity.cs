/*
 * Two severity levels: by declaration order Warning is 0 and Error is 1.
 */
namespace AlarmClock.MVVM.Support
{
    public enum LoggerSeverity
    {
        Warning,

        Error
    }
}
