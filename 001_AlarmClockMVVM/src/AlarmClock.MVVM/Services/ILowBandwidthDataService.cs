/*
 * Declares storage of a BandwidthFormat with no key: count, read, insert, update and clear.
 */
namespace AlarmClock.MVVM.Services
{
    public interface ILowBandwidthDataService
    {
        int Count { get; }

        BandwidthFormat Get();

        void Insert(BandwidthFormat lowBandwidth);

        void Update(BandwidthFormat lowBandwidth);

        void Clear();
    }
}
