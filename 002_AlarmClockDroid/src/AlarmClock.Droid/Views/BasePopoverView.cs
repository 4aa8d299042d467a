/*
 * Base activity for media popovers that play either audio through a MediaPlayer or video through a
 * VideoView, chosen by isAudio. A subclass assigns the widget fields and isAudio, calls LoadMemory
 * to attach handlers, and then calls StartMedia. For audio, StartMedia calls VideoViewOnPrepared
 * at once. For video, the VideoView's Prepared event calls it. VideoViewOnPrepared sizes the
 * preview and calls PlayMedia, which starts a SeekBarTimer that drives the progress bar. Dragging
 * the bar pauses playback and resumes it on release. UnloadMemory detaches everything, guarded by
 * isMemoryLoaded.
 */
using System;
using System.Threading.Tasks;

using Android.OS;
using Android.App;
using Android.Net;
using Android.Media;
using Android.Content;
using Android.Content.PM;
using Android.Widget;
using Android.Views;
using Android.Graphics.Drawables;
using AlarmClock.Droid.Services;

namespace AlarmClock.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Landscape)]
    public class BasePopoverView : BaseView
    {
        #region vars
        protected MediaPlayer player;
        /// <summary>
        /// Only mediaWasPlaying has an initializer, so it starts true. The other three flags start
        /// false.
        /// </summary>
        protected bool isAudio, isMemoryLoaded, progressBarTouched, mediaWasPlaying = true;

        protected VideoView videoView;
        protected ImageView logoView;
        protected ImageButton playPauseButton;
        protected SeekBar progressBar;
        protected SeekBarTimer seekBarTimer;
        protected Button popoverStopButton;
        protected RelativeLayout mediaController, popoverCover;
        protected ProgressBar popoverLoadingProgress;

        /// <summary>
        /// Media dimensions taken from the audio player when it is ready, and used by
        /// SetVideoAspectRatio.
        /// </summary>
        private int audioWidth;
        private int audioHeight;
        #endregion

        #region methods
        /// <summary>
        /// Must run after the widget fields are assigned and isAudio is set, because isAudio picks
        /// which completion and prepared handlers are attached.
        /// </summary>
        protected void LoadMemory()
        {
            popoverStopButton.Click += PopoverStopButton_Click;
            playPauseButton.Click += PlayPauseButton_Click;
            progressBar.StartTrackingTouch += ProgressBar_StartTrackingTouch;
            progressBar.StopTrackingTouch += ProgressBar_StopTrackingTouch;
            progressBar.ProgressChanged += ProgressBar_ProgressChanged;
            if (isAudio)
            {
                videoView.Completion += VideoView_Completion_OnAudio;
            }
            else
            {
                videoView.Completion += VideoView_Completion_OnVideo;
                videoView.Prepared += VideoViewOnPrepared;
            }
            // Makes UnloadMemory do its work once per LoadMemory; a second call does nothing.
            isMemoryLoaded = true;
        }
        protected void UnloadMemory()
        {
            if (isMemoryLoaded)
            {
                StopSeekBarTimer();
                popoverStopButton.Click -= PopoverStopButton_Click;
                playPauseButton.Click -= PlayPauseButton_Click;
                progressBar.StartTrackingTouch -= ProgressBar_StartTrackingTouch;
                progressBar.StopTrackingTouch -= ProgressBar_StopTrackingTouch;
                progressBar.ProgressChanged -= ProgressBar_ProgressChanged;
                // videoView is null after StopMedia, so its handlers are skipped in that case.
                if (videoView != null)
                {
                    if (isAudio)
                    {
                        videoView.Completion -= VideoView_Completion_OnAudio;
                        player.Completion -= Player_Completion;
                        player.Prepared -= VideoViewOnPrepared;
                    }
                    else
                    {
                        videoView.Completion -= VideoView_Completion_OnVideo;
                        videoView.Prepared -= VideoViewOnPrepared;
                    }
                }
                if (isAudio && player != null)
                {
                    player.Completion -= Player_Completion;
                }
                isMemoryLoaded = false;
            }
        }
        /// <summary>
        /// Fits the media into the view while keeping its aspect ratio. It first derives the height
        /// from the full width, and if that is too tall, it uses the full height and derives the
        /// width. Example: a 1920×1080 video in an 800×400 view gives a height of 800·1080/1920 =
        /// 450, which is above 400, so the height becomes 400 and the width 1920·400/1080 = 711.
        /// Audio with a zero width keeps the view's own size.
        /// </summary>
        private void SetVideoAspectRatio()
        {
            // The float cast on the numerator forces float division. Each ratio is the actual
            // screen size over the base size.
            float screenHeightRatio = (float)MyGlobals.screenHeight / MyGlobals.baseScreenHeight;
            float screenWidthRatio = (float)MyGlobals.screenWidth / MyGlobals.baseScreenWidth;
            int newWidth = videoView.Width, newHeight = videoView.Height;

            if (!isAudio)
            {
                // The video path reads its dimensions from player, which StartMedia creates for
                // both modes.
                newHeight = (int)((float)(videoView.Width * player.VideoHeight) / player.VideoWidth);
                if (newHeight > videoView.Height)
                {
                    newHeight = videoView.Height;
                    newWidth = (int)((float)(player.VideoWidth * videoView.Height) / player.VideoHeight);
                }
            }
            else if (audioWidth > 0)
            {
                newHeight = (int)((float)(videoView.Width * audioHeight) / audioWidth);
                if (newHeight > videoView.Height)
                {
                    newHeight = videoView.Height;
                    newWidth = (int)((float)(audioWidth * videoView.Height) / audioHeight);
                }
            }

            using (var topLayoutParams = new FrameLayout.LayoutParams(newWidth, newHeight))
            {
                // Margins are scaled by the screen ratios so the spacing keeps its proportion
                // across screen sizes.
                topLayoutParams.LeftMargin = (int)(screenWidthRatio * 13.3125f);
                topLayoutParams.RightMargin = (int)(screenWidthRatio * 13.3125f);
                topLayoutParams.TopMargin = (int)(screenHeightRatio * 13.3125f);
                topLayoutParams.BottomMargin = (int)(screenHeightRatio * 13.3125f);
                topLayoutParams.Gravity = GravityFlags.CenterHorizontal;
                FindViewById<RelativeLayout>(Resource.Id.mediaPreviewRelativeLayout).LayoutParameters = topLayoutParams;
            }
        }
        /// <summary>
        /// Nulls the field after disposing it, so repeated calls are harmless and PlayMedia can
        /// create a new timer.
        /// </summary>
        protected void StopSeekBarTimer()
        {
            if (seekBarTimer != null)
            {
                seekBarTimer.Cancel();
                seekBarTimer.Dispose();
                seekBarTimer = null;
            }
        }
        /// <summary>
        /// Creates the player on a pool thread. The code after the await updates widgets, so it
        /// must resume on the UI thread. MediaPlayer.Create returns null on failure, which the null
        /// checks handle. The progress bar's maximum becomes the duration in milliseconds.
        /// </summary>
        protected async void StartMedia(string path)
        {
            player = await Task.Run(() => MediaPlayer.Create(this, Android.Net.Uri.Parse(path)));
            if (player != null)
            {
                progressBar.Max = player.Duration;
            }
            if (isAudio)
            {
                logoView.Visibility = ViewStates.Visible;
                videoView.Visibility = ViewStates.Gone;
                if (player != null)
                {
                    // a created player comes prepared
                    player.Completion += Player_Completion;
                    // Passes the player as sender so VideoViewOnPrepared can read its dimensions.
                    VideoViewOnPrepared(player, EventArgs.Empty);
                }
            }
            if (!isAudio)
            {
                // Video playback starts later, when the VideoView raises Prepared.
                videoView.SetVideoURI(Android.Net.Uri.Parse(path));
            }
        }
        /// <summary>
        /// Disposes and nulls the VideoView. The player is stopped and released only in audio mode.
        /// </summary>
        protected void StopMedia()
        {
            if (videoView != null)
            {
                videoView.Prepared -= VideoViewOnPrepared;
                videoView.StopPlayback();
                videoView.Dispose();
                videoView = null;
            }
            if (isAudio && player != null)
            {
                player.Stop();
                player.Release();
                player = null;
            }
        }
        protected void PauseMedia()
        {
            if (isAudio)
            {
                player.Pause();
            }
            videoView.Pause();
            StopSeekBarTimer();
        }
        /// <summary>
        /// Starts a new progress timer along with playback. After 600 ms, the loading cover and
        /// spinner are hidden.
        /// </summary>
        public void PlayMedia()
        {
            seekBarTimer = new SeekBarTimer(progressBar.Max, 100, progressBar, null);
            seekBarTimer.Start();
            if (isAudio)
            {
                player.Start();
            }
            else
            {
                videoView.Start();
            }
            // The continuation runs off the UI thread, so the visibility change goes through
            // RunOnUiThread.
            Task.Delay(600).ContinueWith(t => RunOnUiThread(() => LoadingVisibility(ViewStates.Gone, ViewStates.Gone)));
        }
        public void LoadingVisibility(ViewStates background, ViewStates progress)
        {
            if (popoverCover != null)
            {
                popoverCover.RequestLayout();
            }
            if (popoverLoadingProgress != null)
            {
                popoverLoadingProgress.RequestLayout();
            }
            popoverCover.Visibility = background;
            popoverLoadingProgress.Visibility = progress;
        }
        #endregion

        #region events
        private void PopoverStopButton_Click(object sender, EventArgs args)
        {
            StopMedia();
            StopSeekBarTimer();
            this.Finish();
        }
        private void PlayPauseButton_Click(object sender, EventArgs args)
        {
            // Asks the player in audio mode and the VideoView in video mode whether media is
            // playing. The button icon shows the action that is now available.
            if (!(isAudio ? player.IsPlaying : videoView.IsPlaying))
            {
                mediaWasPlaying = true;
                playPauseButton.SetBackgroundResource(Resource.Drawable.Popup_Pause);
                PlayMedia();
            }
            else
            {
                mediaWasPlaying = false;
                playPauseButton.SetBackgroundResource(Resource.Drawable.popup_play);
                PauseMedia();
            }
        }
        /// <summary>
        /// mediaWasPlaying records whether to resume after the drag. The play/pause button and
        /// completion handlers set it, so a paused medium stays paused after seeking.
        /// </summary>
        private void ProgressBar_StartTrackingTouch(object sender, EventArgs args)
        {
            progressBarTouched = true;
            if (mediaWasPlaying)
            {
                PauseMedia();
            }
        }
        private void ProgressBar_StopTrackingTouch(object sender, EventArgs args)
        {
            progressBarTouched = false;
            if (mediaWasPlaying)
            {
                PlayMedia();
            }
        }
        /// <summary>
        /// Seeks only during a user drag, so progress set by the timer only updates the label.
        /// Example: a progress of 75000 ms shows as 01:15.
        /// </summary>
        private void ProgressBar_ProgressChanged(object sender, EventArgs args)
        {
            if (progressBarTouched)
            {
                if (isAudio)
                {
                    player.SeekTo(progressBar.Progress);
                }
                videoView.SeekTo(progressBar.Progress);
            }
            FindViewById<TextView>(Resource.Id.playingMediaTime).Text = TimeSpan.FromMilliseconds(progressBar.Progress).ToString("mm\\:ss");
        }
        /// <summary>
        /// In audio mode, the sender must be the MediaPlayer passed by StartMedia. Marking media as
        /// playing makes a later drag resume it.
        /// </summary>
        private void VideoViewOnPrepared(object sender, EventArgs args)
        {
            if (isAudio)
            {
                audioHeight = ((MediaPlayer)sender).VideoHeight;
                audioWidth = ((MediaPlayer)sender).VideoWidth;
            }
            SetVideoAspectRatio();
            mediaWasPlaying = true;
            PlayMedia();
        }
        private void VideoView_Completion_OnVideo(object sender, EventArgs args)
        {
            mediaWasPlaying = false;
            playPauseButton.SetBackgroundResource(Resource.Drawable.popup_play);
            StopSeekBarTimer();
            progressBar.Progress = 0;
            // An exact type check, so only IntroPopoverActivity itself closes when the video ends.
            if (this.GetType() == typeof(IntroPopoverActivity))
            {
                PopoverStopButton_Click(popoverStopButton, new EventArgs());
            }
        }
        private void VideoView_Completion_OnAudio(object sender, EventArgs args)
        {
            // In audio mode, a VideoView completion restarts the VideoView.
            videoView.Start();
        }
        /// <summary>
        /// Resets the controls when audio ends. The progress returns to 0 and the button shows
        /// play.
        /// </summary>
        private void Player_Completion(object sender, EventArgs args)
        {
            mediaWasPlaying = false;
            playPauseButton.SetBackgroundResource(Resource.Drawable.popup_play);
            StopSeekBarTimer();
            videoView.Pause();
            progressBar.Progress = 0;
            if (this.GetType() == typeof(IntroPopoverActivity))
            {
                PopoverStopButton_Click(popoverStopButton, new EventArgs());
            }
        }
        #endregion
    }
}
