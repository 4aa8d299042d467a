/*
 * Declares storage of ClockFormat, whose Get takes no key and returns one record.
 */
namespace AlarmClock.MVVM.Services
{
    public interface IClockFormatDataService
    {
        int Count { get; }

        ClockFormat Get();

        void Insert(ClockFormat clockFormat);

        void Update(ClockFormat clockFormat);

        void Clear();
    }
}
