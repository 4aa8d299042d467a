using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;

using AlarmClock.Droid.Services;
using AlarmClock.MVVM.Services;

namespace AlarmClock.Droid
{
    /// <summary>
    /// With NoHistory, Back from the first view does not return to the splash.
    /// </summary>
    [Activity(Label = "DORVEFEN ALARM", MainLauncher = true, NoHistory = true, ScreenOrientation = ScreenOrientation.Landscape, Theme = "@style/Theme.Default")]
    public class SplashScreen : MvxSplashScreenActivity
    {
        public SplashScreen() : base(0)
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            var metrics = Resources.DisplayMetrics;
            MyGlobals.screenWidth = metrics.WidthPixels;
            MyGlobals.screenHeight = metrics.HeightPixels;
            MyGlobals.density = metrics.Density;
            // The receivers read IsAppRunning to choose between posting a notification and opening
            // a popover directly.
            MyGlobals.IsAppRunning = true;

            // Started from an alarm's or a snooze's notification: the popover picks the alarm up from here.
            MyGlobals.AlarmId = Intent.GetIntExtra("AlarmId", 0);
            MyGlobals.SnoozedAlarmId = Intent.GetIntExtra("SnoozedAlarmId", 0);

            // Started from the DORVEFEN Yoga app: the clock offers the way back to it.
            MVVM.Session.StartedFromDORVEFENYogaApp = MyGlobals.FENVETROAppButtonVisibility =
                Referrer?.Host == Resources.GetString(Resource.String.Package_FenveTro_Name);
        }

        // Setup has registered the app's services by now, on the first launch too.
        protected override void TriggerFirstNavigate()
        {
            // Runs before base navigation, so the files are on disk before any view opens.
            CopyBundledMedia();
            base.TriggerFirstNavigate();
        }

        // The seed media ship in the assets; the popovers play them from the files folder.
        private void CopyBundledMedia()
        {
            foreach (var media in Mvx.Resolve<IMediaDataService>().GetAll().Where(m => m.FromResource))
            {
                string path = Path.Combine(FilesDir.AbsolutePath, media.Filename);
                // A file already present is never overwritten, so only a missing file is copied.
                if (File.Exists(path))
                    continue;

                // The asset and the target file share media.Filename, so the two names must match.
                using (var asset = Assets.Open(media.Filename))
                using (var file = File.Create(path))
                {
                    asset.CopyTo(file);
                }
            }
        }
    }
}
