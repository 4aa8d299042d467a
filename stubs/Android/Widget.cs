// Stand-in for Mono.Android's Android.Widget: widgets keep their text, checked state, progress and adapter and
// raise the change events the app listens to; lists build a row per adapter item; toasts go to the device's list.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using StandIn;

namespace Android.Widget
{
    public class TextView : View
    {
        private string text = "";

        public TextView(Context context) : base(context) { }

        public string Text
        {
            get => text;
            set
            {
                // Assigning the current text again returns without raising Changed, and null is
                // stored as empty; Android's setText raises its text-change callbacks even when
                // the text is the same.
                if (text == (value ?? ""))
                    return;
                Device.Touch();
                text = value ?? "";
                Changed?.Invoke();
            }
        }

        public float TextSize { get; set; }
        /// <summary>
        /// Ignored in this stub; Android applies the typeface to the drawn text.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) { }
        /// <summary>
        /// Ignored here, while Android recolours the text.
        /// </summary>
        public void SetTextColor(Color color) { }
        /// <summary>
        /// The unit is ignored and the size is kept as given; Android converts it by the unit, and
        /// TextSize then reads back in pixels.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;

        /// <summary>
        /// Handlers are dropped and the event never fires, unlike Android, which raises it on an
        /// input-method action.
        /// </summary>
        public event EventHandler<EditorActionEventArgs> EditorAction { add { } remove { } }

        public class EditorActionEventArgs : EventArgs
        {
            public ImeAction ActionId { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CompoundButton : Button
    {
        private bool isChecked;

        public CompoundButton(Context context) : base(context) { }

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                Changed?.Invoke();
            }
        }

        internal override void Clicked() => Checked = !Checked;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
            internal CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        /// <summary>
        /// Both setters ignore the image; Android's ImageView shows it.
        /// </summary>
        public void SetImageDrawable(Drawable drawable) { }
        public void SetImageBitmap(Bitmap bm) { }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        private int progress, max = 100;

        public ProgressBar(Context context) : base(context) { }
        protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int Progress
        {
            get => progress;
            set
            {
                value = Math.Clamp(value, 0, max);
                if (progress == value)
                    return;
                progress = value;
                ProgressSet();
            }
        }

        public int Max
        {
            get => max;
            set
            {
                max = Math.Max(0, value);
                Progress = progress;
            }
        }

        /// <summary>
        /// Stored unclamped here; Android clamps secondary progress into the bar's range.
        /// </summary>
        public int SecondaryProgress { get; set; }

        internal virtual void ProgressSet() { }
    }

    public class AbsSeekBar : ProgressBar
    {
        public AbsSeekBar(Context context) : base(context) { }
        protected AbsSeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public void SetThumb(Drawable thumb) { }
    }

    public class SeekBar : AbsSeekBar
    {
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs, int defStyle) : base(context) { }
        protected SeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        /// <summary>
        /// The event arguments carry no progress value or from-user flag, unlike the
        /// Xamarin.Android ones.
        /// </summary>
        internal override void ProgressSet() => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs());

        internal void Track(bool start)
        {
            if (start)
                StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs());
            else
                StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs());
        }

        public class ProgressChangedEventArgs : EventArgs { internal ProgressChangedEventArgs() { } }
        public class StartTrackingTouchEventArgs : EventArgs { internal StartTrackingTouchEventArgs() { } }
        public class StopTrackingTouchEventArgs : EventArgs { internal StopTrackingTouchEventArgs() { } }
    }

    /// <summary>Plays through its own media player, which is the sender of Prepared, as on Android.</summary>
    public class VideoView : SurfaceView
    {
        internal readonly MediaPlayer Player = new MediaPlayer();
        private bool startWhenPrepared;

        public VideoView(Context context) : base(context)
        {
            Player.View = this;
            Player.Prepared += (s, e) =>
            {
                Prepared?.Invoke(Player, e);
                if (startWhenPrepared)
                    Player.Start();
            };
            Player.Completion += (s, e) => Completion?.Invoke(this, e);
            Player.Error += (s, e) => Error?.Invoke(Player, e);
        }

        public event EventHandler Prepared;
        public event EventHandler Completion;
        public event EventHandler<MediaPlayer.ErrorEventArgs> Error;

        public bool IsPlaying => Player.IsPlaying;
        public int CurrentPosition => Player.CurrentPosition;

        public void SetVideoURI(Android.Net.Uri uri)
        {
            Player.Reset();
            startWhenPrepared = false;
            Player.Open(uri);
            Player.PrepareAsync();
        }

        public void Start()
        {
            if (Player.IsPrepared)
                Player.Start();
            else
                startWhenPrepared = true;
        }

        public void Pause()
        {
            startWhenPrepared = false;
            Player.Pause();
        }

        public void StopPlayback()
        {
            startWhenPrepared = false;
            Player.Stop();
        }

        public void SeekTo(int msec) => Player.SeekTo(msec);
        public bool CanSeekForward() => Player.IsPrepared;
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public void AddRule(LayoutRules verb) { }
            public void AddRule(LayoutRules verb, int anchor) { }
        }
    }

    public enum LayoutRules { AlignLeft = 5, AlignTop = 6, AlignRight = 7, AlignBottom = 8, AlignParentLeft = 9, AlignParentRight = 11, CenterInParent = 13, CenterVertical = 15, RightOf = 1 }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        public class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context) { }

        public class LayoutParams : MarginLayoutParams
        {
            public void SetGravity(GravityFlags gravity) { }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class NumberPicker : LinearLayout
    {
        private int value;

        public NumberPicker(Context context) : base(context) { }

        /// <summary>
        /// Changing MinValue or MaxValue leaves Value untouched here; Android's NumberPicker moves
        /// the current value into the new range.
        /// </summary>
        public int MinValue { get; set; }
        public int MaxValue { get; set; }

        public int Value
        {
            get => value;
            set => this.value = Math.Clamp(value, MinValue, Math.Max(MinValue, MaxValue));
        }
    }

    public interface IListAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal readonly List<AbsListView> Lists = new List<AbsListView>();

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged() => Lists.ForEach(l => l.Refresh());
    }

    /// <summary>Holds one row per adapter item as its children, rebuilt (reusing the rows) when the data changes.</summary>
    public abstract class AbsListView : ViewGroup
    {
        private IListAdapter adapter;

        protected AbsListView(Context context) : base(context) { }

        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                (value as BaseAdapter)?.Lists.Add(this);
                Refresh();
            }
        }

        internal void Refresh()
        {
            var rows = Children.ToList();
            Children.Clear();
            for (int i = 0; i < (adapter?.Count ?? 0); i++)
                Children.Add(adapter.GetView(i, i < rows.Count ? rows[i] : null, this));
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
    }

    /// <summary>Shown toasts go to <see cref="Device.Toasts"/>.</summary>
    public class Toast : Java.Lang.Object
    {
        private string text;

        /// <summary>
        /// The duration is ignored and nothing is drawn; Show only records the text.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show()
        {
            lock (Device.Toasts)
                Device.Toasts.Add(text);
        }
    }

    public enum ToastLength { Short = 0, Long = 1 }
}
