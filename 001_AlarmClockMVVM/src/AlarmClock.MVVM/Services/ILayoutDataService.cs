/*
 * Declares read, insert, update and clear of the stored ClockLayout, with no key.
 */
namespace AlarmClock.MVVM.Services
{
    public interface ILayoutDataService
    {
        int Count { get; }

        ClockLayout Get();

        void Insert(ClockLayout clockLayout);

        void Update(ClockLayout clockLayout);

        void Clear();
    }
}
