/*
 * Fills the media picker's audio list and plays audio previews in place with a single MediaPlayer.
 * MediaItemAdapter handles tapping, selecting and downloading; this class supplies the row layout,
 * the download address and the preview. When a row is drawn selected, GetView records its position
 * in MyGlobals for the power nap or the alarm, and sets the matching video index to -1. PauseMedia
 * and ReleaseResources let the screen pause or free the player.
 */
using System.Collections.ObjectModel;
using Android.App;
using Android.Graphics;
using Android.Media;
using Android.Views;
using Android.Widget;
using AlarmClock.Droid.Services;
using AlarmClock.MVVM;
using AlarmClock.MVVM.Support;

namespace AlarmClock.Droid.Adapters
{
    /// <summary>
    /// The audio list of the media picker; an audio preview plays here, in the list.
    /// </summary>
    public class AudioListItemAdapter : MediaItemAdapter<AudioFileModel>
    {
        /// <summary>
        /// Only one preview plays at a time, because Preview releases this player before creating
        /// the next one.
        /// </summary>
        private MediaPlayer player;

        public AudioListItemAdapter(Activity context, ObservableCollection<AudioFileModel> items, SettingsAudioVideoViewModel viewModel, ListView listView, NetworkReceiver networkReceiver)
            : base(context, items, viewModel, networkReceiver, true)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            AudioFileModel file = items[position];
            View view = context.LayoutInflater.Inflate(Resource.Layout.AudioListItem, null);
            var titleText = view.FindViewById<TextView>(Resource.Id.AudioListItemTitleText);
            var categoryText = view.FindViewById<TextView>(Resource.Id.AudioListItemCategoryText);

            titleText.SetTypeface(context.TypefaceAsh(context), TypefaceStyle.Normal);
            categoryText.SetTypeface(context.TypefaceAsh(context), TypefaceStyle.Normal);
            titleText.Text = file.Title;
            categoryText.Text = file.Category;

            // Selected rows are drawn in blue and all others in light grey, for both title and
            // category.
            Color color = file.IsSelected ? Color.Argb(255, 21, 155, 215) : Color.Argb(255, 213, 213, 213);
            titleText.SetTextColor(color);
            categoryText.SetTextColor(color);
            view.FindViewById<CheckBox>(Resource.Id.AudioListItemCheckBox).Checked = file.IsSelected;

            // Only a selected row writes here. It sets the audio index of the matching pair and
            // clears the video index to -1, so only one medium counts as chosen for the power nap
            // or the alarm.
            if (file.IsSelected && viewModel.IsPowerNap)
            {
                MyGlobals.selectedAudioPowerNapIndex = position;
                MyGlobals.selectedVideoPowerNapIndex = -1;
            }
            else if (file.IsSelected)
            {
                MyGlobals.selectedAudioAlarmIndex = position;
                MyGlobals.selectedVideoAlarmIndex = -1;
            }

            view.Click += (sender, args) => Item_OnClick(position);
            return view;
        }

        protected override string DownloadUrl(AudioFileModel file)
        {
            // Audio is downloaded from the same address it streams from.
            return file.MobileFileName;
        }

        protected override void Preview(AudioFileModel file)
        {
            ReleasePlayer();
            // MediaUri gives the file under FilesDir for a local item, or the remote address
            // otherwise. MediaPlayer.Create returns null when it cannot prepare the source, and
            // then nothing plays.
            player = MediaPlayer.Create(context, MediaUri(file));
            if (player != null)
                player.Start();
        }

        public void PauseMedia()
        {
            if (player != null && player.IsPlaying)
                player.Pause();
        }

        public override void ReleaseResources()
        {
            // Unsubscribes from the network receiver first, then frees the player.
            base.ReleaseResources();
            ReleasePlayer();
        }

        private void ReleasePlayer()
        {
            if (player != null)
            {
                player.Release();
                // Set to null so later calls to PauseMedia and ReleasePlayer skip it.
                player = null;
            }
        }
    }
}
