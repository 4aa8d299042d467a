// Stand-in for Mono.Android's Android.Media: a media player records what it was given and whether it plays;
// preparing and seeking answer with Prepared / SeekComplete on the UI queue, a missing local file with an
// error, and a play that does not loop completes after MediaPlayer.Length (the media are blank placeholders).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Android.Content;
using StandIn;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        /// <summary>How long every medium plays, in milliseconds.</summary>
        internal const int Length = 5000;
        internal string Source;
        internal Android.Widget.VideoView View;
        internal bool IsPrepared;
        private readonly Stopwatch clock = new Stopwatch();
        private int run;
        private System.Threading.Timer pending;

        public event EventHandler Completion;
        public event EventHandler Prepared;
        public event EventHandler SeekComplete;
        public event EventHandler<ErrorEventArgs> Error;

        public bool Looping { get; set; }
        public bool IsPlaying { get; private set; }
        /// <summary>
        /// Every medium reports the same fixed length and a video size of 0 by 0, not values read
        /// from the medium as on Android.
        /// </summary>
        public int Duration => Source == null ? 0 : Length;
        public int VideoWidth => 0;
        public int VideoHeight => 0;
        internal int CurrentPosition => (int)Math.Min(clock.ElapsedMilliseconds, Length);

        /// <summary>A prepared player, or null when the medium cannot be opened.</summary>
        public static MediaPlayer Create(Context context, Android.Net.Uri uri)
        {
            var player = new MediaPlayer();
            if (!player.Open(uri))
                return null;
            player.IsPrepared = true;
            return player;
        }

        public static MediaPlayer Create(Context context, int resid) =>
            Create(context, Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + resid));

        public void SetDataSource(Context context, Android.Net.Uri uri)
        {
            if (!Open(uri))
                throw new Java.IO.FileNotFoundException(uri.ToString());
        }

        /// <summary>Takes the medium; a local file must exist (web and app resources are taken as they are).</summary>
        internal bool Open(Android.Net.Uri uri)
        {
            Source = uri.ToString();
            string path = Source.StartsWith("file://") ? Source.Substring(7) : Source;
            return path.Contains("://") || System.IO.File.Exists(path);
        }

        public void SetAudioStreamType(Stream streamtype) { }
        /// <summary>
        /// Returns at once and reports the outcome later on the UI queue, whereas Android's Prepare
        /// blocks until the medium is ready.
        /// </summary>
        public void Prepare() => PrepareAsync();

        public void PrepareAsync()
        {
            bool found = Source != null && Open(Android.Net.Uri.Parse(Source));
            Device.Post(() =>
            {
                if (Source == null)
                    return;
                IsPrepared = found;
                if (found)
                    Prepared?.Invoke(this, EventArgs.Empty);
                else
                    Error?.Invoke(this, new ErrorEventArgs());
            });
        }

        public void Start()
        {
            if (Source == null)
                return;
            if (!IsPlaying)
                lock (Device.Playing)
                    Device.Playing.Add(this);
            IsPlaying = true;
            clock.Start();
            Schedule(++run);
        }

        private void Schedule(int current)
        {
            pending = Device.PostDelayed(Length - CurrentPosition, () =>
            {
                if (current != run || !IsPlaying)
                    return;
                clock.Restart();
                if (Looping)
                {
                    Schedule(current);
                    return;
                }
                Stop();
                Completion?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Pause() => Halt();

        public void Stop()
        {
            Halt();
            clock.Reset();
        }

        public void Reset()
        {
            Stop();
            Source = null;
            IsPrepared = false;
        }

        public void Release() => Reset();

        /// <summary>
        /// msec is ignored and the play position does not move; only SeekComplete is posted.
        /// </summary>
        public void SeekTo(int msec)
        {
            Device.Post(() => SeekComplete?.Invoke(this, EventArgs.Empty));
        }

        public void SetVolume(float leftVolume, float rightVolume) { }

        private void Halt()
        {
            run++;
            Device.Cancel(pending);
            IsPlaying = false;
            clock.Stop();
            lock (Device.Playing)
                Device.Playing.Remove(this);
        }

        public class ErrorEventArgs : EventArgs
        {
            internal ErrorEventArgs() { }
        }
    }

    /// <summary>Keeps each stream's volume, on a scale of 0 to 15.</summary>
    public class AudioManager : Java.Lang.Object
    {
        private static readonly Dictionary<Stream, int> Volumes = new Dictionary<Stream, int>();

        public int GetStreamVolume(Stream streamType)
        {
            lock (Volumes)
                return Volumes.TryGetValue(streamType, out int v) ? v : 7;
        }

        /// <summary>
        /// The maximum is fixed at 15 and a stream never set reads 7; on Android both depend on the
        /// device and the stream.
        /// </summary>
        public int GetStreamMaxVolume(Stream streamType) => 15;

        public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags)
        {
            lock (Volumes)
                Volumes[streamType] = Math.Clamp(index, 0, 15);
        }

        public void SetStreamMute(Stream streamType, bool state) { }
    }

    public enum Stream { Music = 3, Alarm = 4 }

    [Flags]
    public enum VolumeNotificationFlags { RemoveSoundAndVibrate = 8 }
}
