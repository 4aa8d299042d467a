/*
 * Binds one video grid cell to a VideoFileModel. The constructor looks up the cell's child views
 * and sets their typeface. UpdateAsync then fills the picture layer: grey for the random entry, a
 * thumbnail for a remote file, or the local video itself. It also styles the title and check box
 * according to selection. Binding a selected item writes its position into the shared alarm or
 * power-nap video index and clears the matching audio index. The current field lets a thumbnail
 * that finishes after the cell was rebound be dropped.
 */
using System;
using System.IO;

using AlarmClock.MVVM.Support;

using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Views;
using Android.Widget;

namespace AlarmClock.Droid.Services
{
    /// <summary>
    /// Deriving from Java.Lang.Object lets an instance be handed to Android APIs that take a Java
    /// object.
    /// </summary>
    public class VideoGridItemHolder : Java.Lang.Object
    {
        private bool IsPowerNap;
        private Typeface TypefaceAsh;
        private string FilesDirectory;
        /// <summary>
        /// The last model passed to UpdateAsync; it is compared after the thumbnail await.
        /// </summary>
        private VideoFileModel current;

        public VideoGridItemHolder(View view, bool isPowerNap, Typeface typefaceAsh, int position, string filesDirectory)
        {
            View = view;

            VideoGridItemCheckBox = view.FindViewById<CheckBox>(Resource.Id.VideoGridItemCheckBox);
            VideoGridItemVideo = view.FindViewById<VideoView>(Resource.Id.VideoGridItemVideo);
            VideoGridItemBackground = view.FindViewById<ImageView>(Resource.Id.VideoGridItemBackground);
            VideoGridItemImage = view.FindViewById<ImageView>(Resource.Id.VideoGridItemImage);
            VideoGridItemCategoryText = view.FindViewById<TextView>(Resource.Id.VideoGridItemCategoryText);
            VideoGridItemTitleText = view.FindViewById<TextView>(Resource.Id.VideoGridItemTitleText);

            IsPowerNap = isPowerNap;
            TypefaceAsh = typefaceAsh;
            FilesDirectory = filesDirectory;

            VideoGridItemCategoryText.SetTypeface(TypefaceAsh, TypefaceStyle.Normal);
            VideoGridItemTitleText.SetTypeface(TypefaceAsh, TypefaceStyle.Normal);
        }

        public View View { get; private set; }

        public CheckBox VideoGridItemCheckBox { get; private set; }
        public VideoView VideoGridItemVideo { get; private set; }
        public ImageView VideoGridItemBackground { get; private set; }
        public ImageView VideoGridItemImage { get; private set; }
        public TextView VideoGridItemCategoryText { get; private set; }
        public TextView VideoGridItemTitleText { get; private set; }

