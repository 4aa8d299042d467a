// Stand-in for Mono.Android's Android.OS, Android.Util, Android.Runtime, Android.Manifest, Android.Net(.Http) and
// Org.Apache.Http: the device runs API 23, storage figures come from the real file system, the network is up,
// HTTP requests are real, timers and background tasks report on the UI queue. Also the namespaces the app's
// files import without using anything from them.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using StandIn;

namespace Android.OS
{
    public class NetworkOnMainThreadException : Java.Lang.Throwable
    {
    }

    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    public interface IParcelable
    {
    }

    public class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.M;
        }
    }

    public enum BuildVersionCodes { Kitkat = 19, M = 23 }

    public class PowerManager : Java.Lang.Object
    {
        public bool IsScreenOn => !Device.Locked;
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock { Tag = tag };

        /// <summary>Counts its acquires and releases; the device keeps the held ones in <see cref="Device.WakeLocks"/> and lists them on the screen.</summary>
        public class WakeLock : Java.Lang.Object
        {
            internal string Tag;
            private int count;

            public bool IsHeld => count > 0;

            public void Acquire()
            {
                lock (Device.WakeLocks)
                    if (count++ == 0)
                        Device.WakeLocks.Add(this);
            }

            /// <summary>
            /// Releasing a lock that is not held does nothing here, unlike Android, which throws
            /// for a reference-counted lock.
            /// </summary>
            public void Release()
            {
                lock (Device.WakeLocks)
                    if (count > 0 && --count == 0)
                        Device.WakeLocks.Remove(this);
            }
        }
    }

    [Flags]
    public enum WakeLockFlags { Partial = 1 }

    /// <summary>Free space of the file system holding the path, in 4 KB blocks.</summary>
    public class StatFs : Java.Lang.Object
    {
        public StatFs(string path)
        {
            AvailableBlocks = (int)Math.Min(int.MaxValue, new DriveInfo(path).AvailableFreeSpace / BlockSize);
        }

        public int AvailableBlocks { get; }
        public int BlockSize => 4096;
    }

    public static class Environment
    {
        public static Java.IO.File RootDirectory => new Java.IO.File("/");
        /// <summary>
        /// The app's own files directory, not shared external storage as on Android.
        /// </summary>
        public static Java.IO.File ExternalStorageDirectory => Android.App.Application.Context.FilesDir;
    }

    /// <summary>Ticks and finishes on the UI queue.</summary>
    public abstract class CountDownTimer : Java.Lang.Object
    {
        private readonly long millisInFuture, countDownInterval;
        private int run;
        private System.Threading.Timer pending;

        protected CountDownTimer(long millisInFuture, long countDownInterval)
        {
            this.millisInFuture = millisInFuture;
            this.countDownInterval = countDownInterval;
        }

        public abstract void OnFinish();
        public abstract void OnTick(long millisUntilFinished);

        public CountDownTimer Start()
        {
            int current = ++run;
            long end = Device.Now + millisInFuture;
            Device.Post(() => Tick(current, end));
            return this;
        }

        public void Cancel()
        {
            run++;
            Device.Cancel(pending);
        }

        private void Tick(int current, long end)
        {
            if (current != run)
                return;
            long left = end - Device.Now;
            if (left <= 0)
            {
                OnFinish();
                return;
            }
            OnTick(left);
            pending = Device.PostDelayed(Math.Min(countDownInterval, left), () => Tick(current, end));
        }
    }

    /// <summary>Runs in the background on the pool and posts its result to the UI queue.</summary>
    public abstract class AsyncTask<TParams, TProgress, TResult> : Java.Lang.Object
    {
        public bool IsCancelled { get; private set; }

        protected abstract TResult RunInBackground(params TParams[] @params);
        protected virtual void OnPostExecute(TResult result) { }

        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            // A second Execute runs the task again, where Android throws. There is no
            // OnPreExecute, and OnPostExecute still runs after Cancel, where Android calls
            // OnCancelled instead.
            Task.Run(() => RunInBackground(@params)).ContinueWith(t => Device.Post(() => OnPostExecute(t.Result)));
            return this;
        }

        /// <summary>
        /// Only sets the flag: the running work is not interrupted.
        /// </summary>
        public bool Cancel(bool mayInterruptIfRunning) => IsCancelled = true;
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);

        private static int Write(string level, string tag, string msg)
        {
            System.Diagnostics.Debug.WriteLine(level + "/" + tag + ": " + msg);
            // Returns 0, where Android returns the number of bytes written.
            return 0;
        }
    }

    public interface IAttributeSet
    {
    }

    public enum ComplexUnitType { Px = 0 }

    /// <summary>The device's screen: 1280 x 800 at density 1.33125.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels => 1280;
        public int HeightPixels => 800;
        public float Density => 1.33125f;
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name, string signature, string connector) { }
    }

    public enum JniHandleOwnership { DoNotTransfer = 0 }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string uri;

        private Uri(string uri)
        {
            this.uri = uri;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Host => System.Uri.TryCreate(uri, UriKind.Absolute, out var parsed) ? parsed.Host : null;

        public override string ToString() => uri;
    }

    /// <summary>The device is always on a network; whether a server answers is another matter.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        internal const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        /// <summary>
        /// Never null, even while the device is offline, unlike Android, which gives null when
        /// there is no active network. Only IsConnected follows the offline state.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo => new NetworkInfo();
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo() { }

        public bool IsConnected => !Device.Offline;
        public bool IsAvailable => true;
        public State GetState() => State.Connected;

        public enum State { Connected, Unknown }
    }
}

