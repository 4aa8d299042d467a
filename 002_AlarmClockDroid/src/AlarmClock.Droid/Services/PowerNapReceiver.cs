/*
 * Handles a scheduled power-nap broadcast. If MyGlobals.IsAppRunning is false, it posts a
 * notification that opens SplashScreen. Otherwise it starts PowerNapPopoverActivity with the
 * AlarmId extra from a background task. SetAlarm and CancelAlarm build the same intent with the
 * same request code, which lets CancelAlarm match the PendingIntent that SetAlarm registered.
 * Exceptions in OnReceive are logged, not rethrown.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AlarmClock.Droid.Views;
using AlarmClock.MVVM.Support;
using AlarmClock.MVVM.Services;
using MvvmCross.Platform;
using Java.Util;

namespace AlarmClock.Droid.Services
{
	[BroadcastReceiver(Exported = true)]
	public class PowerNapReceiver: BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			try
			{

				if (!MyGlobals.IsAppRunning)
				{
					
					var mainIntent = new Intent(context, typeof(SplashScreen));

					// Records that a notification was posted instead of the popover being opened.
					MyGlobals.HasPowernapNotification = true;
          
					var pendingIntent = PendingIntent.GetActivity(context, 0, mainIntent, PendingIntentFlags.OneShot);
					var notification = new Notification.Builder(context)
					.SetContentTitle("Wakeup Alarm Video Clock")
					.SetDefaults(NotificationDefaults.Vibrate)
					.SetContentIntent(pendingIntent)
					.SetContentText("Open the Application")
					.SetSound(Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + Resource.Raw.notification))
					.SetSmallIcon(Resource.Drawable.Icon)
					.Build();
					var wrapper = new ContextWrapper(context);
					var notificationManager = wrapper.GetSystemService(Context.NotificationService) as NotificationManager;
					// Uses the fixed id 1, so a later notification replaces this one.
					if (notificationManager != null)
						notificationManager.Notify(1, notification);
				}
				else
				{
					// Runs on a thread-pool thread, so exceptions thrown inside it are not caught
					// by the surrounding try.
					Task.Factory.StartNew(
						() =>
						{
							Log.Debug("Wakeup Alarm Clock", new CurrentTimeZone().Now().ToLongTimeString());
							var powerNapIntent = new Intent(context, typeof(PowerNapPopoverActivity));
							// Falls back to 0 when the extra is missing; SetAlarm adds no extras,
							// so alarms it schedules arrive with 0.
							powerNapIntent.PutExtra("AlarmId", intent.GetIntExtra("AlarmId", 0));
							// NewTask is required because the activity is started from the
							// application context rather than from an activity.
							powerNapIntent.AddFlags(ActivityFlags.NewTask);
							powerNapIntent.AddFlags(ActivityFlags.NoHistory);
							powerNapIntent.AddFlags(ActivityFlags.NoUserAction);
							powerNapIntent.AddFlags(ActivityFlags.NewTask);
							Android.App.Application.Context.StartActivity(powerNapIntent);
					       
						});
				}
			}
			catch (Exception ex)
			{
				Log.Error("Wakeup Alarm Clock", ex.ToString());
			}
		}

		public void SetAlarm(Context context, System.DateTime alertTime, System.DateTime sendTime)
		{
			var intent = new Intent(context, this.GetType());
			// Request code -1 with UpdateCurrent means a repeated SetAlarm reuses the same
			// PendingIntent, so AlarmManager replaces the earlier alarm.
			var pIntent = PendingIntent.GetBroadcast(context, -1, intent, PendingIntentFlags.UpdateCurrent);

			var wrapper = new ContextWrapper(context);
			var am = wrapper.GetSystemService(Context.AlarmService) as AlarmManager;
			var timeFirstYear = new DateTime(1970, 1, 1,0,0,0,DateTimeKind.Utc);
			// RtcWakeup takes milliseconds since the Unix epoch in UTC, so a time one second after
			// the epoch gives 1000.
			am.Set(AlarmType.RtcWakeup, (long)alertTime.ToUniversalTime().Subtract(timeFirstYear).TotalMilliseconds, pIntent);
		}


		public void CancelAlarm(Context context)
		{
			Intent intent = new Intent(context, this.GetType());
			// Uses the same intent and request code as SetAlarm, so the Cancel call below matches
			// the alarm that SetAlarm set.
			PendingIntent pIntent = PendingIntent.GetBroadcast(context, -1, intent, PendingIntentFlags.CancelCurrent);
			var wrapper = new ContextWrapper(context);
			AlarmManager am = wrapper.GetSystemService(Context.AlarmService) as AlarmManager;
			am.Cancel(pIntent);
		}

	}
}
