/*
 * View model for adding or editing one alarm record, keyed by Id. Init loads the stored record, or
 * inserts a default placeholder when none exists, and copies its values into bindable properties.
 * Two static Session slots carry state between screens. Session.Alarm holds the in-progress edits
 * while the audio/video or frequency screen is open. Session.MemoizedAlarm holds the record as
 * first loaded, so cancel can restore it. Save writes the properties back, publishes
 * ScheduleAlarmMessage and clears both slots; cancel deletes an unsaved placeholder or restores
 * the snapshot, then clears the slots the same way.
 */
using AlarmClock.MVVM.Messages;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.Support;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows.Input;

namespace AlarmClock.MVVM.ViewModels
{
    public class AddEditAlarmViewModel : MvxViewModel
    {
        /// <summary>
        /// Resolved in the constructor and set to null once save or cancel completes.
        /// </summary>
        IAlarmDataService _alarmDataService;

        string _fileName;
        string _frequency;
        /// <summary>
        /// Starts true, so a new instance reads as enabled before any record is loaded.
        /// </summary>
        bool _enabled = true;
        int _id;
        bool _isAlarm;
        bool _isAudio;
        bool _isRandom;
        bool _isReminder;
        bool _isSaved;
        string _pageTitle;
        DateTime _time;
        string _title;
        string _mediaTitle;

        MvxCommand _cancelAndNavigateToFirstViewCommand;
        MvxCommand _navigateToAudioVideoCommand;
        MvxCommand _saveAndNavigateToFirstViewCommand;
        MvxCommand _navigateToFrequencyCommand;

        public AddEditAlarmViewModel()
        {
            _alarmDataService = Mvx.Resolve<IAlarmDataService>();
        }

        /// <summary>
        /// Builds a fresh Alarm from the current property values each time. GetAlarmDetails prefers
        /// this copy over the stored record, so unsaved edits survive a trip to another screen.
        /// </summary>
        void SetupSessionAlarm()
        {
            Session.Alarm = new Alarm()
            {
                Enabled = Enabled,
                FileName = FileName,
                Frequency = Frequency,
                IsAlarm = IsAlarm,
                Id = Id,
                IsAudio = IsAudio,
                IsRandom = IsRandom,
                IsSaved = IsSaved,
                Time = Time,
                Title = Title,
                MediaId = MediaId,
                RemoteMediaId = RemoteMediaId,
                RemoteMediaTitle = MediaTitle,
                IsNextAlarm = IsNextAlarm
            };
        }

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        public string PageTitle
        {
            get
            {
                return _pageTitle;
            }
            set
            {
                _pageTitle = value;
                RaisePropertyChanged(() => PageTitle);
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                RaisePropertyChanged(() => Enabled);
            }
        }

