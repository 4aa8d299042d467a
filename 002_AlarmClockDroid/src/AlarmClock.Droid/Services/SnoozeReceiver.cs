/*
 * Schedules, cancels and handles snooze wake-ups through AlarmManager. SetSnooze registers an
 * exact wake-up broadcast back to this receiver, carrying the alarm id. When the broadcast
 * arrives, OnReceive opens the alarm popover directly if the app is running; otherwise it posts a
 * notification that starts the splash screen with the same id. CancelSnooze rebuilds a matching
 * pending intent to remove the scheduled wake-up.
 */
using System;
using AlarmClock.Droid.Views;

using Android.App;
using Android.Content;
using Android.Media;
using Android.Util;

namespace AlarmClock.Droid.Services
{
    [BroadcastReceiver]
    public class SnoozeReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                if (!MyGlobals.IsAppRunning)
                {
                    Intent notificationIntent = new Intent(context, typeof(SplashScreen));
                    // The id is forwarded unchanged; a missing extra becomes 0.
                    notificationIntent.PutExtra("SnoozedAlarmId", intent.GetIntExtra("SnoozedAlarmId", 0));
                    
                    MyGlobals.HasAlarmNotification = true;
                    
                    // OneShot lets the notification's intent be used only once.
                    PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, notificationIntent, PendingIntentFlags.OneShot);

                    Android.App.Notification.Builder builder = new Android.App.Notification.Builder(context)
                        .SetContentTitle("Lotus Motion Alarm Video Clock")
                        .SetDefaults(NotificationDefaults.Vibrate)
                        .SetContentIntent(pendingIntent)
                        .SetContentText("Open the Application")
                        .SetSound(Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + Resource.Raw.AlarmTemple))
                        .SetSmallIcon(Resource.Drawable.ic_notification);

                    Android.App.Notification notification = builder.Build();

                    ContextWrapper contextWrapper = new ContextWrapper(context);
                    NotificationManager notificationManager = contextWrapper.GetSystemService(Context.NotificationService) as NotificationManager;
                    // The fixed notification id of 0 means each new snooze notification replaces
                    // the previous one.
                    notificationManager?.Notify(0, notification);
                }
                else
                {
                    Intent intentAlarmAlertActivity = new Intent(context, typeof(AlarmPopoverActivity));
                    intentAlarmAlertActivity.PutExtra("SnoozedAlarmId", intent.GetIntExtra("SnoozedAlarmId", 0));
                    // NewTask is required because a receiver's context is not an activity.
                    intentAlarmAlertActivity.AddFlags(ActivityFlags.NewTask);

                    context.StartActivity(intentAlarmAlertActivity);
                }                
            }
            catch (Exception e)
            {
                Log.Error("Lotus Motion Alarm Clock", e.ToString());
            }
        }

        public void SetSnooze(Context context, int AlarmId, DateTime alertTime)
        {
            Intent intent = new Intent(context, GetType());
            intent.PutExtra("SnoozedAlarmId", AlarmId);

            // The alarm id serves as the request code, giving each alarm its own pending intent;
            // calling again with the same id replaces that alarm's earlier snooze.
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, AlarmId, intent, 0);

            ContextWrapper contextWrapper = new ContextWrapper(context);
            AlarmManager alarmManager = (AlarmManager)contextWrapper.GetSystemService(Context.AlarmService);

            DateTime unixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Milliseconds since the Unix epoch in UTC; 00:01 UTC on 1 January 1970 gives 60000.
            // Times of unspecified kind are treated as local.
            long alarmMs = (long)(alertTime.ToUniversalTime() - unixStart).TotalMilliseconds;

            // From Android 6.0 on, the idle-allowed variant lets the wake-up fire while the device
            // is dozing.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
                alarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, alarmMs, pendingIntent);
            else
                alarmManager.SetExact(AlarmType.RtcWakeup, alarmMs, pendingIntent);
        }

        public void CancelSnooze(Context context, int AlarmId)
        {
            // No extra is needed to match, since extras are ignored when pending intents are
            // compared; the request code must equal the id used in SetSnooze.
            Intent intent = new Intent(context, GetType());

            PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, AlarmId, intent, 0);

            ContextWrapper contextWrapper = new ContextWrapper(context);
            AlarmManager alarmManager = (AlarmManager)contextWrapper.GetSystemService(Context.AlarmService);
            alarmManager.Cancel(pendingIntent);
        }
    }
}
