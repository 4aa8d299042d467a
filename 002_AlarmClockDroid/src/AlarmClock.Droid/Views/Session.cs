/*
 * Holds process-wide images and sign-in state for the Android screens. The settings and digit
 * bitmaps are decoded by the two create methods and stay null until those have run with a context;
 * the drawables and other fields are plain slots that nothing in this class fills. RemoteContent
 * forwards to the core session's list rather than keeping its own, so both layers see the same
 * items. DeleteSocialAccounts clears a service's saved sign-ins from Xamarin.Auth's store.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using AlarmClock.MVVM;
using AlarmClock.MVVM.Services;
using Xamarin.Auth;
using Xamarin.Social.Services;

namespace AlarmClock.Droid.Views
{
    /// <summary>
    /// The screens' shared state: the settings backgrounds, the clock digits, the back/arrow/border drawables,
    /// the social sign-in and the media played last. Remote content is the core's session's.
    /// </summary>
    public static class Session
    {
        public static Bitmap SettingsBg;
        public static Bitmap SettingsMenuBg;

        /// <summary>
        /// One bitmap per digit, 0 through 9, all set together by createDigitalClockBitmaps.
        /// </summary>
        public static Bitmap DigitalZero, DigitalOne, DigitalTwo, DigitalThree, DigitalFour,
                             DigitalFive, DigitalSix, DigitalSeven, DigitalEight, DigitalNine;

        public static Drawable backDrawable;
        public static Drawable arrowDrawable;
        public static Drawable borderDrawable;

        /// <summary>
        /// A single service instance for the process, built when the class is first touched and
        /// used by DeleteSocialAccounts.
        /// </summary>
        public static FacebookService Facebook = new FacebookService();
        public static bool isLoggedIn;
        public static Media PrevAlarm;

        public static List<RemoteContentResult> RemoteContent
        {
            get { return MVVM.Session.RemoteContent; }
        }

        public static void createSettingsBackgrounds(Context context)
        {
            // The analog layout background selects the analog settings image, and any other layout
            // selects the digital one; the bitmap is not redecoded by itself, so a layout change
            // needs another call.
            bool isAnalog = BaseView.LayoutBackgroundImageId == Resource.Drawable.analog_background;
            SettingsBg = BitmapFactory.DecodeResource(context.Resources, isAnalog ? Resource.Drawable.alarm_clock_settings_bg : Resource.Drawable.digital_settings_bg);
            SettingsMenuBg = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.head);
        }

        public static void createDigitalClockBitmaps(Context context)
        {
            DigitalZero = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.hr00);
            DigitalOne = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.hr01);
            DigitalTwo = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.hr02);
            DigitalThree = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.hr03);
            DigitalFour = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.hr04);
            DigitalFive = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.hr05);
            DigitalSix = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.hr06);
            DigitalSeven = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.hr07);
            DigitalEight = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.hr08);
            DigitalNine = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.hr09);
        }

        public static void DeleteSocialAccounts(Context context, string serviceName)
        {
            var store = AccountStore.Create(context);
            // ToList copies the accounts first, so deleting from the store cannot disturb the
            // loop.
            foreach (var account in store.FindAccountsForService(serviceName).ToList())
            {
                store.Delete(account, serviceName);
                // For facebook the account is also removed through the Facebook service; other
                // service names touch only the store.
                if (serviceName == "facebook")
                    Facebook.DeleteAccount(context, account);
            }
        }
    }
}
