/*
 * Declares count, read, insert, update and clear for the Snooze, with no key.
 */
namespace AlarmClock.MVVM.Services
{
    public interface ISnoozeDataService
    {
        int Count { get; }

        Snooze Get();

        void Insert(Snooze snooze);

        void Update(Snooze snooze);

        void Clear();
    }
}