namespace Android.Net.Http
{
    using Org.Apache.Http;
    using Org.Apache.Http.Client.Methods;

    /// <summary>Real HTTP GETs.</summary>
    public sealed class AndroidHttpClient : Java.Lang.Object
    {
        private readonly HttpClient client = new HttpClient();

        public static AndroidHttpClient NewInstance(string userAgent) => new AndroidHttpClient();

        /// <summary>
        /// Only HttpGet requests work, because any other request fails the cast.
        /// </summary>
        public IHttpResponse Execute(IHttpUriRequest request) => new Response(client.GetAsync(((HttpGet)request).Uri).Result);

        public void Close() => client.Dispose();

        private class Response : IHttpResponse, IStatusLine, IHttpEntity
        {
            private readonly HttpResponseMessage message;

            public Response(HttpResponseMessage message)
            {
                this.message = message;
            }

            public IStatusLine StatusLine => this;
            public IHttpEntity Entity => this;
            public int StatusCode => (int)message.StatusCode;
            public Stream Content => message.Content.ReadAsStreamAsync().Result;
            public void ConsumeContent() => message.Dispose();
        }
    }
}

namespace Org.Apache.Http
{
    public interface IHttpResponse
    {
        IStatusLine StatusLine { get; }
        IHttpEntity Entity { get; }
    }

    public interface IStatusLine
    {
        int StatusCode { get; }
    }

    public interface IHttpEntity
    {
        Stream Content { get; }
        void ConsumeContent();
    }
}

namespace Org.Apache.Http.Client.Methods
{
    public interface IHttpUriRequest
    {
    }

    public class HttpGet : Java.Lang.Object, IHttpUriRequest
    {
        internal readonly string Uri;

        public HttpGet(string uri)
        {
            Uri = uri;
        }

        /// <summary>
        /// Does nothing, so a request in flight is not aborted, unlike Apache HttpClient.
        /// </summary>
        public void Abort() { }
    }
}

// Namespaces the app's files import and use nothing from.
namespace Android.Animation { internal static class Namespace { } }
namespace Android.Database { internal static class Namespace { } }
namespace Android.Hardware { internal static class Namespace { } }
namespace Android.Hardware.Camera2 { internal static class Namespace { } }
namespace Android.Hardware.Camera2.Params { internal static class Namespace { } }
namespace Android.Media.Projection { internal static class Namespace { } }
namespace Android.Provider { internal static class Namespace { } }
namespace Android.Telephony { internal static class Namespace { } }
namespace Android.Text { internal static class Namespace { } }
namespace Android.Text.Style { internal static class Namespace { } }
namespace Android.Webkit { internal static class Namespace { } }
namespace Org.Apache.Http.Client { internal static class Namespace { } }
namespace Org.Apache.Http.Impl.Client { internal static class Namespace { } }
namespace MvvmCross.Droid { internal static class Namespace { } }
namespace MvvmCross.Platform.Droid.Views { internal static class Namespace { } }
