/*
 * Declares count, read, insert, update and clear of the PGRating, with no key.
 */
namespace AlarmClock.MVVM.Services
{
    public interface IPGRatingDataService
    {
        int Count { get; }

        PGRating Get();

        void Insert(PGRating pgRating);

        void Update(PGRating pgRating);

        void Clear();
    }
}
