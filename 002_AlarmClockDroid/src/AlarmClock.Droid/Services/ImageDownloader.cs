/*
 * An AsyncTask that downloads one image URL on a background thread, scales it to a size derived
 * from the MyGlobals screen ratios, and sets it as the background of an ImageView. The view is
 * held only through a weak reference. On cancellation, a non-200 status or any exception, the view
 * gets a flat grey background instead.
 */
using System;
using System.IO;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Java.Net;
using Org.Apache.Http.Client;
using Org.Apache.Http.Client.Methods;
using Org.Apache.Http.Impl.Client;
using Android.Net.Http;
using Org.Apache.Http;

namespace AlarmClock.Droid.Services
{
	public class ImageDownloaderTask : AsyncTask<string, int, Drawable>
	{
		private readonly WeakReference imageViewReference;

		/// <summary>
		/// These are static, so each new task overwrites the target size for any task still
		/// running.
		/// </summary>
		static int height;
		static int width;


		public ImageDownloaderTask(ImageView imageView)
		{
			imageViewReference = new WeakReference(imageView);
			float densityRatio = MyGlobals.density / MyGlobals.baseDensity;
			float baseWidthRatio = (float)MyGlobals.screenWidth / (float)MyGlobals.baseScreenWidth;
			float baseHeightRatio = (float)MyGlobals.screenHeight / (float)MyGlobals.baseScreenHeight;
			// On a base-size screen at base density this gives 95x53 pixels.
			width = (int)(95.85f * baseWidthRatio * densityRatio);
			height = (int)(53.25f * baseHeightRatio * densityRatio);
		}


		protected override Drawable RunInBackground(params string[] @params)
		{
			// Only the first parameter is used, as the URL.
			var bitmap = downloadBitmap(@params[0]);

			if (bitmap != null)
			{
				return new BitmapDrawable(bitmap);
			}
			return null;
		}


		protected override void OnPostExecute(Drawable result)
		{
			if (IsCancelled)
			{
				result = null;
			}

			if (imageViewReference != null)
			{
				// The view may have been collected during the download; in that case the result is
				// dropped.
				ImageView imageView = imageViewReference.Target as ImageView;

				if (imageView != null)
				{
					if (result != null)
					{
						imageView.SetBackgroundDrawable(result);
					}
					else
					{
						imageView.SetBackgroundColor(new Color(204, 204, 204));
					}
				}
			}

			base.OnPostExecute(result);
		}


		static Bitmap downloadBitmap(string url)
		{
			AndroidHttpClient client = AndroidHttpClient.NewInstance("Android");
			HttpGet getRequest = new HttpGet(url);

			try
			{
				IHttpResponse response = client.Execute(getRequest);
				int statusCode = response.StatusLine.StatusCode;

				// Any status other than 200 returns null without reading the body.
				if (statusCode != 200)
				{
					Android.Util.Log.Debug("Wakeup Alarm Clock", "Error " + statusCode + " while retrieving bitmap " + url);
					return null;
				}

				IHttpEntity entity = response.Entity;

				if (entity != null)
				{
					Stream inputStream = null;

					try
					{
						inputStream = entity.Content;
						Bitmap bitmap = BitmapFactory.DecodeStream(inputStream);
						// Scaled without filtering to the static width and height.
						bitmap = Bitmap.CreateScaledBitmap(bitmap, width, height, false);
						return bitmap;
					}
					finally
					{
						if (inputStream != null)
						{
							inputStream.Close();
						}
						// Runs even when decoding throws, so the entity's content is always
						// consumed.
						entity.ConsumeContent();
					}
				}
			}
			catch (Exception)
			{
				getRequest.Abort();
				Android.Util.Log.Debug("Wakeup Alarm Clock", "Error while retrieving bitmap from " + url);
			}
			finally
			{
				if (client != null)
				{
					// Closes the client on every path, including the early null return.
					client.Close();
				}
			}
			return null;
		}

	}
}
