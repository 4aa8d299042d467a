/*
 * Settings screen bound to SettingsViewModel. OnCreate does one-time setup: fonts, the version
 * label, logout visibility, the background video, cached Session drawables and a subscription to
 * UserLoggedOutMessage. OnResume attaches the logout click and, through LoadMemory, the checkbox
 * handlers and the R-content subscription. OnPause removes the logout click, the checkbox handlers
 * and that subscription through UnLoadMemory, so they are not doubled across resumes. Checkbox
 * changes are written straight into view-model properties. Logout removes stored social accounts,
 * then on a background task signs out and clears the stored login before navigating to the first
 * view.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using AlarmClock.MVVM;
using AlarmClock.MVVM.Services;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using AlarmClock.MVVM.ViewModels;
using AlarmClock.MVVM.Messages;
using Xamarin.Auth;


namespace AlarmClock.Droid.Views

{
    [Activity(Label = "DORVEFEN ALARM",
              Theme = "@style/Theme.Default",
               ScreenOrientation = ScreenOrientation.Landscape,
              HardwareAccelerated = false)]
    public class SettingsView : BaseView
    {
        #region fields

        /// <summary>
        /// Subscription token for HasRContentMessage, replaced on every resume and released on
        /// every pause.
        /// </summary>
        private MvxSubscriptionToken rContentToken;
        private IMvxMessenger messenger;
        private Button logoutButton;
        /// <summary>
        /// Held from OnCreate until OnDestroy, where it is passed to Unsubscribe.
        /// </summary>
        private MvxSubscriptionToken logoutToken;

        #endregion

        #region public properties

        /// <summary>
        /// The as cast yields null if the bound view model is not a SettingsViewModel.
        /// </summary>
        private SettingsViewModel VM
        {
            get { return (ViewModel as SettingsViewModel); }
        }

        #endregion

        #region overrides

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            this.SetContentView(Resource.Layout.Settings);

            // The flag is added to this activity's own launching intent.
            this.Intent.AddFlags(ActivityFlags.ClearTop);

            // The settings backgrounds are built once and kept in Session.
            // createSettingsBackgrounds is called if either one is still missing.
            if (Session.SettingsBg == null || Session.SettingsMenuBg == null)
            {
                Session.createSettingsBackgrounds(this);
            }
            TextView settingsTitle = FindViewById<TextView>(Resource.Id.settingsTitle);
            Button sleepTimerButton = FindViewById<Button>(Resource.Id.sleepTimerButton);
            Button powerNapButton = FindViewById<Button>(Resource.Id.powerNapButton);
            Button snoozeOptionsButton = FindViewById<Button>(Resource.Id.snoozeOptionsButton);
            Button setWakeUpLocationButton = FindViewById<Button>(Resource.Id.setWakeUpLocationButton);
            Button helpButton = FindViewById<Button>(Resource.Id.helpButton);
            TextView versionButton = FindViewById<TextView>(Resource.Id.versionButton);
            versionButton.Text = "Version: " + PackageManager.GetPackageInfo(PackageName, 0).VersionName;

            TextView use24HourLabel = FindViewById<TextView>(Resource.Id.use24HourLabel);
            TextView pgRatedLabel = FindViewById<TextView>(Resource.Id.pgRatedLabel);
            TextView lowBandwidthLabel = FindViewById<TextView>(Resource.Id.lowBandwidthLabel);
            logoutButton = FindViewById<Button>(Resource.Id.logoutButton);
            ImageView logoutImage = FindViewById<ImageView>(Resource.Id.logoutImage);
            ImageView logoutBorderImage = FindViewById<ImageView>(Resource.Id.logoutBorderImage);
            RelativeLayout LogRelLayout = FindViewById<RelativeLayout>(Resource.Id.layoutForLogoutButton);
            // With no signed-in user name the logout controls are hidden. OnResume shows the
            // logout layout again when a name is present.
            if (string.IsNullOrWhiteSpace(SecurityContext.UserName))
            {
                logoutBorderImage.Visibility = ViewStates.Gone;
                logoutImage.Visibility = ViewStates.Gone;
                LogRelLayout.Visibility = ViewStates.Gone;
            }

            // The same typeface from TypefaceAsh is applied to every title, label and button,
            // inside a using block.
            using (var FontDW = TypefaceAsh(this))
            {
                settingsTitle.SetTypeface(FontDW, TypefaceStyle.Normal);
                sleepTimerButton.SetTypeface(FontDW, TypefaceStyle.Normal);
                powerNapButton.SetTypeface(FontDW, TypefaceStyle.Normal);
                snoozeOptionsButton.SetTypeface(FontDW, TypefaceStyle.Normal);
                setWakeUpLocationButton.SetTypeface(FontDW, TypefaceStyle.Normal);
                helpButton.SetTypeface(FontDW, TypefaceStyle.Normal);
                use24HourLabel.SetTypeface(FontDW, TypefaceStyle.Normal);
                pgRatedLabel.SetTypeface(FontDW, TypefaceStyle.Normal);
                versionButton.SetTypeface(FontDW, TypefaceStyle.Normal);
                lowBandwidthLabel.SetTypeface(FontDW, TypefaceStyle.Normal);
                logoutButton.SetTypeface(FontDW, TypefaceStyle.Normal);
            }



            VideoView _backGroundVideo = FindViewById<VideoView>(Resource.Id.BackgroundVideo);
            StartGears(_backGroundVideo);

            messenger = Mvx.Resolve<IMvxMessenger>();
            // SubscribeOnMainThread delivers the message on the UI thread, so OnLogout can run the
            // click handler directly.
            logoutToken = messenger.SubscribeOnMainThread<UserLoggedOutMessage>(OnLogout);

            using (var background = new BitmapDrawable(Session.SettingsMenuBg))
            {
                FindViewById<RelativeLayout>(Resource.Id.globalSettingMenuLayout).SetBackgroundDrawable(background);
                background.Dispose();
            }
            ImageButton setting_CloseButton = FindViewById<ImageButton>(Resource.Id.setting_CloseButton);
            // backDrawable, arrowDrawable and borderDrawable are created lazily and cached in
            // Session. SnoozeView reuses the border and arrow drawables from there.
            if (Session.backDrawable == null)
            {
                Session.backDrawable = new BitmapDrawable(BitmapFactory.DecodeResource(
                    Resources, Resource.Drawable.back));
            }

            setting_CloseButton.SetBackgroundDrawable(Session.backDrawable);

            // set Image Buttons Background

            if (Session.arrowDrawable == null)
                Session.arrowDrawable = Resources.GetDrawable(Resource.Drawable.iconforwardarrow_img);

            if (Session.borderDrawable == null)
                Session.borderDrawable = new BitmapDrawable(BitmapFactory.DecodeResource(Resources, Resource.Drawable.forwardarrow_bg));

            FindViewById<ImageView>(Resource.Id.logoutImage).SetBackgroundDrawable(Session.borderDrawable);
        }

        /// <summary>
        /// A logout announced elsewhere runs the same sequence as pressing the logout button.
        /// </summary>
        private void OnLogout(UserLoggedOutMessage obj)
        {
            LogoutButton_Click(this, new EventArgs());
        }

        protected override void OnResume()
        {
            base.OnResume();

            using (var background = new BitmapDrawable(Session.SettingsBg))
            {
                FindViewById<RelativeLayout>(Resource.Id.globalSettingDetailLayout).SetBackgroundDrawable(background);
                background.Dispose();
            }
            if (!string.IsNullOrWhiteSpace(SecurityContext.UserName))
            {
                FindViewById<RelativeLayout>(Resource.Id.settingLogoutLayout).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.logoutImage).Visibility = ViewStates.Visible;
            }
            // Attached here and detached in OnPause, so the handler is registered exactly once
            // while the screen is in the foreground.
            logoutButton.Click += LogoutButton_Click;

            LoadMemory();
        }

        #region logout methods
        /// <summary>
        /// Social accounts for the three service names are removed synchronously before the
        /// sign-out work starts.
        /// </summary>
        private void LogoutButton_Click(object sender, EventArgs e)
        {
            DeleteSocialAccounts("facebook");
            DeleteSocialAccounts("twitter");
            DeleteSocialAccounts("google");
            try
            {
                // The background sign-out and the navigation run only when a user name is set.
                if (SecurityContext.UserName != null)
                {
                    Task.Factory.StartNew(() =>
                    {
                        SecurityContext.LogoutIfNeeded();
                        // UserName is checked again after LogoutIfNeeded, before the stored login
                        // for that name is deleted through ILoginDataService.
                        if (SecurityContext.UserName != null)
                        {
                            var localuser = Mvx.Resolve<ILoginDataService>();
                            localuser.Delete(SecurityContext.UserName);
                        }
                        SecurityContext.Clear();
                    }).ContinueWith(task =>
                     {
                         // The continuation runs after the task whether or not it failed. On
                         // failure it logs and shows a toast through RunOnUiThread, because the
                         // continuation is not on the UI thread, and skips navigation.
                         if (task.IsFaulted)
                         {
                             Mvx.Error(task.Exception.ToString());
                             RunOnUiThread(() => Toast.MakeText(this, "\rDORVEFEN Alarm Video Clock" +
                                 "\n\rYou could not be logged out. Please try again.", ToastLength.Long).Show());
                             return;
                         }
                         VM.NavigateToFirstViewCommand.Execute(null);
                     });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The results are copied into a list before deleting. Each account is deleted in its own
        /// try, so one failure does not stop the rest. Facebook accounts are also removed through
        /// Session.Facebook.
        /// </summary>
        public void DeleteSocialAccounts(string serviceName)
        {
            var accounts = AccountStore.Create(this).FindAccountsForService(serviceName).ToList();

            if (accounts.Any())
            {
                var item = accounts.FirstOrDefault();
                foreach (var a in accounts)
                {
                    try
                    {
                        AccountStore.Create(this).Delete(a, serviceName);
                        if (serviceName.Equals("facebook"))
                            Session.Facebook.DeleteAccount(this, a);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        #endregion

        #region Private Helper Methods

        protected override void OnPause()
        {
            base.OnPause();

            // Matches the attachment in OnResume. UnLoadMemory then undoes the checkbox and
            // R-content wiring done by LoadMemory.
            logoutButton.Click -= LogoutButton_Click;

            UnLoadMemory();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Ends the subscription made in OnCreate.
            messenger.Unsubscribe<UserLoggedOutMessage>(logoutToken);
            // Disposes the background drawable set on the detail layout, then clears the
            // reference.
            using (var d = FindViewById<RelativeLayout>(Resource.Id.globalSettingDetailLayout).Background)
                d.Dispose();
            FindViewById<RelativeLayout>(Resource.Id.globalSettingDetailLayout).Background = null;
        }

        /// <summary>
        /// The view-model navigation to the first view is issued before the default back handling
        /// finishes the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            VM.NavigateToFirstViewCommand.Execute(null);
            base.OnBackPressed();
        }

        /// <summary>
        /// Sizes are scaled from base values by baseWidthRatio. A ratio of 0.5 gives text size 13.5
        /// and a right margin of (int)(0.5*42) = 21.
        /// </summary>
        private void SetPhoneLayoutView(Button button, ImageView menuArrowImage, ImageView menuBorderImage, float
            baseWidthRatio, float baseHeightRatio, int anchorId)
        {
            button.TextSize = baseWidthRatio * 27;

                using (RelativeLayout.LayoutParams setLayoutParams = new
                    RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent))
                {
                    menuBorderImage.SetBackgroundDrawable(Session.borderDrawable);
                    menuArrowImage.SetBackgroundDrawable(Session.arrowDrawable);

                    // Pins the arrow to the parent's right edge, centered vertically.
                    setLayoutParams.AddRule(LayoutRules.AlignParentRight);
                    setLayoutParams.AddRule(LayoutRules.CenterVertical);
                    setLayoutParams.RightMargin = (int)(baseWidthRatio * 42);
                    menuArrowImage.LayoutParameters = setLayoutParams;

                }

            }
        

        /// <summary>
        /// Checkbox states are set from the view model before the CheckedChange handlers are
        /// attached, so the initial values are not written back to the view model.
        /// </summary>
        private void LoadMemory()
        {
            Set24ClockFormat(VM.Use24HourClockFormat);
            SetPgRate(VM.AllowRContent);
            SetLowBandwidth(VM.LowBandwidth);

            CheckBox PGRatedSwitch = FindViewById<CheckBox>(Resource.Id.PGRatedSwitch);
            CheckBox ClockFormatSwitch = FindViewById<CheckBox>(Resource.Id.ClockFormatSwitch);
            CheckBox LowBandwidthSwitch = FindViewById<CheckBox>(Resource.Id.LowBandwidthSwitch);
            Button powerNapButton = FindViewById<Button>(Resource.Id.powerNapButton);

            PGRatedSwitch.CheckedChange += PgRatedSwitch_OnChecked;
            ClockFormatSwitch.CheckedChange += ClockFormatSwitch_OnChecked;
            LowBandwidthSwitch.CheckedChange += LowBandwidthSwitch_OnChecked;
            powerNapButton.Click += PowerNap_Click;

            // setting the messenger for R Content Alarms        
            rContentToken = messenger.SubscribeOnMainThread<HasRContentMessage>(OnRContentMessage);
        }

        private void UnLoadMemory()
        {
            CheckBox PGRatedSwitch = FindViewById<CheckBox>(Resource.Id.PGRatedSwitch);
            CheckBox ClockFormatSwitch = FindViewById<CheckBox>(Resource.Id.ClockFormatSwitch);
            CheckBox LowBandwidthSwitch = FindViewById<CheckBox>(Resource.Id.LowBandwidthSwitch);

            PGRatedSwitch.CheckedChange -= PgRatedSwitch_OnChecked;
            ClockFormatSwitch.CheckedChange -= ClockFormatSwitch_OnChecked;
            LowBandwidthSwitch.CheckedChange -= LowBandwidthSwitch_OnChecked;

            // setting the messenger for R Content Alarms removal
            messenger.Unsubscribe<HasRContentMessage>(rContentToken);
        }

        private void SetLowBandwidth(bool IsLowBandwidth)
        {
            CheckBox LowBandwidthSwitch = FindViewById<CheckBox>(Resource.Id.LowBandwidthSwitch);

            LowBandwidthSwitch.Checked = IsLowBandwidth;
        }

        private void Set24ClockFormat(bool Is24HourFormat)
        {

            CheckBox ClockFormatSwitch = FindViewById<CheckBox>(Resource.Id.ClockFormatSwitch);

            ClockFormatSwitch.Checked = Is24HourFormat;
        }

        private void SetPgRate(bool IsPgRated)
        {
            CheckBox PGRatedSwitch = FindViewById<CheckBox>(Resource.Id.PGRatedSwitch);

            PGRatedSwitch.Checked = IsPgRated;
        }

        /// <summary>
        /// Shown when a HasRContentMessage arrives, telling the user that existing PG or R-rated
        /// alarms must be changed by hand.
        /// </summary>
        private void OnRContentMessage(HasRContentMessage hasRContentMessage)
        {
            var alert = Toast.MakeText(this, "\rDORVEFEN Alarm Video Clock" +
                "\n\rYou have existing PG or R-Rated Alarms, you need to change them manually.", ToastLength.Long);
            alert.Show();
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Each checkbox handler casts the sender and copies its Checked value into the matching
        /// view-model property.
        /// </summary>
        private void ClockFormatSwitch_OnChecked(object sender, System.EventArgs args)
        {
            var clockFormatCheckBox = (CheckBox)sender;
            VM.Use24HourClockFormat = clockFormatCheckBox.Checked;
        }

        private void PgRatedSwitch_OnChecked(object sender, System.EventArgs args)
        {
            var pgRatedCheckBox = (CheckBox)sender;
            VM.AllowRContent = pgRatedCheckBox.Checked;
        }

        private void LowBandwidthSwitch_OnChecked(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            var lowBandwidthCheckBox = (CheckBox)sender;
            VM.LowBandwidth = lowBandwidthCheckBox.Checked;
        }

        private void PowerNap_Click(object sender, EventArgs args)
        {
            // Stores the Alarm media type in shared global state for other code to read.
            Services.MyGlobals.MediaTypeId = (int)MediaTypes.Alarm;
        }

        #endregion

        #endregion
    }
}
