/*
 * Snooze settings screen bound to SnoozeViewModel. OnCreate applies fonts and the background
 * video, caches the switch, the interval button and the view model in fields, and reuses the back,
 * border and arrow drawables kept in Session. OnStart sets the detail background from
 * Session.SettingsBg each time the screen becomes visible. The interval button's click is attached
 * in OnResume and removed in OnPause. The click opens a number picker only while snooze is
 * enabled, and back navigates to the settings view.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using AlarmClock.MVVM.ViewModels;
using AlarmClock.Droid.Fragments;

namespace AlarmClock.Droid.Views
{
    [Activity(Label = "DORVEFEN ALARM",
              Theme = "@style/Theme.Default",
               ScreenOrientation = ScreenOrientation.Landscape)]
    public class SnoozeView : BaseView
    {
        float densityRatio = 1.0f;
        Button snoozeIntervalButton;
        CheckBox snoozeSwitch;
        SnoozeViewModel vm;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            this.SetContentView(Resource.Layout.Snooze);

            this.Intent.AddFlags(ActivityFlags.ClearTop);
            
            var FontDW = TypefaceAsh(this);
            TextView snoozeTitle = FindViewById<TextView>(Resource.Id.snoozeTitle);
            snoozeTitle.SetTypeface(FontDW, TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.snoozeEnabledLabel).SetTypeface(FontDW, TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.snoozeIntervalLabel).SetTypeface(FontDW, TypefaceStyle.Normal);
            // intervalButton and the snoozeIntervalButton field are the same view, looked up by
            // the same id.
            var intervalButton = FindViewById<Button>(Resource.Id.snoozeIntervalButton);
            intervalButton.SetTypeface(FontDW, TypefaceStyle.Normal);

            snoozeSwitch = FindViewById<CheckBox>(Resource.Id.snoozeEnabledSwitch);
            snoozeIntervalButton = FindViewById<Button>(Resource.Id.snoozeIntervalButton);
            // A direct cast, so a view model of another type throws InvalidCastException here
            // rather than yielding null.
            vm = ((SnoozeViewModel) ViewModel);
            
            VideoView _backGroundVideo = FindViewById<VideoView>(Resource.Id.BackgroundVideo);
            StartGears(_backGroundVideo);


            using (var background = new BitmapDrawable(Session.SettingsMenuBg))
            {
                FindViewById<RelativeLayout>(Resource.Id.globalSnoozeMenuLayout).SetBackgroundDrawable(background);
                background.Dispose();
            }
            ImageButton setting_CloseButton = FindViewById<ImageButton>(Resource.Id.setting_CloseButton);
            if (Session.backDrawable == null)
            {
                Session.backDrawable = new BitmapDrawable(BitmapFactory.DecodeResource(
                    Resources, Resource.Drawable.back));
            }

            setting_CloseButton.SetBackgroundDrawable(Session.backDrawable);


            // The border and arrow drawables come from Session, where SettingsView caches them.
            // This screen does not create them.
            FindViewById<ImageView>(Resource.Id.imageView7).SetBackgroundDrawable(Session.borderDrawable);
            FindViewById<ImageView>(Resource.Id.imageView8).SetImageDrawable(Session.arrowDrawable);
            FindViewById<ImageView>(Resource.Id.imageView9).SetBackgroundDrawable(Session.borderDrawable);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // A new BitmapDrawable wrapping the shared Session bitmap is set on each start.
            using (var d = new BitmapDrawable(Session.SettingsBg))
            {
                FindViewById<RelativeLayout>(Resource.Id.globalSnoozeDetailLayout).SetBackgroundDrawable(d);
                d.Dispose();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Paired with the removal in OnPause, so the click handler is registered once while
            // the screen is in the foreground.
            snoozeIntervalButton.Click += snoozeIntervalButton_Click;
        }

        protected override void OnPause()
        {
            base.OnPause();
            snoozeIntervalButton.Click -= snoozeIntervalButton_Click;
        }

        /// <summary>
        /// Navigates to the settings view through the view model, then lets the default back
        /// handling finish this activity.
        /// </summary>
        public override void OnBackPressed()
        {
            ((SnoozeViewModel)ViewModel).NavigateToSettingsViewCommand.Execute(null);
            base.OnBackPressed();
        }

        private void snoozeIntervalButton_Click(object sender, EventArgs e)
        {
            // While the snooze switch is off, the click does nothing.
            if (snoozeSwitch.Checked == true)
            {
                // The picker gets the activity and the view model. It is shown through a new
                // fragment transaction with an empty tag.
                NumberPickerDialogFragment dialog = new NumberPickerDialogFragment(this, vm);
                var trans = FragmentManager.BeginTransaction();
                dialog.Show(trans, "");
            }
        }
    }
}
