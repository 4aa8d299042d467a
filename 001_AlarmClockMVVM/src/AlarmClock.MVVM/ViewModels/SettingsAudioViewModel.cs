/*
 * Lets the user pick an audio clip for either a power nap or an alarm, depending on the view model
 * name passed to Init. Init must run first, because IsPowerNap and IsAlarm compare against that
 * stored name, and neither is true before it runs. GetAudioFiles builds AudioFiles from media
 * records: a random entry first, then matching clips sorted by title in descending order. R-rated
 * clips are included only when the stored rating allows them, and the current choice is shown in
 * brackets. UpdateAlarm writes a chosen clip to the stored alarm and to Session.Alarm, while the
 * power nap is changed through ClearPowerNapData and AddNewPowerNapData. Navigation returns to the
 * caller or moves to the video picker, passing along the requesting name and id.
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
    public class SettingsAudioViewModel : MvxViewModel
    {
        private readonly IMvxFileStore _fileStore;
        private readonly IPowerNapDataService _powerNapDataService;
        private readonly IPGRatingDataService _pgRatingDataService;
        private readonly IAlarmDataService _alarmDataService;
        private readonly IMediaDataService _mediaDataService;
        private ObservableCollection<AudioFileModel> _audioFiles;
        /// <summary>
        /// Type name of the view model that opened this screen. Any other value leaves both
        /// IsPowerNap and IsAlarm false.
        /// </summary>
        private string _requestingViewModel;
        /// <summary>
        /// Alarm id received from navigation. The power nap path passes -1, which makes UpdateAlarm
        /// write nothing.
        /// </summary>
        private int _id;

        public SettingsAudioViewModel(IMvxFileStore fileStore, IPowerNapDataService powerNapDataService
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
            // This is a plain string comparison of type names, so the value passed to Init must
            // match the class name exactly.
            get { return _requestingViewModel == typeof(PowerNapViewModel).Name; }
        }

        public bool IsAlarm
        {
            get { return _requestingViewModel == typeof(AddEditAlarmViewModel).Name; }
        }

        public ObservableCollection<AudioFileModel> AudioFiles
        {
            get { return _audioFiles; }
            set
            {
                _audioFiles = value;
                RaisePropertyChanged(() => AudioFiles);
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

        private MvxCommand _navigateToVideoViewCommand;
        public ICommand NavigateToVideoViewCommand
        {
            get
            {
                _navigateToVideoViewCommand = _navigateToVideoViewCommand ?? new MvxCommand(DoNavigateToVideoViewCommand);
                return _navigateToVideoViewCommand;
            }
        }

        private void DoNavigateToPreviousViewCommand()
        {
            // On the power nap path this returns to SettingsViewModel without parameters. On the
            // alarm path it reopens AddEditAlarmViewModel with the same id. When neither flag is
            // set, nothing happens.
            if (IsPowerNap)
            {
                ShowViewModel<SettingsViewModel>();
                return;
            }

            if (IsAlarm)
            {
                ShowViewModel<AddEditAlarmViewModel>(new { id = _id },
                                                     new MvxRequestedBy(MvxRequestedByType.AutomatedService, typeof(AddEditAlarmViewModel).Name));
            }
        }

        private void DoNavigateToVideoViewCommand()
        {
            if (IsPowerNap)
            {
                // The requesting name and id are forwarded so the video picker can route back and
                // so UpdateAlarm behaves the same there. On the power nap path id -1 keeps
                // UpdateAlarm from writing.
                ShowViewModel<SettingsVideoViewModel>(new { requestingViewModelType = typeof(PowerNapViewModel).Name, id = -1 },
                                                      new MvxRequestedBy(MvxRequestedByType.AutomatedService, typeof(PowerNapViewModel).Name));
                return;
            }

            if (IsAlarm)
            {
                ShowViewModel<SettingsVideoViewModel>(new { requestingViewModelType = typeof(AddEditAlarmViewModel).Name, id = _id },
                                                      new MvxRequestedBy(MvxRequestedByType.AutomatedService, typeof(AddEditAlarmViewModel).Name));
            }
        }
        
        /// <summary>
        /// MvvmCross calls Init with the navigation parameter object, matching its property names
        /// to these arguments.
        /// </summary>
        public void Init(string requestingViewModelType, int id)
        {
            _requestingViewModel = requestingViewModelType;
            _id = id;
        }

        public void GetAudioFiles()
        {
            var audioFiles = new ObservableCollection<AudioFileModel>();

            // The power nap is always read. The alarm is read from Session only on the alarm path;
            // otherwise a new Alarm object is used, and its Id of 0 selects the Alarm media type
            // below.
            var powerNapFromDb = CurrentPowerNap();
            var alarmFromDb = new Alarm();
            if (IsAlarm)
            {
                alarmFromDb = CurrentAlarm();
            }

            var allowRContent = false;
            var pgRating = _pgRatingDataService.Get();
            // A rating Id of 0 means no stored rating record, so R-rated content stays off.
            if (pgRating.Id != 0)
            {
                allowRContent = pgRating.AllowRContent;
            }

            // The Alarm media type is used when the alarm's Id is 0 or its IsAlarm is true;
            // otherwise Reminder is used. For example, a stored alarm with Id 5 and IsAlarm false
            // lists Reminder clips.
            var mediaType = alarmFromDb.Id == 0 
                ? (int)MediaTypes.Alarm 
                : alarmFromDb.IsAlarm 
                    ? (int)MediaTypes.Alarm 
                    : (int)MediaTypes.Reminder ;
            
            // Only audio records of that media type that come from resources and are not default
            // content are offered.
            var mediaFromDb = _mediaDataService.GetAll().Where(m => m.IsAudio && m.MediaTypeId == mediaType && !m.IsDefaultContent && m.FromResource).ToList();

            // Non-R-rated clips are always listed. A clip is marked selected when its Id equals
            // the MediaId of the alarm on the alarm path, or of the power nap otherwise.
            var allMedia = mediaFromDb.Where(m => m.IsRRated == false)
                                    .Select(m => new AudioFileModel { 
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
                // R-rated clips are added to the same list only when the stored rating allows R
                // content.
                allMedia = allMedia.Union(
                       mediaFromDb.Where(m => m.IsRRated)
                                .Select(m => new AudioFileModel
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

            // The random entry is marked selected only when the record is random and set to audio,
            // so a random video choice does not select it here.
            var isRandom = IsAlarm ? alarmFromDb.IsRandom && alarmFromDb.IsAudio : powerNapFromDb.IsRandom && powerNapFromDb.IsAudio;
            // The random entry is always first in the list. It has MediaId 0 and an empty
            // FileName, and it is added before the real clips are sorted.
            audioFiles.Add(new AudioFileModel {
                IsLocal = false,
                IsSelected = isRandom,
                FileName = string.Empty,
                IsRandom = true,
                IsRContent = false,
                Category = string.Empty,
                MediaId = 0,
                Title = isRandom ? "[ RANDOM AUDIO ]" : "RANDOM AUDIO"
            });

            // Sorting uses the original titles before they are changed. For example, Bells, Waves
            // and Chimes become Waves, Chimes, Bells.
            allMedia = allMedia.OrderByDescending(a => a.Title).ToList();

            foreach (var am in allMedia)
            {
                // Each title is uppercased, and a selected clip is wrapped in brackets, so "Waves"
                // becomes "[ WAVES ]". This changes the model object itself.
                var tempTitle = am.Title.ToUpperInvariant();
                tempTitle = am.IsSelected ? "[ " + tempTitle + " ]" : tempTitle;
                am.Title = tempTitle;
                audioFiles.Add(am);
            }

            // Assigning the finished collection raises one AudioFiles change notice.
            AudioFiles = audioFiles;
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
            // An id of -1 comes from the power nap path and means there is no alarm to update.
            if (_id == -1) 
            {
                return;
            }

            // Only the four media fields are copied onto the stored record before it is saved. Its
            // other fields keep their stored values.
            var alarmFromDb = _alarmDataService.Get(_id);
            alarmFromDb.IsAudio = alarm.IsAudio;
            alarmFromDb.FileName = alarm.FileName;
            alarmFromDb.IsRandom = alarm.IsRandom;
            alarmFromDb.MediaId = alarm.MediaId;
            _alarmDataService.Update(alarmFromDb);

            // Session.Alarm receives the same four fields so that the alarm being edited reflects
            // the choice. This step is skipped when there is no session alarm.
            if (Session.Alarm == null)
            {
                return;
            }

            Session.Alarm.IsAudio = alarm.IsAudio;
            Session.Alarm.FileName = alarm.FileName;
            Session.Alarm.IsRandom = alarm.IsRandom;
            Session.Alarm.MediaId = alarm.MediaId;
        }

        /// <summary>
        /// Reads the power nap from the data service on every call; nothing is cached.
        /// </summary>
        public PowerNap CurrentPowerNap()
        {
            return _powerNapDataService.Get();
        }

        public Alarm CurrentAlarm()
        {
            // Returns the shared Session alarm rather than loading the alarm by _id.
            return Session.Alarm;
        }
    }
}
