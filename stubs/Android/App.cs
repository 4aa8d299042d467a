// Stand-in for Mono.Android's Android.App: activities on the device's one back stack, the application context,
// dialogs and dialog fragments shown on the device's screen, notifications, pending intents and the alarm clock.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool HardwareAccelerated { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : ContextWrapper
    {
        internal int State;
        internal bool Attached, NoHistory, Finishing;
        internal View Content;
        internal readonly List<DialogFragment> Fragments = new List<DialogFragment>();

        public Activity() : base(null)
        {
        }

        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public Android.Net.Uri Referrer => Intent?.Referrer == null ? null : Android.Net.Uri.Parse("android-app://" + Intent.Referrer);
        /// <summary>
        /// Always null, even when a view has focus, unlike Android, which returns the focused view.
        /// </summary>
        public View CurrentFocus => null;
        public Stream VolumeControlStream { get; set; }
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public FragmentManager FragmentManager => new FragmentManager(this);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnWindowFocusChanged(bool hasFocus) { }
        public virtual bool OnTouchEvent(MotionEvent e) => false;
        public virtual void OnAttachedToWindow() { }

        internal void Create() => OnCreate(null);
        // As the fragment manager, the dialog fragments still shown start again with their activity
        internal void Start()
        {
            OnStart();
            Fragments.RemoveAll(f => !f.Showing);
            new List<DialogFragment>(Fragments).ForEach(f => f.OnStart());
        }

        internal void Resume() => OnResume();
        internal void Pause() => OnPause();
        internal void Stop() => OnStop();
        internal void Destroy() => OnDestroy();

        /// <summary>Inflates Resources/layout/&lt;name&gt;.xml of the app.</summary>
        public virtual void SetContentView(int layoutResID)
        {
            Content = LayoutInflater.Inflate(this, layoutResID);
        }

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public View FindViewById(int id) => Content?.FindViewById(id);

        public void Finish()
        {
            if (Finishing)
                return;
            Finishing = true;
            Device.Post(() => Device.Finished(this));
        }

        public bool IsDestroyed => State == 4;
        public void RunOnUiThread(Action action) => Device.RunOnUi(action);
        /// <summary>
        /// Always returns true and never throws, unlike Android, which throws once content has been
        /// added and returns whether the feature is supported.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
        /// <summary>
        /// The request code is dropped and no result ever comes back, unlike Android, which later
        /// delivers the result to the activity that asked.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) => StartActivity(intent);
        /// <summary>
        /// Does nothing: no permission dialog is shown and no result callback follows, unlike
        /// Android.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) { }
    }

    public class Application : ContextWrapper
    {
        private Application() : base(null)
        {
        }

        public static Context Context { get; } = new Application();
    }

    /// <summary>A dialog on the device's screen; <see cref="Device.Answer"/> answers it.</summary>
    public class Dialog : Java.Lang.Object
    {
        internal const int Positive = -1, Negative = -2;
        internal readonly Context Context;
        internal string Title, Message;
        internal View View;
        internal string[] Items;
        internal EventHandler<DialogClickEventArgs> ItemHandler;
        internal readonly List<(string Text, int Which, EventHandler<DialogClickEventArgs> Handler)> Buttons = new List<(string, int, EventHandler<DialogClickEventArgs>)>();

        public Dialog(Context context)
        {
            Context = context;
        }

        public bool IsShowing
        {
            get { lock (Device.Dialogs) return Device.Dialogs.Contains(this); }
        }

        public void Show()
        {
            lock (Device.Dialogs)
                if (!Device.Dialogs.Contains(this))
                    Device.Dialogs.Add(this);
        }

        public void Dismiss()
        {
            lock (Device.Dialogs)
                Device.Dialogs.Remove(this);
        }

        public void Hide() => Dismiss();

        internal void Click(int which, EventHandler<DialogClickEventArgs> handler)
        {
            handler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        protected AlertDialog(Context context) : base(context)
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetView(View view) { dialog.View = view; return this; }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Items = items;
                dialog.ItemHandler = handler;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons.Add((text, Positive, handler));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons.Add((text, Negative, handler));
                return this;
            }

            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        /// <summary>
        /// The indeterminate and cancelable arguments are ignored, so the dialog shows only its
        /// title and message.
        /// </summary>
        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
        {
            var dialog = new ProgressDialog(context) { Title = title, Message = message };
            dialog.Show();
            return dialog;
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        private readonly EventHandler<TimeSetEventArgs> callback;

        public TimePickerDialog(Context context, int themeResId, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView)
            : base(context)
        {
            callback = callBack;
            Title = string.Format("{0:00}:{1:00} {2}-hour", hourOfDay, minute, is24HourView ? 24 : 12);
        }

        internal void Set(TimeSpan time)
        {
            callback?.Invoke(this, new TimeSetEventArgs(time.Hours, time.Minutes));
            Dismiss();
        }

        public class TimeSetEventArgs : EventArgs
        {
            internal TimeSetEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }

    public class DialogFragment : Java.Lang.Object
    {
        private Dialog dialog;

        public Activity Activity { get; private set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnStart() { }
        public virtual void OnPause() { }

        public int Show(FragmentTransaction transaction, string tag)
        {
            Activity = transaction.Activity;
            OnCreate(null);
            dialog = OnCreateDialog(null);
            dialog.View = OnCreateView(Activity.LayoutInflater, null, null) ?? dialog.View;
            dialog.Show();
            Activity.Fragments.Add(this);
            OnStart();
            return 0;
        }

        internal bool Showing => dialog?.IsShowing == true;

        public void Dismiss() => dialog?.Dismiss();
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly Activity activity;

        internal FragmentManager(Activity activity)
        {
            this.activity = activity;
        }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction { Activity = activity };
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        internal Activity Activity;

        internal FragmentTransaction()
        {
        }
    }

    public class KeyguardManager : Java.Lang.Object
    {
        public bool InKeyguardRestrictedInputMode() => Device.Locked;
    }

    /// <summary>Keeps the posted notifications in <see cref="Device.Notifications"/>.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification notification)
        {
            notification.Id = id;
            Device.Notifications.RemoveAll(n => n.Id == id);
            Device.Notifications.Add(notification);
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal int Id;
        internal string Title, Text;
        internal PendingIntent ContentIntent;

        private Notification()
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetDefaults(NotificationDefaults defaults) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            /// <summary>
            /// Defaults, sound and icon are dropped, so a notification with no small icon is still
            /// posted, where Android rejects it.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Notification Build() => notification;
        }
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2
    }

    /// <summary>Equal (for the alarm clock) when kind, request code and the intent's class, action, data and
    /// categories are equal, as on Android; extras do not count.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly bool broadcast;
        private readonly int requestCode;
        private readonly Intent intent;

        private PendingIntent(bool broadcast, int requestCode, Intent intent)
        {
            this.broadcast = broadcast;
            this.requestCode = requestCode;
            this.intent = intent;
        }

        /// <summary>
        /// The flags are ignored, and each call wraps the intent it is given, so the extras are
        /// always the latest ones, as they would be with UpdateCurrent on Android.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(false, requestCode, intent);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(true, requestCode, intent);

        internal bool Matches(PendingIntent other) =>
            broadcast == other.broadcast && requestCode == other.requestCode && intent.FilterEquals(other.intent);

        internal void Send()
        {
            if (broadcast)
                BroadcastReceiver.Deliver(intent);
            else
                Application.Context.StartActivity(intent);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
        CancelCurrent = 0x10000000,
        OneShot = 0x40000000
    }

    /// <summary>Delivers each pending intent's broadcast when its time (ms since 1970 UTC) comes.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        /// <summary>
        /// The alarm type is ignored and all three setters are exact, unlike Android, where Set may
        /// be delivered late from API 19 on.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => Device.SetAlarm(operation, triggerAtMillis);
        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation) => Device.SetAlarm(operation, triggerAtMillis);
        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Device.SetAlarm(operation, triggerAtMillis);
        public void Cancel(PendingIntent operation) => Device.CancelAlarm(operation);
    }

    public enum AlarmType
    {
        RtcWakeup = 0
    }
}