        public DateTime Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
                RaisePropertyChanged(() => Time);
            }
        }

        public string Frequency
        {
            get
            {
                return _frequency;
            }
            set
            {
                _frequency = value;
                RaisePropertyChanged(() => Frequency);
            }
        }

        public bool IsAudio
        {
            get
            {
                return _isAudio;
            }
            set
            {
                _isAudio = value;
                RaisePropertyChanged(() => IsAudio);
            }
        }

        public bool IsRandom
        {
            get
            {
                return _isRandom;
            }
            set
            {
                _isRandom = value;
                RaisePropertyChanged(() => IsRandom);
            }
        }

        public bool IsAlarm
        {
            get
            {
                return _isAlarm;
            }
            set
            {
                _isAlarm = value;
                RaisePropertyChanged(() => IsAlarm);
                // IsReminder is computed from IsAlarm, so its binding must be refreshed here too.
                RaisePropertyChanged(() => IsReminder);
            }
        }

        /// <summary>
        /// Always returns !IsAlarm; assigning it raises a change notification but does not change
        /// what the getter returns.
        /// </summary>
        public bool IsReminder
        {
            get
            {
                return !IsAlarm;
            }
            set
            {
                _isReminder = value;
                RaisePropertyChanged(() => IsReminder);
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
                RaisePropertyChanged(() => FileName);
            }
        }

        public bool IsSaved
        {
            get
            {
                return _isSaved;
            }
            set
            {
                _isSaved = value;
                RaisePropertyChanged(() => IsSaved);
            }
        }

        /// <summary>
        /// These three auto-properties raise no change notification, so bound views are not told
        /// when they change.
        /// </summary>
        public int MediaId { get; set; }

        public int RemoteMediaId { get; set; }

        public bool IsNextAlarm { get; set; }

        public string MediaTitle
        {
            get
            {
                return _mediaTitle;
            }
            set
            {
                _mediaTitle = value;
                RaisePropertyChanged(() => MediaTitle);
            }
        }

        public ICommand NavigateToAudioVideoCommand
        {
            get
            {
                // Built on first access and reused for every later access.
                _navigateToAudioVideoCommand = _navigateToAudioVideoCommand ?? new MvxCommand(DoNavigateToAudioVideoCommand);
                return _navigateToAudioVideoCommand;
            }
        }

        public ICommand CancelAndNavigateToFirstViewCommand
        { 
            get
            {
                _cancelAndNavigateToFirstViewCommand = _cancelAndNavigateToFirstViewCommand ?? new MvxCommand(DoCancelAndNavigateToFirstViewCommand);
                return _cancelAndNavigateToFirstViewCommand;
            }
        }

        public ICommand SaveAndNavigateToFirstViewCommand
        {
            get
            {
                _saveAndNavigateToFirstViewCommand = _saveAndNavigateToFirstViewCommand ?? new MvxCommand(DoSaveAndNavigateToFirstViewCommand);
                return _saveAndNavigateToFirstViewCommand;
            }
        }

        public ICommand NavigateToFrequencyCommand
        {
            get
            {
                _navigateToFrequencyCommand = _navigateToFrequencyCommand ?? new MvxCommand(DoNavigateToFrequencyCommand);
                return _navigateToFrequencyCommand;
            }
        }

        /// <summary>
        /// Saves the edits to Session first, because the target screen and the return trip work
        /// from that copy rather than from these properties.
        /// </summary>
        void DoNavigateToAudioVideoCommand()
        {
            SetupSessionAlarm();

            ShowViewModel<SettingsAudioVideoViewModel>(new
            {
                requestingViewModelType = GetType().Name,
                id = Id
            },
            null,
            new MvxRequestedBy(MvxRequestedByType.AutomatedService, "AddEditAlarmViewModel"));

            var device = Mvx.Resolve<IDeviceDataService>().Get();

            // A device Id of 0 means no stored device record; only a stored iOS device closes this
            // view, while other platforms leave it in place.
            if (device.Id != 0 && device.OS == OperatingSystem.IOS)
            {
                Close(this);
            }
        }
           
        /// <summary>
        /// Any exception is logged through Mvx.Error, and then no navigation happens.
        /// </summary>
        void DoCancelAndNavigateToFirstViewCommand()
        {
            try
            {
                // An unsaved alarm is the placeholder that GetAlarmDetails inserted, so cancelling
                // removes it. A saved alarm is overwritten with the snapshot taken at first load.
                if (!IsSaved)
                {
                    _alarmDataService.Delete(Id);
                }
                else
                {
                    _alarmDataService.Update(Session.MemoizedAlarm);
                }

                // Clearing both Session slots lets the next edit start from stored data instead of
                // leftover edits.
                _alarmDataService = null;
                Session.Alarm = null;
                Session.MemoizedAlarm = null;

                DoNavigateToFirstView();
            }
            catch (Exception ex)
            {
                Mvx.Error(ex.ToString());
            }
        }

        void DoSaveAndNavigateToFirstViewCommand()
        {
            var alarm = _alarmDataService.Get(Id);

            // If no record exists for Id, nothing is written and no navigation happens.
            if (alarm == null)
            {
                return;
            }

            var zonedTime = new CurrentTimeZone();
            var now = zonedTime.Now();

            // Seconds and smaller units are dropped so Time and now are compared at whole-minute
            // precision.
            now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);

            alarm.Enabled = Enabled;
            alarm.FileName = FileName;
            alarm.IsAudio = IsAudio;
            // A null, empty or whitespace title is stored as "Untitled Alarm".
            alarm.Title = string.IsNullOrWhiteSpace(Title) ? "Untitled Alarm" : Title;
            alarm.IsRandom = IsRandom;
            alarm.Frequency = Frequency;
            alarm.IsAlarm = IsAlarm;

            if (Enabled)
            {
                // For an enabled alarm whose IsOnce is true, a time that is not later than now
                // moves to the next day. Example: now 08:30, Time 08:00 the same day gives -1800
                // s, which is <= 0, so the stored time becomes 08:00 tomorrow. A time equal to now
                // also moves. Other enabled alarms keep Time unchanged.
                alarm.Time = alarm.IsOnce ? (Time - now).TotalSeconds <= 0 ? Time.AddDays(1) : Time : Time;
            }
            else
            {
                alarm.Time = Time;
            }

            // Copies the adjusted time back so the bound view shows what was stored.
            Time = alarm.Time;
            alarm.IsSaved = true;
            alarm.MediaId = MediaId;
            alarm.RemoteMediaId = RemoteMediaId;
            alarm.RemoteMediaTitle = MediaTitle;
            alarm.IsNextAlarm = IsNextAlarm;

            _alarmDataService.Update(alarm);

            _alarmDataService = null;    
            Session.Alarm = null;
            Session.MemoizedAlarm = null;

            // Published after Update, so subscribers that read the alarm by Id see the saved
            // values.
            Mvx.Resolve<IMvxMessenger>().Publish(new ScheduleAlarmMessage(this) { AlarmId = Id });
            
            DoNavigateToFirstView();
        }

        /// <summary>
        /// Sets the reverse-transition flag before showing the first screen.
        /// </summary>
        void DoNavigateToFirstView()
        {
            Session.ShouldReverseTransition = true;

            var layout = Mvx.Resolve<ILayoutDataService>().Get();

            // A layout Id of 0 means no stored layout; the digital clock screen is then the
            // default.
            if (layout.Id != 0)
            {               
                if (layout.IsDigital)
                {
                    ShowViewModel<FirstViewModel>();
                }
                else
                {
                    ShowViewModel<FirstAnalogViewModel>();
                }
            }
            else
            {
                ShowViewModel<FirstViewModel>();
            }

            var device = Mvx.Resolve<IDeviceDataService>().Get();

            // Unlike the forward navigations, this closes on any platform once a device record
            // exists.
            if (device.Id != 0)
            {
                Close(this);
            }
        }

        void DoNavigateToFrequencyCommand()
        {
            SetupSessionAlarm();

            ShowViewModel<FrequencyViewModel>(new {
                alarmId = Id
            });

            var device = Mvx.Resolve<IDeviceDataService>().Get();

            if (device.Id != 0 && device.OS == OperatingSystem.IOS)
            {
                Close(this);
            }
        }

        /// <summary>
        /// Id must be set before the load, because GetAlarmDetails and every command work from it.
        /// </summary>
        public void Init(int id)
        {
            Id = id; 
            GetAlarmDetails(Id);
        }

        void OnAlarmChanged(UpdateAlarmContextMessage obj)
        {
            GetAlarmDetails(Id);
        }

        void GetAlarmDetails(int id)
        {
            var alarm = _alarmDataService.Get(id);

            // No record exists, so a default placeholder is inserted with IsSaved false, and its
            // Id is read back from the inserted object. This gives later commands a real record to
            // update or delete.
            if (alarm == null)
            {
                var zonedTime = new CurrentTimeZone();
                var now = zonedTime.Now();

                alarm = new Alarm()
                {                   
                    Enabled = true,
                    FileName = "RANDOM VIDEO",
                    IsAudio = false,
                    Title = string.Empty,
                    IsRandom = true,
                    Frequency = "0000000",
                    IsAlarm = true,
                    Time = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0),
                    IsSaved = false,
                    MediaId = 0,
                    RemoteMediaTitle = string.Empty,
                    IsNextAlarm = false
                };
              
                _alarmDataService.Insert(alarm);

                Id = alarm.Id;
            }

            // Session.Alarm takes priority whenever it is set, so returning from the audio/video
            // or frequency screen restores the in-progress edits over the stored values.
            if (Session.Alarm != null)
            {
                Id = Session.Alarm.Id;
                Title = Session.Alarm.Title;
                Enabled = Session.Alarm.Enabled;
                Time = Session.Alarm.Time;
                Frequency = Session.Alarm.Frequency;
                IsAudio = Session.Alarm.IsAudio;
                IsRandom = Session.Alarm.IsRandom;
                IsAlarm = Session.Alarm.IsAlarm;
                FileName = Session.Alarm.FileName;
                IsSaved = Session.Alarm.IsSaved;
                MediaId = Session.Alarm.MediaId;
                MediaTitle = Session.Alarm.MediaTitle;
                RemoteMediaId = Session.Alarm.RemoteMediaId;
                IsNextAlarm = Session.Alarm.IsNextAlarm;
            }
            else
            {
                Id = alarm.Id;
                Title = alarm.Title;
                Enabled = alarm.Enabled;
                Time = alarm.Time;
                Frequency = alarm.Frequency;
                IsAudio = alarm.IsAudio;
                IsRandom = alarm.IsRandom;
                IsAlarm = alarm.IsAlarm;
                FileName = alarm.FileName;
                IsSaved = alarm.IsSaved;
                MediaId = alarm.MediaId;
                MediaTitle = alarm.MediaTitle;
                RemoteMediaId = alarm.RemoteMediaId;
                IsNextAlarm = alarm.IsNextAlarm;
            }

            // Only the first load in an edit session records the snapshot, so later reloads cannot
            // replace the state that cancel restores. For a new alarm, the snapshot is the
            // placeholder.
            if (Session.MemoizedAlarm == null)
            {
                Session.MemoizedAlarm = alarm;
            }

            IsReminder = !IsAlarm;
            // IsSaved decides the heading: "ADD ALARM" until the alarm has been saved, "EDIT
            // ALARM" afterwards.
            PageTitle = !IsSaved ? "ADD ALARM" : "EDIT ALARM";
        }

        public void OnAlarmTypeChanged(AlarmTypeChangedMessage message)
        {
            // Only a real switch between alarm and reminder resets the media choice to a random
            // video. Repeating the same type only reassigns IsAlarm.
            if (IsAlarm != message.IsAlarm)
            {
                IsAudio = false;
                IsRandom = true;
                FileName = "RANDOM VIDEO";
                MediaId = 0;
                RemoteMediaId = 0;
                MediaTitle = "RANDOM VIDEO";
            }

            IsAlarm = message.IsAlarm;
        }

        /// <summary>
        /// Parses message.Time with the stored clock format; ParseExact throws a FormatException
        /// when the text does not match. Example: "19:45" in 24-hour mode, or "07:45 PM" in 12-hour
        /// mode with the current culture's designator, both give 19:45.
        /// </summary>
        public void OnTimeChanged(TimeChangedMessage message)
        {
            var format = Mvx.Resolve<IClockFormatDataService>().Get();

            // With no stored format record, the 24-hour pattern is used; the flag is only changed
            // on the object in memory.
            if (format.Id == 0)
            {
                format.Use24Hour = true;
            }

            var date = format.Use24Hour ? 
                DateTime.ParseExact(message.Time, "HH:mm", 
                    CultureInfo.CurrentCulture, 
                    DateTimeStyles.None) : 
                DateTime.ParseExact(message.Time, "hh:mm tt", 
                    CultureInfo.CurrentCulture, 
                    DateTimeStyles.None);

            // ParseExact with a time-only pattern takes today's date, so Time becomes today at the
            // parsed minute with zero seconds.
            Time = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0);
        }
    }
}