        /// <summary>
        /// Callers cannot await an async void method. When a thumbnail is downloaded, the title,
        /// colour and selection steps below run only after that download completes.
        /// </summary>
        public async void UpdateAsync(VideoFileModel videoFileModel, int position, Bitmap memoryBitmap = null)
        {
            current = videoFileModel;
            if (!videoFileModel.IsRandom)
            {
                if (!videoFileModel.IsLocal && !string.IsNullOrWhiteSpace(videoFileModel.ThumbnailUrl))
                {
                    // A bitmap supplied by the caller is used directly and skips the network.
                    if (memoryBitmap != null)
                    {
                        using (BitmapDrawable bitmapDrawable = new BitmapDrawable(memoryBitmap))
                        {
                            VideoGridItemBackground.SetBackgroundDrawable(bitmapDrawable);
                            bitmapDrawable.Dispose();
                        }

                        VideoGridItemBackground.Visibility = ViewStates.Visible;
                        VideoGridItemBackground.BringToFront();
                    }
                    else if (MyGlobals.networkState == Android.Net.NetworkInfo.State.Connected)
                    {
                        using (Bitmap bitmap = await GetBitmapAsyncFromURL(videoFileModel.ThumbnailUrl))
                        {
                            // Skips a failed download, and also a result for a model that is no
                            // longer bound to this cell.
                            if (bitmap != null && current == videoFileModel)
                            {
                                using (BitmapDrawable bitmapDrawable2 = new BitmapDrawable(bitmap))
                                {
                                    VideoGridItemBackground.SetBackgroundDrawable(bitmapDrawable2);
                                    bitmapDrawable2.Dispose();
                                }

                                VideoGridItemBackground.Visibility = ViewStates.Visible;
                                VideoGridItemBackground.BringToFront();
                            }
                        }
                    }

                    // A remote item shows its thumbnail and never the video view.
                    VideoGridItemVideo.Visibility = ViewStates.Invisible;
                }
                else if (videoFileModel.IsLocal)
                {
                    VideoGridItemBackground.Visibility = ViewStates.Invisible;

                    // A local file is played from FilesDirectory joined with the model's FileName.
                    Android.Net.Uri videoURI = Android.Net.Uri.Parse(System.IO.Path.Combine(FilesDirectory, videoFileModel.FileName));

                    VideoGridItemVideo.Visibility = ViewStates.Visible;
                    VideoGridItemVideo.BringToFront();
                    VideoGridItemVideo.SetZOrderMediaOverlay(true);
                    
                    VideoGridItemVideo.SetVideoURI(videoURI);
                    // Removing the handler before adding it keeps exactly one Prepared handler,
                    // however often the cell is rebound.
                    VideoGridItemVideo.Prepared -= VideoGridItemVideo_Prepared;
                    VideoGridItemVideo.Prepared += VideoGridItemVideo_Prepared;
                }
            }
            else
            {
                VideoGridItemVideo.Visibility = ViewStates.Invisible;
                // The random entry has no media, only a flat grey background.
                VideoGridItemBackground.SetBackgroundColor(Color.Argb(255, 204, 204, 204));
                VideoGridItemBackground.Visibility = ViewStates.Visible;
                VideoGridItemBackground.BringToFront();
            }

            // The image overlay always ends up on top of whichever layer was shown.
            VideoGridItemImage.BringToFront();

            if (videoFileModel.IsSelected)
            {
                // A title of "clip.mp4" shows as "[clip]"; a title already in brackets is not
                // bracketed twice.
                VideoGridItemTitleText.Text = string.Format((videoFileModel.Title.StartsWith("[") && videoFileModel.Title.EndsWith("]")) ? "{0}" : "[{0}]", (System.IO.Path.GetFileNameWithoutExtension(videoFileModel.Title)));
                VideoGridItemTitleText.SetTextColor(Color.Argb(255, 21, 155, 215));
                VideoGridItemCategoryText.SetTextColor(Color.Argb(255, 21, 155, 215));
                VideoGridItemCheckBox.Checked = true;
				
                // Other code reads these shared indexes, for example
                // AlarmSelectedMediaValueConverter; selecting a video resets the matching audio
                // index to -1.
                if (IsPowerNap)
                {
                    MyGlobals.selectedVideoPowerNapIndex = position;
                    MyGlobals.selectedAudioPowerNapIndex = -1;
                }
                else
                {
                    MyGlobals.selectedVideoAlarmIndex = position;
                    MyGlobals.selectedAudioAlarmIndex = -1;
                }
            }
            else
            {
                // This changes the model itself: an unselected random entry that still has a
                // bracketed title gets its plain label back.
                if (videoFileModel.IsRandom && videoFileModel.Title.StartsWith("[") && videoFileModel.Title.EndsWith("]"))
                    videoFileModel.Title = "RANDOM VIDEO";

                VideoGridItemTitleText.Text = System.IO.Path.GetFileNameWithoutExtension(videoFileModel.Title);
                VideoGridItemTitleText.SetTextColor(Color.Argb(255, 213, 213, 213));
                VideoGridItemCategoryText.SetTextColor(Color.Argb(255, 213, 213, 213));
                VideoGridItemCheckBox.Checked = false;
            }
        }

        private void VideoGridItemVideo_Prepared(object sender, EventArgs e)
        {
            // Seeking to 1 ms after preparing shows a frame from the very start as a preview.
            VideoGridItemVideo.SeekTo(1);
            VideoGridItemVideo.BringToFront();
            VideoGridItemVideo.SetZOrderMediaOverlay(true);
            VideoGridItemImage.BringToFront();
        }

        /// <summary>
        /// Returns null for a blank URL or for any failure. The connection is opened on the
        /// caller's thread, while connecting and decoding run on the thread pool, and Disconnect
        /// runs in the finally block.
        /// </summary>
        private async System.Threading.Tasks.Task<Bitmap> GetBitmapAsyncFromURL(string imageURL)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(imageURL))
                {
                    Java.Net.URL url = new Java.Net.URL(imageURL);
                    Java.Net.HttpURLConnection con = (Java.Net.HttpURLConnection)url.OpenConnection();
                    con.DoInput = true;

                    return await System.Threading.Tasks.Task.Run(async () =>
                    {
                        try
                        {
                            con.Connect();
                            using (var stream = con.InputStream)
                                return await BitmapFactory.DecodeStreamAsync(stream);
                        }
                        finally
                        {
                            con.Disconnect();
                        }
                    });
                }

                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
