/*
 * Drives a clock home screen: it shows the time as separate digit properties, the date, the city
 * from the device location, the next alarm and a power-nap countdown. The constructor loads the
 * stored clock and bandwidth settings, draws the clock once, and reads the next alarm. Start then
 * restores the session from a stored login. The view calls StartTimeUpdater, StartPowerNapTimer
 * and StartLocationWatcher, and must call each matching Stop method only after its Start, because
 * the timer fields are assigned only there. Location results and timer ticks can arrive off the
 * main thread; City and PowerNap updates from them are marshalled back to it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using AlarmClock.MVVM.Messages;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.Support;
using MvvmCross.Plugins.Location;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Core.ViewModels;
using PCLTimer;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;

namespace AlarmClock.MVVM.ViewModels
{
    public class FirstViewModel : MvxViewModel
    {
        #region Instance variables

        private readonly IMvxMessenger _messenger;
        private readonly IAlarmDataService _alarmDataService;
        private readonly IPGRatingDataService _pgRatingDataService;
        private readonly IMvxLocationWatcher _watcher;
        private readonly IMediaDataService _mediaDataService;
        private readonly IClockFormatDataService _clockFormatDataService;
        private readonly ILowBandwidthDataService _lowBandwidthDataService;
        private readonly ILoginDataService _dataService;
        /// <summary>
        /// Kept in a field because MvvmCross messenger subscriptions are weak by default, so the
        /// subscription ends if the token is garbage collected.
        /// </summary>
        private readonly MvxSubscriptionToken _startedFromDORVEFENAppToken;

        private string _date;
        private int _hoursFirst;
        private int _hoursSecond;
        private int _minutesFirst;
        private int _minutesSecond;
        private int _powerNap;
        private int _secondsFirst;
        private int _secondsSecond;
        private bool _isAmPmHidden;

        /// <summary>
        /// Read once in the constructor; later changes to the stored clock format are not seen by
        /// this instance.
        /// </summary>
        private readonly ClockFormat _clockFormat;
        private readonly BandwidthFormat _bandwidthFormat;
        private PCLTimer.PCLTimer _timer;
        private PCLTimer.PCLTimer _nextAlarmTimer;
        private PCLTimer.PCLTimer _powerNapTimer;
        private bool _startedFromDorvefenYogaApp;
        private bool _isLowBandwidth;

        #endregion

        private void OnStartedFromDORVEFENAppMessage(StartedFromDORVEFENAppMessage obj)
        {
            StartedFromDorvefenYogaApp = true;
        }

        /// <summary>
        /// Resolved when the instance is created, so the converter must be registered before this
        /// view model is built.
        /// </summary>
        private readonly IMvxJsonConverter _jsonConverter = Mvx.Resolve<IMvxJsonConverter>();

        public FirstViewModel(IMvxLocationWatcher watcher, IMvxMessenger messenger, IAlarmDataService alarmDataService, IPGRatingDataService pgRatingDataService, IMediaDataService mediaDataService, IClockFormatDataService clockFormatDataService, ILowBandwidthDataService lowBandwidthDataService, ILoginDataService dataService)
        {
            _watcher = watcher;
            _messenger = messenger;
            _alarmDataService = alarmDataService;
            _pgRatingDataService = pgRatingDataService;
            _mediaDataService = mediaDataService;
            _clockFormatDataService = clockFormatDataService;
            _lowBandwidthDataService = lowBandwidthDataService;
            _dataService = dataService;

            _clockFormat = _clockFormatDataService.Get();
            _bandwidthFormat = _lowBandwidthDataService.Get();

            // An Id of 0 means no settings record is stored yet, so low bandwidth defaults to off.
            if (_bandwidthFormat.Id == 0)
            {
                _bandwidthFormat.LowBandwidth = false;
            }
            
            // Copies the setting into the shared Session as well as the bindable property.
            Session.LowBandwidth = IsLowBandwidth = _bandwidthFormat.LowBandwidth;
			
			// With no stored clock format, the 24-hour clock is the default, and the AM/PM
			// indicator is then hidden.
			if (_clockFormat.Id == 0) {
                _clockFormat.Use24Hour = true;
            }

            IsAmPmHidden = _clockFormat.Use24Hour;

            // Fills every digit and the date before the first timer tick, so the view never shows
            // zeros.
            SetFirstDateValues();

            // Unsaved alarm data is cleared before the next alarm is read, so only saved alarms
            // count.
            _alarmDataService.ClearUnsaved();

            UpdateNextAlarm();

            _startedFromDORVEFENAppToken = _messenger.SubscribeOnMainThread<StartedFromDORVEFENAppMessage>(OnStartedFromDORVEFENAppMessage);
            // The Session flag covers the case where the message was published before this
            // subscription existed.
            StartedFromDorvefenYogaApp = Session.StartedFromDORVEFENYogaApp;
        }

        /// <summary>
        /// True by default, so the next-alarm display stays hidden until UpdateNextAlarm finds an
        /// alarm.
        /// </summary>
        private bool _isNextAlarmHidden = true;

        public bool StartedFromDorvefenYogaApp
        {
            get { return _startedFromDorvefenYogaApp; }
            set
            {
                _startedFromDorvefenYogaApp = value; 
                RaisePropertyChanged(() => StartedFromDorvefenYogaApp);
            }
        }

        public override void Start()
        {
            base.Start();

            // Only the first stored login is used; when there are none, SecurityContext is left
            // unchanged.
            var logins = _dataService.LoginsMatching(null);
            if (logins != null && logins.Count > 0)
            {
                var login = logins.First();

                // The cookie is stored as JSON and is turned back into a Cookie here.
                SecurityContext.AuthCookie = _jsonConverter.DeserializeObject<System.Net.Cookie>(login.AuthCookie);
                SecurityContext.AuthenticationType = login.AuthenticationType;
                SecurityContext.CreatedOn = login.CreatedOn;
                SecurityContext.IsAuhenticated = login.IsAuhenticated;
                SecurityContext.IsLockedOut = login.IsLockedOut;
                SecurityContext.LastPasswordChanged = login.LastPasswordChanged;
                // Roles are stored as one comma-separated string; "a,b" becomes the list [a, b].
                SecurityContext.Roles = login.Roles.Split(',').ToList();
                SecurityContext.UserName = login.UserName;
                SecurityContext.Nickname = login.Nickname;
                SecurityContext.Email = login.Email;
                SecurityContext.Age = login.Age;
                SecurityContext.UserId = login.UserId;
                SecurityContext.UserRoleType = login.UserRoleType;
            }
        }

        #region Clock read-only values properties

        public bool IsAmPmHidden
        {
            get
            {
                return _isAmPmHidden;
            }
            set
            {
                _isAmPmHidden = value;
                RaisePropertyChanged("IsAmPmHidden");
            }
        }

        public bool IsLowBandwidth
        {
            get
            {
                return _isLowBandwidth;
            }
            set
            {
                _isLowBandwidth = value;
                RaisePropertyChanged(() => IsLowBandwidth);
            }
        }

        public int PowerNap
        {
            get
            {
                return _powerNap;
            }

            set
            {
                _powerNap = value;
                RaisePropertyChanged("PowerNap");
            }
        }

        public int HoursFirst
        {
            get
            {
                return _hoursFirst;
            }

            set
            {
                _hoursFirst = value;
                RaisePropertyChanged("HoursFirst");
            }
        }

        public int HoursSecond
        {
            get
            {
                return _hoursSecond;
            }

            set
            {
                _hoursSecond = value;
                RaisePropertyChanged("HoursSecond");
            }
        }

        public int MinutesFirst
        {
            get
            {
                return _minutesFirst;
            }

            set
            {
                _minutesFirst = value;
                RaisePropertyChanged("MinutesFirst");
            }
        }

        public int MinutesSecond
        {
            get
            {
                return _minutesSecond;
            }

            set
            {
                _minutesSecond = value;
                RaisePropertyChanged("MinutesSecond");
            }
        }

        public int SecondsFirst
        {
            get
            {
                return _secondsFirst;
            }

            set
            {
                _secondsFirst = value;
                RaisePropertyChanged("SecondsFirst");
            }
        }

        public int SecondsSecond
        {
            get
            {
                return _secondsSecond;
            }

            set
            {
                _secondsSecond = value;
                RaisePropertyChanged("SecondsSecond");
            }
        }

        public string Date
        {
            get
            {
                return _date;
            }

            set
            {
                _date = value;
                RaisePropertyChanged("Date");
            }
        }

        /// <summary>
        /// The moment the Date text was last built; ticks compare its day with the current day to
        /// know when to rebuild Date.
        /// </summary>
        public DateTime ActualDate { get; private set; }

        private string _city = "--";
        public string City
        {
            get
            {
                return _city;
            }

            set
            {
                _city = value;
                RaisePropertyChanged("City");
            }
        }

        /// <summary>
        /// A plain property without change notification; it gates the countdown in
        /// OnPowerNapTimerTick, which clears it once PowerNap reaches 0.
        /// </summary>
        public bool IsPowerNapActive { get; set; }

        #endregion

        #region Navigations

        private MvxCommand _navigateToSettingsCommand;
        public ICommand NavigateToSettingsCommand
        {
            get
            {
                _navigateToSettingsCommand = _navigateToSettingsCommand ?? new MvxCommand(this.DoNavigateToSettingsCommand);
                return _navigateToSettingsCommand;
            }
        }

        /// <summary>
        /// Shows Settings first; on Android, and only when a device record exists (Id not 0), this
        /// view model is then closed.
        /// </summary>
        private void DoNavigateToSettingsCommand()
        {
            ShowViewModel<SettingsViewModel>();

            var deviceDataService = Mvx.Resolve<IDeviceDataService>();
            var deviceInfo = deviceDataService.Get();

            if (deviceInfo.Id != 0 && deviceInfo.OS == OperatingSystem.Android) {
                Close(this);
            }
        }

        private MvxCommand _navigateToAddEditAlarmCommand;
        public ICommand NavigateToAddEditAlarmCommand
        {
            get
            {
                _navigateToAddEditAlarmCommand = _navigateToAddEditAlarmCommand ?? new MvxCommand(this.DoNavigateToAddEditAlarmCommand);
                return _navigateToAddEditAlarmCommand;
            }
        }

        private void DoNavigateToAddEditAlarmCommand()
        {
            // An id of 0 opens the alarm screen for a new alarm rather than an existing one.
            ShowViewModel<AddEditAlarmViewModel>(new { id = 0 });

            var deviceDataService = Mvx.Resolve<IDeviceDataService>();
            var deviceInfo = deviceDataService.Get();

            if (deviceInfo.Id != 0 && deviceInfo.OS == OperatingSystem.Android)
            {
                Close(this);
            }
        }

        private DateTime _nextAlarm;
        public DateTime NextAlarm
        {
            get
            {
                return _nextAlarm;
            }
            set
            {
                _nextAlarm = value; 
                RaisePropertyChanged("NextAlarm");
            }
        }

        public bool IsNextAlarmHidden
        {
            get
            {
                return _isNextAlarmHidden;
            }
            set
            {
                _isNextAlarmHidden = value;
                RaisePropertyChanged("IsNextAlarmHidden");
            }
        }

        private bool _amPm;
        public bool AmPm
        {
            get
            {
                return _amPm;
            }

            set
            {
                _amPm = value;
                RaisePropertyChanged("AmPm");
            }
        }

        #endregion

        #region Location Watcher

        public void StartLocationWatcher()
        {
            // Returns early so a second call neither restarts the watcher nor republishes the
            // started message.
            if (_watcher.Started)
                return;

            _watcher.Start(new MvxLocationOptions(), OnLocation, OnError);
            // Tells listeners that a lookup is in progress; OnLocation or OnError later publish
            // the finished message.
            this.PublishLocationInfoMessage(new LocationInfoMessage(this) { Message = "Updating location information...", Finished = false, HasError = false, Started = true});
        }

        public void StopLocationWatcher()
        {
            if (_watcher != null && _watcher.Started)
            {
                _watcher.Stop();
            }
        }

        #endregion Location Watcher

        #region PCLTimer methods

        /// <summary>
        /// Runs once a second on the timer's thread. Each digit pair is split with /10 and %10, so
        /// minute 47 gives 4 and 7.
        /// </summary>
        private void OnTimeUpdateTick()
        {
            var timeZone = new CurrentTimeZone();
            var time = timeZone.Now();

            var hour = time.Hour;
            var minute = time.Minute;
            var second = time.Second;

            // InvariantCulture makes "tt" yield "AM" or "PM" whatever the device language is.
            var isAm = time.ToString("tt", CultureInfo.InvariantCulture).Equals("AM");

            var hourFirst = hour/10;
            var hourSecond = hour%10;
            
            var minuteFirst = minute/10;
            var minuteSecond = minute%10;

            var secondFirst = second/10;
            var secondSecond = second%10;

			// Maps the hour to 12-hour digits. Tracing: hour 22 gives 22-12=10>9, so hour becomes
			// 10 and the digits 1,0; hour 0 has digits 0,0, which become 1,2; hour 13 is not over
			// 21 but is over 12, so the digits become 0 and 13-12=1; hours 1 to 12 keep their own
			// digits.
			if (!_clockFormat.Use24Hour)
            {
				if (hour - 12 > 9) {
					hour -= 12;
	                hourFirst = hour/10;
	                hourSecond = hour%10;
				}

				if (hourFirst == 0 && hourSecond == 0) {
	                hourFirst = 1;
	                hourSecond = 2;
				}

                hourFirst = hour > 12 ? 0 : hourFirst;
                hourSecond = hour > 12 ? hour - 12 : hourSecond;
            }

            // Date is rebuilt only when the day has moved past ActualDate, not on every tick.
            if (time.Date > ActualDate.Date)
            {
                Date = string.Format("{0:ddd} {0:dd} {0:MMM}", time).ToUpper();
                ActualDate = time;
            }

            // Minutes and hours are set only when they change, which avoids change notifications
            // every second; seconds are always set.
            if (MinutesFirst != minuteFirst || MinutesSecond != minuteSecond)
            {
                MinutesFirst = minuteFirst;
                MinutesSecond = minuteSecond;
            }

            if (HoursFirst != hourFirst || HoursSecond != hourSecond)
            {
                HoursFirst = hourFirst;
                HoursSecond = hourSecond;

                // AmPm is refreshed only when the hour digits change, which covers the switch at
                // 12 and at 0.
                if (!_clockFormat.Use24Hour)
                {
                    AmPm = isAm;
                }
            }

            SecondsFirst = secondFirst;
            SecondsSecond = secondSecond;
        }

        public void StartTimeUpdater()
        {
            // Both timers fire at once. The clock ticks every second and the next alarm is re-read
            // every 5 seconds, so alarm edits show up within that time.
            _timer = new PCLTimer.PCLTimer(OnTimeUpdateTick, TimeSpan.FromMilliseconds(0), TimeSpan.FromSeconds(1));
            _nextAlarmTimer = new PCLTimer.PCLTimer(UpdateNextAlarm, TimeSpan.Zero, TimeSpan.FromSeconds(5));
        }

        public void StopNextAlarmUpdater()
        {
            // The timer is stopped with infinite due time and period before it is disposed, so no
            // further callbacks are scheduled.
            _nextAlarmTimer.Change(System.Threading.Timeout.InfiniteTimeSpan, System.Threading.Timeout.InfiniteTimeSpan);
            _nextAlarmTimer.Dispose();
        }

        public void StopTimeUpdater()
        {
            _timer.Change(System.Threading.Timeout.InfiniteTimeSpan, System.Threading.Timeout.InfiniteTimeSpan);
            _timer.Dispose();
        }

        /// <summary>
        /// Called every 60 seconds. While active and above 0, PowerNap goes down by one minute on
        /// the main thread; once it is 0 or less, the nap is marked inactive. For example, 2 active
        /// minutes become 1, then 0, and the next tick clears IsPowerNapActive.
        /// </summary>
        private void OnPowerNapTimerTick()
        {
            if (PowerNap > 0)
            {
                if (IsPowerNapActive)
                {
					this.InvokeOnMainThread (() => {
						PowerNap -= 1;
					});
                }
            }
            else
            {
                IsPowerNapActive = false;
            }
        }

        public void StartPowerNapTimer()
        {
            // The first tick runs at once, so an active nap loses one minute as soon as the timer
            // starts.
            _powerNapTimer = new PCLTimer.PCLTimer(OnPowerNapTimerTick, TimeSpan.FromMilliseconds(0), TimeSpan.FromSeconds(60));
        }

        public void StopPowerNapTimer()
        {
            _powerNapTimer.Change(System.Threading.Timeout.InfiniteTimeSpan, System.Threading.Timeout.InfiniteTimeSpan);
            _powerNapTimer.Dispose();
        }

        public void UpdateNextAlarm()
        {
            var nextAlarm = _alarmDataService.GetNextAlarm();
            // GetNextAlarm returns default(DateTime) when there is no alarm; that hides the
            // display, and NextAlarm is still set.
            IsNextAlarmHidden = nextAlarm == default(DateTime);
            NextAlarm = nextAlarm;
        }

        /// <summary>
        /// Returns motivational media that are loaded from resources and are not default content.
        /// R-rated items are added after the others only when a stored rating record (Id not 0)
        /// allows R content; without a record they are left out.
        /// </summary>
        public System.Collections.Generic.List<MotivationalFileModel> GetMotivationalVideos()
        {
            var allowRatedR = false;
            var pgRating = _pgRatingDataService.Get();
            if (pgRating.Id != 0)
            {
                allowRatedR = pgRating.AllowRContent;
            }

            var medias = _mediaDataService.GetAll().Where(m => m.MediaTypeId == (int)MediaTypes.Motivational && !m.IsDefaultContent && m.FromResource).ToList();
            var mediaList = medias.Where(m => !m.IsRRated).Select(m => new MotivationalFileModel { FileName = m.Filename, MediaId = m.Id}).ToList();

            if (allowRatedR)
            {
                mediaList = mediaList.Union(medias.Where(m => m.IsRRated).Select(m => new MotivationalFileModel { FileName = m.Filename, MediaId = m.Id})).ToList();
            }

            return mediaList.ToList();
        }

        #endregion

        #region Class methods

        private void PublishLocationInfoMessage(LocationInfoMessage message)
        {
            // Publishes only when someone listens, so no message is built up or sent for nobody.
            if (_messenger.HasSubscriptionsFor<LocationInfoMessage>())
            {
                _messenger.Publish(message);
            }
        }

        /// <summary>
        /// The geocoder call is asynchronous, and its continuation runs on a task thread. The catch
        /// only covers exceptions thrown while starting the call; failures inside the task are
        /// handled through task.Exception.
        /// </summary>
        public void OnLocation(MvxGeoLocation location)
        {
            try
            {
                var geocoder = Mvx.Resolve<MvxPlugins.Geocoder.IGeocoder>();
                geocoder.GetAddressesAsync(location.Coordinates.Latitude, location.Coordinates.Longitude).ContinueWith((task) =>
                {
                    if (task.Exception != null)
                    {
                        PublishLocationInfoMessage(new LocationInfoMessage(this) { Message = "Could not update the location information.", Finished = true, HasError = true, Started = false});
                        return;
                    }

                    var address = task.Result;

                    if (address == null || address.Length == 0)
                    {
                        PublishLocationInfoMessage(new LocationInfoMessage(this) { Message = "Could not update the location information.", Finished = true, HasError = true, Started = false});
                        return;
                    }

                    // Only the first address returned is used, and its Locality becomes the city.
                    var myAddress = address.First();

                    PublishLocationInfoMessage(new LocationInfoMessage(this) { Message = null, Finished = true, HasError = false, Started = false});

                    this.InvokeOnMainThread(() => {
                        // ToLower followed by ToUpper leaves the locality in upper case; the
                        // assignment is marshalled because bound properties must change on the UI
                        // thread.
                        City = myAddress.Locality.ToLower().ToUpper();
                    });
                });
            }
            catch (Exception e)
            {
                Mvx.Error(e.ToString());
            }
        }

        public void OnError(MvxLocationError error)
        {
            PublishLocationInfoMessage(new LocationInfoMessage(this) { Message = "Could not update the location information.", Finished = true, HasError = true, Started = false});
            // Resets City to the placeholder it starts with.
            City = "--";
        }

        /// <summary>
        /// Does the same digit split and 12-hour mapping as OnTimeUpdateTick, but sets Date,
        /// ActualDate and every digit without comparing, since no earlier values exist yet.
        /// </summary>
        private void SetFirstDateValues()
        {
            var timeZone = new CurrentTimeZone();
            var time = timeZone.Now();

            Date = string.Format("{0:ddd} {0:dd} {0:MMM}", time).ToUpper();
            ActualDate = time;

            var hour = time.Hour;
            var minute = time.Minute;
            var second = time.Second;

            var isAm = time.ToString("tt", CultureInfo.InvariantCulture).Equals("AM");

            var hourFirst = hour / 10;
            var hourSecond = hour % 10;

            var minuteFirst = minute / 10;
            var minuteSecond = minute % 10;

            var secondFirst = second / 10;
            var secondSecond = second % 10;

            if (!_clockFormat.Use24Hour)
            {
                if (hour - 12 > 9)
                {
                    hour -= 12;
                    hourFirst = hour / 10;
                    hourSecond = hour % 10;
                }

                if (hourFirst == 0 && hourSecond == 0)
                {
                    hourFirst = 1;
                    hourSecond = 2;
                }

                hourFirst = hour > 12 ? 0 : hourFirst;
                hourSecond = hour > 12 ? hour - 12 : hourSecond;
            }

            SecondsFirst = secondFirst;
            SecondsSecond = secondSecond;
            MinutesFirst = minuteFirst;
            MinutesSecond = minuteSecond;
            HoursFirst = hourFirst;
            HoursSecond = hourSecond;

            if (!_clockFormat.Use24Hour)
            {
                AmPm = isAm;
            }
        }

        #endregion Class methods
    }
}
