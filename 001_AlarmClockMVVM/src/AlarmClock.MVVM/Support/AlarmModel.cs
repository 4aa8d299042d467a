/*
 * Holds one alarm as a bindable view model. Each property setter raises a change notification, and
 * a toggle of the enabled switch becomes a stored update. EnabledChangedCommand runs
 * DoEnabledChangedCommand, which loads the stored alarm by Id and writes the new state to it. On
 * iOS it also writes a time rolled forward when needed. It then saves the alarm and publishes a
 * ScheduleAlarmMessage carrying the Id.
 */
using System;
using AlarmClock.MVVM.Messages;
using AlarmClock.MVVM.Services;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.Windows.Input;

namespace AlarmClock.MVVM.Support
{
    public class AlarmModel : MvxViewModel
    {
        /// <summary>
        /// Resolved from the MvvmCross container in the constructor, so the alarm data service must
        /// be registered before any AlarmModel is created.
        /// </summary>
        private readonly IAlarmDataService _alarmDataService;
        private bool _enabled;
        private MvxCommand<bool> _enabledChangedCommand;
        private string _fileName;
        private string _frequency;
        private int _id;
        private bool _isAlarm;
        private bool _isAudio;
        private bool _isRandom;
        private DateTime _time;
        private string _title;

        public AlarmModel() {
            _alarmDataService = Mvx.Resolve<IAlarmDataService>();
        }

        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                RaisePropertyChanged(() => Enabled);
            }
        }

        public DateTime Time
        {
            get { return _time; }
            set
            {
                _time = value;
                RaisePropertyChanged(() => Time);
            }
        }

        public string Frequency
        {
            get { return _frequency; }
            set
            {
                _frequency = value;
                RaisePropertyChanged(() => Frequency);
            }
        }

        public bool IsAudio
        {
            get { return _isAudio; }
            set
            {
                _isAudio = value;
                RaisePropertyChanged(() => IsAudio);
            }
        }

        public bool IsRandom
        {
            get { return _isRandom; }
            set
            {
                _isRandom = value;
                RaisePropertyChanged(() => IsRandom);
            }
        }

        public bool IsAlarm {
            get { return _isAlarm; }
            set
            {
                _isAlarm = value;
                RaisePropertyChanged(() => IsAlarm);
            }
        }

        public string FileName {
            get { return _fileName; }
            set {
                _fileName = value;
                RaisePropertyChanged(()=>FileName);
            }
        }

        private void DoEnabledChangedCommand(bool state)
        {
            // Set first, through the property, so the bound switch shows the new state even when
            // no stored alarm matches Id.
            Enabled = state;
            var alarm = _alarmDataService.Get(Id);
            var deviceDataService = Mvx.Resolve<IDeviceDataService>();
            var device = deviceDataService.Get();
            // With no stored alarm for Id, nothing is saved and no schedule message is sent.
            if (alarm != null)
            {
                alarm.Enabled = state;
                // A device Id of 0 is taken as no stored device record; only a stored iOS device
                // gets the time adjustment below.
                if (device.Id != 0 && device.OS == OperatingSystem.IOS)
                {
                    var currentTimeService = new CurrentTimeZone();
                    var dateTimeNow = currentTimeService.Now();
                    // Drops the seconds and smaller parts of the current local time, so the
                    // comparison below works at minute precision.
                    dateTimeNow = new DateTime(dateTimeNow.Year, dateTimeNow.Month, dateTimeNow.Day, dateTimeNow.Hour, dateTimeNow.Minute, 0);
                    if (state)
                    {
                        // A one-time alarm whose time is at or before now moves a day ahead. For
                        // example, Time 07:00 today checked at 08:30 gives a negative difference,
                        // so the alarm becomes 07:00 tomorrow; a Time equal to the current minute
                        // also moves. Repeating alarms keep Time as it is.
                        alarm.Time = alarm.IsOnce
                            ? (((Time - dateTimeNow).TotalSeconds <= 0) ? Time.AddDays(1) : Time)
                            : Time;
                    }
                    // Copies the stored time back to the model. This also happens when disabling,
                    // in which case the stored time is left as it was.
                    Time = alarm.Time;
                }
                _alarmDataService.Update(alarm);
                // Published only after the update, so any subscriber that reloads the alarm by Id
                // finds the saved state.
                Mvx.Resolve<IMvxMessenger>()
                    .Publish(new ScheduleAlarmMessage(this) {AlarmId = Id});
            }
        }

        public ICommand EnabledChangedCommand
        {
            get
            {
                // Created on first read and cached, so bindings always get the same command
                // instance.
                _enabledChangedCommand = _enabledChangedCommand ??
                                         new MvxCommand<bool>(DoEnabledChangedCommand);
                return _enabledChangedCommand;
            }
        }
    }
}
