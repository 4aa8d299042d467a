// Stand-in for Mono.Android's Android.Content (.PM, .Res): the context the app reaches the device through,
// intents resolved to the app's own activity and receiver classes, receivers, the package manager, and the
// app's resources and assets read from its output folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using StandIn;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        /// <summary>The package named in the app's manifest.</summary>
        internal const string Package = "com.fenvetro.alarm.android";

        public const string LayoutInflaterService = "layout_inflater";
        public const string AudioService = "audio";
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";
        public const string AlarmService = "alarm";
        public const string PowerService = "power";
        public const string KeyguardService = "keyguard";
        public const string InputMethodService = "input_method";
        public const string LocationService = "location";

        /// <summary>
        /// A new manager object comes back on every call here; Android returns the same service
        /// instance each time for a given context.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService: return new LayoutInflater(this);
                case AudioService: return new AudioManager();
                case ConnectivityService: return new ConnectivityManager();
                case NotificationService: return new NotificationManager();
                case AlarmService: return new AlarmManager();
                case PowerService: return new PowerManager();
                case KeyguardService: return new KeyguardManager();
                case InputMethodService: return new InputMethodManager();
                case LocationService: return new LocationManager();
                default: return null;
            }
        }

        public Context ApplicationContext => Application.Context;
        public string PackageName => Package;
        public Resources Resources => new Resources();
        public AssetManager Assets => new AssetManager();
        public PackageManager PackageManager => new PackageManager();

        /// <summary>The folder named by the setting ALARMCLOCK_DATA (default ./.alarmclock).</summary>
        public Java.IO.File FilesDir
        {
            get
            {
                var folder = System.Environment.GetEnvironmentVariable("ALARMCLOCK_DATA");
                folder = string.IsNullOrEmpty(folder) ? ".alarmclock" : folder;
                Directory.CreateDirectory(folder);
                return new Java.IO.File(folder);
            }
        }

        /// <summary>
        /// Every permission reads as granted here; Android reports Denied for one the app has not
        /// been granted.
        /// </summary>
        public Permission CheckSelfPermission(string permission) => Permission.Granted;

        /// <summary>Starts the app activity the intent names, on the UI queue; the other app's activity (noted as
        /// opened) or a web page in a browser comes over the app, and the person leaves it at once (the app's top
        /// activity pauses and resumes); anything else has no activity.</summary>
        public void StartActivity(Intent intent)
        {
            bool otherApp = intent.Package != null && intent.Package == Device.Referrer;
            if (intent.Component != null)
                Device.Post(() => Device.Launch(intent));
            else if (!otherApp && (intent.Action != Intent.ActionView || !(intent.Data?.ToString().StartsWith("http") ?? false)))
                throw new ActivityNotFoundException();
            else
                Device.Post(() => Device.Visit(otherApp ? intent.Package : null));
        }

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        /// <summary>Registers the receiver; connectivity is a sticky broadcast, delivered at once.</summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Device.Receivers.Add(receiver);
            var sticky = filter.Actions.Contains(ConnectivityManager.ConnectivityAction) ? new Intent(ConnectivityManager.ConnectivityAction) : null;
            if (sticky != null)
                Device.Post(() =>
                {
                    if (Device.Receivers.Contains(receiver))
                        receiver.OnReceive(this, sticky);
                });
            return sticky;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver) => Device.Receivers.Remove(receiver);
    }

    public class ContextWrapper : Context
    {
        /// <summary>
        /// The base context is ignored, so calls reach this stub's own members; Android's
        /// ContextWrapper forwards every call to its base.
        /// </summary>
        public ContextWrapper(Context @base)
        {
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ActionTimeTick = "android.intent.action.TIME_TICK";
        public const string ActionTimeChanged = "android.intent.action.TIME_SET";
        public const string ActionTimezoneChanged = "android.intent.action.TIMEZONE_CHANGED";

        internal Type Component;
        internal string Action;
        internal Android.Net.Uri Data;
        internal ActivityFlags Flags;
        internal string Package, Referrer = Context.Package;
        private readonly List<string> categories = new List<string>();
        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(Context packageContext, Java.Lang.Class type) : this(packageContext, type.Type)
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public Intent PutExtra(string name, int value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, IParcelable value) { extras[name] = value; return this; }
        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
        public IParcelable GetParcelableExtra(string name) => extras.TryGetValue(name, out var v) ? v as IParcelable : null;
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddCategory(string category) { categories.Add(category); return this; }

        /// <summary>Names a class of this app's package; another package's class is not in this app.</summary>
        public Intent SetComponent(ComponentName component)
        {
            Package = component.PackageName;
            // A class of another package leaves Component null here, and only Package records it;
            // Android keeps the component whatever its package.
            Component = component.PackageName == Context.Package ? Device.AppType(component.ClassName) : null;
            return this;
        }

        /// <summary>
        /// The package is not compared here, unlike Android's filterEquals, which also compares the
        /// target package and the MIME type.
        /// </summary>
        internal bool FilterEquals(Intent other) =>
            Component == other.Component && Action == other.Action && Data?.ToString() == other.Data?.ToString() && categories.SequenceEqual(other.categories);
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            Actions.Add(action);
        }

        public void AddAction(string action) => Actions.Add(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);

        /// <summary>An explicit broadcast: a new receiver of the intent's class gets it.</summary>
        internal static void Deliver(Intent intent) =>
            ((BroadcastReceiver)System.Activator.CreateInstance(intent.Component)).OnReceive(Application.Context, intent);
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        internal string PackageName { get; }
        internal string ClassName { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        NoAnimation = 0x10000,
        NoUserAction = 0x40000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        NoHistory = 0x40000000
    }

    public class DialogClickEventArgs : EventArgs
    {
        internal DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public class ActivityNotFoundException : Java.Lang.Throwable
    {
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Landscape = 0, Portrait = 1 }

    public enum LaunchMode { SingleTask = 2 }

    [Flags]
    public enum ConfigChanges { KeyboardHidden = 0x20, Orientation = 0x80, ScreenSize = 0x400 }

    public enum Permission { Granted = 0 }

    [Flags]
    public enum PackageInfoFlags { Activities = 1 }

    /// <summary>This app is installed, and the app that started it, with a launcher activity.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // The version name is fixed at "1.0" and the flags are ignored; Android reads the
            // installed package's version and fills Activities only when the flag asks for them.
            if (packageName == Device.Referrer && packageName != null)
                return new PackageInfo { VersionName = "1.0", Activities = new[] { OtherApp() } };
            if (packageName != Context.Package)
                throw new NameNotFoundException();
            return new PackageInfo { VersionName = "1.0", Activities = Device.App.GetTypes().Where(t => typeof(Activity).IsAssignableFrom(t)).Select(Info).ToList() };
        }

        /// <summary>
        /// The intent is not matched: every main-launcher activity of the app, plus the referring
        /// app's, comes back whatever the intent asks. Android returns only activities whose
        /// filters match it.
        /// </summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
            Device.App.GetTypes().Where(t => t.GetCustomAttribute<ActivityAttribute>(false)?.MainLauncher == true).Select(Info)
                .Concat(Device.Referrer == null ? new ActivityInfo[0] : new[] { OtherApp() })
                .Select(a => new ResolveInfo { ActivityInfo = a }).ToList();

        private static ActivityInfo OtherApp() => new ActivityInfo { PackageName = Device.Referrer, Name = Device.Referrer + ".MainActivity" };

        private static ActivityInfo Info(Type type) => new ActivityInfo { PackageName = Context.Package, Name = type.FullName };

        public class NameNotFoundException : Java.Lang.Throwable
        {
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
        public IList<ActivityInfo> Activities { get; internal set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; internal set; }
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string Name { get; internal set; }
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's resources, read from Resources/ in its output folder by the names of its Resource class.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static string Folder => System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The file of a resource, e.g. drawable/name.png; null when there is none.</summary>
        internal static string File(string kind, int id)
        {
            var name = Device.ResName(kind, id);
            var folder = System.IO.Path.Combine(Folder, kind == "Animation" ? "anim" : kind.ToLowerInvariant());
            return name == null || !Directory.Exists(folder) ? null : Directory.GetFiles(folder, name + ".*").FirstOrDefault();
        }

        public Drawable GetDrawable(int id) => new BitmapDrawable(BitmapFactory.DecodeResource(this, id));

        /// <summary>
        /// A missing name throws InvalidOperationException from First; Android throws
        /// Resources.NotFoundException.
        /// </summary>
        public string GetString(int id) =>
            XDocument.Load(System.IO.Path.Combine(Folder, "values", "strings.xml")).Root.Elements("string")
                .First(e => (string)e.Attribute("name") == Device.ResName("String", id)).Value;

        public Configuration Configuration => new Configuration();

        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics();
    }

    public class Configuration : Java.Lang.Object
    {
        /// <summary>
        /// Always normal size here; Android reports the device's real screen size class.
        /// </summary>
        public ScreenLayout ScreenLayout => ScreenLayout.SizeNormal;
    }

    [Flags]
    public enum ScreenLayout { SizeSmall = 1, SizeNormal = 2, SizeMask = 15 }

    /// <summary>The app's Assets/ output folder.</summary>
    public class AssetManager : Java.Lang.Object
    {
        public System.IO.Stream Open(string fileName) => System.IO.File.OpenRead(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }
}
