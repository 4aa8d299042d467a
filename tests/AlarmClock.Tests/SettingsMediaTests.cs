using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AlarmClock.Droid.Views;
using AlarmClock.MVVM;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.ViewModels;
using Android.App;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using MvvmCross.Platform;
using Device = StandIn.Device;
using DorvefenServer = AlarmClock.Server.DorvefenServer;
using Resource = AlarmClock.Droid.Resource;
using Session = AlarmClock.MVVM.Session;
using Xunit;

namespace AlarmClock.Tests
{
    public class SettingsMediaTests
    {
        // The server replacement in-process on a free loopback port, with the app's setting pointed at it
        private sealed class Server : IDisposable
        {
            private readonly DorvefenServer _server = new DorvefenServer();
            /// <summary>
            /// Path of the temp file that holds the changed data, or null when the server keeps its
            /// own data; Dispose deletes the file only when this is set.
            /// </summary>
            private readonly string _changedData;

            // changed: the server's data as changed for the case
            public Server(Func<string, string> changed = null)
            {
                if (changed != null)
                {
                    var data = changed(File.ReadAllText(_server.DataFile));
                    // The changed data goes to a new temp file and the server is pointed at it, so
                    // the server's own data file stays as it was.
                    File.WriteAllText(_server.DataFile = _changedData = Path.GetTempFileName(), data);
                }
                // Binding port 0 gets a free loopback port from the system; the port is released
                // before the server takes it.
                var port = new TcpListener(IPAddress.Loopback, 0);
                port.Start();
                var url = "http://localhost:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
                port.Stop();
                _server.Start(url);
                // Set after the server is up and before any AppSetup, so a test must create the
                // Server first.
                Environment.SetEnvironmentVariable("ALARMCLOCK_API_URL", url);
            }

            public void Dispose()
            {
                _server.Stop();
                // Cleared so a later test does not reach the stopped server.
                Environment.SetEnvironmentVariable("ALARMCLOCK_API_URL", null);
                if (_changedData != null)
                    File.Delete(_changedData);
            }
        }

        private static void StopIntro()
        {
            // Waits up to five seconds for the intro to play, then stops it whether or not it
            // started.
            Device.Pump(5, () => ((VideoView)Device.Find("videoView")).IsPlaying);
            Tap("popoverStopButton");
        }

        private static void Tap(string id)
        {
            Device.Tap(Device.Find(id));
            Settle();
        }

        private static void Answer(string answer)
        {
            // The answer goes to the most recent dialog, such as an item's options or a
            // confirmation.
            Device.Answer(Device.Dialogs.Last(), answer);
            Settle();
        }

        // What the app started in the background ends, and the loading dialogs it showed meanwhile close
        private static void Settle()
        {
            // Waits up to ten seconds until no progress dialog is shown, with a pump on each side
            // so a dialog about to open, or what closing one leads to, is handled too.
            Device.Pump();
            Device.Pump(10, () => !Device.Dialogs.Any(d => d is ProgressDialog));
            Device.Pump();
        }

        private static void Item(string list, int row, string option)
        {
            // Tapping a row opens its options, and the chosen option is answered like a dialog.
            Device.Tap(Row(list, row));
            Answer(option);
        }

        private static string Text(string id) => ((TextView)Device.Find(id)).Text;

        private static View Row(string list, int row) => ((ViewGroup)Device.Find(list)).GetChildAt(row);

        /// <summary>
        /// One title per child of the list, read from the given title view of each row.
        /// </summary>
        private static string[] Titles(string list, int title) =>
            Enumerable.Range(0, ((ViewGroup)Device.Find(list)).ChildCount).Select(i => ((TextView)Row(list, i).FindViewById(title)).Text).ToArray();

        // Remote rows show their title once their thumbnail has come
        private static void Shows(string list, int title, Func<string[], bool> shown)
        {
            // On failure, the message lists the titles shown at that moment.
            Assert.True(Device.Pump(5, () => shown(Titles(list, title))), string.Join(", ", Titles(list, title)));
        }

        private static void OpenPowerNapMedia(bool audio)
        {
            StopIntro();
            Tap("MenuButton");
            Tap("powerNapButton");
            // The sounds button opens the audio list and the motions button opens the video grid.
            Tap(audio ? "btnSoundsOfTheOcean" : "btnGentleMotions");
        }

