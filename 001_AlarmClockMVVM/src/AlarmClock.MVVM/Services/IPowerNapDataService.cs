/*
 * Declares reads of PowerNap with no key, plus insert, update, delete by object and clear.
 */
namespace AlarmClock.MVVM.Services
{
    public interface IPowerNapDataService
    {
        int Count { get; }

        PowerNap Get();

        void Insert(PowerNap powerNap);

        void Update(PowerNap powerNap);

        void Delete(PowerNap powerNap);

        void Clear();
    }
}
