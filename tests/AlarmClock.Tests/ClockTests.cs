using System;
using System.Linq;
using System.Reflection;
using AlarmClock.Droid.Services;
using AlarmClock.Droid.Views;
using AlarmClock.MVVM;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.Support;
using AlarmClock.MVVM.ViewModels;
using Android.Views;
using Android.Widget;
using MvvmCross.Platform;
using MvvmCross.Plugins.Location;
using MvvmCross.Plugins.Location.Droid;
using Device = StandIn.Device;
using Xunit;

namespace AlarmClock.Tests
{
    // The clock screens (digital FirstView, analog FirstAnalogView) and what they start: power nap, nature sounds,
    // inspire me, info, dimming and the companion app. Offline unless a test starts the server.
    public class ClockTests : IDisposable
    {
        /// <summary>
        /// Digit names in index order, so a name's position in the array is its value; the digital
        /// clock's digit images have ids built from these names.
        /// </summary>
        private static readonly string[] Digits = { "Zero", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine" };

        public ClockTests()
        {
            // Each test starts with the API address on a local port where nothing answers, so
            // remote requests fail; a test that needs the server sets the variable again before it
            // starts the app.
            Environment.SetEnvironmentVariable("ALARMCLOCK_API_URL", "http://localhost:1/");
        }

        public void Dispose()
        {
            // Every setting a test may set is cleared, so the next test's app starts without this
            // one's position, referrer or time zone.
            foreach (var setting in new[] { "ALARMCLOCK_API_URL", "ALARMCLOCK_LOCATION", "ALARMCLOCK_REFERRER", "TZ" })
                Environment.SetEnvironmentVariable(setting, null);
            // The process caches the local time zone; without clearing the cache, a TZ set by a
            // test would still apply after the variable is removed.
            TimeZoneInfo.ClearCachedData();
        }

        /// <summary>
        /// Read through the app's own time zone service, so expected times are in the same zone the
        /// clock shows.
        /// </summary>
        private static DateTime Now => new CurrentTimeZone().Now();

        private static string Text(string id) => ((TextView)Device.Find(id)).Text;

        private static bool Shown(string id) => Device.Find(id).Visibility == ViewStates.Visible;

        /// <summary>
        /// Sounds("") matches any line that starts a sound, so it tells whether anything is playing
        /// at all.
        /// </summary>
        private static bool Sounds(string name) => Device.Screen().Contains("sound: " + name);

        // what a popover's video view plays, once it plays
        private static string Plays(string id)
        {
            // Fails the test if the video does not start within five seconds; the description
            // returned names what it plays, as in "plays raw/intro".
            Assert.True(Device.Pump(5, () => ((VideoView)Device.Find(id)).IsPlaying));
            return Device.Describe(Device.Find(id));
        }

        private static void Tap(string id)
        {
            // A pump follows each tap, so the screen the tap opens or closes is current before the
            // next step.
            Device.Tap(Device.Find(id));
            Device.Pump();
        }

        // The first start's intro, played and stopped
        private static void PastIntro()
        {
            Plays("videoView");
            Tap("popoverStopButton");
        }

        private static void AnalogLayout()
        {
            // From the settings menu, the layout screen switches to the analog layout; going back
            // and closing the settings then shows the analog clock.
            PastIntro();
            foreach (var id in new[] { "MenuButton", "setWakeUpLocationButton", "layoutAnalogButton", "backButton", "setting_CloseButton" })
                Tap(id);
            Assert.IsType<FirstAnalogView>(Device.Current);
        }

        private static void AddAlarm(DateTime time)
        {
            // The alarm goes straight into the data service, not through the alarm screens, so a
            // screen sees it only when it reads the alarms again.
            Mvx.Resolve<IAlarmDataService>().Insert(new Alarm { Time = time, Frequency = "0000000", Enabled = true, IsSaved = true, IsAlarm = true });
        }

        // The hour on the digital clock: the digit images shown in its first two places
        private static string Hour() =>
            string.Concat(new[] { "", "2" }.Select(place => Array.FindIndex(Digits, d => Shown("v" + d + place))));

        [Fact]
        public void DigitalClockShowsTheCityOfThePositionTheNextAlarmAndTwelveHourTimeWithAmPm()
        {
            // Latitude and longitude, comma-separated; the clock shows the city for this position
            // in upper case.
            Environment.SetEnvironmentVariable("ALARMCLOCK_LOCATION", "48.85,2.35");
            using (new AppSetup())
            {
                PastIntro();
                Assert.True(Device.Pump(2, () => Text("cityTextView") == "PARIS"));

                // 18.5 hours after tomorrow's midnight is 18:30 tomorrow, so it is the next alarm
                // whatever the current time.
                var tomorrow = Now.Date.AddDays(1);
                AddAlarm(tomorrow.AddHours(18.5));
                // Opening and closing the settings brings the clock back with the newly inserted
                // alarm as the next one.
                Tap("MenuButton");
                Tap("setting_CloseButton");
                Assert.Equal("18:30", Text("NextalarmTextView2"));

                Tap("MenuButton");
                ((CheckBox)Device.Find("ClockFormatSwitch")).Checked = false;
                // The switch's value is stored in the background, so the test waits up to two
                // seconds for the stored format to turn to 12-hour.
                Assert.True(Device.Pump(2, () => !Mvx.Resolve<IClockFormatDataService>().Get().Use24Hour));
                // The time is read before and after closing the settings because the hour may
                // change while the clock redraws; either reading may match.
                var before = Now;
                Tap("setting_CloseButton");
                Device.Pump(0.5);
                var after = Now;

                // "hh" is the 12-hour hour with a leading zero, so 18:05 gives "06" and 00:05
                // gives "12"; Hour() must equal one of the two readings.
                Assert.Contains(Hour(), new[] { before, after }.Select(t => t.ToString("hh")));
                // Before noon the clock shows the am image, and from noon on the pm image.
                Assert.Contains(Device.Describe(Device.Find("AmPmImageView")), new[] { before, after }.Select(t => t.Hour < 12 ? "<am_em>" : "<pm_em>").Select(image => "AmPmImageView ImageView " + image));
                // The stored 18:30 alarm now reads 06:30 with PM beside it.
                Assert.Equal("06:30", Text("NextalarmTextView2"));
                Assert.Equal("PM", Text("NextAlarmAMPMTextView"));
            }
        }

        [Fact]
        public void AnalogClockTurnsItsHandsEachSecondShowsTheNextAlarmOnlyWhenThereIsOneAndNoCityWithoutAPosition()
        {
            using (new AppSetup())
            {
                AnalogLayout();
                // The hand angles live in the drawn clock view, the first child of the layout, and
                // its private seconds angle is read by reflection.
                var clock = ((ViewGroup)Device.Find("FirstViewAnalogClockLayout")).GetChildAt(0);
                var second = typeof(AnalogClockView).GetField("mSecond", BindingFlags.NonPublic | BindingFlags.Instance);
                var angle = (float)second.GetValue(clock);
                // The angle must move within three seconds, showing the hand turns each second,
                // and then equal the view model's second angle.
                Assert.True(Device.Pump(3, () => (float)second.GetValue(clock) != angle));
                Assert.Equal(((FirstAnalogViewModel)((FirstAnalogView)Device.Current).ViewModel).SecondAngle, (float)second.GetValue(clock));

                // With no position there is no city, so the field shows dashes and none of the
                // next-alarm views is visible.
                Assert.Equal("--", Text("FirstViewAnalogCurrentTimeHr"));
                Assert.DoesNotContain(new[] { "FirstViewNextTimer", "FirstViewAnalogAlarmTimeHr", "FirstViewAnalogAlarmTime" }, Shown);

                AddAlarm(Now.Date.AddDays(1).AddHours(7));
                // The analog view picks up the inserted alarm without any navigation, within six
                // seconds.
                Assert.True(Device.Pump(6, () => Shown("FirstViewAnalogAlarmTime") && Text("FirstViewAnalogAlarmTime") == "07:00"));
                // The day field shows the alarm's weekday as three upper-case letters, so Saturday
                // gives "SAT".
                Assert.Equal(Now.Date.AddDays(1).DayOfWeek.ToString().Substring(0, 3).ToUpperInvariant(), Text("FirstViewAnalogAlarmTimeHr"));
            }
        }

        [Fact]
        public void TwelveHourDigitsRunFromTwelveAtMidnightAndNoonAndTheHourHandPointsAtTheHour()
        {
            using (new CoreSetup())
            {
                // The core setup registers no location watcher, so one is supplied before the view
                // model is built through IoC.
                Mvx.RegisterSingleton<IMvxLocationWatcher>(new MvxAndroidLocationWatcher());
                var formats = Mvx.Resolve<IClockFormatDataService>();
                var format = formats.Get();
                format.Use24Hour = false;
                formats.Update(format);

                // Each case is (hour of day, digits shown, whether AM): midnight and noon both
                // show 12, and 13 shows 01.
                foreach (var (hour, digits, am) in new[] { (0, "12", true), (9, "09", true), (12, "12", false), (13, "01", false), (22, "10", false), (23, "11", false) })
                {
                    // the device's time zone puts the local time in that hour
                    int offset = ((hour - DateTime.UtcNow.Hour) % 24 + 24) % 24;
                    // The offset takes the current UTC hour to the wanted hour and is kept within
                    // -9 to 14 so an Etc zone exists for it. At UTC 20h, hour 9 gives (9 - 20) %
                    // 24 = -11, then +24 and % 24 gives 13. At UTC 5h, hour 0 gives 19, which is
                    // past 14 and becomes -5.
                    offset = offset > 14 ? offset - 24 : offset;
                    // Etc/GMT names carry the inverted sign, so an offset of +13 is written
                    // Etc/GMT-13 and -5 is written Etc/GMT+5.
                    Environment.SetEnvironmentVariable("TZ", offset == 0 ? "Etc/GMT" : "Etc/GMT" + (offset > 0 ? "-" : "+") + Math.Abs(offset));
                    TimeZoneInfo.ClearCachedData();

                    var clock = CoreSetup.Construct<FirstAnalogViewModel>();
                    Assert.Equal(digits, clock.HoursFirst + "" + clock.HoursSecond);
                    Assert.Equal(am, clock.AmPm);
                    // The hour hand lies within its hour's twelfth of a turn, moving on as the
                    // minutes pass; hour 13 gives 1, so between π/6 and π/3 radians.
                    Assert.InRange(clock.HourAngle, hour % 12 * Math.PI / 6, (hour % 12 + 1) * Math.PI / 6);
                }
            }
        }

        [Fact]
        public void PowerNapSetsItsAlarmCancelsAtZeroAndPlaysItsMediaUntilStopped()
        {
            using (new AppSetup())
            {
                PastIntro();
                var naps = Mvx.Resolve<IPowerNapDataService>();
                var bar = (SeekBar)Device.Find("seekbarPowerNap");
                // The nap time is set from the moment of the seek, so it lies between 20 minutes
                // after the time read before and the time read after.
                var before = Now;
                Device.Seek(bar, 20);
                Assert.InRange(naps.Get().PopupTime, before.AddMinutes(20), Now.AddMinutes(20));

                Device.Seek(bar, 0);
                // Position zero clears the nap time to tick zero, and no alarm fires in the next
                // two hours.
                Assert.Equal(new DateTime(0), naps.Get().PopupTime);
                Assert.Equal(0, Device.FireAlarms(DateTime.Now.AddHours(2)));

                Device.Seek(bar, 1);
                // Position 1 sets one alarm, which fires once the device clock is moved two
                // minutes on.
                Assert.Equal(1, Device.FireAlarms(DateTime.Now.AddMinutes(2)));
                Assert.True(Device.Pump(5, () => Device.Current is PowerNapPopoverActivity));
                Assert.Contains("plays Peaceful.mp4", Plays("popupVideoView"));
                Tap("powerNapStopButton");
                Assert.IsType<FirstView>(Device.Current);

                // over the lock screen too, and once closed it lets the device sleep
                Device.Locked = true;
                Device.Seek(bar, 1);
                Device.FireAlarms(DateTime.Now.AddMinutes(2));
                Assert.True(Device.Pump(5, () => Device.Current is PowerNapPopoverActivity));
                Assert.Contains("plays Peaceful.mp4", Plays("popupVideoView"));
                Tap("powerNapStopButton");
                // Stopping the popover leaves no wake lock held.
                Assert.Empty(Device.WakeLocks);
            }
        }

        [Fact]
        public void PowerNapPlaysTheChosenMediaUnlessItIsRRatedWhileRIsBlocked()
        {
            using (new AppSetup())
            {
                PastIntro();
                var media = Mvx.Resolve<IMediaDataService>();
                // A seeded local clip is marked R-rated, so the rating setting decides whether it
                // plays.
                var chosen = media.GetAll().First(m => m.Filename == "Cuckoo.mp3" && m.MediaTypeId == 2);
                chosen.IsRRated = true;
                media.Update(chosen);
                var naps = Mvx.Resolve<IPowerNapDataService>();
                var ratings = Mvx.Resolve<IPGRatingDataService>();
                const string flow = "http://localhost/flow.mp4";
                // The remote list kept in the session holds one item, id 102, so a nap pointing at
                // that id can find its URL.
                MVVM.Session.RemoteContent = new System.Collections.Generic.List<RemoteContentResult> { new RemoteContentResult { Id = 102, MobileContentUrl = flow } };

                // a server item streams, and once downloaded plays its local copy
                foreach (var (allowR, remoteId, downloaded, plays) in new[] { (true, 0, false, "sound: Cuckoo.mp3"),
                    (false, 0, false, "sound: " + media.GetDefaultMedia().Filename), (false, 102, false, "plays " + flow), (false, 102, true, "plays flow.mp4") })
                {
                    // The last case adds a local file and a media record downloaded from item 102;
                    // the nap then plays that copy instead of the stream.
                    if (downloaded)
                    {
                        System.IO.File.WriteAllBytes(System.IO.Path.Combine(Environment.GetEnvironmentVariable("ALARMCLOCK_DATA"), "flow.mp4"), new byte[0]);
                        media.Insert(new Media { Filename = "flow.mp4", IsLocal = true, DownloadedId = 102, MediaTypeId = 1 });
                    }
                    var nap = naps.Get();
                    nap.IsRandom = false;
                    // A remote id of 0 means the nap uses the local clip; otherwise it points at
                    // the remote item and has no local media id.
                    nap.IsAudio = remoteId == 0;
                    nap.MediaId = remoteId == 0 ? chosen.Id : 0;
                    nap.RemoteMediaId = remoteId;
                    nap.MobileContentUrl = flow;
                    naps.Update(nap);
                    var rating = ratings.Get();
                    rating.AllowRContent = allowR;
                    ratings.Update(rating);

                    Device.Seek((SeekBar)Device.Find("seekbarPowerNap"), 1);
                    Device.FireAlarms(DateTime.Now.AddMinutes(2));
                    // The newline makes the match reach the end of the screen line, so a longer
                    // name that contains the text does not count.
                    Assert.True(Device.Pump(5, () => Device.Screen().Contains(plays + "\n")));
                    Tap("powerNapStopButton");
                }
            }
        }

        [Fact]
        public void NatureSoundsPlayByPositionStopAtZeroAfterAnHourAndForAnotherPopover()
        {
            using (new AppSetup())
            {
                PastIntro();
                var bar = (SeekBar)Device.Find("seekbarSoundBar");
                var sounds = new[] { "ocean", "forest", "stream", "thunderstorm" };
                for (int i = 1; i <= 4; i++)
                {
                    // Positions 1 to 4 pick the four sounds in order, and the label shows the
                    // sound's name in upper case.
                    Device.Seek(bar, i);
                    Assert.True(Sounds("raw/" + sounds[i - 1]));
                    Assert.Equal(sounds[i - 1].ToUpperInvariant(), Text("NatureSoundTextView"));
                }
                Device.Seek(bar, 0);
                // At position 0 no sound plays.
                Assert.False(Sounds(""));

                Device.Seek(bar, 1);
                // The view stops the sound with a private timer, found by reflection, whose
                // interval is 3 600 000 ms, one hour.
                var hour = (System.Timers.Timer)typeof(FirstView).GetField("natureSoundStopTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Device.Current);
                Assert.Equal(3600000, hour.Interval);
                // Shortening the interval to 1 ms makes the hour pass now: the sound stops and the
                // bar returns to 0. The interval is then put back.
                hour.Interval = 1;
                Assert.True(Device.Pump(2, () => !Sounds("")));
                Assert.Equal(0, bar.Progress);
                hour.Interval = 3600000;

                Device.Seek(bar, 2);
                // Opening another popover stops the nature sound once that popover's video plays.
                Tap("InfoButton");
                Assert.IsType<InfoPopoverActivity>(Device.Current);
                Plays("popover_video_view");
                Assert.False(Sounds(""));
            }
        }

        [Fact]
        public void AnalogDialPlaysItsFourSoundsAndStopsAtRest()
        {
            using (new AppSetup())
            {
                AnalogLayout();
                var dial = Device.Find("FirstViewAnalogNatureButton");
                // the dial is drawn once its picture, loaded in the background, is set
                Assert.True(Device.Pump(2, () => dial.Width > 0));
                var sounds = new[] { "waterFlowingNatureSound", "womanLaughingSound", "windChimesNatureSound", "youveGotThisSound" };
                for (int i = 1; i <= 4; i++)
                {
                    // Turning the dial to -45, -90, -135 and -180 degrees picks the four sounds in
                    // order; turning it back to 0 stops them.
                    Device.Turn(dial, -45 * i);
                    Assert.True(Sounds("raw/" + sounds[i - 1]));
                }
                Device.Turn(dial, 0);
                Assert.False(Sounds(""));
            }
        }

        [Fact]
        public void InspireMePlaysARandomMotivationalClipNeverTheSameTwiceRunning()
        {
            using (new AppSetup())
            {
                PastIntro();
                string last = null;
                // Six taps in a row, each of which must play a sound line that differs from the
                // one before.
                for (int i = 0; i < 6; i++)
                {
                    Tap("InspireMeButton");
                    Assert.True(Device.Pump(2, () => Device.Screen().Contains("sound: ")));
                    var played = Device.Screen().Split('\n').Single(l => l.StartsWith("sound: "));
                    Assert.NotEqual(last, played);
                    last = played;
                }
            }
        }

        [Fact]
        public void InspireMePlaysAgainOnEitherClockWhenEveryClipHasTheLastOnesTitle()
        {
            foreach (var analog in new[] { false, true })
                using (new AppSetup())
                {
                    if (analog)
                        AnalogLayout();
                    else
                        PastIntro();
                    var media = Mvx.Resolve<IMediaDataService>();
                    // Every motivational clip gets the same title, so none differs by title from
                    // the last one played.
                    foreach (var clip in media.GetAll().Where(m => m.MediaTypeId == (int)MediaTypes.Motivational))
                    {
                        clip.Title = "Rise";
                        media.Update(clip);
                    }
                    for (int i = 0; i < 2; i++)
                    {
                        // The tap runs on another task and must return within five seconds, so a
                        // tap that keeps going fails the test instead of hanging the run; both
                        // taps must play.
                        Assert.True(System.Threading.Tasks.Task.Run(() => Tap(analog ? "FirstViewAnalogDismissButton" : "InspireMeButton")).Wait(5000));
                        Assert.True(Device.Pump(2, () => Device.Screen().Contains("sound: ")));
                    }
                }
        }

        [Fact]
        public void InspireMeShowsARemoteVideoWithItsTitleAndWithNoContentSaysSoAndKeepsTheClock()
        {
            // The server replacement runs in this process on a free port, and the app is pointed
            // at it before it starts.
            var server = new AlarmClock.Server.DorvefenServer();
            string url = "http://localhost:" + FreePort() + "/";
            server.Start(url);
            Environment.SetEnvironmentVariable("ALARMCLOCK_API_URL", url);
            try
            {
                using (new AppSetup())
                {
                    PastIntro();
                    var media = Mvx.Resolve<IMediaDataService>();
                    // Deleting the local motivational clips leaves only the server's content to
                    // choose from.
                    foreach (var motivational in media.GetAll().Where(m => m.MediaTypeId == (int)MediaTypes.Motivational))
                        media.Delete(motivational);
                    // The app loads remote content in the background after it starts, so the test
                    // waits for the session to report it ready.
                    Assert.True(Device.Pump(5, () => MVVM.Session.RemoteContentReady));

                    // the remote video and the remote audio take turns
                    Tap("InspireMeButton");
                    if (!(Device.Current is InspireMePopoverActivity))
                        Tap("InspireMeButton");
                    Assert.IsType<InspireMePopoverActivity>(Device.Current);
                    // The popover shows the remote video's title and plays its file.
                    Assert.Equal("Rise And Shine", Text("popover_title_view"));
                    Assert.Contains("rise-and-shine.mp4", Plays("popover_video_view"));
                    Tap("popover_stop_button");

                    // With the remote content marked not ready there is nothing to show, so the
                    // tap keeps the clock and a toast says so.
                    MVVM.Session.RemoteContentReady = false;
                    Tap("InspireMeButton");
                    Assert.IsType<FirstView>(Device.Current);
                    Assert.Contains("Sorry! There is no media content to show.", Device.Toasts);
                }
            }
            finally
            {
                server.Stop();
            }
        }

        internal static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port; the listener stops right away so
            // the server can bind the port it reported.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void InfoPlaysTheIntroVideoAgainAfterTheFirstRunMarkedItPlayed()
        {
            using (new AppSetup())
            {
                // Starting the app has already marked the intro played, yet the info button plays
                // it again.
                Assert.True(Mvx.Resolve<IIntroDataService>().Get().IsPlayed);
                PastIntro();
                Tap("InfoButton");
                Assert.IsType<InfoPopoverActivity>(Device.Current);
                Assert.Equal("INFORMATION", Text("popover_title_view"));
                Assert.Contains("plays raw/intro", Plays("popover_video_view"));
                Tap("popover_stop_button");
                Assert.IsType<FirstView>(Device.Current);
            }
        }

        [Fact]
        public void DoubleTapTogglesTheBrightnessAndTheCompanionAppButtonShowsOnlyWhenItStartedTheClock()
        {
            using (new AppSetup())
            {
                PastIntro();
                // Started without a referrer, the companion app button stays hidden.
                Assert.False(Shown("FenveTroAppButton"));
            }

            // The referrer names the package that started the clock, and the button opens that
            // package.
            Environment.SetEnvironmentVariable("ALARMCLOCK_REFERRER", "com.fenvetro.dorvefenyoga");
            using (new AppSetup())
            {
                PastIntro();
                // Each double tap toggles the screen brightness between full (1) and off (0);
                // opening a popover keeps the value that was set.
                Device.DoubleTap();
                Assert.Equal(1f, Device.Current.Window.Attributes.ScreenBrightness);
                Device.DoubleTap();
                Assert.Equal(0f, Device.Current.Window.Attributes.ScreenBrightness);
                Tap("InfoButton");
                Assert.Equal(0f, Device.Current.Window.Attributes.ScreenBrightness);
                Plays("popover_video_view");
                Tap("popover_stop_button");

                Tap("FenveTroAppButton");
                Assert.Contains("com.fenvetro.dorvefenyoga", Device.Opened);
            }
        }
    }
}
