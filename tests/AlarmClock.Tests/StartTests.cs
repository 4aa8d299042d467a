/*
 * Tests the app's first start on a fresh AppSetup: the intro popover plays its video and, once
 * stopped, gives way to the clock. The test reads the four clock digits from whichever of each
 * place's ten digit images is visible. It then compares them with the local time, checks the date
 * text, the empty next-alarm line and the blank AM/PM image, and confirms that the stored device
 * record says Android.
 */
using System;
using System.Linq;
using AlarmClock.Droid.Views;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.Support;
using Android.Views;
using Android.Widget;
using MvvmCross.Platform;
using Device = StandIn.Device;
using Xunit;

namespace AlarmClock.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The index of each name equals its digit, so an index found in this array is the digit
        /// itself.
        /// </summary>
        private static readonly string[] Digits = { "Zero", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine" };

        // The digit shown by the clock's n-th place: the one of its ten images that is visible
        private static int Shown(string place)
        {
            // For example, if vFive2 is the visible image for place "2", the result is 5. If no
            // image is visible, the result is -1.
            return Array.FindIndex(Digits, d => Device.Find("v" + d + place).Visibility == ViewStates.Visible);
        }

        [Fact]
        public void FirstStartPlaysTheIntroThenShowsTheClockOnAnAndroidDevice()
        {
            // The time is read before and after start-up, so the test still matches if the minute
            // changes in between.
            var before = new CurrentTimeZone().Now();
            using (new AppSetup())
            {
                Assert.IsType<IntroPopoverActivity>(Device.Current);
                Assert.True(Device.Pump(5, () => ((VideoView)Device.Find("videoView")).IsPlaying));
                Device.Tap(Device.Find("popoverStopButton"));
                Device.Pump();

                var now = new CurrentTimeZone().Now();
                Assert.IsType<FirstView>(Device.Current);
                // Places "", "2", "3" and "4" run from the hour's tens to the minute's units. For
                // example, 07:45 gives "0745", which matches the "HHmm" format.
                var shown = new[] { "", "2", "3", "4" }.Select(Shown).ToArray();
                Assert.Contains(string.Concat(shown), new[] { before, now }.Select(t => t.ToString("HHmm")));
                Assert.Equal(now.ToString("ddd dd MMM").ToUpperInvariant(), ((TextView)Device.Find("DateTextView")).Text);
                // A fresh install has no alarms, so the next-alarm line is empty.
                Assert.Equal("", ((TextView)Device.Find("NextalarmTextView2")).Text);
                Assert.True(AppSetup.ShowsImage("imgAmPm", "alarm_ampmTime_blank"));
                Assert.Equal(AlarmClock.MVVM.Services.OperatingSystem.Android, Mvx.Resolve<IDeviceDataService>().Get().OS);
            }
        }
    }
}
