/*
 * Binds a motivational media file by its MediaId and FileName, both of which notify on change. It
 * resolves the stored Media record on demand through IMediaDataService.
 */
using AlarmClock.MVVM.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace AlarmClock.MVVM.Support
{
    public class MotivationalFileModel : MvxViewModel
    {
        private string _fileName;
        private int _mediaId;
        
        public int MediaId
        {
            get { return _mediaId; }
            set
            {
                _mediaId = value;
                RaisePropertyChanged(() => MediaId);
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

        public Media Media
        {
            get
            {
                var mediaDataService = Mvx.Resolve<IMediaDataService>();
                // A MediaId of 0 means no media is linked, so null is returned without a lookup;
                // any other id is fetched on every read.
                if (MediaId == 0)
                {
                    return null;
                }
                return mediaDataService.Get(MediaId);
            }
        }

    }
}
