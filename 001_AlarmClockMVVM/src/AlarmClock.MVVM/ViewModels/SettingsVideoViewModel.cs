/*
 * Lets the user pick a video clip for either a power nap or an alarm, depending on the view model
 * name passed to Init, which must run before IsPowerNap and IsAlarm mean anything. GetVideoFiles
 * builds VideoFiles from non-audio media records: a random entry first, then matching clips sorted
 * by title in descending order. R-rated clips are added only when the stored rating allows them,
 * and the current choice is shown in brackets. UpdateAlarm writes a chosen clip to the stored
 * alarm and to Session.Alarm unless the id is -1. The back command returns to the audio picker and
 * forwards the same requesting name and id.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Messenger;

using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.Support;
using AlarmClock.MVVM.Messages;
using MvvmCross.Plugins.File;

namespace AlarmClock.MVVM.ViewModels
{
    public class SettingsVideoViewModel : MvxViewModel
    {
        private readonly IMvxFileStore _fileStore;
        private readonly IPowerNapDataService _powerNapDataService;
        private readonly IAlarmDataService _alarmDataService;
        private readonly IPGRatingDataService _pgRatingDataService;
        private readonly IMediaDataService _mediaDataService;
        /// <summary>
        /// Type name of the requesting view model; only the PowerNapViewModel and
        /// AddEditAlarmViewModel names enable a path.
        /// </summary>
        private string _requestingViewModel;
        /// <summary>
        /// Alarm id from navigation, where -1 marks the power nap path.
        /// </summary>
        private int _id;
        private ObservableCollection<VideoFileModel> _videoFiles;

        public SettingsVideoViewModel(IMvxFileStore fileStore, IPowerNapDataService powerNapDataService
                                    , IAlarmDataService alarmDataService, IPGRatingDataService pgRatingDataService
                                    , IMediaDataService mediaDataService)
        {
            _fileStore = fileStore;
            _powerNapDataService = powerNapDataService;
            _alarmDataService = alarmDataService;
            _pgRatingDataService = pgRatingDataService;
            _mediaDataService = mediaDataService;
        }

        public bool IsPowerNap
        {
            get { return _requestingViewModel == typeof(PowerNapViewModel).Name; }
        }

        public bool IsAlarm
        {
            get { return _requestingViewModel == typeof(AddEditAlarmViewModel).Name; }
        }
        
        public ObservableCollection<VideoFileModel> VideoFiles
        {
            get { return _videoFiles; }
            set
            {
                _videoFiles = value;
                RaisePropertyChanged(() => VideoFiles);
            }
        }

        private MvxCommand _navigateToPreviousViewCommand;
        public ICommand NavigateToPreviousViewCommand
        {
            get
            {
                _navigateToPreviousViewCommand = _navigateToPreviousViewCommand ?? new MvxCommand(DoNavigateToPreviousViewCommand);
                return _navigateToPreviousViewCommand;
            }
        }
        
        /// <summary>
        /// Going back leads to the audio picker, not the original caller. The power nap path passes
        /// id -1, and the alarm path passes the same _id. When neither flag is set, nothing
        /// happens.
        /// </summary>
        private void DoNavigateToPreviousViewCommand()
        {
            if (IsPowerNap)
            {
                ShowViewModel<SettingsAudioViewModel>(new { requestingViewModelType = typeof(PowerNapViewModel).Name, id = -1 },
                                                      new MvxRequestedBy(MvxRequestedByType.AutomatedService, typeof(PowerNapViewModel).Name));
                return;
            }

            if (IsAlarm)
            {
                ShowViewModel<SettingsAudioViewModel>(new { requestingViewModelType = typeof(AddEditAlarmViewModel).Name, id = _id },
                                                      new MvxRequestedBy(MvxRequestedByType.AutomatedService, typeof(AddEditAlarmViewModel).Name));
            }
        }

        /// <summary>
        /// Receives the navigation parameters, matched by name, from the audio picker or from the
        /// caller that opened this screen.
        /// </summary>
        public void Init(string requestingViewModelType, int id)
        {
            _requestingViewModel = requestingViewModelType;
            _id = id;
        }

        public void GetVideoFiles()
        {
            var videoFiles = new ObservableCollection<VideoFileModel>();

            // The power nap is always read. The alarm comes from Session only on the alarm path;
            // otherwise a new Alarm with Id 0 selects the Alarm media type.
            var powerNapFromDb = _powerNapDataService.Get();
            var alarmFromDb = new Alarm();
            if (IsAlarm)
            {
                alarmFromDb = CurrentAlarm();
            }

            var allowRContent = false;
            var pgRating = _pgRatingDataService.Get();
            // Without a stored rating record (Id 0), R-rated videos stay hidden.
            if (pgRating.Id != 0)
            {
                allowRContent = pgRating.AllowRContent;
            }

            // For example, a stored reminder with Id 7 and IsAlarm false lists Reminder videos,
            // while the power nap path always lists Alarm videos.
            var mediaType = alarmFromDb.Id == 0
                ? (int)MediaTypes.Alarm
                : alarmFromDb.IsAlarm
                    ? (int)MediaTypes.Alarm
                    : (int)MediaTypes.Reminder;

            // This filter is the reverse of the audio picker's: only records with IsAudio false
            // are kept, with the same media type, resource and default-content checks.
            var mediaFromDb = _mediaDataService.GetAll().Where(m => !m.IsAudio && m.MediaTypeId == mediaType && !m.IsDefaultContent && m.FromResource).ToList();

            // A video is marked selected when its Id equals the MediaId of the alarm or of the
            // power nap. Both pickers compare against the same MediaId, so it can mark a choice in
            // only one of them.
            var allMedia = mediaFromDb.Where(m => m.IsRRated == false)
                                    .Select(m => new VideoFileModel
                                    {
                                        FileName = m.Filename,
                                        IsLocal = m.IsLocal,
                                        IsRContent = m.IsRRated,
                                        IsRandom = false,
                                        Title = m.Title,
                                        MediaId = m.Id,
                                        Category = m.Category,
                                        IsSelected = IsAlarm ? alarmFromDb.MediaId == m.Id : powerNapFromDb.MediaId == m.Id
                                    }).ToList();

            if (allowRContent)
            {
                // R-rated videos are added only when the stored rating allows R content.
                allMedia = allMedia.Union(
                       mediaFromDb.Where(m => m.IsRRated)
                                .Select(m => new VideoFileModel
                                {
                                    FileName = m.Filename,
                                    IsLocal = m.IsLocal,
                                    IsRContent = m.IsRRated,
                                    IsRandom = false,
                                    Title = m.Title,
                                    MediaId = m.Id,
                                    Category = m.Category,
                                    IsSelected = IsAlarm ? alarmFromDb.MediaId == m.Id : powerNapFromDb.MediaId == m.Id
                                })
                ).ToList();
            }

            // Random video is marked selected only when the record is random and not set to audio,
            // which is the reverse of the audio picker's check.
            var isRandom = IsAlarm ? alarmFromDb.IsRandom && !alarmFromDb.IsAudio : powerNapFromDb.IsRandom && !powerNapFromDb.IsAudio;
            videoFiles.Add(new VideoFileModel
            {
                IsLocal = false,
                IsSelected = isRandom,
                FileName = string.Empty,
                IsRandom = true,
                IsRContent = false,
                Category = string.Empty,
                MediaId = 0,
                Title = isRandom ? "[ RANDOM VIDEO ]" : "RANDOM VIDEO"
            });

            // Titles are sorted in descending order before they are uppercased and bracketed.
            allMedia = allMedia.OrderByDescending(a => a.Title).ToList();

            foreach (var am in allMedia)
            {
                // A selected video titled Sunrise is shown as "[ SUNRISE ]".
                var tempTitle = am.Title.ToUpperInvariant();
                tempTitle = am.IsSelected ? "[ " + tempTitle + " ]" : tempTitle;
                am.Title = tempTitle;
                videoFiles.Add(am);
            }

            VideoFiles = videoFiles;
        }

        public void ClearPowerNapData()
        {
            _powerNapDataService.Clear();
        }

        public void AddNewPowerNapData(PowerNap powerNap)
        {
            _powerNapDataService.Insert(powerNap);
        }

        public void UpdateAlarm(Alarm alarm)
        {
            // An id of -1 means the power nap path, so there is no alarm to save.
            if (_id == -1)
            {
                return;
            }

            // Only the four media fields are copied onto the stored alarm before it is saved.
            var alarmFromDb = _alarmDataService.Get(_id);
            alarmFromDb.IsAudio = alarm.IsAudio;
            alarmFromDb.FileName = alarm.FileName;
            alarmFromDb.IsRandom = alarm.IsRandom;
            alarmFromDb.MediaId = alarm.MediaId;
            _alarmDataService.Update(alarmFromDb);

            // The session alarm is updated only when one exists.
            if (Session.Alarm == null)
            {
                return;
            }

            Session.Alarm.IsAudio = alarm.IsAudio;
            Session.Alarm.FileName = alarm.FileName;
            Session.Alarm.IsRandom = alarm.IsRandom;
            Session.Alarm.MediaId = alarm.MediaId;
        }

        public PowerNap CurrentPowerNap()
        {
            return _powerNapDataService.Get();
        }

        public Alarm CurrentAlarm()
        {
            // Returns the shared Session alarm rather than loading one by _id.
            return Session.Alarm;
        }
    }

}
