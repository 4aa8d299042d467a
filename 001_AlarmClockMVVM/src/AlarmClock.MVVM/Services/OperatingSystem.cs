namespace AlarmClock.MVVM.Services
{
    public enum OperatingSystem
    {
        Android,

        IOS
    }
}
