/*
 * Shows the intro video in a popup that can appear over the lock screen. It plays only while the
 * stored intro record says it has not been played, and only when no higher-priority popover is
 * active. OnCreate loads or creates the IntroMovie record and asks PriorityCheck whether it may
 * take the shared popover slot in MyGlobals. If so, it marks the intro as played, binds the
 * inherited media views and starts the bundled video; otherwise it finishes at once. OnPause
 * closes the popup once the screen was on and unlocked. OnDestroy releases the wake lock and frees
 * the global slot only if this instance still holds it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Platform;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.ViewModels;
using Android.Views.Animations;
using Android.Graphics;
using Android.Hardware;
using AlarmClock.MVVM;
using AlarmClock.Droid.Services;
using Android.Media;
using HockeyApp.Android;
using Newtonsoft.Json;
using Xamarin.Auth;
using Xamarin.Social;
using Android.Net;
using MvvmCross.Platform.Platform;

namespace AlarmClock.Droid.Views
{
    [Activity(Label = "DORVEFEN ALARM", ScreenOrientation = ScreenOrientation.Landscape, Theme = "@style/Theme.Popup")]
    public class IntroPopoverActivity : BasePopoverView
    {
        /// <summary>
        /// Screen state captured in OnCreate; OnPause reads both flags to decide whether a pause
        /// should close the popup.
        /// </summary>
        bool isScreenOn;
        bool isScreenLocked;
        /// <summary>
        /// Partial wake lock held from OnCreate until OnDestroy, where the matching Release is
        /// called.
        /// </summary>
        PowerManager.WakeLock wakeLock;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.IntroPopoverView);

            // Read before the window flags below are added, so these record the state the device
            // was in when the popup was launched.
            isScreenOn = ((PowerManager)GetSystemService(Context.PowerService)).IsScreenOn;
            isScreenLocked = ((KeyguardManager)GetSystemService(Context.KeyguardService)).InKeyguardRestrictedInputMode();
            wakeLock = ((PowerManager)GetSystemService(Context.PowerService)).NewWakeLock(WakeLockFlags.Partial, "NotificationReceiver");
            wakeLock.Acquire();

            // Lets the popup show over the keyguard, wake the screen and keep it on while the
            // video plays.
            this.Window.AddFlags(WindowManagerFlags.ShowWhenLocked);
            this.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            this.Window.AddFlags(WindowManagerFlags.TurnScreenOn);
           
            var introService = Mvx.Resolve<IIntroDataService>();

            IntroMovie introData;
            // With no stored record, a fresh IntroMovie with IsPlayed false is used, so a first
            // launch goes on to the priority check.
            if (introService.Count != 0)
            {
                introData = introService.Get();
            }
            else
            {
                introData = new IntroMovie();
                introData.IsPlayed = false;
            }

            // Because of the short-circuit &&, PriorityCheck runs only for an unplayed intro. It
            // may finish this activity or take over MyGlobals.popover, so calling it has side
            // effects.
            if (introData.IsPlayed == false && PriorityCheck())
            {
                // The played flag is saved before playback starts. Count chooses Insert when no
                // record existed and Update otherwise, so this path keeps a single record.
                introData.IsPlayed = true;
                if (introService.Count == 0)
                {
                    introService.Insert(introData);
                }
                else
                {
                    introService.Update(introData);
                }

             

                var txtTitle = FindViewById<TextView>(Resource.Id.popoverTitleTextView);
                txtTitle.SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
                txtTitle.Text = "INTRO";

                // These inherited fields are assigned here, ahead of the LoadingVisibility,
                // StartMedia and LoadMemory calls.
                popoverStopButton= FindViewById<Button>(Resource.Id.popoverStopButton);
                popoverStopButton.SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);

                logoView= FindViewById<ImageView>(Resource.Id.logoView);
                videoView = FindViewById<VideoView>(Resource.Id.videoView);
                progressBar = FindViewById<SeekBar>(Resource.Id.progressBar);
                playPauseButton = FindViewById<ImageButton>(Resource.Id.playPauseButton);
                mediaController = FindViewById<RelativeLayout>(Resource.Id.mediaController);
                popoverCover = FindViewById<RelativeLayout>(Resource.Id.popoverCover);
                popoverLoadingProgress = FindViewById<ProgressBar>(Resource.Id.popoverLoadingProgress);

                this.LoadingVisibility(ViewStates.Visible, ViewStates.Visible);
                // The video is addressed as an android.resource URI built from the package name
                // and the raw resource id.
                this.StartMedia("android.resource://" + PackageName + "/" + Resource.Raw.intro);
                this.LoadMemory();
            }
            else
            {
                // Reached when the intro was already played or when a higher-priority popover
                // holds the slot.
                Finish();
            }

        }


        protected override void OnPause()
        {
            base.OnPause();
            // Example: if the popup was launched while the screen was off or locked, the first
            // pause keeps it open and clears both flags. The next pause then finishes it, provided
            // PriorityCheck still returns true.
            if (isScreenOn && !isScreenLocked && PriorityCheck())
            {
                Finish();
            }
            else
            {
                isScreenOn = true;
                isScreenLocked = false;
            }
        }
        protected override void OnDestroy()
        {
            UnloadMemory();
            StopMedia();
            // The globals are cleared only if this instance is still the registered intro popover,
            // so a newer popover that replaced it keeps its slot.
            if (MyGlobals.popoverState == PopoverState.InUseFromIntro && MyGlobals.popover == this)
            {
                MyGlobals.popover = null;
                MyGlobals.popoverState = PopoverState.NotWorking;
            }
            wakeLock.Release();
            base.OnDestroy();

        }
       


        /// <summary>
        /// Returns false and finishes this activity when a power-nap, alarm or snooze popover is
        /// active. For the other listed states it displaces the current owner, registers this
        /// activity and returns true. A state not listed, such as NotWorking, returns true without
        /// registering this activity, so OnDestroy then leaves the globals untouched.
        /// </summary>
        bool PriorityCheck()
        {
            bool result = true;
            switch (MyGlobals.popoverState)
            {
                case PopoverState.InUseFromPowerNap:
                case PopoverState.InUseFromAlarm:
                case PopoverState.InUseFromSnooze:
                    Finish();
                    // These popovers have priority
                    result = false;
                    break;
                case PopoverState.InUseFromInformation:
                case PopoverState.InUseFromInspireMe:
                    // Close the previous screen and attach this screen to global as popover
                    MyGlobals.popover.Finish();
                    MyGlobals.popover = this;
                    MyGlobals.popoverState = PopoverState.InUseFromIntro;
                    result = true;
                    break;
                case PopoverState.InUseFromIntro:
                    // Close the previous screen and attach this screen to global as popover
                    MyGlobals.popover.Finish();
                    MyGlobals.popover = this;
                    result = true;
                    break;
                // The nature sound player is released and cleared; unlike the popover cases, no
                // previous popover is finished here.
                case PopoverState.InUseFromNatureSound:
                    // close nature sound player and Attach this as popover
                    MyGlobals.natureSoundPlayer.Release();
                    MyGlobals.natureSoundPlayer = null;
                    MyGlobals.popover = this;
                    MyGlobals.popoverState = PopoverState.InUseFromIntro;
                    result = true;
                    break;
            }
            return result;
        }
    }

}
