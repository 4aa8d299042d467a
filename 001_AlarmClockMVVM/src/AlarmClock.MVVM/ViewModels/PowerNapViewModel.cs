/*
 * Shows the stored power-nap audio file name and navigates to Settings or to the audio picker.
 * Start loads the file name from the power-nap service; the two commands are created on first use
 * and then reused.
 */
using System.Windows.Input;
using AlarmClock.MVVM.Services;
using MvvmCross.Core.ViewModels;

namespace AlarmClock.MVVM.ViewModels
{
    public class PowerNapViewModel : MvxViewModel
    {
        #region Instance variables

        private readonly IPowerNapDataService _powerNapDataService;
        private string _powerNapFileName;
        #endregion

        public PowerNapViewModel(IPowerNapDataService powerNapDataService)
        {
            _powerNapDataService = powerNapDataService;
        }

        #region ViewModel life-cycle

        public override void Start()
        {
            base.Start();

            // The file name is read once in Start, so a choice made in the audio screen appears
            // only after this view model starts again.
            PowerNap powerNap = _powerNapDataService.Get();
            PowerNapFileName = powerNap.FileName;
        }

        #endregion

        #region Properties

        public string PowerNapFileName
        {
            get { return _powerNapFileName; }
            set 
            { 
                _powerNapFileName = value; 
                RaisePropertyChanged(() => PowerNapFileName);
            }
        }

        #endregion

        #region Commands and Actions

        private MvxCommand _navigateToSettingsViewCommand;
        public ICommand NavigateToSettingsViewCommand
        {
            get
            {
                _navigateToSettingsViewCommand = _navigateToSettingsViewCommand ??
                                                 new MvxCommand(DoNavigateToSettingsViewCommand);

                return _navigateToSettingsViewCommand;
            }
        }

        private MvxCommand _navigateToAudioViewCommand;
        public ICommand NavigateToAudioViewCommand
        {
            get
            {
                _navigateToAudioViewCommand = _navigateToAudioViewCommand ??
                                              new MvxCommand(DoNavigateToAudioViewCommand);

                return _navigateToAudioViewCommand;
            }
        }

        private void DoNavigateToSettingsViewCommand()
        {
            ShowViewModel<SettingsViewModel>();
        }

        private void DoNavigateToAudioViewCommand()
        {
            // The audio screen receives the name of this view model's type and an id of -1, which
            // it can use to tell this request apart from requests for a given item.
            var parameters = new
                               {
				requestingViewModelType = this.GetType().Name,
				id = -1,
                               };

            ShowViewModel<SettingsAudioViewModel>(parameters, requestedBy: new MvxRequestedBy(MvxRequestedByType.Other, "PowerNapViewModel"));
        }
        #endregion
    }
}
