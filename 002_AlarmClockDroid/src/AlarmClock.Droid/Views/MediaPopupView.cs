/*
 * Full-screen popup that plays a video from the intent's "uri" extra. It can appear over the lock
 * screen and turn the screen on. A partial wake lock is held from OnCreate until OnDestroy. A
 * background task waits until the video can seek forward, then hides the loading indicators on the
 * UI thread. Tapping close or reaching the end of playback stops the video and finishes the
 * activity. These handlers are attached in OnResume and detached in OnPause.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using Android.Views;
using Android.Media;
using Android.Net;
using System;
using Android.Content;
using System.Threading.Tasks;

namespace AlarmClock.Droid.Views
{
    [Activity(Label = "DORVEFEN ALARM", ScreenOrientation = ScreenOrientation.Landscape, Theme = "@style/Theme.Popup")]
    public class MediaPopupView : Activity
    {
        private bool isScreenOn;
        private bool isScreenLocked;
        /// <summary>
        /// Acquired in OnCreate and released in OnDestroy; the two calls must stay paired.
        /// </summary>
        private PowerManager.WakeLock wakeLock;
        private VideoView popupVideo;
        private RelativeLayout settingsVideoLoadingProgressLayout;
        private ProgressBar settingsVideoLoadingProgress;
        private TextView txtClose;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            SetContentView(Resource.Layout.Video_Popup_View);
            isScreenOn = ((PowerManager)this.GetSystemService(Context.PowerService)).IsScreenOn;
            isScreenLocked = ((KeyguardManager)this.GetSystemService(Context.KeyguardService)).InKeyguardRestrictedInputMode();
            // A partial wake lock keeps the CPU running while the screen may be off.
            wakeLock = ((PowerManager)this.GetSystemService(Context.PowerService)).NewWakeLock(WakeLockFlags.Partial, "NotificationReceiver");
            wakeLock.Acquire();
            Intent intent = this.Intent;
            // The extra must be an Android.Net.Uri, because it is cast to one before playback.
            var uri_object = intent.GetParcelableExtra("uri");
            // These flags let the window show over the keyguard, keep the screen on, and wake the
            // screen when the popup opens.
            Window.AddFlags(WindowManagerFlags.ShowWhenLocked);
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            Window.AddFlags(WindowManagerFlags.TurnScreenOn);
            popupVideo = FindViewById<VideoView>(Resource.Id.popupVideo);
            settingsVideoLoadingProgressLayout = FindViewById<RelativeLayout>(Resource.Id.settingsVideoLoadingProgressLayout);
            settingsVideoLoadingProgress = FindViewById<ProgressBar>(Resource.Id.settingsVideoLoadingProgress);
            txtClose = FindViewById<TextView>(Resource.Id.txtClose);
            Typeface font = Typeface.CreateFromAsset(Assets, "DCC-Ash.otf");
            txtClose.SetTypeface(font, TypefaceStyle.Normal);
            popupVideo.SetVideoURI((Android.Net.Uri)uri_object);
            popupVideo.Start();
            Task.Run(() =>
            {
                bool loadVideoPreview = true;
                // Loops until the video reports it can seek forward, which serves as the signal
                // that loading is done, or until the activity is destroyed.
                while (loadVideoPreview && !IsDestroyed)
                {
                    if (popupVideo.CanSeekForward())
                    {
                        loadVideoPreview = false;
                        // The indicators are views, so they are hidden on the UI thread.
                        RunOnUiThread(() =>
                        {
                            settingsVideoLoadingProgress.Visibility = ViewStates.Invisible;
                            settingsVideoLoadingProgressLayout.Visibility = ViewStates.Invisible;
                        });
                    }
                }
            });
        }
        protected override void OnPause()
        {
            base.OnPause();
            txtClose.Click -= txtClose_Click;
            popupVideo.Completion -= popupVideo_Completion;
        }
        protected override void OnResume()
        {
            base.OnResume();
            // Paired with the removals in OnPause so each handler is attached once per resume.
            txtClose.Click += txtClose_Click;
            popupVideo.Completion += popupVideo_Completion;
        }
        void popupVideo_Completion(object sender, EventArgs e)
        {
            popupVideo.StopPlayback();
            Finish();
        }
        void txtClose_Click(object sender, EventArgs e)
        {
            popupVideo.StopPlayback();
            Finish();
        }
        protected override void OnDestroy()
        {
            wakeLock.Release();
            base.OnDestroy();
        }
    }
}
