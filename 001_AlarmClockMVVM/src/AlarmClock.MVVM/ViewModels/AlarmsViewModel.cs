/*
 * Backs the alarm list screen. On construction it subscribes to alarm-removal messages, deletes
 * unsaved alarms through the data service, and sets two visibility flags from the stored alarm
 * count. Alarms stays null until GetAlarms fills it, sorted by time. When a removal message
 * arrives, the entry at the message's position is removed from the list and deleted from storage,
 * a ScheduleAlarmMessage is published with its stored Id, and the flags are recomputed on the main
 * thread. Both navigation commands show another view model, then close this one when a stored
 * phone record reports Android.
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

namespace AlarmClock.MVVM.ViewModels
{
    public class AlarmsViewModel : MvxViewModel
    {
        private readonly IAlarmDataService _alarmDataService;
        private readonly IMvxMessenger _messenger;
        private ObservableCollection<AlarmModel> _alarms;
        /// <summary>
        /// The subscription token is kept in a field because MvvmCross messenger subscriptions last
        /// only while their token is still referenced.
        /// </summary>
        private MvxSubscriptionToken _token;

        public AlarmsViewModel(IAlarmDataService alarmDataService, IMvxMessenger messenger)
        {
            _alarmDataService = alarmDataService;
            _messenger = messenger;

            // The subscription is made on the main thread, so OnAlarmRemoved runs there.
            _token = messenger.SubscribeOnMainThread<AlarmRemovedMessage>(OnAlarmRemoved);

            // Delete alarms that were not previously saved
            _alarmDataService.ClearUnsaved();

            var alarmCount = _alarmDataService.Count;
            // The two flags are always opposites. A count of 0 hides the edit control and shows
            // the empty label; a count of 3 shows the edit control and hides the label.
            IsEditHidden = alarmCount == 0;
            IsEmptyLabelHidden = alarmCount != 0;
        }

        private void OnAlarmRemoved(AlarmRemovedMessage message)
        {
            try
            {
                // message.AlarmId is used as a position in Alarms, not as the stored alarm's Id,
                // which is read from the entry at that position. An out-of-range position, or
                // Alarms still null, throws before anything changes and ends in the catch below.
                var currentAlarm = Alarms[message.AlarmId];
                // Removing from the ObservableCollection notifies the bound list. This happens
                // before the storage delete, so if Delete throws, the row is gone from the screen
                // but the record stays stored.
                _alarms.RemoveAt(message.AlarmId);

                _alarmDataService.Delete(currentAlarm.Id);

                // The messenger is resolved from the container here rather than taken from
                // _messenger. The message carries the deleted alarm's stored Id, not the list
                // position.
                Mvx.Resolve<IMvxMessenger>().Publish<ScheduleAlarmMessage>(
                    new ScheduleAlarmMessage(this)
                    {
                        AlarmId = currentAlarm.Id
                    });

                // The flags follow the in-memory list count, not the data service count used in
                // the constructor.
                InvokeOnMainThread(() =>
                {
                    IsEmptyLabelHidden = _alarms.Count != 0;
                    IsEditHidden = _alarms.Count == 0;
                });
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so the message handler never throws.
                Mvx.Error(ex.ToString());
            }
        }

        public ObservableCollection<AlarmModel> Alarms
        {
            get { return _alarms; }
            set
            {
                _alarms = value;
                RaisePropertyChanged(() => Alarms);
            }
        }
        
        private bool _isEditHidden;
        public bool IsEditHidden
        {
            get { return _isEditHidden; }
            set
            {
                _isEditHidden = value;
                RaisePropertyChanged(() => IsEditHidden);
            }
        }

        private bool _isEmptyLabelHidden;
        public bool IsEmptyLabelHidden
        {
            get { return _isEmptyLabelHidden; }
            set
            {
                _isEmptyLabelHidden = value;
                RaisePropertyChanged(() => IsEmptyLabelHidden);
            }
        }

        //---------------------------------------------------------------
        // Commands
        //---------------------------------------------------------------
        private MvxCommand _navigateToPreviousViewCommand;
        public ICommand NavigateToPreviousViewCommand
        {
            get
            {
                // The command is created on first access and reused on later reads.
                _navigateToPreviousViewCommand = _navigateToPreviousViewCommand ?? new MvxCommand(DoNavigateToPreviousViewCommand);
                return _navigateToPreviousViewCommand;
            }
        }

        private MvxCommand<AlarmModel> _navigateToAlarmDetailsCommand;
        public ICommand NavigateToAlarmDetailsCommand
        {
            get
            {
                _navigateToAlarmDetailsCommand = _navigateToAlarmDetailsCommand ?? new MvxCommand<AlarmModel>(DoNavigateToAlarmDetailsCommand);
                return _navigateToAlarmDetailsCommand;
            }
        }

        private void DoNavigateToPreviousViewCommand()
        {
            // The shared Session flag is set before ShowViewModel so that it is already in place
            // when the next view appears.
            Session.ShouldReverseTransition = true;
            ShowViewModel<SettingsViewModel>();
            
            var deviceDataService = Mvx.Resolve<IDeviceDataService>();
            var phone = deviceDataService.Get();

            // A phone Id of 0 means no stored device record, so this view model is closed only
            // when a record exists and its OS is Android.
            if (phone.Id != 0 && phone.OS == OperatingSystem.Android)
            {
                Close(this);
            }
        }

        private void DoNavigateToAlarmDetailsCommand(AlarmModel alarm)
        {
            // A null alarm means a new alarm, and id 0 is passed to the edit screen; otherwise the
            // existing alarm's Id is passed.
            if (alarm == null)
            {
                ShowViewModel<AddEditAlarmViewModel>(new { id = 0 });
            }
            else
            {
                ShowViewModel<AddEditAlarmViewModel>(new { id = alarm.Id });
            }

            var deviceDataService = Mvx.Resolve<IDeviceDataService>();
            var phone = deviceDataService.Get();

            if (phone.Id != 0 && phone.OS == OperatingSystem.Android)
            {
                Close(this);
            }
        }

        public void GetAlarms()
        {
            var alarms = new ObservableCollection<AlarmModel>();

            // Records are ordered ascending by Time, and each one is copied into a new AlarmModel,
            // so editing a list entry does not touch the data service's objects.
            foreach (var a in _alarmDataService.GetAll().ToList().OrderBy(a => a.Time).ToList())
            {
                alarms.Add(new AlarmModel
                    {
                        Enabled = a.Enabled,
                        FileName = a.FileName,
                        Frequency = a.Frequency,
                        Id = a.Id,
                        IsAlarm = a.IsAlarm,
                        IsAudio = a.IsAudio,
                        IsRandom = a.IsRandom,
                        Title = a.Title,
                        Time = a.Time
                    });
            }

            // The whole collection is replaced in one step, which raises a single Alarms change
            // notice instead of one per item.
            Alarms = alarms;
        }
    }
}
