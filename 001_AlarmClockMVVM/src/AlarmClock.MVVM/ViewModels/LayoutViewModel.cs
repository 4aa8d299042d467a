/*
 * View model for choosing a digital or analog clock face. Init copies the stored layout into two
 * flags that are kept as opposites. Each set command flips both flags, then UpdateLayout writes
 * only IsDigital back, because analog is stored as not digital. The back command returns to the
 * settings screen and sets the reverse-transition flag first.
 */
using AlarmClock.MVVM.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.Windows.Input;

namespace AlarmClock.MVVM.ViewModels
{
    public class LayoutViewModel : MvxViewModel
    {
        private readonly ILayoutDataService _layoutDataService;

        MvxCommand _navigateToPreviousViewCommand;

        /// <summary>
        /// The layout service is supplied by the container when this view model is constructed.
        /// </summary>
        public LayoutViewModel(ILayoutDataService layoutDataService)
        {
            _layoutDataService = layoutDataService;
        }

        bool _isDigital;
        bool _isAnalog;

        public bool IsDigital
        {
            get
            {
                return _isDigital;
            }
            set
            {
                _isDigital = value;
                RaisePropertyChanged(() => IsDigital);
            }
        }

        public bool IsAnalog
        {
            get
            {
                return _isAnalog;
            }
            set
            {
                _isAnalog = value;
                RaisePropertyChanged(() => IsAnalog);
            }
        }

        public ICommand NavigateToPreviousViewCommand
        {
            get
            {
                _navigateToPreviousViewCommand = _navigateToPreviousViewCommand ?? new MvxCommand(DoNavigateToPreviousViewCommand);
                return _navigateToPreviousViewCommand;
            }
        }

        /// <summary>
        /// Only a stored iOS device record causes this view to close after navigating.
        /// </summary>
        void DoNavigateToPreviousViewCommand()
        {
            Session.ShouldReverseTransition = true;
            ShowViewModel<SettingsViewModel>();

            var device = Mvx.Resolve<IDeviceDataService>().Get();

            if (device.Id != 0 && device.OS == OperatingSystem.IOS)
            {
                Close(this);
            }
        }

        MvxCommand _setLayoutToDigitalCommand;

        public ICommand SetLayoutToDigitalCommand
        {
            get
            {
                _setLayoutToDigitalCommand = _setLayoutToDigitalCommand ?? new MvxCommand(DoSetLayoutToDigitalCommand);
                return _setLayoutToDigitalCommand;
            }
        }
        
        void DoSetLayoutToDigitalCommand()
        {
            IsDigital = true;
            IsAnalog = false;
            UpdateLayout();
        }

        MvxCommand _setLayoutToAnalogCommand;

        public ICommand SetLayoutToAnalogCommand
        {
            get
            {
                _setLayoutToAnalogCommand = _setLayoutToAnalogCommand ?? new MvxCommand(DoSetLayoutToAnalogCommand);
                return _setLayoutToAnalogCommand;
            }
        }

        void DoSetLayoutToAnalogCommand()
        {
            IsDigital = false;
            IsAnalog = true;
            UpdateLayout();
        }

        public void Init()
        {
            var layout = _layoutDataService.Get();

            // With no stored record, both flags stay false, so neither option appears selected.
            if (layout.Id == 0)
            {
                return;
            }

            IsDigital = layout.IsDigital;
            IsAnalog = !layout.IsDigital;
        }

        /// <summary>
        /// Method used to update the clock layout in the local database
        /// </summary>
        public void UpdateLayout()
        {
            // Reads the stored record, overwrites IsDigital and saves it, so each command persists
            // at once.
            var layout = _layoutDataService.Get();
            layout.IsDigital = IsDigital;

            _layoutDataService.Update(layout);
        }
    }
}
