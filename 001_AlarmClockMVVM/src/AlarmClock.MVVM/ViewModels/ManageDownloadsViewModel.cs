/*
 * Lets the downloads screen go back to settings. Its one command sets a reversed transition, shows
 * SettingsViewModel and, on a stored iOS device, closes this view model.
 */
using System.Windows.Input;
using AlarmClock.MVVM.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace AlarmClock.MVVM.ViewModels
{
    
    public class ManageDownloadsViewModel
        : MvxViewModel
    {
        private MvxCommand _navigateToPreviousViewCommand;

        public ICommand NavigateToPreviousViewCommand
        {
            get
            {
                _navigateToPreviousViewCommand = _navigateToPreviousViewCommand ??
                                                 new MvxCommand(DoNavigateToPreviousViewCommand);
                return _navigateToPreviousViewCommand;
            }
        }

        private void DoNavigateToPreviousViewCommand()
        {
            Session.ShouldReverseTransition = true;
            ShowViewModel<SettingsViewModel>();
            var deviceDataService = Mvx.Resolve<IDeviceDataService>();
            var device = deviceDataService.Get();
            // A device with Id 0 counts as not stored and skips the close; other platforms keep
            // this view model open.
            if (device.Id != 0 && device.OS == OperatingSystem.IOS)
            {
                Close(this);
            }
        }
    }
}
