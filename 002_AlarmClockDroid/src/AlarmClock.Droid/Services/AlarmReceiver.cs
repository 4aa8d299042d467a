/*
 * Handles scheduled alarm broadcasts and schedules, reschedules and cancels them through the
 * system AlarmManager. Each alarm is keyed by its AlarmId, which is used both as the PendingIntent
 * request code and as the "AlarmId" extra handed on to the activity that is opened. When MyGlobals
 * says the app is not running, OnReceive posts a notification that opens SplashScreen and plays a
 * bundled sound through the mMediaPlayer field. Otherwise it launches AlarmPopoverActivity
 * directly. The player is started by its Prepared handler and released by its Completion handler,
 * and Dispose detaches both handlers.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using AlarmClock.Droid.Views;
using AlarmClock.MVVM.Support;

using Android.Media;
using Android.Net;
using Android.Database;
using System.Timers;
using AlarmClock.MVVM;
using Timer = System.Timers.Timer;

namespace AlarmClock.Droid.Services
{
    [BroadcastReceiver(Exported = false)]
    public class AlarmReceiver : BroadcastReceiver
    {
        #region fields

        /// <summary>
        /// Created only on the not-running path of OnReceive, so it stays null when the app was
        /// already running.
        /// </summary>
        private MediaPlayer mMediaPlayer;

        #endregion
        #region protected overrides

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // MyGlobals is shared static state: this receiver reads IsAppRunning and sets
                // HasAlarmNotification for other code to read.
                if (MyGlobals.IsAppRunning == false)
                {
                    Intent startIntent = new Intent(context, typeof(SplashScreen));
                    // GetIntExtra falls back to 0 when the broadcast carries no "AlarmId" extra.
                    startIntent.PutExtra("AlarmId", intent.GetIntExtra("AlarmId", 0));

                    Android.Net.Uri notification =
                        Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + Resource.Raw.alarmsound2);

                    MyGlobals.HasAlarmNotification = true;

                    // OneShot lets the pending intent be used only once, so tapping the
                    // notification opens the splash screen a single time.
                    var pendingIntent = PendingIntent.GetActivity(context, 0, startIntent, PendingIntentFlags.OneShot);

                    var builder = new Notification.Builder(context)
                    .SetContentTitle("DORVEFEN Alarm Video Clock")
                    .SetContentIntent(pendingIntent)
                        .SetDefaults(NotificationDefaults.Sound)
                    .SetContentText("Open the Application")
                    .SetSmallIcon(Resource.Drawable.alarmsound2_icon);

                    var notification2 = builder.Build();
                    var notificationManager = new ContextWrapper(context).GetSystemService(Context.NotificationService) as NotificationManager;

                    if (notificationManager != null)
                    {
                        // A fixed notification id of 0 means each new alarm notification replaces
                        // the previous one instead of stacking.
                        notificationManager.Notify(0, notification2);
                    }

                    this.mMediaPlayer = new MediaPlayer();
                    this.mMediaPlayer.SetDataSource(context, notification);

                    AudioManager audio =
                     (AudioManager)context.GetSystemService(Context.AudioService);

                    this.mMediaPlayer.SetAudioStreamType(Stream.Alarm);
                    // The Prepared handler is attached before Prepare is called, and that handler
                    // is what seeks to the start and plays.
                    this.mMediaPlayer.Prepared += mMediaPlayer_Prepared;
                    mMediaPlayer.Prepare();

                    this.mMediaPlayer.Looping = false;
                    this.mMediaPlayer.Completion += mMediaPlayer_Completion;
                }
                else
                {
                    // Starting an activity from the application context rather than an activity
                    // requires the NewTask flag. NoHistory keeps the popover out of the back stack
                    // once it is left.
                    Task.Factory.StartNew(() =>
                    {
                        Log.Debug("DORVEFEN Yoga Alarm Clock", (new CurrentTimeZone().Now().ToLongTimeString()));
                        Intent i = new Intent(context, typeof(AlarmPopoverActivity));
                        i.PutExtra("AlarmId", intent.GetIntExtra("AlarmId", 0));
                        i.AddFlags(ActivityFlags.NewTask);
                        i.AddFlags(ActivityFlags.NoHistory);
                        i.AddFlags(ActivityFlags.NoUserAction);

                        i.AddFlags(ActivityFlags.NewTask);
                        Android.App.Application.Context.StartActivity(i);
                    });
                }
            }
            catch (Exception e)
            {
               // Exceptions are logged and not rethrown, so a failure while building the
               // notification or the player does not escape the receiver.
               Log.Error("DORVEFEN Yoga Alarm Clock", e.ToString());
            }
        }

        #endregion
        #region events

        void mMediaPlayer_Prepared(object sender, EventArgs e)
        {
            mMediaPlayer.SeekTo(0);
            mMediaPlayer.Start();
        }

        /// <summary>
        /// Frees the native player once the non-looping sound has played through.
        /// </summary>
        void mMediaPlayer_Completion(object sender, EventArgs e)
        {
            mMediaPlayer.Release();
        }

        #endregion

        /// <summary>
        /// The request code AlarmId keeps one pending broadcast per alarm. UpdateCurrent replaces
        /// the extras of an existing matching intent, so calling this again for the same id
        /// reschedules that alarm instead of adding a second one.
        /// </summary>
        public void SetAlarm(Context context, int AlarmId, DateTime alertTime)
        {
            Intent myIntentU = new Intent(context, this.Class);
            myIntentU.PutExtra("AlarmId", AlarmId);
            PendingIntent pending = PendingIntent.GetBroadcast(
                context,
                AlarmId,
                myIntentU,
                PendingIntentFlags.UpdateCurrent);
            
            AlarmManager alarmManagerU = (AlarmManager)new ContextWrapper(context).GetSystemService(Context.AlarmService);
            // RtcWakeup expects milliseconds since the Unix epoch in UTC. The local alertTime is
            // converted to UTC and the epoch is subtracted, so 1970-01-01 00:00:10 UTC becomes
            // 10000.
            DateTime utcBaseTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            if(Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                // From Marshmallow on, SetExactAndAllowWhileIdle still fires while the device is
                // in Doze. On KitKat, Set may be batched, so SetExact is used. Before KitKat, Set
                // is already exact.
                alarmManagerU.SetExactAndAllowWhileIdle(Android.App.AlarmType.RtcWakeup, (long)alertTime.ToUniversalTime().Subtract(utcBaseTime).TotalMilliseconds, pending);
            }
            else if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat)
            {
                alarmManagerU.SetExact(Android.App.AlarmType.RtcWakeup, (long)alertTime.ToUniversalTime().Subtract(utcBaseTime).TotalMilliseconds, pending);
            }
            else
            {
                alarmManagerU.Set(Android.App.AlarmType.RtcWakeup, (long)alertTime.ToUniversalTime().Subtract(utcBaseTime).TotalMilliseconds, pending);
            }
        }

        /// <summary>
        /// Intent matching ignores extras, so a pending intent built with the same class and
        /// request code refers to the alarm that SetAlarm scheduled. CancelCurrent also cancels
        /// that pending intent itself.
        /// </summary>
        public void CancelAlarm(Context context, int AlarmId)
        {
            Intent myIntentU = new Intent(context, this.Class);
            PendingIntent pending = PendingIntent.GetBroadcast(
                context,
                AlarmId,
                myIntentU,
                PendingIntentFlags.CancelCurrent);

            AlarmManager alarmManagerU = (AlarmManager)new ContextWrapper(context).GetSystemService(Context.AlarmService);
            alarmManagerU.Cancel(pending);
        }

        /// <summary>
        /// Works only because SetAlarm reuses the same request code and UpdateCurrent, which
        /// overwrites the earlier schedule.
        /// </summary>
        public void UpdateAlarm(Context context, int AlarmId, DateTime newAlertTime)
        {
            SetAlarm(context, AlarmId, newAlertTime);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The player is null when OnReceive never took the not-running branch.
                if (this.mMediaPlayer != null)
                {
                    this.mMediaPlayer.Prepared -= mMediaPlayer_Prepared;
                    this.mMediaPlayer.Completion -= mMediaPlayer_Completion;
                }
            }

            base.Dispose(disposing);
        }
    }
}
