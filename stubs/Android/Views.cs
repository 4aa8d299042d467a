// Stand-in for Mono.Android's Android.Views (.Animations, .InputMethods): views keep the state the app sets
// and raise Click; layouts are inflated from the app's Resources/layout/*.xml; drawing and measuring do nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;
using Android.Widget;
using StandIn;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        /// <summary>The layout's local:MvxBind text, and a hook the binding uses to hear the view change.</summary>
        internal string Binding;
        internal Action Changed;
        internal IOnTouchListener TouchListener;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyle) : this(context) { }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) { }

        public Context Context { get; }
        public int Id { get; set; }
        private ViewStates visibility;
        private Drawable background;
        public ViewStates Visibility { get => visibility; set { Device.Touch(); visibility = value; } }
        public bool Enabled { get; set; } = true;
        public Drawable Background { get => background; set { Device.Touch(); background = value; } }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public float Rotation { get; set; }
        public float PivotX { get; set; }
        public float PivotY { get; set; }
        // as large as its background image (as a view that wraps its content), else nothing
        public int Width => (Background as BitmapDrawable)?.Bitmap?.Width ?? 0;
        public int Height => (Background as BitmapDrawable)?.Bitmap?.Height ?? 0;
        /// <summary>
        /// Always null in this stub, while Android gives the window's token once the view is
        /// attached.
        /// </summary>
        public IBinder WindowToken => null;
        public Resources Resources => Context.Resources;

        public event EventHandler Click;

        public bool PerformClick()
        {
            Clicked();
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        internal virtual void Clicked() { }

        public View FindViewById(int id) => Find(id);
        public T FindViewById<T>(int id) where T : View => (T)Find(id);
        internal virtual View Find(int id) => Id == id ? this : null;

        public void SetBackgroundDrawable(Drawable d) => Background = d;
        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetBackgroundResource(int resid) => Background = Resources.GetDrawable(resid);
        public void StartAnimation(Animations.Animation animation) => animation.Start();
        public void SetOnTouchListener(IOnTouchListener l) => TouchListener = l;
        public void SetPadding(int left, int top, int right, int bottom) { }
        /// <summary>
        /// The array is left as passed, while Android fills it with the view's position on the
        /// screen.
        /// </summary>
        public void GetLocationOnScreen(int[] location) { }
        public void BringToFront() { }
        public void RequestLayout() { }
        public void Invalidate() { }
        public bool RequestFocus() => true;

        protected virtual void OnDraw(Canvas canvas) { }
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) { }
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { }
        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { }
        /// <summary>
        /// Gives size whatever the spec's mode, while Android caps size at the spec's size or
        /// replaces it with that size.
        /// </summary>
        public static int ResolveSize(int size, int measureSpec) => size;

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public static class MeasureSpec
        {
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
        }
    }

    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context) { }
        public void SetZOrderMediaOverlay(bool isMediaOverlay) { }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public DescendantFocusability DescendantFocusability { get; set; }
        public int ChildCount => Children.Count;
        public View GetChildAt(int index) => Children[index];
        public void AddView(View child) => Children.Add(child);
        internal override View Find(int id) => base.Find(id) ?? Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width = WrapContent, int height = WrapContent)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width = WrapContent, int height = WrapContent) : base(width, height) { }

            public int LeftMargin { get; set; }
            public int RightMargin { get; set; }
            public int TopMargin { get; set; }
            public int BottomMargin { get; set; }
        }
    }

    /// <summary>Inflates the app's layout files: element name → view type (a short Android name or a class of
    /// the app), android:id → Resource.Id, android:text, android:visibility, android:max, local:MvxBind.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context context;

        internal LayoutInflater(Context context)
        {
            this.context = context;
        }

        public View Inflate(int resource, ViewGroup root)
        {
            var view = Inflate(context, resource);
            if (root == null)
                return view;
            root.AddView(view);
            return root;
        }

        internal static View Inflate(Context context, int resource)
        {
            // A missing layout throws InvalidOperationException here, while Android throws
            // Resources.NotFoundException.
            var file = Resources.File("Layout", resource) ?? throw new InvalidOperationException("No layout file for resource " + resource);
            return Build(context, XDocument.Load(file).Root);
        }

        private static View Build(Context context, XElement element)
        {
            string name = element.Name.LocalName;
            var type = name.Contains('.') ? Device.AppType(name)
                : typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name);
            if (type == null)
                throw new InvalidOperationException("No view type " + name);
            var withAttrs = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            var view = (View)(withAttrs != null ? withAttrs.Invoke(new object[] { context, null }) : System.Activator.CreateInstance(type, context));
            foreach (var a in element.Attributes())
            {
                string value = a.Value;
                switch (a.Name.LocalName)
                {
                    case "id": view.Id = Device.ResId("Id", value.Substring(value.IndexOf('/') + 1)); break;
                    case "text": ((TextView)view).Text = value; break;
                    case "max": ((ProgressBar)view).Max = int.Parse(value); break;
                    case "background":
                        view.Background = value.StartsWith("@drawable/") ? context.Resources.GetDrawable(Device.ResId("Drawable", value.Substring(10)))
                            : new Graphics.Drawables.ColorDrawable(Color.ParseColor(value));
                        break;
                    case "visibility": view.Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), value, true); break;
                    case "MvxBind": view.Binding = value; break;
                }
            }
            foreach (var child in element.Elements().Select(e => Build(context, e)))
            {
                // a child of a relative layout is laid out by its rules, as inflating gives it
                if (view is RelativeLayout)
                    child.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                ((ViewGroup)view).AddView(child);
            }
            return view;
        }
    }

    public class MotionEvent : Java.Lang.Object
    {
        internal MotionEvent(MotionEventActions action, float x = 0, float y = 0)
        {
            Action = action;
            RawX = x;
            RawY = y;
        }

        public MotionEventActions Action { get; }
        public float RawX { get; }
        public float RawY { get; }
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }

    /// <summary>Two touches down within the double-tap timeout are a double tap.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        private const int DoubleTapTimeout = 300;
        private readonly SimpleOnGestureListener listener;
        private long lastDown = long.MinValue / 2;

        public GestureDetector(IOnGestureListener listener)
        {
            this.listener = listener as SimpleOnGestureListener;
        }

        public bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action != MotionEventActions.Down || listener == null)
                return false;
            long now = Device.Now;
            bool second = now - lastDown <= DoubleTapTimeout;
            lastDown = second ? long.MinValue / 2 : now;
            // On the second touch only OnDoubleTap runs, while Android also calls OnDown for it; a
            // listener that is not a SimpleOnGestureListener gets no calls here.
            return second ? listener.OnDoubleTap(e) : listener.OnDown(e);
        }

        public interface IOnGestureListener
        {
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDoubleTap(MotionEvent e) => false;
            public virtual bool OnDown(MotionEvent e) => false;
        }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
        /// <summary>
        /// This method and AddFlags ignore their flags in this stub, while Android applies them to
        /// the window.
        /// </summary>
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { }
        public void AddFlags(WindowManagerFlags flags) { }
        public void SetSoftInputMode(SoftInput mode) { }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public float ScreenBrightness { get; set; } = -1f;
    }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 0x80, Fullscreen = 0x400, ShowWhenLocked = 0x80000, TurnScreenOn = 0x200000 }

    public enum WindowFeatures { NoTitle = 1 }

    [Flags]
    public enum SoftInput { AdjustPan = 0x20 }

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { CenterHorizontal = 1, CenterVertical = 16 }

    public enum MeasureSpecMode { }

    public enum DescendantFocusability { BlockDescendants = 0x60000 }
}

