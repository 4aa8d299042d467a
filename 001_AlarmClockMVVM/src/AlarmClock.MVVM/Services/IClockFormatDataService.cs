namespace AlarmClock.MVVM.Services
{
    public interface IClockFormatDataService
    {
        int Count { get; }

        ClockFormat Get();

        void Insert(ClockFormat pgRating);

        void Update(ClockFormat pgRating);

        void Clear();
    }
}