        [Fact]
        public void SettingsOpenTheirScreensAndStoreTheSwitchesAndBlockingRContentWarnsOfRRatedAlarms()
        {
            using (new AppSetup())
            {
                StopIntro();
                // An R-rated alarm three days ahead gives blocking R content an alarm to warn
                // about.
                Mvx.Resolve<IAlarmDataService>().Insert(new Alarm { Time = DateTime.Now.AddDays(3), Frequency = "0000000", IsSaved = true, IsAlarm = true, RemoteMediaId = 103, IsRRated = true });
                Tap("MenuButton");
                Assert.Equal("Version: 1.0", Text("versionButton"));
                Assert.True(AppSetup.ShowsImage("setting_CloseButton", "back"));

                ((CheckBox)Device.Find("ClockFormatSwitch")).Checked = false;
                ((CheckBox)Device.Find("PGRatedSwitch")).Checked = false;
                ((CheckBox)Device.Find("LowBandwidthSwitch")).Checked = true;
                // The switches store their values in the background, so the test waits until the
                // warning toast shows and all three values have changed in the session and the
                // data services.
                Assert.True(Device.Pump(5, () => Device.Toasts.Any(t => t.Contains("You have existing PG or R-Rated Alarms")) && Session.LowBandwidth
                    && !Mvx.Resolve<IClockFormatDataService>().Get().Use24Hour && !Mvx.Resolve<IPGRatingDataService>().Get().AllowRContent));
                Assert.True(Mvx.Resolve<ILowBandwidthDataService>().Get().LowBandwidth);

                // Each settings button opens its screen and Back returns to the settings, five
                // round trips in all.
                foreach (var (button, screen) in new[] { ("sleepTimerButton", typeof(AlarmsView)), ("powerNapButton", typeof(SettingsAudioVideoView)),
                    ("snoozeOptionsButton", typeof(SnoozeView)), ("setWakeUpLocationButton", typeof(LayoutView)), ("helpButton", typeof(ManageDownloadsView)) })
                {
                    Tap(button);
                    Assert.IsType(screen, Device.Current);
                    Device.Back();
                    Device.Pump();
                    Assert.IsType<SettingsView>(Device.Current);
                }
                // The switches keep their values after the round trips.
                Assert.Equal(new[] { false, false, true }, new[] { "ClockFormatSwitch", "PGRatedSwitch", "LowBandwidthSwitch" }.Select(s => ((CheckBox)Device.Find(s)).Checked));
            }
        }

        [Fact]
        public void TheLayoutChosenIsStoredAndTheClockShowsIt()
        {
            using (new AppSetup())
            {
                StopIntro();
                Tap("MenuButton");
                Tap("setWakeUpLocationButton");
                Assert.True(AppSetup.ShowsImage("analogIndicator", "analog_layout") && AppSetup.ShowsImage("digitalIndicator", "digital_layout"));
                Tap("layoutAnalogButton");
                // The chosen layout's button text is put in square brackets, and the choice is
                // stored as not digital.
                Assert.Equal("[ANALOG]", Text("layoutAnalogButton"));
                Assert.False(Mvx.Resolve<ILayoutDataService>().Get().IsDigital);

                Device.Back();
                Device.Pump();
                Tap("setting_CloseButton");
                // Closing the settings then shows the analog clock.
                Assert.IsType<FirstAnalogView>(Device.Current);
            }
        }

