/*
 * Init keeps the alarm id. The toggle command rewrites the seven-character day string through the
 * Frequency setter, which updates Session.Alarm in place and notifies bindings. The back command
 * raises the reverse-transition flag before showing the edit screen for the same id.
 */
using System.Windows.Input;
using MvvmCross.Core.ViewModels;

namespace AlarmClock.MVVM.ViewModels
{
    // Edits the week days of Session.Alarm, which AddEditAlarmViewModel reads back
    public class FrequencyViewModel : MvxViewModel
    {
        /// <summary>
        /// Read only when navigating back, to reopen this alarm's edit screen.
        /// </summary>
        int _alarmId;

        MvxCommand<int> _toggleFrequencyCommand;
        MvxCommand _navigateToPreviousViewCommand;

        public void Init(int alarmId)
        {
            _alarmId = alarmId;
        }

        // One '0'/'1' per day, Sunday first; all '0' rings once
        public string Frequency
        {
            get
            {
                return Session.Alarm.Frequency;
            }
            set
            {
                Session.Alarm.Frequency = value;
                RaisePropertyChanged(() => Frequency);
            }
        }

        public ICommand ToggleFrequencyCommand
        {
            get
            {
                // Created on first access and cached, so every binding gets the same command.
                _toggleFrequencyCommand = _toggleFrequencyCommand ?? new MvxCommand<int>(DoToggleFrequencyCommand);
                return _toggleFrequencyCommand;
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

        // -1 rings once; 0..6 switches Sunday..Saturday on or off
        void DoToggleFrequencyCommand(int day)
        {
            if (day == -1)
            {
                Frequency = "0000000";
                return;
            }

            var days = Frequency.ToCharArray();
            // Flips one character: "0100000" with day 1 becomes "0000000", which rings once; a day
            // outside -1..6 throws IndexOutOfRangeException.
            days[day] = days[day] == '1' ? '0' : '1';
            Frequency = new string(days);
        }

        void DoNavigateToPreviousViewCommand()
        {
            Session.ShouldReverseTransition = true;

            ShowViewModel<AddEditAlarmViewModel>(new { id = _alarmId });
        }
    }
}
