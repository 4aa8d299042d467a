/*
 * Bindable view model for one media item, mirroring fields of a Media row and adding display state
 * such as selection and a random flag. Most setters raise PropertyChanged for their own property,
 * and the IsSelected setter also raises it for Title. Media reads the database on every access
 * through the resolved IMediaDataService, and IsDownloaded derives a three-state value from
 * IsRandom and IsLocal.
 */
using MvvmCross.Core.ViewModels;
using AlarmClock.MVVM.Services;
using MvvmCross.Platform;

namespace AlarmClock.MVVM.Support
{
    public class VideoFileModel : MvxViewModel, IMediaFileModel
    {
        private string _category;
        private string _fileName;
        private bool _isLocal;
        private bool _isSelected;
        private int _mediaId;
        private int _remoteMediaId;
        private string _title;
        private string _thumbnailUrl;
        private string _mobileFileName;
        private bool _isForEveryone;
        private bool _isRandom;

        public string DownloadUrl { get; set; }

        public int RemoteMediaId
        {
            get { return _remoteMediaId; }
            set
            {
                _remoteMediaId = value;
                RaisePropertyChanged(() => RemoteMediaId);
            }
        }

        public int DownloadedId { get; set; }

        public string ThumbnailUrl
        {
            get { return _thumbnailUrl; }
            set
            {
                _thumbnailUrl = value;
                RaisePropertyChanged(() => ThumbnailUrl);
            }
        }

        public string MobileFileName
        {
            get { return _mobileFileName; }
            set
            {
                _mobileFileName = value;
                RaisePropertyChanged(() => MobileFileName);
            }
        }

        /// <summary>
        /// Not cached: each read resolves the data service and queries it by MediaId, except that
        /// MediaId 0 returns null without a query.
        /// </summary>
        public Media Media
        {
            get
            {
                var dataService = Mvx.Resolve<IMediaDataService>();
                if (MediaId == 0)
                    return null;

                return dataService.Get(MediaId);
            }
        }

        public int MediaId
        {
            get { return _mediaId; }
            set
            {
                _mediaId = value;
                RaisePropertyChanged(() => MediaId);
            }
        }

        public string Category
        {
            get { return _category; }
            set
            {
                _category = value;
                RaisePropertyChanged(() => Category);
            }
        }

        public bool IsRContent { get; set; }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                RaisePropertyChanged(() => FileName);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
                // Title is raised as well, so any binding on Title refreshes when the selection
                // changes.
                RaisePropertyChanged(() => Title);
            }
        }

        public bool IsLocal
        {
            get { return _isLocal; }
            set
            {
                _isLocal = value;
                RaisePropertyChanged(() => IsLocal);
            }
        }

        public bool IsRandom
        {
            get { return _isRandom; }
            set
            {
                _isRandom = value;
                RaisePropertyChanged(() => IsRandom);
            }
        }

        /// <summary>
        /// Computed on each read: IsRandom true gives null whatever IsLocal is; otherwise the value
        /// is IsLocal, e.g. IsRandom false with IsLocal true gives true.
        /// </summary>
        public bool? IsDownloaded
        {
            get
            {
                if (IsRandom)
                    return null;

                return IsLocal;
            }
        }

        public bool IsForEveryone { get; set; }
    }
}
