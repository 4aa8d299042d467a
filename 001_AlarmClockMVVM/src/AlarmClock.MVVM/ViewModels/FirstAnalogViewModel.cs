/*
 * Adds hand angles to the clock of FirstViewModel so it can be drawn as an analog face. The view
 * model listens to its own PropertyChanged. When the base raises SecondsSecond on a tick,
 * SetHandAngles reads the time from CurrentTimeZone and sets all three angles in radians. Each
 * angle setter raises its own change notification for the view to bind to. The constructor also
 * sets the angles once, so the hands are right before the first tick arrives.
 */
using System;
using System.ComponentModel;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.Support;
using MvvmCross.Plugins.Location;
using MvvmCross.Plugins.Messenger;

namespace AlarmClock.MVVM.ViewModels
{
    // The clock of FirstViewModel with hands: their angles, in radians, follow each tick of the time updater
    public class FirstAnalogViewModel : FirstViewModel
    {
        private float _hourAngle;
        private float _minuteAngle;
        private float _secondAngle;

        public FirstAnalogViewModel(IMvxLocationWatcher watcher, IMvxMessenger messenger, IAlarmDataService alarmDataService, IPGRatingDataService pgRatingDataService, IMediaDataService mediaDataService, IClockFormatDataService clockFormatDataService, ILowBandwidthDataService lowBandwidthDataService, ILoginDataService dataService)
            : base(watcher, messenger, alarmDataService, pgRatingDataService, mediaDataService, clockFormatDataService, lowBandwidthDataService, dataService)
        {
            // The angle setters raise HourAngle, MinuteAngle and SecondAngle, which OnClockChanged
            // ignores, so recomputing the hands never triggers itself again.
            PropertyChanged += OnClockChanged;
            SetHandAngles();
        }

        public float HourAngle
        {
            get
            {
                return _hourAngle;
            }

            set
            {
                _hourAngle = value;
                RaisePropertyChanged("HourAngle");
            }
        }

        public float MinuteAngle
        {
            get
            {
                return _minuteAngle;
            }

            set
            {
                _minuteAngle = value;
                RaisePropertyChanged("MinuteAngle");
            }
        }

        public float SecondAngle
        {
            get
            {
                return _secondAngle;
            }

            set
            {
                _secondAngle = value;
                RaisePropertyChanged("SecondAngle");
            }
        }

        // The seconds are set on every tick
        private void OnClockChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SecondsSecond")
            {
                SetHandAngles();
            }
        }

        private void SetHandAngles()
        {
            var time = new CurrentTimeZone().Now();

            // The angles are zero at 0 seconds, 0 minutes and 12 o'clock, and a full turn of 2π is
            // 60 seconds, 60 minutes or 12 hours. At 15:30:15 the second angle is 15·π/30 = π/2.
            // The minute angle is (30 + 0.25)·π/30 ≈ 3.17. The hour angle is (15 % 12 + 0.5)·π/6 ≈
            // 1.83. The minute hand moves with the seconds, and the hour hand moves with the
            // minutes but not the seconds.
            SecondAngle = (float)(time.Second * Math.PI / 30);
            MinuteAngle = (float)((time.Minute + time.Second / 60.0) * Math.PI / 30);
            HourAngle = (float)((time.Hour % 12 + time.Minute / 60.0) * Math.PI / 6);
        }
    }
}
