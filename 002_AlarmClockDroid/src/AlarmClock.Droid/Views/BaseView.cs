/*
 * Runs the shared landscape activity behaviour: a double tap toggles screen brightness between
 * full and off, and the last choice is reapplied whenever a window regains focus. It also loops a
 * looping "gears" video with a limited number of restarts after errors, and decodes drawables off
 * the UI thread at a reduced sample size. OnCreate stores the layout service and typeface in
 * static fields, so the static LayoutBackgroundImageId and TypefaceAsh only give useful values
 * after some BaseView has been created.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AlarmClock.Droid.Services;
using AlarmClock.MVVM.Services;
using MvvmCross.Droid.Views;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;
using AlarmClock.MVVM;
using Android.Graphics.Drawables;
using Java.Lang;
using Exception = System.Exception;
using IComparer = System.Collections.IComparer;
using Android.Text;
using AlarmClock.Droid.Adapters;
using Android.Content;
using Android.Content.PM;
using Android.Provider;
using Java.IO;
using Uri = Android.Net.Uri;
using Color = Android.Graphics.Color;
using Environment = Android.OS.Environment;
using Java.Util;
using System.Threading.Tasks;
using Android.Media;
using Android.Text.Style;

namespace AlarmClock.Droid.Views
{
	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape)]
	public class BaseView : MvxActivity
	{
		private readonly GestureDetector detector;
		private VideoView gearsVideo;
		static ILayoutDataService layoutDataService;
		/// <summary>
		/// Counts restarts after playback errors; nothing here resets it, so the limit covers the
		/// life of this instance.
		/// </summary>
		int gearsErrorCounter = 0;
		int gearsMaxErrorCount = 5;
		 
		static Typeface typefaceAsh;

		public BaseView()
		{
			// The listener keeps a reference to this activity so a double tap can change this
			// window's brightness.
			var listner = new FancyGestureListener(this);
			detector = new GestureDetector(listner);
		}

		#region Lifecycle

		public override void OnWindowFocusChanged(bool hasFocus)
		{
			base.OnWindowFocusChanged(hasFocus);
			try
			{
				var layout = this.Window.Attributes;
				// With no recorded brightness, the window's current value is written back
				// unchanged.
				layout.ScreenBrightness = MyGlobals.LastScreenBrightness ?? layout.ScreenBrightness;
				this.Window.Attributes = layout;
			}
			catch (Exception ex)
			{
				Mvx.Error(ex.ToString());
			}
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			return detector.OnTouchEvent(e);
		}

		/// <summary>
		/// Returns 0 while no activity has resolved the service yet. With an empty store, a digital
		/// layout is inserted first. The analog background is chosen only for a stored layout with
		/// a nonzero Id that is not digital.
		/// </summary>
		public static int LayoutBackgroundImageId
		{
			get
			{
				if (layoutDataService != null)
				{
					if (layoutDataService.Count == 0)
					{
						layoutDataService.Insert(new MVVM.Services.ClockLayout { IsDigital = true });
					}
				}
				if (layoutDataService == null)
				{
					return 0;
				}
				var layout = layoutDataService.Get();
				if (layout.Id != 0 && layout.IsDigital == false)
				{
					return Resource.Drawable.analog_background;
				}
				return Resource.Drawable.background_1;
			}
		}

		public void StartGears(VideoView videoView)
		{
			gearsVideo = videoView;
			gearsVideo.SetVideoURI(Uri.Parse("android.resource://" + PackageName + "/" + Resource.Raw.loader2));
			// Removing the handlers before adding them keeps repeated StartGears calls, such as
			// the retries from GearsVideo_OnError, from attaching them twice.
			gearsVideo.Prepared -= GearsVideoOnPrepared;
			gearsVideo.Prepared += GearsVideoOnPrepared;
			gearsVideo.Error -= GearsVideo_OnError;
			gearsVideo.Error += GearsVideo_OnError;
		}

		public void StopGears()
		{
			gearsVideo.Error -= GearsVideo_OnError;
			gearsVideo.Prepared -= GearsVideoOnPrepared;
			gearsVideo.StopPlayback();
			gearsVideo.Dispose();
		}

		public void PauseGears()
		{
			gearsVideo.Pause();
		}

		public void PlayGears()
		{
			gearsVideo.Start();
		}
		
		void GearsVideoOnPrepared(object sender, System.EventArgs args)
		{
			(sender as MediaPlayer).Looping = true;
			gearsVideo.Start();
		}

		void GearsVideo_OnError(object sender, System.EventArgs args)
		{
			Android.Util.Log.Debug("DORVEFEN Yoga Alarm Clock", "GearsVideo_OnError");
			// The post-increment compares the old value, so the checks at 0 through 5 pass and
			// give six restarts; the seventh error stops them.
			if (gearsErrorCounter++ <= gearsMaxErrorCount)
			{
				StartGears(gearsVideo);
			}
		}

		protected void SetBackgroundOptimizedBitmap(int viewId, int drawableId, int reqWidth, int reqHeight, 
			float densityRatio = 1f)
		{
			try
			{
				Task.Factory.StartNew(() =>
				{
					// The requested size is multiplied by densityRatio before decoding, e.g. 123 x
					// 56 at ratio 2 asks for 246 x 112.
					var resizedBitMap = DecodeFile(drawableId, (int)(reqWidth * densityRatio), (int)(reqHeight * densityRatio));
					// Views may only be touched on the UI thread, so only the decoding runs in the
					// background task.
					RunOnUiThread(() =>
					{
						using (var drawable = new BitmapDrawable(resizedBitMap))
						{
							this.FindViewById(viewId).SetBackgroundDrawable(drawable);
						}
						resizedBitMap.Dispose();
					});
				});
			}
			catch (System.Exception ex)
			{
				var t = ex.Message;
			}
		}
		protected void SetImageOptimizedBitmap(int viewId, int drawableId, int reqWidth, int reqHeight, string viewClassName)
		{
			try
			{
				Task.Factory.StartNew(() =>
				{
					var resizedBitMap = DecodeFile(drawableId, reqWidth, reqHeight);
					RunOnUiThread(() =>
					{
						using (var drawable = new BitmapDrawable(resizedBitMap))
						{
							// Any other class name leaves the view unchanged.
							if (viewClassName == "ImageView")
							{
								this.FindViewById<ImageView>(viewId).SetImageDrawable(drawable);
							}
							else if (viewClassName.Equals("ImageButton"))
							{
								this.FindViewById<ImageButton>(viewId).SetImageDrawable(drawable);
							}
							drawable.Dispose();
						}
						resizedBitMap.Dispose();
					});
				});
			}
			catch (System.Exception ex)
			{
				var t = ex.Message;
			}
		}

		protected Bitmap DecodeFile(int drawableId, int width, int height)
		{
			// The first decode only reads the image size into options and builds no bitmap.
			var options = new BitmapFactory.Options { InJustDecodeBounds = true };
			using (var bm = BitmapFactory.DecodeResource(Resources, drawableId, options))
			{
			}
			int scale = 1;
			// The sample size doubles until both sides fit. For example, 1000 x 600 into 300 x 200
			// goes 1 (600 > 200), 2 (300 > 200), 4 (150 and 250 fit), so the decode is about 250 x
			// 150.
			while (((float)options.OutHeight / scale > height) || ((float)options.OutWidth / scale > width))
			{
				scale *= 2;
			}
			options.InSampleSize = scale;
			options.InJustDecodeBounds = false;
			return BitmapFactory.DecodeResource(Resources, drawableId, options);
		}

		protected Bitmap ScaledGreaterBitmap(Bitmap bitmap, int reqWidth, int reqHeight)
		{
			// Upscales only when either side is below the request, and then stretches to exactly
			// the requested size without keeping the aspect ratio.
			if ((bitmap.Width < reqWidth) || (bitmap.Height < reqHeight))
			{
				bitmap = Bitmap.CreateScaledBitmap(bitmap, reqWidth, reqHeight, false);
			}
			return bitmap;
		}

		public Typeface TypefaceAsh(Context context)
		{
			return typefaceAsh;
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			GC.Collect();
			// Kept static so LayoutBackgroundImageId can read it without an instance.
			layoutDataService = Mvx.Resolve<ILayoutDataService>();
			typefaceAsh = Typeface.CreateFromAsset(Assets,"DCC-Ash.otf");
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			GC.Collect();
		}
		#endregion

	}
	
	public class FancyGestureListener : GestureDetector.SimpleOnGestureListener
	{
		private readonly BaseView window;

		public FancyGestureListener(BaseView window)
		{
			this.window = window;
		}

		public override bool OnDoubleTap(MotionEvent e)
		{
			try
			{
				var layout = window.Window.Attributes;
				// The toggle goes to 0 above 0.5 and to 1 otherwise. Android's default of -1 (no
				// override) therefore becomes 1, then 0, then 1 again.
				layout.ScreenBrightness = layout.ScreenBrightness > 0.5f ? 0f : 1f;
				// Recorded so OnWindowFocusChanged can reapply the choice in whichever activity
				// gets focus next.
				MyGlobals.LastScreenBrightness = layout.ScreenBrightness;
				window.Window.Attributes = layout;
			}
			catch (Exception ex)
			{
				Mvx.Error(ex.ToString());
			}
			return true;
		}

		public override bool OnDown(MotionEvent e)
		{
			// Returning true marks the down event as handled, so OnTouchEvent reports the touch as
			// consumed.
			return true;
		}
	}
}