        [Fact]
        public void MediaChosenForAnAlarmIsStoredAndShownBackAndARemoteVideoPreviews()
        {
            using (new Server())
            using (new AppSetup())
            {
                StopIntro();
                Tap("MenuButton");
                Tap("sleepTimerButton");
                Tap("AlarmsAddButton");
                Tap("AddEditAlarmMediaButton");
                // The grid lists a random entry first and then the server's videos; brackets mark
                // the current choice, which is random here.
                Shows("mediaGridView", Resource.Id.VideoGridItemTitleText, t => t.SequenceEqual(new[] { "[ RANDOM VIDEO ]", "PEACEFUL", "MORNING FLOW", "FIRE BREATH" }));
                Assert.True(AppSetup.ShowsImage("btnSettings", "video"));
                // Row 2 has its thumbnail as a bitmap background.
                Assert.IsType<BitmapDrawable>(Row("mediaGridView", 2).FindViewById(Resource.Id.VideoGridItemBackground).Background);

                // Preview opens a popup that streams the item's file from the server, and closing
                // it leaves no wake lock held.
                Item("mediaGridView", 2, "Preview");
                Assert.IsType<MediaPopupView>(Device.Current);
                Assert.EndsWith("/content/media/morning-flow.mp4", Device.Describe(Device.Find("popupVideo")));
                Tap("txtClose");
                Assert.Empty(Device.WakeLocks);

                Item("mediaGridView", 2, "Select");
                // After Select, the brackets move from the random entry to row 2.
                Shows("mediaGridView", Resource.Id.VideoGridItemTitleText, t => t[2] == "[ MORNING FLOW ]" && t[0] == "RANDOM VIDEO");
                Device.Back();
                Device.Pump();
                Assert.Equal("MORNING FLOW", Text("AddEditAlarmMediaButton"));
                var alarm = Mvx.Resolve<IAlarmDataService>().GetAll().Single();
                // The alarm keeps the remote item's id 102 and is marked neither audio nor random.
                Assert.Equal((102, false, false), (alarm.RemoteMediaId, alarm.IsAudio, alarm.IsRandom));
            }
        }

        [Fact]
        public void MediaChosenForThePowerNapIsStoredAndShownWhenThePickerOpensAgain()
        {
            using (new AppSetup())
            {
                OpenPowerNapMedia(audio: true);
                // Row 1 of the audio list is selected; when the picker opens again it shows that
                // row in brackets, and the nap stores its media id with audio on and random off.
                Item("mediaListView", 1, "Select");
                Device.Back();
                Device.Pump();
                Tap("powerNapButton");

                Assert.Equal("[ WIND CHIME ]", Titles("mediaListView", Resource.Id.AudioListItemTitleText)[1]);
                var powerNap = Mvx.Resolve<IPowerNapDataService>().Get();
                Assert.Equal(("Wind Chime", true, false), (Mvx.Resolve<IMediaDataService>().Get(powerNap.MediaId).Title, powerNap.IsAudio, powerNap.IsRandom));
            }
        }

        [Fact]
        public void ADownloadShowsItsProgressAndKeepsTheItemAsLocalMedia()
        {
            using (new Server())
            using (new AppSetup())
            {
                OpenPowerNapMedia(audio: false);
                Item("mediaGridView", 2, "Download");
                // While the download runs, the dialog shows a percentage; the pattern accepts 1%
                // to 99%, so it has moved but not yet finished.
                Assert.True(Device.Pump(10, () => Device.Find("DD_PercentageText") is TextView t && t.Text != "0%"));
                Assert.Matches("^[1-9][0-9]?%$", Text("DD_PercentageText"));
                // The dialog closes once the download ends.
                Assert.True(Device.Pump(10, () => Device.Dialogs.Count == 0));

                var media = Mvx.Resolve<IMediaDataService>().GetAll().Single(m => m.DownloadedId == 102);
                // The download is kept as a local media record of 8192 bytes, not from the app's
                // resources, and a file of that length is in the files folder.
                Assert.Equal((8192L, true, false), (media.Size, media.IsLocal, media.FromResource));
                Assert.Equal(8192, new FileInfo(Path.Combine(Device.Current.FilesDir.AbsolutePath, media.Filename)).Length);

                Device.Back();
                Device.Pump();
                Tap("powerNapButton");
                // Opened again, the grid shows the item only once, and its row holds the local
                // file instead of the stream.
                Assert.Single(Titles("mediaGridView", Resource.Id.VideoGridItemTitleText), "MORNING FLOW");
                Assert.EndsWith("holds " + media.Filename, Device.Describe(Row("mediaGridView", 2).FindViewById(Resource.Id.VideoGridItemVideo)));
            }
        }

