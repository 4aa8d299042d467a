/*
 * Settings screen where the user chooses between the analog and digital clock layouts. OnCreate
 * keeps one background bitmap for each layout: the current Session.SettingsBg serves the active
 * mode, and the other is decoded from resources. The two preview images are decoded on background
 * tasks and then applied on the UI thread. The text buttons and the preview images call the same
 * two handlers. These write the chosen bitmap into Session.SettingsBg, which the login view also
 * reads, and recolor the buttons to mark the selection.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AlarmClock.MVVM.ViewModels;
using HockeyApp.Android;
using Xamarin.Auth;
using Android.Util;
using Xamarin.Social;
using Android.Media;
using Newtonsoft.Json;
using AlarmClock.Droid.Services;
using AlarmClock.MVVM;
using MvvmCross.Droid;
using MvvmCross.Platform.Core;

namespace AlarmClock.Droid.Views
{
    [Activity(Label = "DORVEFEN ALARM", ScreenOrientation = ScreenOrientation.Landscape, Theme = "@style/Theme.Default")]
    public class LayoutView : BaseView
    {
        float densityRatio = 1f;

        /// <summary>
        /// Backgrounds for each layout, filled in OnCreate; the handlers copy one of them into
        /// Session.SettingsBg.
        /// </summary>
        Bitmap analogBg;
        Bitmap digitalBg;
        Button layoutDigitalButton;
        Button layoutAnalogButton;
        /// <summary>
        /// Highlight color for the selected layout button; the unselected one is drawn gray.
        /// </summary>
        Color blue = Color.ParseColor("#2ba9e0");

        LayoutViewModel VM { get { return (LayoutViewModel)ViewModel; } }

		protected override void OnCreate(Bundle bundle)
		{
            base.OnCreate(bundle);
            
            Intent.AddFlags(ActivityFlags.ClearTop);
            SetContentView(Resource.Layout.LayoutView);

            var title = FindViewById<TextView>(Resource.Id.title);
            layoutAnalogButton = FindViewById<Button>(Resource.Id.layoutAnalogButton);
            layoutDigitalButton = FindViewById<Button>(Resource.Id.layoutDigitalButton);
            title.SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
            layoutAnalogButton.SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
            layoutDigitalButton.SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
            VideoView backgroundVideo = FindViewById<VideoView>(Resource.Id.layoutViewBackgroundVideo);
            StartGears(backgroundVideo);

            // A layout's button and its preview image share a handler, so tapping either one
            // selects that layout.
            layoutAnalogButton.Click += SetAnalogLayoutBackground;
            layoutDigitalButton.Click += SetDigitalLayoutBackGround;

            var backButton = FindViewById<ImageButton>(Resource.Id.backButton);
            var contentBackground = FindViewById<RelativeLayout>(Resource.Id.layoutContentBackground);
            var analogIndicator = FindViewById<ImageButton>(Resource.Id.analogIndicator);
            var digitalIndicator = FindViewById<ImageButton>(Resource.Id.digitalIndicator);
            var analogLabelHolder = FindViewById<ImageView>(Resource.Id.analogLabelHolder);

            analogIndicator.Click += SetAnalogLayoutBackground;
            digitalIndicator.Click += SetDigitalLayoutBackGround;


            // initialize
            VM.Init();
            
            // set content background
         
            using (var drawable = new BitmapDrawable(Session.SettingsMenuBg))
            {
                contentBackground.SetBackgroundDrawable(drawable);
                drawable.Dispose();
            }

            // back button
            backButton.SetBackgroundDrawable(Session.backDrawable);
            
            // set layout preview
            try
            {
                // The preview bitmap is decoded off the UI thread and set on the view only inside
                // RunOnUiThread, then disposed once its drawable is attached. The catch sees only
                // errors raised while starting the task; exceptions thrown inside the task stay
                // with the task.
                Task.Factory.StartNew(() =>
                {
                    var analogHolderBG = BitmapFactory.DecodeResource(Resources, Resource.Drawable.analog_layout);
                    RunOnUiThread(() =>
                    {
                        using (var drawable = new BitmapDrawable(analogHolderBG))
                        {
                            analogIndicator.SetBackgroundDrawable(drawable);
                        }
                        analogHolderBG.Dispose();
                    });
                });
            }
            catch (Exception e)
            {
                var message = e.Message;
            }

            try
            {
                Task.Factory.StartNew(() =>
                {
                    var digitalHolderBG = BitmapFactory.DecodeResource(Resources, Resource.Drawable.digital_layout);
                    RunOnUiThread(() =>
                    {
                        using (var drawable = new BitmapDrawable(digitalHolderBG))
                        {
                            digitalIndicator.SetBackgroundDrawable(drawable);
                        }
                        digitalHolderBG.Dispose();
                    });
                });
            }
            catch (Exception e)
            {
                var message = e.Message;
            }

            analogLabelHolder.SetBackgroundDrawable(Session.borderDrawable);

            // The current Session.SettingsBg is taken as the active layout's bitmap, and the other
            // layout's bitmap is decoded. Example: with IsAnalog true, analogBg is the existing
            // bitmap and digitalBg comes from digital_settings_bg. SetAnalogLayoutBackground,
            // called with null arguments, then paints the content and marks the analog button
            // blue.
            if (VM.IsAnalog)
            {
                analogBg = Session.SettingsBg;
                BitmapDrawable digitalDrawable = new BitmapDrawable(BitmapFactory.DecodeResource(Resources, Resource.Drawable.digital_settings_bg));
                digitalBg = digitalDrawable.Bitmap;
                SetAnalogLayoutBackground(null, null);
                digitalDrawable.Dispose();
            }
            else
            {
                BitmapDrawable analogDrawable = new BitmapDrawable(BitmapFactory.DecodeResource(Resources, Resource.Drawable.alarm_clock_settings_bg));
                analogBg = analogDrawable.Bitmap;
                digitalBg = Session.SettingsBg;
                SetDigitalLayoutBackGround(null, null);
                analogDrawable.Dispose();
            }
           
        }

        /// <summary>
        /// Stores the analog bitmap as the shared settings background, updates the button colors
        /// and repaints the content area. The sender and args are never read, which is why OnCreate
        /// can pass null.
        /// </summary>
        void SetAnalogLayoutBackground(object obj, EventArgs args)
        {
            Session.SettingsBg = analogBg;
            layoutAnalogButton.SetTextColor(blue);
            layoutDigitalButton.SetTextColor(Color.Gray);

            using (var drawable = new BitmapDrawable(Session.SettingsBg))
            {
                FindViewById<RelativeLayout>(Resource.Id.layoutContent).SetBackgroundDrawable(drawable);
                drawable.Dispose();
            }
        }

        /// <summary>
        /// Digital counterpart of SetAnalogLayoutBackground, with the button colors swapped.
        /// </summary>
        void SetDigitalLayoutBackGround(object obj, EventArgs args)
        {
            Session.SettingsBg = digitalBg;
            layoutDigitalButton.SetTextColor(blue);
            layoutAnalogButton.SetTextColor(Color.Gray);

            using (var drawable = new BitmapDrawable(Session.SettingsBg)) 
            {
                FindViewById<RelativeLayout>(Resource.Id.layoutContent).SetBackgroundDrawable(drawable);
                drawable.Dispose();
            }
        }

        /// <summary>
        /// Drops the references to both backgrounds and detaches the preview drawables before the
        /// base teardown. Session.SettingsBg still holds whichever bitmap was selected last.
        /// </summary>
        protected override void OnDestroy()
        {
            analogBg = null;
            digitalBg = null;
            FindViewById<ImageButton>(Resource.Id.analogIndicator).SetBackgroundDrawable(null);
            FindViewById<ImageButton>(Resource.Id.digitalIndicator).SetBackgroundDrawable(null);
            base.OnDestroy();
        }

        public override void OnBackPressed()
		{

			// Runs the view model's back navigation before the base back handling.
			VM.NavigateToPreviousViewCommand.Execute(null);
			base.OnBackPressed();
		}
	}
}
