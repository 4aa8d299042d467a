/*
 * Holds one alarm as a SQLite row, plus computed properties that are not stored. The stored
 * columns hold the time, the weekday pattern and the chosen media. The [Ignore] properties resolve
 * media through the MvvmCross IMediaDataService on every read, build the display title, and tell
 * whether the pattern means a one-off or an every-day alarm.
 */
using System;
using System.Linq;
using SQLite;

namespace AlarmClock.MVVM.Services
{
    public class Alarm
    {
        /// <summary>
        /// Auto-incremented primary key; SQLite assigns it on insert.
        /// </summary>
        [PrimaryKeyAttribute]
        [AutoIncrementAttribute]
        public int Id { get; set; }
        public string Title { get; set; }
        public bool Enabled { get; set; }
        public DateTime Time { get; set; }
        /// <summary>
        /// Each character is one position of the weekday pattern: '1' selects that position, and
        /// IsOnce looks for all '0'.
        /// </summary>
        public string Frequency { get; set; }
        public bool IsAudio { get; set; }
        public bool IsRandom { get; set; }
        public bool IsAlarm { get; set; }
        public bool IsSaved { get; set; }
        public string FileName { get; set; }
        public int MediaId { get; set; }
        public int RemoteMediaId { get; set; }
        public string RemoteMediaTitle { get; set; }
        public string MobileContentUrl { get; set; }
        public string ThumbnailImageUrl { get; set; }
        public bool IsRRated { get; set; }
        public bool IsNextAlarm { get; set; }
        public bool IsSnoozed { get; set; }
        public bool IsForEveryone { get; set; }
        public DateTime SnoozeTime { get; set; }

        /// <summary>
        /// Remote media wins. When RemoteMediaId is set, the title comes only from
        /// RemoteMediaTitle, or is empty if that is blank. Otherwise a missing local Media gives
        /// "RANDOM AUDIO" or "RANDOM VIDEO", and a present one gives its title in upper case. Media
        /// is looked up twice on that last path.
        /// </summary>
        [Ignore]
        public string MediaTitle
        {
            get
            {
                if (RemoteMediaId != 0)
                {
                    if (!string.IsNullOrWhiteSpace(RemoteMediaTitle))
                    {
                        return RemoteMediaTitle.ToUpperInvariant();
                    }
                    return string.Empty;
                }
                if (Media == null)
                {
                    return "RANDOM " + (IsAudio ? "AUDIO" : "VIDEO");
                }
                return Media.Title.ToUpperInvariant();
            }
        }

        [Ignore]
        public Media Media
        {
            get
            {
                var dataService = MvvmCross.Platform.Mvx.Resolve<IMediaDataService>();
                if (MediaId != 0)
                {
                    return dataService.Get(MediaId);
                }
                else
                {
                    return null;
                }
            }
        }

        [Ignore]
        public Media RemoteMedia
        {
            get
            {
                var dataService = MvvmCross.Platform.Mvx.Resolve<IMediaDataService>();
                if (RemoteMediaId != 0)
                {
                    return dataService.Get(RemoteMediaId);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Frequency must not be null. An empty string counts as both once and everyday, because
        /// All is true when there are no characters.
        /// </summary>
        [Ignore]
        public bool IsOnce
        {
            get { return Frequency.ToCharArray().All(c => c == '0'); }
        }

        [Ignore]
        public bool IsEveryday
        {
            get { return Frequency.ToCharArray().All(c => c == '1'); }
        }
    }
}
