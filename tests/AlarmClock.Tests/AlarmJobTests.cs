/*
 * Drives the app through its screens the way a user would, using Device to tap views by id, answer
 * dialogs and fire alarms at chosen times. Each test builds the app inside an AppSetup and plays
 * past the intro with Start, then checks both what Device shows and what the data services
 * resolved from Mvx have stored. AddAlarm chains OpenAlarms, Tap, Answer and Save and returns the
 * stored row, while Ring fires alarms and waits for the popover's video. Every tap is followed by
 * Device.Pump so that queued work runs before the next check. Times are built from Minute so that
 * alarm times fall on whole minutes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlarmClock.Droid.Services;
using AlarmClock.Droid.Views;
using AlarmClock.MVVM;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.Support;
using AlarmClock.MVVM.ViewModels;
using Android.Views;
using Android.Widget;
using MvvmCross.Platform;
using Device = StandIn.Device;
using Id = AlarmClock.Droid.Resource.Id;
using Xunit;

namespace AlarmClock.Tests
{
    // The alarm jobs as a person does them on the device, from the app's start
    public class AlarmJobTests
    {
        /// <summary>
        /// Button name suffixes by weekday, where index 0 is Sunday. The first test taps three and
        /// five and gets MO WE and "0101000", so index 1 is Monday, and each index is also the
        /// position in the seven-character Frequency string.
        /// </summary>
        private static readonly string[] DayButtons = { "two", "three", "four", "five", "six", "seven", "eight" };

        /// <summary>
        /// Resolved on every access, so each use reaches the container that the current setup has
        /// registered.
        /// </summary>
        private static IAlarmDataService Alarms => Mvx.Resolve<IAlarmDataService>();

        /// <summary>
        /// The current time in CurrentTimeZone with seconds and milliseconds dropped. For example,
        /// 07:41:37.250 becomes 07:41:00. This lets alarm times built from it match stored times
        /// and the times passed to FireAlarms exactly.
        /// </summary>
        private static DateTime Minute
        {
            get
            {
                var now = new CurrentTimeZone().Now();
                return new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
            }
        }

        /// <summary>
        /// Pumping after the tap lets the work the tap queued run before the caller inspects the
        /// screen.
        /// </summary>
        private static void Tap(string id)
        {
            Device.Tap(Device.Find(id));
            Device.Pump();
        }

        /// <summary>
        /// Answers the most recently opened dialog, such as a time picker given "07:30" or a choice
        /// given "Select".
        /// </summary>
        private static void Answer(string answer)
        {
            Device.Answer(Device.Dialogs.Last(), answer);
            Device.Pump();
        }

        private static string Text(string id) => ((TextView)Device.Find(id)).Text;

        /// <summary>
        /// Sets Checked directly instead of tapping the view. The following Pump lets the
        /// check-change handling run.
        /// </summary>
        private static void Check(string id, bool on)
        {
            ((CompoundButton)Device.Find(id)).Checked = on;
            Device.Pump();
        }

        // The first start's intro is stopped once it plays; then the clock
        private static void Start()
        {
            // The predicate form of Pump reports whether the condition came true within a limit of
            // 5. The assert therefore fails, instead of waiting forever, if the intro video never
            // plays.
            Assert.True(Device.Pump(5, () => ((VideoView)Device.Find("videoView")).IsPlaying));
            Tap("popoverStopButton");
        }

        private static void OpenAlarms()
        {
            // The alarms list sits behind the menu's sleepTimerButton. Later steps rely on landing
            // back on the clock so they can call this again.
            Tap("MenuButton");
            Tap("sleepTimerButton");
        }

        // Clock → Settings → alarms → add: title, time, repeat days (0 = Sunday), then save; the alarm as stored
        private static Alarm AddAlarm(string title, DateTime time, params int[] days)
        {
            OpenAlarms();
            Tap("AlarmsAddButton");
            ((EditText)Device.Find("AddEditAlarmNameEditText")).Text = title;
            Tap("AddEditAlarmTimeButton");
            Answer(time.ToString("HH:mm"));
            // With no days, the repeat screen is never opened and the alarm stays a once alarm,
            // which the list shows as "ONCE".
            if (days.Length > 0)
            {
                Tap("AddEditAlarmRepeatButton");
                foreach (int day in days)
                    Tap("frequency_button_view_button_" + DayButtons[day]);
                Tap("frequency_view_back_button");
            }
            Save();
            // Looked up by title with Single, so every title must be unique within a test; a
            // repeated title throws.
            return Alarms.GetAll().Single(a => a.Title == title);
        }

        // The save button, once enabled, shows the overlay whose tap saves
        private static void Save()
        {
            // The save button only becomes enabled after the form settles, so this waits for it
            // before tapping.
            Assert.True(Device.Pump(5, () => Device.Find("AddEditAlarmSaveButton").Enabled));
            Tap("AddEditAlarmSaveButton");
            Tap("loadedImage");
        }

        private static AlarmPopoverActivity Ring(DateTime time, int count = 1)
        {
            // FireAlarms returns how many alarms went off at the given time. Ring demands exactly
            // count of them, one by default, then waits until the popover is the current activity
            // with its video playing, and returns that activity.
            Assert.Equal(count, Device.FireAlarms(time));
            Assert.True(Device.Pump(5, () => Device.Current is AlarmPopoverActivity && ((VideoView)Device.Find("alarmVideoView")).IsPlaying));
            return (AlarmPopoverActivity)Device.Current;
        }

        /// <summary>
        /// Tests check only the end of this description text, for example "plays Peaceful.mp4".
        /// </summary>
        private static string Playing() => Device.Describe(Device.Find("alarmVideoView"));

        [Fact]
        public void AddingAnAlarmStoresAndSchedulesItAndTheClockShowsIt()
        {
            using (new AppSetup())
            {
                Start();
                OpenAlarms();
                Tap("AlarmsAddButton");
                ((EditText)Device.Find("AddEditAlarmNameEditText")).Text = "Wake up";
                Tap("AddEditAlarmTimeButton");
                Answer("07:30");
                Tap("AddEditAlarmRepeatButton");
                Tap("frequency_button_view_button_three");
                Tap("frequency_button_view_button_five");
                Tap("frequency_view_back_button");
                Tap("AddEditAlarmMediaButton");
                // The media grid fills in later, so this waits for at least two children and then
                // picks the one at index 1.
                Assert.True(Device.Pump(5, () => ((ViewGroup)Device.Find("mediaGridView")).ChildCount > 1));
                Device.Tap(((ViewGroup)Device.Find("mediaGridView")).GetChildAt(1));
                Answer("Select");
                Device.Back();
                Device.Pump();
                // The repeat button shows the chosen days abbreviated, and the media button shows
                // the chosen title in upper case.
                Assert.Equal("MO WE", Text("AddEditAlarmRepeatButton"));
                Assert.Equal("PEACEFUL", Text("AddEditAlarmMediaButton"));
                Save();

                var now = new CurrentTimeZone().Now();
                // Tries today and the next seven days at 07:30 and takes the first time after now
                // that falls on Monday or Wednesday. For example, on a Wednesday at 08:00 today's
                // 07:30 has passed, so the result is the coming Monday. Eight candidates cover a
                // whole week, so a match always exists.
                var next = Enumerable.Range(0, 8).Select(d => now.Date.AddDays(d).AddHours(7.5))
                    .First(t => t > now && (t.DayOfWeek == DayOfWeek.Monday || t.DayOfWeek == DayOfWeek.Wednesday));
                var alarm = Alarms.GetAll().Single();
                Assert.True(alarm.IsSaved && alarm.Enabled && alarm.IsAlarm);
                // Frequency "0101000" has 1 at Monday (position 1) and Wednesday (position 3). The
                // PEACEFUL pick is stored as the file Peaceful.mp4.
                Assert.Equal(("Wake up", "0101000", next, "Peaceful.mp4"), (alarm.Title, alarm.Frequency, alarm.Time, alarm.FileName));
                Assert.IsType<FirstView>(Device.Current);
                Assert.Equal("07:30", Text("NextalarmTextView2"));
                // The clock's next-alarm text begins with the weekday cut to three upper-case
                // letters, such as "MON".
                Assert.StartsWith(next.DayOfWeek.ToString().Substring(0, 3).ToUpperInvariant(), Text("NextAlarmTextView"));
                // One minute early nothing fires; at the exact time the alarm rings.
                Assert.Equal(0, Device.FireAlarms(next.AddMinutes(-1)));
                Ring(next);
            }
        }

        [Fact]
        public void AlarmsListShowsEachAlarmSwitchesItOnAndOffAndDeletesRowsInEditMode()
        {
            using (new AppSetup())
            {
                Start();
                // The alarms are added out of order, Meditate two hours ahead and then Stretch one
                // hour ahead. Row 0 still holds Stretch, so the list puts the earlier alarm first.
                var second = AddAlarm("Meditate", Minute.AddHours(2));
                var first = AddAlarm("Stretch", Minute.AddHours(1));
                OpenAlarms();
                var rows = (ViewGroup)Device.Find("ListAlarms");
                // Row 0's time, title, frequency and type texts. "ONCE" appears because no repeat
                // day was picked.
                Assert.Equal(new[] { first.Time.ToString("HH:mm"), "Stretch", "ONCE", "[ALARM]" },
                    new[] { Id.AlarmsListItemTimeText, Id.AlarmsListItemTitleText, Id.AlarmsListItemFrequencyText, Id.AlarmsListItemTypeText }
                        .Select(id => rows.GetChildAt(0).FindViewById<TextView>(id).Text));
                // The tutorial text stays hidden while any alarm exists and shows again once the
                // last one is deleted at the end of this test.
                Assert.Equal(ViewStates.Gone, Device.Find("txtTutorial").Visibility);
                Assert.True(AppSetup.ShowsImage("AlarmsEditButton", "ui_Cerrar_Termino"));

                // A tap on the row followed by a double tap opens that alarm's edit screen, titled
                // EDIT ALARM.
                Device.Tap(rows.GetChildAt(0));
                Device.Pump();
                Device.DoubleTap();
                Assert.Equal(("EDIT ALARM", "Stretch"), (Text("AddEditAlarmSaveText"), Text("AddEditAlarmNameEditText")));
                Device.Back();
                Device.Pump();

                OpenAlarms();
                // The switch Find returns here belongs to Stretch, as the following asserts on
                // first show. Switching it off disables the stored alarm and stops it from firing.
                Check("AlarmsListItemCheckBox", false);
                Assert.False(Alarms.Get(first.Id).Enabled);
                Assert.Equal(0, Device.FireAlarms(first.Time));
                Check("AlarmsListItemCheckBox", true);

                // the list closed and opened again (three times in all): the row deleted is the one shown, alone
                for (int i = 0; i < 2; i++)
                {
                    Device.Back();
                    Device.Pump();
                    Tap("sleepTimerButton");
                }
                Tap("AlarmsEditButton");
                // Deletes the row shown, Stretch, leaving only Meditate both in storage and in the
                // list.
                Tap("AlarmsListItemDeleteButton");
                Assert.Equal(new[] { "Meditate" }, Alarms.GetAll().Select(a => a.Title));
                Assert.Equal(1, ((ViewGroup)Device.Find("ListAlarms")).ChildCount);
                Assert.Equal(0, Device.FireAlarms(first.Time));
                // The deleted alarm no longer fires, while the remaining one still rings with its
                // own title.
                Ring(second.Time);
                Assert.Equal("Meditate", Text("popover_title_textview"));
                Tap("popover_stop_button");
                // STOP returns to the alarms list, where edit mode is entered again to delete the
                // last alarm.
                Tap("AlarmsEditButton");
                Tap("AlarmsListItemDeleteButton");
                Assert.Empty(Alarms.GetAll());
                Assert.Equal(ViewStates.Visible, Device.Find("txtTutorial").Visibility);
            }
        }

        [Fact]
        public void AnAlarmRingsWithItsTitleAndMediaAndStopDismissesIt()
        {
            // without and with the companion app, which STOP opens when it is installed
            try
            {
                // The first pass runs with no referrer and the second with the companion app's
                // package name.
                foreach (var referrer in new[] { null, "com.fenvetro.dorvefenyoga" })
                {
                    // Set before AppSetup builds the app. The finally block clears it so that
                    // later tests start without it.
                    Environment.SetEnvironmentVariable("ALARMCLOCK_REFERRER", referrer);
                    using (new AppSetup())
                    {
                        Start();
                        var alarm = AddAlarm("Sun salutation", Minute.AddHours(3));

                        var popover = Ring(alarm.Time);
                        Assert.Equal("Sun salutation", Text("popover_title_textview"));
                        // No media was chosen, so the alarm plays Peaceful.mp4.
                        Assert.EndsWith("plays Peaceful.mp4", Playing());
                        Assert.Equal(ViewStates.Visible, Device.Find("popover_snooze_button").Visibility);

                        // In both passes, STOP comes back to the clock, stops the popover's video
                        // and switches the once alarm off.
                        Tap("popover_stop_button");
                        Assert.IsType<FirstView>(Device.Current);
                        Assert.False(popover.FindViewById<VideoView>(Id.alarmVideoView).IsPlaying);
                        Assert.False(Alarms.Get(alarm.Id).Enabled);
                    }
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("ALARMCLOCK_REFERRER", null);
            }
        }

        [Fact]
        public void WhenTheAppIsNotRunningAnAlarmPostsANotificationThatOpensThePopover()
        {
            using (new AppSetup())
            {
                Start();
                var alarm = AddAlarm("Wake gently", Minute.AddHours(1));
                // Finishes activities until none is current, so nothing of the app remains on
                // screen.
                while (Device.Current != null)
                {
                    Device.Current.Finish();
                    Device.Pump();
                }
                // With the app marked as not running, the fired alarm posts a notification instead
                // of showing the popover directly.
                MyGlobals.IsAppRunning = false;

                Assert.Equal(1, Device.FireAlarms(alarm.Time));
                Device.Pump();
                Assert.Contains("notification 0: DORVEFEN Alarm Video Clock - Open the Application", Device.Screen());
                // Opening the single notification brings up the popover for the alarm that fired.
                Device.Open(Device.Notifications.Single());

                Assert.True(Device.Pump(5, () => Device.Current is AlarmPopoverActivity));
                Assert.Equal("Wake gently", Text("popover_title_textview"));
            }
        }

        [Fact]
        public void SnoozeOptionsTurnSnoozeOnAndStoreTheMinutesPicked()
        {
            using (new AppSetup())
            {
                Start();
                Tap("MenuButton");
                Tap("snoozeOptionsButton");
                // While snooze is off, the interval button opens no dialog.
                Tap("snoozeIntervalButton");
                Assert.Empty(Device.Dialogs);

                // After snooze is switched on, the same button offers the minutes, and 25 is
                // picked.
                Check("snoozeEnabledSwitch", true);
                Tap("snoozeIntervalButton");
                Answer("25");

                Assert.Equal("25 MIN", Text("snoozeIntervalButton"));
                var snooze = Mvx.Resolve<ISnoozeDataService>().Get();
                // Both the switch and the minutes picked are stored in the snooze settings.
                Assert.Equal((true, 25), (snooze.IsEnabled, snooze.Minutes));
            }
        }

        [Fact]
        public void SnoozeRingsAgainAfterItsMinutesWhenOnAndPlaysTheSnoozeClipWhenOff()
        {
            using (new AppSetup())
            {
                Start();
                var snoozes = Mvx.Resolve<ISnoozeDataService>();
                // Snooze is switched on at 5 minutes through the data service before the alarm
                // exists.
                var snooze = snoozes.Get();
                snooze.IsEnabled = true;
                snooze.Minutes = 5;
                snoozes.Update(snooze);
                var alarm = AddAlarm("Rise", Minute.AddHours(1));

                Ring(alarm.Time);
                // Taken just before the snooze tap, so the snooze delay is measured from here.
                var pressed = new CurrentTimeZone().Now();
                Tap("popover_snooze_button");
                Device.Pump(0.5);
                Assert.IsType<FirstView>(Device.Current);
                Assert.True(Alarms.Get(alarm.Id).IsSnoozed);
                // Four minutes after the press, the snoozed alarm has not yet rung.
                Assert.Equal(0, Device.FireAlarms(pressed.AddMinutes(4)));

                // Snooze is switched off in storage after the snooze was already set. The snooze
                // still rings at 5.1 minutes, so switching it off does not cancel a pending
                // snooze.
                snooze.IsEnabled = false;
                snoozes.Update(snooze);
                Ring(pressed.AddMinutes(5.1));
                Assert.Equal("Rise", Text("popover_title_textview"));
                // Snoozing while snooze is off plays the disable clip, keeps the popover open and
                // leaves no later ring within the hour.
                Tap("popover_snooze_button");
                Assert.True(Device.Pump(5, () => Playing().EndsWith("plays raw/Raw_AlarmSnooze_DisableSound")));
                Assert.IsType<AlarmPopoverActivity>(Device.Current);
                Assert.Equal(0, Device.FireAlarms(pressed.AddHours(1)));
            }
        }

        [Fact]
        public void RingingSwitchesAOnceAlarmOffAndSetsARepeatingOneForItsNextChosenDay()
        {
            using (new AppSetup())
            {
                Start();
                var rung = Minute;
                int today = (int)rung.DayOfWeek;
                // Replaces one character at a time to put 1 at today and at three days later,
                // wrapping past Saturday. For example, on Friday (5) the positions are 5 and
                // (5+3)%7 = 1, giving "0100010", which is Monday and Friday.
                var days = new string('0', 7).Remove(today, 1).Insert(today, "1").Remove((today + 3) % 7, 1).Insert((today + 3) % 7, "1");
                // The first pass uses a once alarm ("0000000") and the second a repeating alarm,
                // both set for this minute.
                foreach (var frequency in new[] { "0000000", days })
                {
                    var alarm = new Alarm { Title = frequency, Time = rung, Frequency = frequency, Enabled = true, IsSaved = true, IsAlarm = true, IsRandom = true };
                    Alarms.Insert(alarm);
                    // Schedules the alarm directly through AlarmReceiver.SetAlarm, using the
                    // current activity.
                    new AlarmReceiver().SetAlarm(Device.Current, alarm.Id, alarm.Time);
                    Ring(rung);
                    Tap("popover_stop_button");
                }

                var after = Alarms.GetAll();
                // After ringing and STOP, the once alarm is off and the repeating one stays on.
                Assert.Equal(new[] { false, true }, after.Select(a => a.Enabled));
                // The repeating alarm moved to its next chosen day, three days on at the same
                // minute, where it rings and not a minute before.
                Assert.Equal(rung.AddDays(3), after[1].Time);
                Assert.Equal(0, Device.FireAlarms(rung.AddDays(3).AddMinutes(-1)));
                Ring(rung.AddDays(3));
            }
        }

        [Fact]
        public void SavingADisabledAlarmCancelsItAndSwitchingOnAPassedOneSetsItForItsNextDay()
        {
            using (new AppSetup())
            {
                Start();
                var alarm = AddAlarm("Nap", Minute.AddHours(2));
                OpenAlarms();
                Device.Tap(((ViewGroup)Device.Find("ListAlarms")).GetChildAt(0));
                Device.Pump();
                // Switching the alarm off in the edit screen and saving disables it, and nothing
                // fires even a day later.
                Check("AddEditAlarmToggleOnOff", false);
                Save();
                Assert.False(Alarms.Get(alarm.Id).Enabled);
                Assert.Equal(0, Device.FireAlarms(alarm.Time.AddDays(1)));

                var passed = Alarms.Get(alarm.Id);
                // Puts the stored time an hour before the current minute, so the alarm is both
                // disabled and in the past.
                passed.Time = Minute.AddHours(-1);
                Alarms.Update(passed);
                OpenAlarms();
                // Switching it on from the list moves the passed time to the same minute tomorrow.
                // Nothing fires now; it rings tomorrow.
                Check("AlarmsListItemCheckBox", true);
                Assert.Equal(passed.Time.AddDays(1), Alarms.Get(alarm.Id).Time);
                Assert.Equal(0, Device.FireAlarms(Minute));
                Ring(passed.Time.AddDays(1));
            }
        }

        [Fact]
        public void AChosenMediaRingsLocalOrStreamedButRRatedOnlyWhenAllowedElseTheDefault()
        {
            using (new AppSetup())
            {
                Start();
                // An empty file named rated.mp4 in the app's data folder backs the local R-rated
                // media entry.
                File.WriteAllBytes(Path.Combine(Environment.GetEnvironmentVariable("ALARMCLOCK_DATA"), "rated.mp4"), new byte[0]);
                var rated = new Media { Filename = "rated.mp4", Title = "Rated", IsRRated = true, IsLocal = true, MediaTypeId = 1 };
                var medias = Mvx.Resolve<IMediaDataService>();
                medias.Insert(rated);
                const string flow = "http://localhost/flow.mp4", fire = "http://localhost/fire.mp4";
                // The remote items offered: 102 is not rated and 103 is R-rated.
                MVVM.Session.RemoteContent = new List<RemoteContentResult>
                {
                    new RemoteContentResult { Id = 102, MobileContentUrl = flow },
                    new RemoteContentResult { Id = 103, MobileContentUrl = fire, IsRRated = true }
                };
                var ratings = Mvx.Resolve<IPGRatingDataService>();

                // The id of the bundled Cuckoo.mp3 audio.
                int cuckoo = medias.GetAll().First(m => m.Filename == "Cuckoo.mp3").Id;

                // Each row gives whether R content is allowed, the local media id, the remote id,
                // the URL, and the line expected on screen. Rated local media plays only when
                // allowed, and rated remote media is refused when not allowed; both fall back to
                // Peaceful.mp4. An unrated remote item streams its URL, and audio shows as a sound
                // line.
                foreach (var (allowed, mediaId, remoteId, url, plays) in new[]
                {
                    (true, rated.Id, 0, null, "plays rated.mp4"), (false, rated.Id, 0, null, "plays Peaceful.mp4"),
                    (false, 0, 102, flow, "plays " + flow), (false, 0, 103, fire, "plays Peaceful.mp4"), (false, cuckoo, 0, null, "sound: Cuckoo.mp3")
                })
                {
                    var rating = ratings.Get();
                    rating.AllowRContent = allowed;
                    ratings.Update(rating);
                    // Every alarm uses the same time. Earlier ones were stopped, which switches
                    // once alarms off, so FireAlarms counts only the new alarm.
                    var alarm = new Alarm { Title = plays, Time = Minute.AddHours(1), Frequency = "0000000", Enabled = true, IsSaved = true, IsAlarm = true,
                        MediaId = mediaId, RemoteMediaId = remoteId, MobileContentUrl = url, IsAudio = plays.StartsWith("sound") };
                    Alarms.Insert(alarm);
                    new AlarmReceiver().SetAlarm(Device.Current, alarm.Id, alarm.Time);

                    Assert.Equal(1, Device.FireAlarms(alarm.Time));
                    // The trailing "\n" makes the expected text end exactly at a line end.
                    Assert.True(Device.Pump(5, () => Device.Screen().Contains(plays + "\n")));
                    Tap("popover_stop_button");
                }
            }
        }

        [Fact]
        public void AServerItemRingsWhenTheServerAnswersOnlyOnceTheAlarmRings()
        {
            var server = new AlarmClock.Server.DorvefenServer();
            // The server's URL, on a free port, goes into ALARMCLOCK_API_URL before AppSetup
            // builds the app.
            string url = "http://localhost:" + ClockTests.FreePort() + "/";
            Environment.SetEnvironmentVariable("ALARMCLOCK_API_URL", url);
            try
            {
                using (new AppSetup())
                {
                    Start();
                    // The server only starts after the app is up, so the app starts with nothing
                    // answering at that URL.
                    server.Start(url);
                    var alarm = new Alarm { Title = "Flow", Time = Minute.AddHours(1), Frequency = "0000000", Enabled = true, IsSaved = true, IsAlarm = true,
                        RemoteMediaId = 102, MobileContentUrl = url + "content/media/morning-flow.mp4" };
                    Alarms.Insert(alarm);
                    new AlarmReceiver().SetAlarm(Device.Current, alarm.Id, alarm.Time);

                    Ring(alarm.Time);
                    // The item is fetched from the server once the alarm rings, and the popover
                    // plays its URL.
                    Assert.EndsWith("plays " + alarm.MobileContentUrl, Playing());
                }
            }
            finally
            {
                // Runs even when an assert fails, so the server stops and the variable is cleared
                // for later tests.
                server.Stop();
                Environment.SetEnvironmentVariable("ALARMCLOCK_API_URL", null);
            }
        }

        [Fact]
        public void ARandomAudioAlarmWithNoAudioToPickSaysSoAndKeepsItsPopover()
        {
            using (new AppSetup())
            {
                Start();
                var medias = Mvx.Resolve<IMediaDataService>();
                // Deletes every audio item that is not default content, which leaves a random
                // audio alarm nothing to pick.
                foreach (var audio in medias.GetAll().Where(m => m.IsAudio && !m.IsDefaultContent))
                    medias.Delete(audio);
                var alarm = new Alarm { Title = "Chime", Time = Minute.AddHours(1), Frequency = "0000000", Enabled = true, IsSaved = true, IsAlarm = true,
                    IsRandom = true, IsAudio = true };
                Alarms.Insert(alarm);
                new AlarmReceiver().SetAlarm(Device.Current, alarm.Id, alarm.Time);

                Assert.Equal(1, Device.FireAlarms(alarm.Time));
                Assert.True(Device.Pump(5, () => Device.Current is AlarmPopoverActivity));
                // The toast reports the missing audio, and the popover still opens with the
                // alarm's title.
                Assert.Contains("There is no audio content!", Device.Toasts);
                Assert.Equal("Chime", Text("popover_title_textview"));
            }
        }

        [Fact]
        public void ASecondSnoozeWithOnlyCopiesOfTheFirstSnoozeClipPlaysOneOfThem()
        {
            using (new AppSetup())
            {
                Start();
                var alarm = AddAlarm("Rise", Minute.AddHours(1));
                // the server's copy of the bundled snooze clip
                MVVM.Session.RemoteContent = new List<RemoteContentResult>
                {
                    new RemoteContentResult { Id = 301, Title = "Laughing", MediaTypeId = 3, MobileContentUrl = "http://localhost/laughing.mp4" }
                };

                Ring(alarm.Time);
                Tap("popover_snooze_button");
                // Waits, with a limit of 10, for the snooze button to be visible again before the
                // second tap.
                Assert.True(Device.Pump(10, () => Device.Find("popover_snooze_button").Visibility == ViewStates.Visible));
                // the second tap comes back
                Assert.True(System.Threading.Tasks.Task.Run(() => Tap("popover_snooze_button")).Wait(5000));
                // Either the bundled snooze clip or the server's copy of it is accepted.
                Assert.True(Device.Pump(5, () => Playing().EndsWith("plays raw/Raw_AlarmSnooze_DisableSound") || Playing().EndsWith("plays http://localhost/laughing.mp4")));
            }
        }

        [Fact]
        public void TheSnoozeOfADeletedAlarmOpensNoPopoverAndHoldsNoWakeLock()
        {
            using (new AppSetup())
            {
                Start();
                var snoozes = Mvx.Resolve<ISnoozeDataService>();
                var snooze = snoozes.Get();
                snooze.IsEnabled = true;
                snoozes.Update(snooze);
                var alarm = AddAlarm("Rise", Minute.AddHours(1));

                Ring(alarm.Time);
                // While the popover rings, the screen lists a wake lock held under
                // NotificationReceiver.
                Assert.Contains("wake lock: NotificationReceiver", Device.Screen());
                var pressed = new CurrentTimeZone().Now();
                Tap("popover_snooze_button");
                Device.Pump(0.5);
                // The snoozed alarm is deleted from the list while its snooze is still pending.
                OpenAlarms();
                Tap("AlarmsEditButton");
                Tap("AlarmsListItemDeleteButton");

                // The snooze still fires once after its minutes. Afterwards the alarms list stays
                // current, no popover opens and no wake lock is listed.
                Assert.Equal(1, Device.FireAlarms(pressed.AddMinutes(snooze.Minutes + 0.1)));
                Device.Pump(0.5);
                Assert.IsType<AlarmsView>(Device.Current);
                Assert.DoesNotContain("wake lock", Device.Screen());
            }
        }

        [Fact]
        public void CancellingTheEditOfASavedAlarmLeavesItAsItWasRemoteMediaIncluded()
        {
            // CoreSetup runs the view models without the UI, so the editor is driven through its
            // commands.
            using (new CoreSetup())
            {
                var alarm = new Alarm { Title = "Flow", Time = DateTime.Today.AddHours(7), Frequency = "0000000", Enabled = true, IsSaved = true, IsAlarm = true,
                    RemoteMediaId = 102, RemoteMediaTitle = "MORNING FLOW", MobileContentUrl = "http://example.com/flow.mp4" };
                Alarms.Insert(alarm);
                var editor = CoreSetup.Construct<AddEditAlarmViewModel>();
                // Init with the saved alarm's id loads its values into the editor.
                editor.Init(alarm.Id);
                editor.Title = "Changed";
                // Clears the remote media directly in storage, behind the editor's back.
                var picked = Alarms.Get(alarm.Id);
                picked.RemoteMediaId = 0;
                picked.RemoteMediaTitle = picked.MobileContentUrl = null;
                Alarms.Update(picked);

                editor.CancelAndNavigateToFirstViewCommand.Execute(null);

                var kept = Alarms.Get(alarm.Id);
                // After cancel, the title and all three remote media values are back as they were
                // when Init loaded them, so cancel restores the loaded alarm.
                Assert.Equal(("Flow", 102, "MORNING FLOW", "http://example.com/flow.mp4"), (kept.Title, kept.RemoteMediaId, kept.RemoteMediaTitle, kept.MobileContentUrl));
            }
        }
    }
}
