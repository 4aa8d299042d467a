/*
 * Declares Media storage with lookups by id or filename, a default item, remote fetches and an
 * Insert that returns an int, plus separate clearing of all media and of downloads.
 */
using System.Collections.Generic;
using AlarmClock.MVVM.Support;

namespace AlarmClock.MVVM.Services
{
    public interface IMediaDataService
    {
        int Count { get; }

        Media Get(int id);

        Media Get(string filename);

        Media GetDefaultMedia();

        Media GetRemoteMedia(int id);

        List<Media> GetAll();

        void GetAllRemote();

        int Insert(Media media);

        void Update(Media media);

        void Delete(Media media);

        void Delete(int id);

        void Clear();

        void ClearDownloads();
    }
}