namespace Android.Views.Animations
{
    public static class AnimationUtils
    {
        /// <summary>An animation that ends after the android:duration of its Resources/anim file.</summary>
        public static Animation LoadAnimation(Context context, int id)
        {
            var file = Resources.File("Animation", id);
            return new Animation { Duration = file == null ? 0 : (long?)XDocument.Load(file).Root.Attributes().FirstOrDefault(a => a.Name.LocalName == "duration") ?? 0 };
        }
    }

    public class Animation : Java.Lang.Object
    {
        internal long Duration;
        private int run;
        private System.Threading.Timer pending;

        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        internal void Start()
        {
            int current = ++run;
            pending = Device.PostDelayed(Duration, () =>
            {
                if (current == run)
                    AnimationEnd?.Invoke(this, new AnimationEndEventArgs());
            });
        }

        /// <summary>
        /// Android raises AnimationEnd when a running animation is cancelled; here the pending end
        /// is dropped and no event comes.
        /// </summary>
        public void Cancel()
        {
            run++;
            Device.Cancel(pending);
        }

        public class AnimationEndEventArgs : EventArgs
        {
            internal AnimationEndEventArgs() { }
        }
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
        public bool ShowSoftInput(View view, ShowFlags flags) => true;
    }

    public enum HideSoftInputFlags { None = 0, NotAlways = 2 }

    public enum ShowFlags { }

    public enum ImeAction { Next = 5, Done = 6 }
}
