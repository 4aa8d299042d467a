/*
 * Fills the media picker's video grid. Each GetView inflates a new cell and builds a
 * VideoGridItemHolder from the view, the power nap flag, the typeface, the position and the files
 * folder. It then keeps the holder by position so the grid's videos can be paused or stopped
 * later. Previews open MediaPopupView with the item's URI, and downloads use the item's
 * DownloadUrl.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AlarmClock.Droid.Services;
using AlarmClock.Droid.Views;
using AlarmClock.MVVM;
using AlarmClock.MVVM.Support;

namespace AlarmClock.Droid.Adapters
{
    /// <summary>
    /// The video grid of the media picker: a local video shows its first frame, a remote one its thumbnail;
    /// a video preview opens full screen in MediaPopupView.
    /// </summary>
    public class VideoGridItemAdapter : MediaItemAdapter<VideoFileModel>
    {
        /// <summary>
        /// Keeps one holder per position. A later GetView for the same position replaces it, so
        /// only the newest holders are paused or stopped.
        /// </summary>
        private readonly Dictionary<int, VideoGridItemHolder> holders = new Dictionary<int, VideoGridItemHolder>();

        public VideoGridItemAdapter(Activity context, ObservableCollection<VideoFileModel> items, SettingsAudioVideoViewModel viewModel, GridView gridView, NetworkReceiver networkReceiver)
            : base(context, items, viewModel, networkReceiver, false)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = context.LayoutInflater.Inflate(Resource.Layout.VideoGridItem, null);
            var holder = new VideoGridItemHolder(view, viewModel.IsPowerNap, context.TypefaceAsh(context), position, context.FilesDir.AbsolutePath);
            holders[position] = holder;

            holder.VideoGridItemCategoryText.Text = items[position].Category;
            holder.UpdateAsync(items[position], position);

            view.Click += (sender, args) => Item_OnClick(position);
            return view;
        }

        protected override string DownloadUrl(VideoFileModel file)
        {
            return file.DownloadUrl;
        }

        protected override void Preview(VideoFileModel file)
        {
            var intent = new Intent(context, typeof(MediaPopupView));
            // The URI travels as an intent extra: either a local path under FilesDir or the remote
            // address.
            intent.PutExtra("uri", MediaUri(file));
            context.StartActivity(intent);
        }

        // Stops the first-frame videos of the grid at the given point.
        public void PauseMedia(int msec)
        {
            foreach (VideoGridItemHolder holder in holders.Values)
            {
                holder.VideoGridItemVideo.Pause();
                holder.VideoGridItemVideo.SeekTo(msec);
            }
        }

        public override void ReleaseResources()
        {
            base.ReleaseResources();
            foreach (VideoGridItemHolder holder in holders.Values)
                holder.VideoGridItemVideo.StopPlayback();
            // Cleared so that holders whose playback was stopped are not touched by a later
            // PauseMedia.
            holders.Clear();
        }
    }
}
