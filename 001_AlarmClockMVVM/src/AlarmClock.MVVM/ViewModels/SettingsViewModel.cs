/*
 * Backs the settings screen: it reads the stored rating, clock format and bandwidth records once
 * in the constructor, writes each toggle back, and navigates to the other screens. Each setter
 * updates its field and starts a background task that re-reads the stored record, changes it and
 * saves it. It then raises its change notification without waiting for that task. Turning
 * AllowRContent off also checks existing alarms and the power nap for R-rated content and
 * publishes a HasRContentMessage if any is found. Every navigation command shows its target and,
 * on a stored iOS device, closes this view model.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AlarmClock.MVVM.Messages;
using AlarmClock.MVVM.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Plugins.Sqlite;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using System.Net.Http;
using AlarmClock.MVVM.Support;

namespace AlarmClock.MVVM.ViewModels
{
    #region ViewModel 
    public class SettingsViewModel
        : MvxViewModel
    {
        /// <summary>
        /// Injected through the constructor and used both there and inside the background tasks
        /// started by the setters.
        /// </summary>
        private readonly IAlarmDataService _alarmDataService;
        private readonly IPGRatingDataService _ratingDataService;
        private readonly IPowerNapDataService _powerNapDataService;
        private readonly IClockFormatDataService _clockFormatDataService;
        private readonly ILowBandwidthDataService _lowBandwidthDataService;
        private bool _allowRContent;
        private bool _use24HourClockFormat;
        private bool _lowBandwidth;
        private int _numberOfAlarms;
        private bool _isLoggedIn;

        public SettingsViewModel(IAlarmDataService alarmDataService,
            IPGRatingDataService ratingDataService, IPowerNapDataService powerNapDataService,
            IClockFormatDataService clockFormatDataService,
            ILowBandwidthDataService lowBandwidthDataService)
        {
            _alarmDataService = alarmDataService;
            _ratingDataService = ratingDataService;
            _powerNapDataService = powerNapDataService;
            _clockFormatDataService = clockFormatDataService;
            _lowBandwidthDataService = lowBandwidthDataService;

            //Get the rating info
            var rating = _ratingDataService.Get();
            // A record with Id 0 is treated as not stored, so the field keeps its default of
            // false; the clock format and bandwidth records below follow the same rule.
            if (rating.Id != 0)
            {
                _allowRContent = rating.AllowRContent;
            }

            //Get clock format
            var clockFormat = _clockFormatDataService.Get();
            if (clockFormat.Id != 0)
            {
                _use24HourClockFormat = clockFormat.Use24Hour;
            }

            //Get bandwidth
            var bandwidthFormat = _lowBandwidthDataService.Get();
            if (bandwidthFormat.Id != 0)
            {
                _lowBandwidth = bandwidthFormat.LowBandwidth;
            }

            // Reads the state that LoginViewModel.LoginCore leaves in SecurityContext: an
            // authenticated user whose role type is "Expired" counts as logged out. It is read
            // once, at construction.
            IsLoggedIn = SecurityContext.IsAuhenticated && SecurityContext.UserRoleType!="Expired";
        }

        public bool LowBandwidth
        {
            get { return _lowBandwidth; }
            set
            {
                _lowBandwidth = value;

                // The task captures value, so it saves the value from this assignment even if the
                // property changes again before the task runs.
                Task.Factory.StartNew(() =>
                {
                    var bandwidthFormat = _lowBandwidthDataService.Get();
                    // With no stored record nothing is saved, and Session.LowBandwidth is not
                    // updated either, while the field and the notification still change.
                    if (bandwidthFormat.Id == 0)
                    {
                        return;
                    }
                    bandwidthFormat.LowBandwidth = value;
                    _lowBandwidthDataService.Update(bandwidthFormat);
                    Session.LowBandwidth = value;
                });

                // Raised right after the task is started, not after the save completes.
                RaisePropertyChanged(() => LowBandwidth);
            }
        }


        public bool Use24HourClockFormat
        {
            get { return _use24HourClockFormat; }
            set
            {
                _use24HourClockFormat = value;

                // Follows the same pattern as LowBandwidth, without any Session update.
                Task.Factory.StartNew(() =>
                {
                    var clockFormat = _clockFormatDataService.Get();
                    if (clockFormat.Id == 0)
                    {
                        return;
                    }
                    clockFormat.Use24Hour = value;
                    _clockFormatDataService.Update(clockFormat);
                });

                RaisePropertyChanged(() => Use24HourClockFormat);
            }
        }

        public bool AllowRContent
        {
            get { return _allowRContent; }
            set
            {
                _allowRContent = value;

                Task.Factory.StartNew(() =>
                {
                    // Allowing R content needs no check; only switching it off looks for content
                    // that is no longer allowed.
                    if (value)
                    {
                        return;
                    }

                    var hasRContent = false;
                    // Random alarms are left out. For example, an R-rated alarm with IsRandom true
                    // does not count, while a fixed R-rated one does.
                    if (_alarmDataService.GetAll().Where(alarm => !alarm.IsRandom).Any(alarm => alarm.IsRRated))
                    {
                        hasRContent = true;
                    }

                    var powerNap = _powerNapDataService.Get();
                    // The power nap is checked only when no alarm matched, and random power nap
                    // selections are ignored in the same way.
                    if (!hasRContent && !powerNap.IsRandom && powerNap.IsRRated)
                    {
                        hasRContent = true;
                    }

                    if (hasRContent)
                    {
                        // Published from the background task's thread, not from the setter's
                        // caller.
                        Mvx.Resolve<IMvxMessenger>().Publish(new HasRContentMessage(this));
                    }
                });

                // Saving runs as a separate task, independent of the content check above; a
                // missing rating record (Id 0) skips it.
                Task.Factory.StartNew(() =>
                {
                    var pgRating = _ratingDataService.Get();
                    if (pgRating.Id == 0){return;}

                    pgRating.AllowRContent = value;
                    _ratingDataService.Update(pgRating);
                });
                
                RaisePropertyChanged(() => AllowRContent);
            }
        }

        public int NumberOfAlarms
        {
            get { return _numberOfAlarms; }
            set
            {
                _numberOfAlarms = value;
                RaisePropertyChanged(() => NumberOfAlarms);
            }
        }

        public bool IsLoggedIn
        {
            get { return _isLoggedIn; }
            set
            {
                _isLoggedIn = value;
                RaisePropertyChanged(()=>IsLoggedIn);
            }
        }

        public override void Start()
        {
            base.Start();
            // Counted each time Start runs rather than in the constructor.
            NumberOfAlarms = _alarmDataService.Count;
        }

        #region Commands

        private MvxCommand _navigateToFirstViewCommand;

        public ICommand NavigateToFirstViewCommand
        {
            get
            {
                // Created on first read and cached, as every command in this class is.
                _navigateToFirstViewCommand = _navigateToFirstViewCommand ??
                                              new MvxCommand(DoNavigateToFirstViewCommand);
                return _navigateToFirstViewCommand;
            }
        }

        private void DoNavigateToFirstViewCommand()
        {
            Session.ShouldReverseTransition = true;

            var layoutDataService = Mvx.Resolve<ILayoutDataService>();
            
            var layout = layoutDataService.Get();
            
            // A stored digital layout goes to FirstViewModel and a stored analog layout to
            // FirstAnalogViewModel; with no stored layout (Id 0) FirstViewModel is the default.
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
            var deviceDataService = Mvx.Resolve<IDeviceDataService>();
            var device = deviceDataService.Get();
            // Closed only after the new view model is shown, and only on a stored iOS device; each
            // navigation below uses the same check.
            if (device.Id != 0 && device.OS == OperatingSystem.IOS)
            {
                Close(this);
            }
        }

        private MvxCommand _navigateToAlarmsCommand;

        public ICommand NavigateToAlarmsCommand
        {
            get
            {
                _navigateToAlarmsCommand = _navigateToAlarmsCommand ??
                                           new MvxCommand(DoNavigateToAlarmsCommand);
                return _navigateToAlarmsCommand;
            }
        }

        /// <summary>
        /// Unlike the first-view navigation, no reversed transition is set here.
        /// </summary>
        private void DoNavigateToAlarmsCommand()
        {
            ShowViewModel<AlarmsViewModel>();
            var deviceDataService = Mvx.Resolve<IDeviceDataService>();
            var device = deviceDataService.Get();
            if (device.Id != 0 && device.OS == OperatingSystem.IOS)
            {
                Close(this);
            }
        }

        private MvxCommand _navigateToAudioVideoViewCommand;

        public ICommand NavigateToAudioVideoViewCommand
        {
            get
            {
                _navigateToAudioVideoViewCommand = _navigateToAudioVideoViewCommand ??
                                                   new MvxCommand(DoNavigateToAudioVideoCommand);
                return _navigateToAudioVideoViewCommand;
            }
        }

        private void DoNavigateToAudioVideoCommand()
        {
            // Passes the PowerNapViewModel type name and id -1 as navigation parameters, where
            // LoginViewModel passes an alarm id; the requested-by tag names PowerNapViewModel.
            ShowViewModel<SettingsAudioVideoViewModel>(new {requestingViewModelType = typeof(PowerNapViewModel).Name, id= -1},
                new MvxRequestedBy(MvxRequestedByType.Other, "PowerNapViewModel"));
            var deviceDataService = Mvx.Resolve<IDeviceDataService>();
            var device = deviceDataService.Get();
            if (device.Id != 0 && device.OS == OperatingSystem.IOS)
            {
                Close(this);
            }
        }

        private MvxCommand _navigateToLayoutViewCommand;

        public ICommand NavigateToLayoutViewCommand
        {
            get
            {
                _navigateToLayoutViewCommand = _navigateToLayoutViewCommand ??
                                               new MvxCommand(DoNavigateToLayoutViewCommand);
                return _navigateToLayoutViewCommand;
            }
        }

        private void DoNavigateToLayoutViewCommand()
        {
            // Plain forward navigation with no parameters; the snooze and downloads commands below
            // do the same.
            ShowViewModel<LayoutViewModel>();
            var deviceDataService = Mvx.Resolve<IDeviceDataService>();
            var device = deviceDataService.Get();
            if (device.Id != 0 && device.OS == OperatingSystem.IOS)
            {
                Close(this);
            }
        }

        private MvxCommand _navigateToSnoozeViewCommand;

        public ICommand NavigateToSnoozeViewCommand
        {
            get
            {
                _navigateToSnoozeViewCommand = _navigateToSnoozeViewCommand ??
                                               new MvxCommand(DoNavigateToSnoozeViewCommand);
                return _navigateToSnoozeViewCommand;
            }
        }

        private void DoNavigateToSnoozeViewCommand()
        {
            ShowViewModel<SnoozeViewModel>();
            var deviceDataService = Mvx.Resolve<IDeviceDataService>();
            var device = deviceDataService.Get();
            if (device.Id != 0 && device.OS == OperatingSystem.IOS)
            {
                Close(this);
            }
        }

        private MvxCommand _navigateToDownloadsViewCommand;

        public ICommand NavigateToDownloadsViewCommand
        {
            get
            {
                _navigateToDownloadsViewCommand = _navigateToDownloadsViewCommand ??
                                               new MvxCommand(DoNavigateToDownloadsViewCommand);
                return _navigateToDownloadsViewCommand;
            }
        }

        private void DoNavigateToDownloadsViewCommand()
        {
            // ManageDownloadsViewModel's own back command shows this settings view model again.
            ShowViewModel<ManageDownloadsViewModel>();
            var deviceDataService = Mvx.Resolve<IDeviceDataService>();
            var device = deviceDataService.Get();
            if (device.Id != 0 && device.OS == OperatingSystem.IOS)
            {
                Close(this);
            }
        }
        #endregion
    }
    #endregion
}
