/*
 * SQLite row describing the power-nap media choice and popup time. Properties that are not stored
 * look up local or remote Media through IMediaDataService.
 */
using System;
using SQLite;

namespace AlarmClock.MVVM.Services
{
    public class PowerNap
    {
        [AutoIncrementAttribute]
        [PrimaryKeyAttribute]
        public int Id { get; set; }
        public int MediaId { get; set; }
        public int RemoteMediaId { get; set; }
        public string FileName { get; set; }
        public bool IsAudio { get; set; }
        public bool IsRandom { get; set; }
        public bool IsRRated { get; set; }
        public string MobileContentUrl { get; set; }
        public string ThumbnailImageUrl { get; set; }
        public DateTime PopupTime { get; set; }
        public bool IsForEveryone { get; set; }

        /// <summary>
        /// Resolves the data service and queries it on every read; MediaId 0 means no local media
        /// and gives null.
        /// </summary>
        [Ignore]
        public Media Media
		{
			get {
				var dataService = MvvmCross.Platform.Mvx.Resolve<IMediaDataService> ();
				if (MediaId != 0) {				
					return dataService.Get (MediaId);	
				} else {
					return null;	
				}
			}
		}


        /// <summary>
        /// The same lookup keyed by RemoteMediaId, where 0 gives null.
        /// </summary>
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
    }
}
