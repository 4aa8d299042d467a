// Stand-in for the Android device itself (not an Android API): the one UI thread's queue, the back stack of
// activities, the alarm clock, the lock screen, the wake locks held and what the screen shows. Its public members
// are the control surface that host/ and the tests use to start the app, pump the UI thread and act on the screen
// as a person would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public static class Device
    {
        private static readonly object Gate = new object();
        private static readonly Queue<Action> Queue = new Queue<Action>();
        private static readonly AutoResetEvent Posted = new AutoResetEvent(false);
        private static readonly HashSet<Timer> Timers = new HashSet<Timer>();
        private static readonly UiContext Context = new UiContext();
        private static Thread ui;
        // The app's process: the work it starts (threads, timers, awaits) carries its number, and once the process has
        // ended, what that work posts to the UI thread is dropped
        private static readonly AsyncLocal<int> Process = new AsyncLocal<int>();
        private static int process;
        internal static Assembly App;
        internal static bool SetupDone;
        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static readonly List<Alarm> Alarms = new List<Alarm>();
        internal static readonly List<BroadcastReceiver> Receivers = new List<BroadcastReceiver>();
        internal static readonly List<MediaPlayer> Playing = new List<MediaPlayer>();
        /// <summary>Wake locks the app holds: while one is held, the device does not sleep.</summary>
        public static readonly List<Android.OS.PowerManager.WakeLock> WakeLocks = new List<Android.OS.PowerManager.WakeLock>();
        /// <summary>Whether the screen is off and locked, as a person leaves the device; an activity may still show
        /// over the lock screen.</summary>
        public static bool Locked;

        /// <summary>Dialogs on the screen, the last one on top.</summary>
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        /// <summary>Texts of the toasts shown; the host may clear it once printed.</summary>
        public static readonly List<string> Toasts = new List<string>();
        /// <summary>Notifications posted and not opened yet.</summary>
        public static readonly List<Notification> Notifications = new List<Notification>();
        /// <summary>Other apps the app opened; the host may clear it once printed.</summary>
        public static readonly List<string> Opened = new List<string>();
        /// <summary>The package of the app that started this one (the setting ALARMCLOCK_REFERRER; none: the home
        /// screen); it is the one other app on the device.</summary>
        internal static string Referrer;
        /// <summary>Whether the device has lost its connection: the network reports none and the sign-in providers' requests fail.</summary>
        public static bool Offline;

        /// <summary>Resets the device, starts the launcher activity in a new process and pumps the UI queue.</summary>
        public static Activity Start(Type launcher)
        {
            Stop();
            Process.Value = ++process;
            App = launcher.Assembly;
            Referrer = Environment.GetEnvironmentVariable("ALARMCLOCK_REFERRER");
            Post(() => Launch(new Intent(Intent.ActionMain) { Component = launcher, Referrer = Referrer }));
            Pump();
            return Current;
        }

        /// <summary>The activity on top of the back stack (null when the app has closed).</summary>
        public static Activity Current => Stack.LastOrDefault();

        /// <summary>Runs the UI queue on the calling thread (which becomes the UI thread) until it is empty and
        /// <paramref name="seconds"/> have passed, so timers and alarms may fire; stops early when
        /// <paramref name="until"/> is true, and returns whether it was (true when none is given).</summary>
        public static bool Pump(double seconds = 0, Func<bool> until = null)
        {
            ui = Thread.CurrentThread;
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                if (until != null && until())
                    return true;
                Action next = null;
                lock (Gate)
                    if (Queue.Count > 0)
                        next = Queue.Dequeue();
                if (next != null)
                {
                    Act(next);
                    continue;
                }
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                    return until == null;
                Posted.WaitOne(left);
            }
        }

        // Runs a person's action on the UI thread as its looper runs it: the awaits of its handlers come back to it.
        private static void Act(Action action)
        {
            ui = Thread.CurrentThread;
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            try { action(); }
            finally { SynchronizationContext.SetSynchronizationContext(old); }
        }

        /// <summary>The view of the current activity (or of the top dialog) with the id named in the app's Resource.Id.</summary>
        public static View Find(string idName)
        {
            int id = ResId("Id", idName);
            lock (Dialogs)
                return Dialogs.Select(d => d.View?.FindViewById(id)).LastOrDefault(v => v != null) ?? Current?.FindViewById(id);
        }

        /// <summary>A tap: raises Click when the view is enabled and shown.</summary>
        public static void Tap(View view)
        {
            if (view.Enabled && view.Visibility == ViewStates.Visible)
                Act(() => view.PerformClick());
        }

        /// <summary>Drags a seek bar to <paramref name="progress"/>: StartTrackingTouch, ProgressChanged, StopTrackingTouch.</summary>
        public static void Seek(SeekBar bar, int progress) => Act(() =>
        {
            bar.Track(true);
            bar.Progress = progress;
            bar.Track(false);
        });

        /// <summary>Two taps on the screen outside its controls, as quick as a double tap.</summary>
        public static void DoubleTap()
        {
            for (int i = 0; i < 4; i++)
                Current?.OnTouchEvent(new MotionEvent(i % 2 == 0 ? MotionEventActions.Down : MotionEventActions.Up));
        }

        /// <summary>Turns a view that follows the finger (a dial) to <paramref name="degrees"/> about its pivot
        /// (0 points right, -90 up): a touch down on it, lifted at that angle.</summary>
        public static void Turn(View view, double degrees)
        {
            view.TouchListener?.OnTouch(view, new MotionEvent(MotionEventActions.Down, view.PivotX, view.PivotY));
            double a = degrees * Math.PI / 180;
            view.TouchListener?.OnTouch(view, new MotionEvent(MotionEventActions.Up, (float)(view.PivotX + 100 * Math.Cos(a)), (float)(view.PivotY + 100 * Math.Sin(a))));
        }

        /// <summary>The back key.</summary>
        public static void Back() => Act(() => Current?.OnBackPressed());

        /// <summary>The person leaves the app for the home screen and comes back: the top activity pauses and stops,
        /// then starts and resumes.</summary>
        public static void Home() => Act(() =>
        {
            var top = Current;
            Pause(top);
            if (top != null)
                Stop(top);
            Resume(top);
        });

        /// <summary>Answers a dialog: a button's text, an item (text or index), a time "HH:MM" for a time picker,
        /// or a value typed into its number picker or text field and confirmed with its positive button.</summary>
        public static void Answer(Dialog dialog, string answer) => Act(() =>
        {
            var button = dialog.Buttons.FirstOrDefault(b => string.Equals(b.Text, answer, StringComparison.OrdinalIgnoreCase));
            int index = dialog.Items == null ? -1 : Array.FindIndex(dialog.Items, i => string.Equals(i, answer, StringComparison.OrdinalIgnoreCase));
            if (button.Text != null)
                dialog.Click(button.Which, button.Handler);
            else if (index >= 0 || (dialog.Items != null && int.TryParse(answer, out index)))
                dialog.Click(index, dialog.ItemHandler);
            else if (dialog is TimePickerDialog picker)
                picker.Set(TimeSpan.ParseExact(answer, "h\\:mm", CultureInfo.InvariantCulture));
            else
            {
                var number = All(dialog.View).OfType<NumberPicker>().FirstOrDefault();
                if (number != null)
                    number.Value = int.Parse(answer, CultureInfo.InvariantCulture);
                else
                    All(dialog.View).OfType<EditText>().First().Text = answer;
                button = dialog.Buttons.First(b => b.Which == Dialog.Positive);
                dialog.Click(button.Which, button.Handler);
            }
        });

        /// <summary>Opens a notification: it leaves the list and its content intent is sent.</summary>
        public static void Open(Notification notification)
        {
            Notifications.Remove(notification);
            notification.ContentIntent?.Send();
        }

        /// <summary>Delivers at once every pending AlarmManager alarm due at or before <paramref name="time"/>; returns how many.</summary>
        public static int FireAlarms(DateTime time)
        {
            long at = new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeMilliseconds();
            List<Alarm> due;
            lock (Alarms)
                due = Alarms.Where(a => a.At <= at).OrderBy(a => a.At).ToList();
            due.ForEach(Fire);
            return due.Count;
        }

        /// <summary>What the screen shows: the current activity (and its brightness when set), its visible views
        /// that have an id, the sounds playing, the wake locks held, then dialogs, toasts, notifications and the other apps opened.</summary>
        public static string Screen()
        {
            var s = new StringBuilder("== " + (Current?.GetType().Name ?? "(app closed)") + " ==\n");
            if (Current?.Window.Attributes.ScreenBrightness >= 0)
                s.Append("brightness ").Append(Current.Window.Attributes.ScreenBrightness.ToString(CultureInfo.InvariantCulture)).Append('\n');
            foreach (var v in All(Current?.Content, true).Where(v => v.Id != 0))
                s.Append(Describe(v)).Append('\n');
            lock (Playing)
                foreach (var p in Playing.Where(p => p.View == null))
                    s.Append("sound: ").Append(Source(p.Source)).Append('\n');
            lock (WakeLocks)
                WakeLocks.ForEach(w => s.Append("wake lock: ").Append(w.Tag).Append('\n'));
            List<Dialog> dialogs;
            lock (Dialogs)
                dialogs = Dialogs.ToList();
            for (int i = 0; i < dialogs.Count; i++)
            {
                var d = dialogs[i];
                s.Append("dialog ").Append(i).Append(": ").Append(d.GetType().Name).Append(" \"").Append(d.Title).Append("\" \"").Append(d.Message).Append('"');
                d.Buttons.ForEach(b => s.Append(" [").Append(b.Text).Append(']'));
                for (int j = 0; j < (d.Items?.Length ?? 0); j++)
                    s.Append(" (").Append(j).Append(") ").Append(d.Items[j]);
                s.Append('\n');
                foreach (var v in All(d.View, true).Where(v => v.Id != 0))
                    s.Append("  ").Append(Describe(v)).Append('\n');
            }
            lock (Toasts)
                Toasts.ForEach(t => s.Append("toast: ").Append(t.Replace('\n', ' ')).Append('\n'));
            for (int i = 0; i < Notifications.Count; i++)
                s.Append("notification ").Append(i).Append(": ").Append(Notifications[i].Title).Append(" - ").Append(Notifications[i].Text).Append('\n');
            Opened.ForEach(p => s.Append("opened app: ").Append(p).Append('\n'));
            return s.ToString();
        }

        /// <summary>One line for a view: id, type, text, image, turn, checked, enabled, what it plays.</summary>
        public static string Describe(View v)
        {
            var s = new StringBuilder(ResName("Id", v.Id) ?? "-").Append(' ').Append(v.GetType().Name);
            if (v is TextView t && !string.IsNullOrEmpty(t.Text))
                s.Append(" \"").Append(t.Text).Append('"');
            if (v is ImageView && (v.Background as Android.Graphics.Drawables.BitmapDrawable)?.Bitmap?.Name is string image)
                s.Append(" <").Append(image).Append('>');
            if (v.Rotation != 0)
                s.Append(" turned ").Append(v.Rotation.ToString(CultureInfo.InvariantCulture));
            if (v is CompoundButton c)
                s.Append(c.Checked ? " [x]" : " [ ]");
            if (v is ProgressBar p)
                s.Append(' ').Append(p.Progress).Append('/').Append(p.Max);
            if (v is NumberPicker n)
                s.Append(' ').Append(n.Value);
            if (v is VideoView video && video.Player.Source != null)
                s.Append(video.IsPlaying ? " plays " : " holds ").Append(Source(video.Player.Source));
            if (!v.Enabled)
                s.Append(" (disabled)");
            return s.ToString();
        }

        /// <summary>The view and the views inside it; with <paramref name="shown"/>, only those shown.</summary>
        internal static IEnumerable<View> All(View view, bool shown = false)
        {
            if (view == null || (shown && view.Visibility != ViewStates.Visible))
                yield break;
            yield return view;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (var child in All(group.GetChildAt(i), shown))
                        yield return child;
        }

        private static string Source(string source)
        {
            string prefix = "android.resource://" + Android.Content.Context.Package + "/";
            return source.StartsWith(prefix) ? "raw/" + ResName("Raw", int.Parse(source.Substring(prefix.Length)))
                : source.StartsWith("/") ? System.IO.Path.GetFileName(source) : source;
        }

        /// <summary>Ends the app's process: closes what the last start left open (so its timers stop), then forgets the
        /// device's state.</summary>
        public static void Stop()
        {
            process++;
            while (Stack.Count > 0)
            {
                var top = Current;
                try { Close(top); }
                catch (Exception) { Stack.Remove(top); }
            }
            lock (Gate)
            {
                Queue.Clear();
                foreach (var t in Timers)
                    t.Dispose();
                Timers.Clear();
            }
            Alarms.ForEach(a => a.Timer.Dispose());
            Alarms.Clear();
            Stack.Clear();
            Receivers.Clear();
            Playing.Clear();
            lock (WakeLocks)
                WakeLocks.Clear();
            Locked = false;
            Dialogs.Clear();
            Toasts.Clear();
            Notifications.Clear();
            Opened.Clear();
            Offline = false;
            Android.Locations.LocationManager.Listeners.Clear();
            Xamarin.Auth.AccountStore.Accounts.Clear();
            SetupDone = false;
        }

        internal static void Post(Action action)
        {
            if (Process.Value != process && Process.Value != 0)
                return;
            lock (Gate)
                Queue.Enqueue(action);
            Posted.Set();
        }

        internal static void RunOnUi(Action action)
        {
            if (Thread.CurrentThread == ui)
                action();
            else
                Post(action);
        }

        // As Android, only the UI thread may change a view
        internal static void Touch()
        {
            if (ui != null && Thread.CurrentThread != ui)
                throw new Java.Lang.Throwable("Only the original thread that created a view hierarchy can touch its views.");
        }

        // As Android, the UI thread may not use the network
        internal static void Network()
        {
            if (Thread.CurrentThread == ui)
                throw new Android.OS.NetworkOnMainThreadException();
        }

        internal static Timer PostDelayed(long milliseconds, Action action)
        {
            Timer timer = null;
            lock (Gate)
            {
                timer = new Timer(_ =>
                {
                    lock (Gate)
                        if (!Timers.Remove(timer))
                            return;
                    timer.Dispose();
                    Post(action);
                });
                Timers.Add(timer);
                // Delays are capped at 4294967294 ms, about 49.7 days, the most a Timer accepts;
                // Android's handler takes longer ones.
                timer.Change(Math.Clamp(milliseconds, 0, 4294967294L), Timeout.Infinite);
            }
            return timer;
        }

        // A delayed post cancelled before its time is dropped, and with it what it holds.
        internal static void Cancel(Timer timer)
        {
            lock (Gate)
                if (timer != null && Timers.Remove(timer))
                    timer.Dispose();
        }

        internal static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        internal static void SetAlarm(PendingIntent pending, long at)
        {
            var alarm = new Alarm { Pending = pending, At = at };
            alarm.Timer = new Timer(_ => Post(() => Fire(alarm)));
            lock (Alarms)
            {
                CancelAlarm(pending);
                Alarms.Add(alarm);
            }
            // Alarms further off than about 49.7 days fire at that cap in this stub, unlike
            // AlarmManager.
            alarm.Timer.Change(Math.Clamp(at - Now, 0, 4294967294L), Timeout.Infinite);
        }

        internal static void CancelAlarm(PendingIntent pending)
        {
            lock (Alarms)
                foreach (var a in Alarms.Where(a => a.Pending.Matches(pending)).ToList())
                {
                    a.Timer.Dispose();
                    Alarms.Remove(a);
                }
        }

        private static void Fire(Alarm alarm)
        {
            lock (Alarms)
                if (!Alarms.Remove(alarm))
                    return;
            alarm.Timer.Dispose();
            alarm.Pending.Send();
        }

        // The app's generated Resource class: names by id and ids by name.
        private static Type Resource(string kind) =>
            App?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested)?.GetNestedType(kind);

        internal static string ResName(string kind, int id) =>
            Resource(kind)?.GetFields().FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id)?.Name;

        internal static int ResId(string kind, string name) =>
            (int?)Resource(kind)?.GetField(name)?.GetValue(null) ?? 0;

        internal static Type AppType(string name) =>
            App?.GetTypes().FirstOrDefault(t => t.FullName == name || t.Name == name);

        // The back stack: an activity's state is 1 created/stopped, 2 started, 3 resumed, 4 destroyed.
        internal static void Launch(Intent intent)
        {
            var type = intent.Component;
            var attribute = type.GetCustomAttribute<ActivityAttribute>(false);
            var existing = Stack.LastOrDefault(a => a.GetType() == type && !a.Finishing);
            // Only SingleTask and the ClearTop flag reuse an activity here. A SingleTop activity
            // already on top gets a new instance, where Android hands the intent to the one
            // already there.
            if (existing != null && (attribute?.LaunchMode == Android.Content.PM.LaunchMode.SingleTask || (intent.Flags & ActivityFlags.ClearTop) != 0))
            {
                while (Current != existing)
                    Close(Current);
                if (attribute?.LaunchMode == Android.Content.PM.LaunchMode.SingleTask)
                {
                    Resume(existing);
                    return;
                }
                Close(existing);
            }
            var below = Current;
            Pause(below);
            var activity = (Activity)System.Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.NoHistory = attribute?.NoHistory == true || (intent.Flags & ActivityFlags.NoHistory) != 0;
            Stack.Add(activity);
            activity.State = 1;
            activity.Create();
            if (activity.Finishing)
            {
                Close(activity);
                Resume(below);
                return;
            }
            Resume(activity);
            if (below != null && Stop(below) && (below.Finishing || below.NoHistory))
                Close(below);
        }

        // Another app (noted as opened) or a browser comes over the app and the person comes back: the top activity
        // pauses, then the top one resumes.
        internal static void Visit(string app)
        {
            if (app != null)
                Opened.Add(app);
            // The other app only pauses the activity here; on Android, a full-screen app over it
            // also stops it.
            Pause(Current);
            Resume(Current);
        }

        internal static void Finished(Activity activity)
        {
            if (activity.State == 4 || !Stack.Contains(activity))
                return;
            bool top = activity == Current;
            Pause(activity);
            Stack.Remove(activity);
            if (top)
                Resume(Current);
            Close(activity);
        }

        private static void Pause(Activity a)
        {
            if (a?.State != 3)
                return;
            a.State = 2;
            a.Pause();
            a.OnWindowFocusChanged(false);
        }

        private static bool Stop(Activity a)
        {
            if (a.State == 2)
            {
                a.State = 1;
                a.Stop();
            }
            return a.State == 1;
        }

        private static void Resume(Activity a)
        {
            if (a == null || a.State == 3 || a.State == 4)
                return;
            if (a.State == 1)
            {
                a.State = 2;
                a.Start();
            }
            a.State = 3;
            a.Resume();
            if (!a.Attached)
            {
                a.Attached = true;
                a.OnAttachedToWindow();
            }
            a.OnWindowFocusChanged(true);
        }

        private static void Close(Activity a)
        {
            Pause(a);
            Stop(a);
            Stack.Remove(a);
            if (a.State == 4)
                return;
            a.State = 4;
            a.Destroy();
            foreach (var video in All(a.Content).OfType<VideoView>())
                video.Player.Release();
            lock (Dialogs)
                Dialogs.RemoveAll(d => d.Context == a);
        }

        internal class Alarm
        {
            public PendingIntent Pending;
            public long At;
            public Timer Timer;
        }

        private class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Device.Post(() => d(state));
        }
    }
}
