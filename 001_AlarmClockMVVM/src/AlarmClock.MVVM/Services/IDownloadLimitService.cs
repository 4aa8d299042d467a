/*
 * Declares the DownloadLimit store; DownloadLimitService implements it with a locked SQLite
 * connection that logs errors instead of throwing.
 */
using AlarmClock.MVVM.Support;

namespace AlarmClock.MVVM.Services
{
    public interface IDownloadLimitService
    {
        DownloadLimit Get();

        void Insert(DownloadLimit downloadLimit);

        void Update(DownloadLimit downloadLimit);

        void Delete();

        int Count { get; }
    }
}
