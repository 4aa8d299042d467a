/*
 * A SeekBar that paints a white, centre-aligned text label over itself at a horizontal position
 * that follows the current progress. The font size comes from the screen ratios in MyGlobals. Each
 * size change applies it to the paint and also sets the baseline y. SetOverlayText stores the
 * label and invalidates. textPaint, overlayText, fontSize and the two space values are static, so
 * all instances share them and each constructor that creates a paint replaces it for every bar.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;


namespace AlarmClock.Droid.Services
{
	public class DownloadSeekbar : SeekBar
	{
		static float fontSize;
		private static int textMargin = 6;
		private static int leftPlusRightTextMargins = textMargin + textMargin;
		private float y;

		private float baseWidthRatio = (float)MyGlobals.screenWidth / (float)MyGlobals.baseScreenWidth;
		private float baseHeightRatio = (float)MyGlobals.screenHeight / (float)MyGlobals.baseScreenHeight;
		private float densityRatio = MyGlobals.density / MyGlobals.baseDensity;
		static float rightSpace = 0;
		static float leftSpace = 0;
		protected static string overlayText;
		protected static Paint textPaint;

		public DownloadSeekbar(Context context) : base(context)
		{
			textPaint = new Paint(PaintFlags.AntiAlias);
			textPaint.SetARGB(255, 255, 255, 255);
			textPaint.TextAlign = Paint.Align.Center;

			InitializeSeekbar();
		}


		public DownloadSeekbar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			textPaint = new Paint(PaintFlags.AntiAlias);
			textPaint.SetARGB(255, 255, 255, 255);
			textPaint.TextAlign = Paint.Align.Center;

			InitializeSeekbar();
		}


		protected DownloadSeekbar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{

		}


		public DownloadSeekbar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{

		}


		public void InitializeSeekbar()
		{
			// Takes the smaller of the two ratios; on the 1280x800 base screen both are 1, so the
			// font size is 18.
			float commonRatio = (baseHeightRatio < (baseWidthRatio)) ? baseHeightRatio : baseWidthRatio;
			fontSize = 18 * commonRatio;
		}


		public DownloadSeekbar(Context context, Typeface typefaceAsh, float smallRatio, float densityRatio, float rightSpace = 0, float leftSpace = 0, string overlayText = "0.0 MB") : base(context)
		{
		}


		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			//Leave space for margins
			base.OnSizeChanged(w, h, oldw, oldh);
			SetFontSmallEnoughToFit(w - leftPlusRightTextMargins);
			// Puts the baseline half the text size below the vertical middle so the text sits
			// roughly centred; for example, a height of 40 and a text size of 18 give a y of 29.
			y = (h + textPaint.TextSize) / 2;
		}


		protected void SetFontSmallEnoughToFit(int width)
		{
			textPaint.TextSize = fontSize;
		}


		public void SetOverlayText(string text)
		{
			overlayText = text;

			this.Invalidate();
		}


		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);
			canvas.Save();
			float textLength = textPaint.MeasureText(overlayText);
			int cut = Progress;
			int max = Max;
			// Progress as a fraction of Max; a Max of 0 makes this NaN or infinity.
			double progress = ((double)cut) / ((double)max);

			//Handle the case where the bitmap is smaller than the width of the seekbar.
			float newCut = ((float)progress) * Width;

			// rightSpace and leftSpace shift the label inward near each end, with the weights
			// switching at the halfway point. Both stay 0 unless assigned, so newCut is progress
			// times Width; for example, 30 of 100 on a 400-pixel bar gives 120.
			if (progress < 0.5)
			{
				newCut += rightSpace * (1 - (float)progress);
				newCut -= leftSpace * (float)progress;
			}
			else
			{
				newCut -= rightSpace * (float)progress;
				newCut += leftSpace * (1 - (float)progress);
			}

			// The paint is centre-aligned, so newCut is the centre of the label.
			canvas.DrawText(overlayText, newCut, y, textPaint);

			canvas.Restore();

		}

	}
}