        [Fact]
        public void ADownloadLeftForTheHomeScreenAndBackIsKeptOnce()
        {
            using (new Server())
            using (new AppSetup())
            {
                OpenPowerNapMedia(audio: false);
                Item("mediaGridView", 2, "Download");
                Assert.True(Device.Pump(10, () => Device.Find("DD_PercentageText") != null));
                // The app is sent to the home screen mid-download; the download goes on and closes
                // its dialog.
                Device.Home();
                Assert.True(Device.Pump(10, () => Device.Dialogs.Count == 0));
                // Two more seconds of pumping give a second copy time to appear before the count
                // is checked.
                Device.Pump(2);
                Assert.Single(Mvx.Resolve<IMediaDataService>().GetAll(), m => m.IsLocal && !m.FromResource);
            }
        }

        [Fact]
        public void ADownloadThatCannotStartClosesItsDialog()
        {
            // The server data loses the item's download URL, so the download cannot start.
            using (new Server(data => data.Replace("\"ActualVideoUrl\": \"content/media/morning-flow.mp4\", ", "")))
            using (new AppSetup())
            {
                OpenPowerNapMedia(audio: false);
                Item("mediaGridView", 2, "Download");
                Assert.True(Device.Pump(10, () => Device.Find("DD_PercentageText") != null));
                // The dialog opens and closes again, and no media record for item 102 is kept.
                Assert.True(Device.Pump(10, () => Device.Dialogs.Count == 0));
                Assert.DoesNotContain(Mvx.Resolve<IMediaDataService>().GetAll(), m => m.DownloadedId == 102);
            }
        }

        [Fact]
        public void ADownloadThatWouldPassTheLimitWithWhatIsDownloadedIsRefused()
        {
            using (new Server())
            using (new AppSetup())
            {
                var limits = Mvx.Resolve<IDownloadLimitService>();
                // The limit record may not exist right after start, so the test waits for it
                // before changing it.
                Assert.True(Device.Pump(5, () => limits.Get() != null));
                // A limit of 10000 with 4000 already downloaded leaves 6000, too little for the
                // item's 8192 bytes (4000 + 8192 = 12192).
                limits.Update(new DownloadLimit { Id = limits.Get().Id, Limit = 10000 });
                Mvx.Resolve<IMediaDataService>().Insert(new Media { Filename = "kept.mp3", Title = "Kept", IsLocal = true, IsAudio = true, Size = 4000 });

                OpenPowerNapMedia(audio: false);
                Item("mediaGridView", 2, "Download");
                Assert.True(Device.Pump(10, () => Device.Toasts.Any(t => t.StartsWith("Not enough room left under the download limit"))));
                // The refusal comes before any progress dialog opens, and nothing is stored.
                Assert.Empty(Device.Dialogs);
                Assert.DoesNotContain(Mvx.Resolve<IMediaDataService>().GetAll(), m => m.DownloadedId == 102);
            }
        }

        [Fact]
        public void ManageDownloadsShowsTheSpaceSetsTheLimitAndClearsTheDownloadsOnceConfirmed()
        {
            using (new AppSetup())
            {
                StopIntro();
                // The record says 3 MB while the file holds only 10 bytes, so the used space shown
                // comes from the stored sizes: 3 × 1024 × 1024 bytes reads "3.0 MB".
                var file = Path.Combine(Device.Current.FilesDir.AbsolutePath, "downloaded.mp4");
                File.WriteAllBytes(file, new byte[10]);
                Mvx.Resolve<IMediaDataService>().Insert(new Media { Filename = "downloaded.mp4", Title = "Downloaded", IsLocal = true, Size = 3 * 1024 * 1024 });
                Tap("MenuButton");
                Tap("helpButton");
                Assert.EndsWith("plays raw/loader2", Device.Describe(Device.Find("picture_of_gears")));
                Assert.Equal("3.0 MB", Text("txtUsedMemory"));
                Assert.True(AppSetup.ShowsImage("ivStart", "ScanBg") && AppSetup.ShowsImage("ivEnd", "ScanBg") && AppSetup.ShowsImage("btnClearDownloads", "backbutton"));
                Assert.NotEmpty(Text("txtAvailableMemory"));

                Device.Seek((SeekBar)Device.Find("downloadSeekbar"), 50);
                // Seek position 50 sets a limit of 5 000 000 bytes, shown as 5 000 000 / 1 048 576
                // ≈ 4.77, rounded to "4.8 MB".
                Assert.Equal(5000000, Mvx.Resolve<IDownloadLimitService>().Get().Limit);
                Assert.Equal("3.0 MB / 4.8 MB", Text("txtLimit"));

                // Clearing asks first; answering Yes deletes the downloaded file and its record,
                // and the used space drops to "0.0 MB".
                Tap("btnClearDownloads");
                Assert.Contains("\"Are you sure?\" [Yes] [No]", Device.Screen());
                Answer("Yes");
                Assert.Equal("0.0 MB", Text("txtUsedMemory"));
                Assert.False(File.Exists(file));
                Assert.DoesNotContain(Mvx.Resolve<IMediaDataService>().GetAll(), m => m.Title == "Downloaded");
            }
        }

