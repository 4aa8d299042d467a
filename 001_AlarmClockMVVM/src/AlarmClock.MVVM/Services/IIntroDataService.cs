/*
 * Declares storage of an IntroMovie with no key, plus count, insert, update and clear.
 */
namespace AlarmClock.MVVM.Services
{
    public interface IIntroDataService
    {
        IntroMovie Get();

        void Insert(IntroMovie introMovie);

        void Update(IntroMovie introMovie);

        int Count { get; }

        void Clear();
    }
}
