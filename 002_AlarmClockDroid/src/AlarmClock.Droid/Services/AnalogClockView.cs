/*
 * Draws a clock face from a dial bitmap and several drawables, three of which are rotated by
 * values passed to SetClockHandAngles. All sizes come from availableWidth, which is derived from
 * the screen-size fields in MyGlobals, and each SetBounds call scales its coordinates by that
 * value. Initialize loads the drawables. OnDetachedFromWindow disposes them and nulls mDial, and
 * OnAttachedToWindow checks for that null to reload them. mChanged and mSeconds are one-shot flags
 * that OnDraw reads and clears; the dial and rotated drawables get new bounds only on a draw where
 * the matching flag was set.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AlarmClock.Droid.Services
{
	public class AnalogClockView : View
	{
		/// <summary>
		/// Starts true so the first OnDraw gives mSecondHand its bounds; OnDraw clears it and
		/// OnAttachedToWindow sets it again after a reload.
		/// </summary>
		bool mSeconds = true;
		/// <summary>
		/// All six are disposed together when the view is detached, but only mDial is nulled
		/// afterwards, so mDial alone marks that a reload is needed.
		/// </summary>
		Drawable mHourHand, mMinuteHand, mSecondHand, mDial, DallasHalfBody, DallasWaist;
		/// <summary>
		/// Raw pixel size of the dial resource, read from its header in DecodeFile before sampling;
		/// it stays 0 until that call and is the size OnMeasure asks for.
		/// </summary>
		int mDialWidth;
		int mDialHeight;
		bool mAttached;
		/// <summary>
		/// Raw inputs from SetClockHandAngles; OnDraw multiplies each by 57 to get the
		/// Canvas.Rotate degrees.
		/// </summary>
		float mMinutes;
		float mHour;
		float mSecond;
		/// <summary>
		/// Set by OnSizeChanged and after a reload; OnDraw reads and clears it in the same pass.
		/// </summary>
		bool mChanged;
		/// <summary>
		/// Available width left for the clock frame 
		/// </summary>
		int availableWidth;
		/// <summary>
		/// Always set equal to availableWidth, so the layout maths works on a square.
		/// </summary>
		int availableHeight;
		Context mContext;
		/// <summary>
		/// Device density over MyGlobals.baseDensity; used only to size the dial bitmap request.
		/// </summary>
		float densityRatio = 1.0f;


		public AnalogClockView(Context context) : base(context)
		{
			//Initialize Clock Properties
			Initialize(context);
		}


		public AnalogClockView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			//Initialize Clock Properties
			Initialize(context);
		}


		public AnalogClockView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			//Initialize Clock Properties
			Initialize(context);
		}


		/// <summary>
		/// Initialize all the properties of the clock
		/// </summary>
		/// <param name="context"></param>
		void Initialize(Context context)
		{
			// Must run first, because the dial decode below reads availableWidth and densityRatio.
			SetAvailableWidthHeight();

			Resources r = context.Resources;
			mContext = context;
			// The request is 1.89 times the layout size times density, so a base-size,
			// base-density screen asks for (int)(370*1.89) = 699 pixels square. Passing true
			// records the raw dial size in mDialWidth and mDialHeight.
			mDial = new BitmapDrawable(DecodeFile(Resource.Drawable.frame_1, (int)(availableWidth * densityRatio * 1.89f), (int)(availableHeight * densityRatio * 1.89f), true));
			//right hand
			mHourHand = r.GetDrawable(Resource.Drawable.hamlet);
			//left hand
			mMinuteHand = r.GetDrawable(Resource.Drawable.vittle);
			mSecondHand = r.GetDrawable(Resource.Drawable.sword);
			DallasHalfBody = r.GetDrawable(Resource.Drawable.dalles_just_head);
			DallasWaist = r.GetDrawable(Resource.Drawable.dallas_finger);
		}


		/// <summary>
		/// Get drawable from the resource.
		/// </summary>
		/// <param name="drawableId">Drawable identifier.</param>
		/// <param name="reqWidth">drawable's width</param>
		/// <param name="reqHeight">drawable's width</param>
		/// <returns></returns>
		Drawable GetDrawable(int drawableId, int reqWidth, int reqHeight)
		{
			Bitmap bitMap = DecodeFile(drawableId, reqWidth, reqHeight);
			return null;
		}


		/// <summary>
		/// Decode the specified drawableId, reqWidth, reqHeight and setDialWidthHeight.
		/// </summary>
		/// <returns>The file.</returns>
		/// <param name="drawableId">Drawable identifier.</param>
		/// <param name="width">reqired drawable's width</param>
		/// <param name="height">required drawable's width</param>
		/// <param name="setDialWidthHeight">determine dial drawable</param>
		Bitmap DecodeFile(int drawableId, int width, int height, bool setDialWidthHeight = false)
		{
			// Two-pass decode: with InJustDecodeBounds the first pass only fills OutWidth and
			// OutHeight, then InSampleSize is chosen and the second pass decodes the pixels.
			BitmapFactory.Options o = new BitmapFactory.Options();
			o.InJustDecodeBounds = true;
			using (var bitMap = BitmapFactory.DecodeResource(Resources, drawableId, o))
			{
			}
			if (setDialWidthHeight)
			{
				mDialWidth = o.OutWidth;
				mDialHeight = o.OutHeight;
			}
			int scale = 1;
			// Doubles the sample size until both sides fit. For example, a 2000x2000 resource with
			// a 699 request goes 1 → 2 (1000 is still over 699) → 4 (500), so it decodes at
			// 500x500.
			while ((float)o.OutHeight / scale > height || (float)o.OutWidth / scale > width)
				scale *= 2;
			o.InSampleSize = scale;
			o.InJustDecodeBounds = false;
			return BitmapFactory.DecodeResource(Resources, drawableId, o);
		}


		void SetAvailableWidthHeight()
		{
			// Scales a base of 370 by the smaller of the width and height ratios against the base
			// screen. For example, 1920x1080 gives min(1.5, 1.35) = 1.35, and 370*1.35 truncates
			// to 499.
			availableWidth = (int)(370 * Math.Min(
					(float)MyGlobals.screenWidth / (float)MyGlobals.baseScreenWidth,
					(float)MyGlobals.screenHeight / (float)MyGlobals.baseScreenHeight));
			availableHeight = availableWidth;

			//densityRatio
			densityRatio = MyGlobals.density / MyGlobals.baseDensity;
		}


		//Attach to the screen
		protected override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();

			// Guards against repeated attach callbacks reinitializing the view.
			if (!mAttached)
			{
				mAttached = true;
				//drawables disposed when detached are made again
				if (mDial == null)
				{
					// A null mDial means the drawables were disposed on detach. They are reloaded,
					// and both flags force fresh bounds on the next draw.
					Initialize(mContext);
					mChanged = mSeconds = true;
				}
				IntentFilter filter = new IntentFilter();

				filter.AddAction(Intent.ActionTimeTick);
				filter.AddAction(Intent.ActionTimeChanged);
				filter.AddAction(Intent.ActionTimezoneChanged);
			}
		}


		//Detach from the screen
		protected override void OnDetachedFromWindow()
		{
			base.OnDetachedFromWindow();
			mAttached = false;

			mDial.Dispose();
			mHourHand.Dispose();
			mMinuteHand.Dispose();
			mSecondHand.Dispose();
			DallasHalfBody.Dispose();
			DallasWaist.Dispose();
			// This null is the only signal OnAttachedToWindow uses to decide on a reload.
			mDial = null;
		}


		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			MeasureSpecMode widthMode = MeasureSpec.GetMode(widthMeasureSpec);
			int widthSize = MeasureSpec.GetSize(widthMeasureSpec);
			MeasureSpecMode heightMode = MeasureSpec.GetMode(heightMeasureSpec);
			int heightSize = MeasureSpec.GetSize(heightMeasureSpec);

			float hScale = 1.0f;
			float vScale = 1.0f;

			// Mode 0 is Unspecified. Under any other mode, the view shrinks only when the offered
			// size is smaller than the dial.
			if (widthMode != 0 && widthSize < mDialWidth)
			{
				hScale = (float)widthSize / (float)mDialWidth;
			}

			if (heightMode != 0 && heightSize < mDialHeight)
			{
				vScale = (float)heightSize / (float)mDialHeight;
			}

			// Using the smaller factor keeps the dial's aspect ratio. For example, a 1000x800 dial
			// offered 500x800 gives hScale 0.5 and vScale 1, so 500x400 goes to ResolveSize.
			float scale = Math.Min(hScale, vScale);

			SetMeasuredDimension(ResolveSize((int)(mDialWidth * scale), widthMeasureSpec),
					ResolveSize((int)(mDialHeight * scale), heightMeasureSpec));
		}


		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);
			mChanged = true;
		}


		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);
			bool changed = mChanged;

			if (changed)
			{
				mChanged = false;
			}

			bool seconds = mSeconds;

			if (seconds)
			{
				mSeconds = false;
			}
			// Centre of the square layout, used as the rotation pivot.
			int newWidth = availableWidth / 2;
			int newHeight = availableHeight / 2;
			Drawable dial = mDial;
			// dialWidth is always 931/370 of availableWidth, so for any positive availableWidth
			// the test below is true and the canvas is scaled by about 370/931.
			int dialWidth = (int)(931f * availableWidth / 370);
			int dialHeight = (int)(931f * availableHeight / 370);
			bool scaled = false;
			if (availableWidth < dialWidth || availableHeight < dialHeight)
			{
				scaled = true;
				float scale = Math.Min((float)availableWidth / (float)dialWidth,
										(float)availableHeight / (float)dialHeight);
				canvas.Save();
				canvas.Scale(scale, scale, newWidth / scale,
						newHeight / scale);
			}
			if (changed)
			{
				// These bounds run from -73/40 to 113/40 of availableWidth, past the layout square
				// on every side. They are reset only when changed is true; otherwise the earlier
				// bounds stay.
				dial.SetBounds((-73 * availableWidth) / 40, (-73 * availableHeight) / 40, 113 * availableWidth / 40, 113 * availableHeight / 40);
			}
			dial.Draw(canvas);

			canvas.Save();
			// Each rotated drawable has its own Save/Restore pair so rotations do not add up; the
			// second hand pivots on the centre.
			canvas.Rotate(mSecond * 57f, newWidth, newHeight);
			if (seconds)
			{
				mSecondHand.SetBounds(((93 * availableWidth) / 200), ((-213 * availableHeight) / 200), ((107 * availableWidth) / 200), ((availableHeight) / 2));
			}
			mSecondHand.Draw(canvas);
			canvas.Restore();

			canvas.Save();
			// The waist and half-body drawables are never rotated and get their bounds on every
			// draw.
			Drawable waist = DallasWaist;
			waist.SetBounds((90 * availableWidth / 370), (100 * availableHeight / 370), (275 * availableWidth / 370), (230 * availableHeight / 370));
			waist.Draw(canvas);
			canvas.Restore();

			canvas.Save();

			// The hour-hand pivot is offset right and up from the centre by 20/370 of
			// availableWidth, which is 20 pixels on a base-size screen.
			canvas.Rotate(mHour * 57f, newWidth + 20f * availableWidth / 370f, newHeight - 20f * availableHeight / 370f);
			Drawable hourHand = mHourHand;
			if (changed)
			{
				hourHand.SetBounds((253 * availableWidth / 1480), ((-9473 * availableHeight) / 7400), (1227 * availableWidth / 1480), (33 * availableHeight / 74));
			}
			hourHand.Draw(canvas);

			canvas.Restore();

			canvas.Save();
			canvas.Rotate(mMinutes * 57f,
					(newWidth),(newHeight));
			Drawable minuteHand = mMinuteHand;
			if (changed)
			{
				minuteHand.SetBounds((2584* availableWidth / 7400), (-217 * availableHeight) / 200, (5817 * availableWidth / 7400), (39 * availableHeight / 74));
			}
			minuteHand.Draw(canvas);
			canvas.Restore();

			// Drawn last, so it paints over the dial and all the rotated drawables.
			canvas.Save();
			Drawable halfBody = DallasHalfBody;
			halfBody.SetBounds((-63 * availableWidth) / 200, (-158 * availableHeight) / 200, (333 * availableWidth / 200), (189 * availableHeight / 370));
			halfBody.Draw(canvas);
			canvas.Restore();

			if (scaled)
			{
				// Pops the scaling Save made above and must stay paired with it, or the canvas
				// state stack is left unbalanced.
				canvas.Restore();
			}
		}


		/// <summary>
		/// Sets the clock hand angles and redraws the clock.
		/// </summary>
		/// <param name="HourAngle"></param>
		/// <param name="MinuteAngle"></param>
		/// <param name="SecondAngle"></param>
		public void SetClockHandAngles(float HourAngle, float MinuteAngle, float SecondAngle)
		{
			// Only stores the raw values; Invalidate schedules the OnDraw that turns them into
			// rotations.
			mHour = HourAngle;
			mMinutes = MinuteAngle;
			mSecond = SecondAngle;
			Invalidate();
		}
	}
}
