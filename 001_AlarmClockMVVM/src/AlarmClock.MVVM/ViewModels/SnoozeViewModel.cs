/*
 * View model for snooze settings. Start copies the stored snooze record into Enabled and Minutes.
 * From then on, every assignment to either property rewrites the whole record at once through
 * UpdateSnooze, before the change notification is raised. A back command returns to the settings
 * screen.
 */
using AlarmClock.MVVM.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.Windows.Input;

namespace AlarmClock.MVVM.ViewModels
{
    public class SnoozeViewModel : MvxViewModel
    {
        readonly ISnoozeDataService _snoozeDataService;

        bool _enabled;
        int _minutes;

        MvxCommand _navigateToSettingsViewCommand;

        public SnoozeViewModel(ISnoozeDataService snoozeDataService)
        {
            _snoozeDataService = snoozeDataService;
        }

        public override void Start()
        {
            base.Start();

            var snooze = _snoozeDataService.Get();

            // With no stored record, nothing is assigned, so the fields keep false and 0 and no
            // write happens.
            if (snooze.Id == 0)
            {
                return;
            }
            // Minutes is assigned first, so its write stores the new minutes alongside the current
            // Enabled field. The following Enabled assignment then writes both stored values.
            Minutes = snooze.Minutes;
            Enabled = snooze.IsEnabled;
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
                UpdateSnooze();
                RaisePropertyChanged(() => Enabled);
            }
        }

        public int Minutes
        {
            get
            {
                return _minutes;
            }
            set
            {
                _minutes = value;
                UpdateSnooze();
                RaisePropertyChanged(() => Minutes);
            }
        }

        public ICommand NavigateToSettingsViewCommand
        {
            get
            {
                _navigateToSettingsViewCommand = _navigateToSettingsViewCommand ?? new MvxCommand(DoNavigateToSettingsViewCommand);
                return _navigateToSettingsViewCommand;
            }
        }

        void DoNavigateToSettingsViewCommand()
        {
            Session.ShouldReverseTransition = true;
            ShowViewModel<SettingsViewModel>();

            var device = Mvx.Resolve<IDeviceDataService>().Get();

            if (device.Id != 0 && device.OS == OperatingSystem.IOS)
            {
                Close(this);
            }
        }

        /// <summary>
        /// Reads the record, replaces both fields with the current property values and saves it.
        /// The save happens whichever property changed.
        /// </summary>
        public void UpdateSnooze()
        {
            var snooze = _snoozeDataService.Get();
            snooze.IsEnabled = Enabled;
            snooze.Minutes = Minutes;
            _snoozeDataService.Update(snooze);
        }
    }
}