        [Fact]
        public void SocialSignInSignsInAsTheServersUserOfTheProviderAndAnExpiredOneIsTold()
        {
            using (new Server())
            using (new AppSetup())
            {
                OpenPowerNapMedia(audio: false);
                Tap("btnLogin");
                Assert.EndsWith("plays raw/loader2", Device.Describe(Device.Find("loginBackgroundView")));
                Tap("btnGmailLogin");
                // The answer to the first provider's prompt signs in a user whose subscription the
                // server reports as expired, so an error text is shown.
                Answer("300003");
                Assert.Equal("Your subscription has expired. Please update your subscription to unlock additional alarms.", Text("lblError"));

                // While offline, sign-in fails with the general error, and its loading dialog
                // still closes.
                Device.Offline = true;
                Tap("btnTwitLogin");
                Answer("200002");
                Assert.Equal("An unknown error occured while logging you in. Please try again later.", Text("lblError"));
                Assert.Empty(Device.Dialogs);
                Device.Offline = false;

                Tap("btnFaceLogin");
                Answer("100001");
                // A subscriber's sign-in returns to the picker, hides the login button and adds
                // subscriber content from the server.
                Assert.IsType<SettingsAudioVideoView>(Device.Current);
                // The user name is the provider's name, and the role comes from the server.
                Assert.Equal(("facebook", "Subscriber"), (SecurityContext.UserName, SecurityContext.UserRoleType));
                Assert.Equal(ViewStates.Invisible, Device.Find("btnLoginLayout").Visibility);
                Shows("mediaGridView", Resource.Id.VideoGridItemTitleText, t => t.Contains("SUN SALUTATION"));
            }
        }

        [Fact]
        public void RemoteItemsFollowTheRFilterAndLowBandwidthStreamsTheLowQualityVideo()
        {
            using (new Server())
            using (new CoreSetup())
            {
                // Signs in directly through the view model's core sign-in, which reports success.
                Assert.True(CoreSetup.Construct<LoginViewModel>().LoginCore("subscriber@example.com", "subscriber1"));
                var ratings = Mvx.Resolve<IPGRatingDataService>();
                // Two cases: R allowed at normal bandwidth, then R blocked at low bandwidth.
                foreach (var (allowed, low) in new[] { (true, false), (false, true) })
                {
                    ratings.Update(new PGRating { Id = ratings.Get().Id, AllowRContent = allowed });
                    Session.LowBandwidth = low;
                    // A fresh picker for each case, filled by the same calls each time: local
                    // video and audio, the remote items, then the lists shown.
                    var picker = CoreSetup.Construct<SettingsAudioVideoViewModel>();
                    picker.GetVideoFiles();
                    picker.GetAudioFiles();
                    picker.GetRemoteFiles();
                    picker.SetupActualLists();

                    // The R-rated remote items 103 and 104 are listed only while R content is
                    // allowed.
                    Assert.Equal(allowed, picker.VideoFiles.Any(v => v.RemoteMediaId == 103));
                    Assert.Equal(allowed, picker.AudioFiles.Any(a => a.RemoteMediaId == 104));
                    var flow = picker.VideoFiles.Single(v => v.RemoteMediaId == 102);
                    // Low bandwidth streams the low-quality file, while the download URL stays the
                    // full-quality one in both cases.
                    Assert.EndsWith(low ? "/morning-flow-low.mp4" : "/morning-flow.mp4", flow.MobileFileName);
                    Assert.EndsWith("/morning-flow.mp4", flow.DownloadUrl);
                }
            }
        }
    }
}
