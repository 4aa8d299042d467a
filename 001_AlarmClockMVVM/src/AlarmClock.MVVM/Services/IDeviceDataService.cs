/*
 * Declares get, insert, update and clear of the stored Device, with no key.
 */
namespace AlarmClock.MVVM.Services
{
    public interface IDeviceDataService
    {
        int Count { get; }

        Device Get();

        void Insert(Device device);

        void Update(Device device);

        void Clear();
    }
}
