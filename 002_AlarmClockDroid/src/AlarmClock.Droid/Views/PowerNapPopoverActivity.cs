/*
 * Shows a landscape popup when a power nap fires: it wakes the screen, raises music volume, picks
 * one audio or video item, and plays it until it ends or the user presses stop. OnCreate takes
 * over the shared popover slot in MyGlobals and resolves the data services, and OnAttachedToWindow
 * then runs CheckPowerNapMedia, SetMedia and PrepareMedia once, in that order. Playback starts
 * only after the prepared player has sought to position 1, which sets a seek-complete property
 * that calls TriggerMedia. Playback errors and loss of network for remote content stop the current
 * media and choose replacement content, and OnDestroy undoes the volume, wake lock, receiver and
 * player setup.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AlarmClock.Droid.Services;
using AlarmClock.MVVM;
using AlarmClock.MVVM.Services;
using MvvmCross.Platform;
using Uri = Android.Net.Uri;
using Stream = Android.Media.Stream;

namespace AlarmClock.Droid.Views
{
    /// <summary>
    /// Popup activity shown over the lock screen. It owns the audio MediaPlayer, the VideoView and
    /// a partial wake lock for its whole lifetime, and releases them in OnDestroy.
    /// </summary>
    [Activity(Label = "SUNRISE ALARM", Theme = "@style/Theme.Popup", ScreenOrientation = ScreenOrientation.Landscape)]
    public class PowerNapPopoverActivity : BaseView
    {
        #region FIELDS

        /// <summary>
        /// Number of failed attempts tolerated before the popup gives up. Media_OnError and network
        /// loss on remote content both add to mediaErrorCounter.
        /// </summary>
        private int maxMediaError = 5;
        /// <summary>
        /// Screen state captured in OnCreate, before the window flags turn the screen on. OnPause
        /// uses it to tell a lock-screen pause apart from a real one.
        /// </summary>
        private bool isScreenOn, isScreenLocked;
        /// <summary>
        /// Seek flags that gate TriggerMedia. hasVideoSeekComplete records whether
        /// Video_OnSeekComplete is currently attached to videoPlayer, and didFirstMediaSet stops
        /// media setup from running twice.
        /// </summary>
        private bool isVideoOnSeekComplete, isPlayerOnSeekComplete, hasVideoSeekComplete, didFirstMediaSet;
        /// <summary>
        /// Parental setting read in SetMedia before any content is chosen. When false, R-rated
        /// items are filtered out or replaced with the default media.
        /// </summary>
        private bool AllowRContent;
        /// <summary>
        /// Left-right volume applied to both players once prepared. SetVolume fills it in.
        /// </summary>
        private float mediaSoundVolume = 1.0f;
        private Android.OS.PowerManager.WakeLock wakeLock;
        private MediaPlayer player, videoPlayer;
        private VideoView videoView;

        private PowerNap currentPowerNap;

        private NetworkReceiver networkReceiver;
        private Media chosenMedia;
        private string timeElapsedMessage;

        private AudioManager audioManager;
        /// <summary>
        /// Music stream volume before and after the popup raised it. OnDestroy writes the old level
        /// back only when the two differ.
        /// </summary>
        private int systemOldVolLevel, systemNewVolLevel;

        /// <summary>
        /// Counts playback failures for the current popup. It starts at 0 in OnCreate and is
        /// compared with maxMediaError.
        /// </summary>
        private int mediaErrorCounter;

        private IPowerNapDataService _powerNapDataService;
        private IMediaDataService _mediaDataService;
        #endregion

        #region CONSTRUCTORS

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            
            SetContentView(Resource.Layout.PowerNapPopover);

            // Read before the TurnScreenOn flag is added so the values show the state the popup
            // was launched into.
            isScreenOn = ((PowerManager)GetSystemService(PowerService)).IsScreenOn;
            isScreenLocked = ((KeyguardManager)GetSystemService(KeyguardService)).InKeyguardRestrictedInputMode();
            // A partial wake lock keeps the CPU running so playback and callbacks continue.
            // OnPause or OnDestroy releases it.
            wakeLock = ((PowerManager)GetSystemService(PowerService)).NewWakeLock(WakeLockFlags.Partial, "NotificationReceiver");
            wakeLock.Acquire();
            Window.AddFlags(WindowManagerFlags.TurnScreenOn);
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            Window.AddFlags(WindowManagerFlags.ShowWhenLocked);

            // Only one popover may be active at a time. An earlier popover is finished, or a
            // playing nature sound is released, before this activity registers itself as the
            // current one.
            switch (MyGlobals.popoverState)
            {
                case PopoverState.InUseFromPowerNap:
                    MyGlobals.popover.Finish();
                    break;
                case PopoverState.InUseFromAlarm:
                    MyGlobals.popover.Finish();
                    break;
                case PopoverState.InUseFromNatureSound:
                    MyGlobals.natureSoundPlayer.Release();
                    MyGlobals.natureSoundPlayer = null;
                    break;
                case PopoverState.InUseFromProgram:
                    MyGlobals.popover.Finish();
                    break;
                default:
                    break;
            }
            MyGlobals.popover = this;
            MyGlobals.popoverState = PopoverState.InUseFromPowerNap;

            videoView = FindViewById<VideoView>(Resource.Id.popupVideoView);
            videoView.SetBackgroundColor(Android.Graphics.Color.Black);

            TextView titleTextView = FindViewById<TextView>(Resource.Id.powerNapTitleTextView);
            Button stopButton = FindViewById<Button>(Resource.Id.powerNapStopButton);

            _mediaDataService = Mvx.Resolve<IMediaDataService>();
            _powerNapDataService = Mvx.Resolve<IPowerNapDataService>();

            // The stored power nap drives every later choice: audio or video, random or fixed, and
            // local or remote media.
            currentPowerNap = _powerNapDataService.Get();

            player = new MediaPlayer();

            // The error handler is attached once here and detached in OnDestroy. Completion,
            // prepared and seek handlers are attached per item in PrepareMedia.
            player.Error += Media_OnError;
            mediaErrorCounter = 0;

            titleTextView.SetTypeface(TypefaceAsh(this), Android.Graphics.TypefaceStyle.Normal);
            stopButton.SetTypeface(TypefaceAsh(this), Android.Graphics.TypefaceStyle.Normal);

            stopButton.Click += StopButton_OnClick;
            // Runs before any media is prepared, so mediaSoundVolume and the raised stream volume
            // are already set when the Prepared handlers apply them.
            SetVolume(true);
            // Seeds the shared network state so SetMedia can decide between local and remote
            // content before the receiver reports any change.
            SetNetworkState();

            networkReceiver = new NetworkReceiver();
            networkReceiver.Start();
            networkReceiver.ConnectionStatusChanged += OnNetworkStatusChanged;
        }

        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            // The flag makes the first CheckPowerNapMedia, SetMedia and PrepareMedia sequence run
            // once per activity instance even if the window is attached again.
            if (!didFirstMediaSet)
            {
                RunOnUiThread(() => { CheckPowerNapMedia(); SetMedia(); PrepareMedia(); });
                didFirstMediaSet = true;
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            // ignore lock screen pause event
            if (isScreenOn && !isScreenLocked)
            {
                // The shared slot is cleared only if it still belongs to a power nap, so a popover
                // that has already replaced this one keeps its registration.
                if (MyGlobals.popoverState == PopoverState.InUseFromPowerNap)
                {
                    MyGlobals.popover = null;
                    MyGlobals.popoverState = PopoverState.NotWorking;
                }

                wakeLock.Release();
                Finish();
            }
            else
            {
                isScreenOn = true;
                isScreenLocked = false;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Handlers are detached and playback stopped before the player is released, so no
            // callback reaches a released player.
            StopMedia();

            player.Error -= Media_OnError;
            player.Release();

            networkReceiver.Stop();
            networkReceiver.ConnectionStatusChanged -= OnNetworkStatusChanged;
            networkReceiver.Dispose();
            networkReceiver = null;

            // Writes back the volume saved in SetVolume(true), but only when that call actually
            // changed it.
            SetVolume(false);

            // OnPause may already have released the lock, so it is released here only if still
            // held.
            if (wakeLock.IsHeld)
                wakeLock.Release();
        }

        #endregion

        #region PROPERTIES

        public bool IsVideoOnSeekComplete
        {
            get { return isVideoOnSeekComplete; }
            // Setting true asks TriggerMedia to start playback, while setting false only clears
            // the flag. TriggerMedia itself resets the flags this way, which avoids re-entering.
            set { isVideoOnSeekComplete = value; if (value) TriggerMedia(); }
        }

        public bool IsPlayerOnSeekComplete
        {
            get { return isPlayerOnSeekComplete; }
            set { isPlayerOnSeekComplete = value; if (value) TriggerMedia(); }
        }

        #endregion

        #region METHODS

        #region Event Handlers

        private void StopButton_OnClick(object sender, EventArgs args)
        {
            Finish();
        }

        private void OnNetworkStatusChanged(object sender, EventArgs args)
        {
            // Acts only when the network is not connected and the current item is streamed. Local
            // media keeps playing through a network change.
            if (MyGlobals.networkState != NetworkInfo.State.Connected && chosenMedia != null && !chosenMedia.IsLocal)
            {
                mediaErrorCounter++;
                // The loss counts against maxMediaError. SetMedia then runs with the network not
                // connected, so it falls back to local or default content.
                Toast.MakeText(this, "Internet connection is lost." + "\r\n" + "Preparing default "
                    + (currentPowerNap.IsAudio ? " audio..." : " video..."), ToastLength.Long).Show();
                StopMedia();
                LoadingVisibility(ViewStates.Visible, ViewStates.Visible);
                SetMedia();
                PrepareMedia();
            }
        }

        #region Media On Complete

        private void Player_OnCompletion(object sender, EventArgs args)
        {
            Finish();
        }

        private void Player_OnPrepared(object sender, EventArgs args)
        {
            // Seeking to 1 ms, instead of starting at once, makes Player_OnSeekComplete signal
            // that the audio is ready to start in sync with the video view.
            player.SetVolume(mediaSoundVolume, mediaSoundVolume);
            player.SeekTo(1);
        }

        private void Player_OnSeekComplete(object sender, EventArgs args)
        {
            IsPlayerOnSeekComplete = true;
        }

        #endregion

        #region Video On Complete

        private void Video_OnPrepared(object sender, EventArgs args)
        {
            // Keeps the MediaPlayer behind the VideoView so its volume and seek-complete handler
            // can be set directly.
            videoPlayer = (MediaPlayer)sender;
            videoPlayer.SetVolume(mediaSoundVolume, mediaSoundVolume);

            // The seek handler is attached only now, once the player exists, and removed again
            // after the first seek.
            SetVideoSeekCompleteHandler(true);

            SetVideoAspectRatio(videoPlayer);
            videoView.SeekTo(1);
        }

        private void Video_OnSeekComplete(object sender, EventArgs args)
        {
            // Detaching after the first seek means later seeks, such as the loop restart in
            // Video_OnCompletion, do not trigger TriggerMedia again.
            SetVideoSeekCompleteHandler(false);

            IsVideoOnSeekComplete = true;

            // The delay runs on a thread-pool continuation, so the background change is sent back
            // to the UI thread. The black background stays for half a second after the first frame
            // is ready.
            System.Threading.Tasks.Task.Delay(500).ContinueWith(t => RunOnUiThread(() =>
            { videoView.SetBackgroundColor(Android.Graphics.Color.Transparent); }));
        }

        private void Video_OnCompletion(object sender, EventArgs args)
        {
            // With audio content the video view only loops while the audio plays. It restarts for
            // as long as the player is still playing and closes the popup otherwise.
            if (chosenMedia.IsAudio && player.IsPlaying)
                videoView.Start();
            else
                Finish();
        }

        #endregion

        #region Media On Error

        private void Media_OnError(object sender, EventArgs args)
        {
            StopMedia();
            // The pre-increment counts this failure first. With maxMediaError 5, failures one to
            // five retry with random content and the sixth closes the popup.
            if (++mediaErrorCounter <= maxMediaError)
            {
                // This handler can be called from player callbacks, so toasts are posted to the UI
                // thread.
                RunOnUiThread(() => { Toast.MakeText(this, "Can not play the content.\nSelecting random content...", ToastLength.Long).Show(); });

                // Falls back to random content even when the failed item was a fixed choice.
                SetRandomMedia();
                PrepareMedia();
            }
            else
            {
                RunOnUiThread(() => { Toast.MakeText(this, "Something went wrong.\nPowerNap Popup closed...", ToastLength.Long).Show(); });
                Finish();
            }
        }

        #endregion

        #endregion

        private void SetVolume(bool beforePowerNap)
        {
            if (beforePowerNap)
            {
                VolumeControlStream = Stream.Music;

                int progress = 100;
                // Maps a 0 to 100 setting onto a logarithmic gain. With progress 100, 101 - 100 =
                // 1 and Log(1) = 0, so the volume is 1 - 0 = 1.0, which is full volume.
                mediaSoundVolume = (float)(1 - (Math.Log(101 - progress) / Math.Log(101)));

                audioManager = GetSystemService(Context.AudioService) as AudioManager;
                systemOldVolLevel = audioManager.GetStreamVolume(Stream.Music);

                var maxVol = audioManager.GetStreamMaxVolume(Stream.Music);
                // Target is 85% of the stream maximum. For example a maximum of 15 gives
                // (int)12.75 = 12.
                systemNewVolLevel = (int)(maxVol * 0.85f);

                // The volume is only ever raised. If the user already had 12 or more, the old
                // level is kept and the two levels match, so nothing is restored later.
                if (systemNewVolLevel <= systemOldVolLevel)
                {
                    systemNewVolLevel = systemOldVolLevel;
                }
                else
                {
                    audioManager.SetStreamVolume(Stream.Music, systemNewVolLevel, VolumeNotificationFlags.RemoveSoundAndVibrate);
                }

                audioManager.SetStreamMute(Stream.Music, false);
            }
            else
            {
                if (systemNewVolLevel != systemOldVolLevel)
                    audioManager.SetStreamVolume(Stream.Music, systemOldVolLevel, VolumeNotificationFlags.RemoveSoundAndVibrate);
            }
        }

        private void SetNetworkState()
        {
            NetworkInfo ni = (GetSystemService(Context.ConnectivityService) as ConnectivityManager).ActiveNetworkInfo;
            // With no active network the state is stored as Unknown, which every check here treats
            // as not connected.
            MyGlobals.networkState = ni != null ? ni.GetState() : NetworkInfo.State.Unknown;
        }

        private void SetVideoAspectRatio(Uri uri)
        {
            float scaleFactor = (float)MyGlobals.screenHeight / MyGlobals.baseScreenHeight;

            VideoView testView = FindViewById<VideoView>(Resource.Id.popupVideoView);
            MediaPlayer mediaPlayer = MediaPlayer.Create(this, uri);

            int viewWidth = testView.Width;
            int viewHeight = testView.Height;
            viewHeight = (int)((float)(testView.Width * mediaPlayer.VideoHeight) / mediaPlayer.VideoWidth);

            if (viewHeight > testView.Height)
            {
                viewHeight = testView.Height;
                viewWidth = (int)((float)(mediaPlayer.VideoWidth * testView.Height) / mediaPlayer.VideoHeight);
            }
        }

        private void SetVideoAspectRatio(MediaPlayer videoPlayer)
        {
            float scaleFactor = (float)MyGlobals.screenHeight / MyGlobals.baseScreenHeight;

            var width = videoView.Width;
            var height = videoView.Height;

            if (!chosenMedia.IsAudio)
            {
                height = (int)((float)(videoView.Width * videoPlayer.VideoHeight) / videoPlayer.VideoWidth);

                if (height > videoView.Height)
                {
                    height = videoView.Height;
                    width = (int)((float)(videoPlayer.VideoWidth * videoView.Height) / videoPlayer.VideoHeight);
                }
            }
        }

        private void CheckPowerNapMedia()
        {
            // A nap with neither local media nor a remote id becomes a random nap of the same
            // kind, and the change is saved.
            if (!currentPowerNap.IsRandom && currentPowerNap.Media == null && currentPowerNap.RemoteMediaId == 0)
            {
                var name = (currentPowerNap.IsAudio ? "RANDOM AUDIO" : "RANDOM VIDEO");
                currentPowerNap.FileName = name;
                currentPowerNap.MediaId = 0;
                currentPowerNap.MobileContentUrl = null;
                currentPowerNap.RemoteMediaId = 0;
                currentPowerNap.ThumbnailImageUrl = null;
                currentPowerNap.IsRandom = true;

                _powerNapDataService.Update(currentPowerNap);
            }
            else if (!currentPowerNap.IsRandom && currentPowerNap.RemoteMediaId != 0)
            {
                // A remote pick that has since been downloaded is matched by DownloadedId and
                // switched to the local record. The remote id and URL fields are cleared and the
                // nap is saved.
                var media = _mediaDataService.GetAll().Where(m => m.DownloadedId == currentPowerNap.RemoteMediaId).FirstOrDefault();

                if (media != null)
                {
                    currentPowerNap.FileName = media.Filename;
                    currentPowerNap.MediaId = media.Id;
                    currentPowerNap.MobileContentUrl = null;
                    currentPowerNap.RemoteMediaId = 0;
                    currentPowerNap.ThumbnailImageUrl = null;

                    _powerNapDataService.Update(currentPowerNap);
                }
            }
        }

        private void SetRandomMedia()
        {
            // Candidates are local items of the nap's kind (audio or video) whose media type is
            // Alarm or Reminder.
            var list = _mediaDataService.GetAll().Where(p => p.IsAudio == currentPowerNap.IsAudio &&
                    (p.MediaTypeId == (int)MediaTypes.Alarm ||
                    p.MediaTypeId == (int)MediaTypes.Reminder)).ToList();

            // Offline, only local items are eligible. If none remain after the rating filter, the
            // popup shows a toast and closes.
            if (MyGlobals.networkState != NetworkInfo.State.Connected)
            {
                if (!AllowRContent)
                    list = list.Where(p => p.IsRRated == false).ToList();

                if (list != null && list.Count > 0)
                {
                    var random = new Random();
                    chosenMedia = list[random.Next(list.Count())];
                }
                else
                {
                    Toast.MakeText(this, "There is no " + (currentPowerNap.IsAudio ? "audio" : "video")
                        + " content!", ToastLength.Long).Show();
                    Finish();

                    return;
                }
            }
            else
            {
                // Refreshes Session.RemoteContent before it is filtered with the same kind and
                // type rules as the local list.
                _mediaDataService.GetAllRemote();

                var remoteList = Session.RemoteContent.Where(r => r.IsAudio == currentPowerNap.IsAudio &&
                   (r.MediaTypeId == (int)MediaTypes.Alarm ||
                   r.MediaTypeId == (int)MediaTypes.Reminder)).ToList();

                if (!AllowRContent)
                {
                    list = list.Where(p => p.IsRRated == false).ToList();
                    remoteList = remoteList.Where(r => r.IsRRated == false).ToList();
                }
                      

                // When both lists have items, a coin flip picks the source first. With 10 local
                // items and 1 remote item, that remote item still has a 50% chance.
                if (list.Count + remoteList.Count > 0)
                {
                    if (list.Count == 0)
                    {
                        var random = new Random();
                        var r = random.Next(remoteList.Count);

                        // Remote items are wrapped in a new Media whose Filename is the URL and
                        // IsLocal is false, so PrepareMedia streams them instead of looking under
                        // FilesDir.
                        chosenMedia = new Media { Filename = remoteList[r].MobileContentUrl, IsAudio = remoteList[r].IsAudio,
                            IsDefaultContent = false, IsLocal = false, IsRRated = remoteList[r].IsRRated };
                    }
                    else if (remoteList.Count == 0)
                    {
                        var random = new Random();
                        chosenMedia = list[random.Next(list.Count())];
                    }
                    else
                    {
                        var index = new Random().Next(2);

                        if (index == 0)
                        {
                            var random = new Random();
                            chosenMedia = list[random.Next(list.Count())];
                        }
                        else
                        {
                            var random = new Random();
                            var r = random.Next(remoteList.Count);

                            chosenMedia = new Media { Filename = remoteList[r].MobileContentUrl, IsAudio = remoteList[r].IsAudio,
                                IsDefaultContent = false, IsLocal = false, IsRRated = remoteList[r].IsRRated };
                        }
                    }
                }
                else
                {
                    Toast.MakeText(this, "There is no " + (currentPowerNap.IsAudio ? "audio" : "video") + " content!", ToastLength.Long).Show();
                    Finish();

                    return;
                }
            }
        }

        private void SetMedia()
        {
            IPGRatingDataService _pgRatingDataService = Mvx.Resolve<IPGRatingDataService>();
            // AllowRContent must be read first because SetRandomMedia and every branch below
            // filter on it.
            AllowRContent = _pgRatingDataService.Get().AllowRContent;

            if (currentPowerNap.IsRandom)
            { 
                SetRandomMedia();
            }
            else if (currentPowerNap.Media != null)
            {
                // A fixed local item that is R-rated while R content is not allowed is replaced by
                // the default media.
                chosenMedia = (currentPowerNap.Media.IsRRated == true && AllowRContent == false) ? _mediaDataService.GetDefaultMedia() : currentPowerNap.Media;
            }
            else if (currentPowerNap.RemoteMediaId != 0 && MyGlobals.networkState == NetworkInfo.State.Connected)
            {
                _mediaDataService.GetAllRemote();

                var remote = Session.RemoteContent.Where(r => r.Id == currentPowerNap.RemoteMediaId).FirstOrDefault();

                if (remote == null)
                {
                    chosenMedia = _mediaDataService.GetDefaultMedia();
                }
                else
                {
                    // The default media is used when the remote item is R-rated and not allowed,
                    // or when the nap stores no content URL.
                    chosenMedia = (remote.IsRRated && AllowRContent == false) || string.IsNullOrWhiteSpace(currentPowerNap.MobileContentUrl) ? 
                        _mediaDataService.GetDefaultMedia() : 
                        new Media { Filename = currentPowerNap.MobileContentUrl, IsAudio = currentPowerNap.IsAudio, 
                            IsDefaultContent = false, IsLocal = false, IsRRated = remote.IsRRated };
                }
            }
            else
            {
                chosenMedia = _mediaDataService.GetDefaultMedia();
            }

            // The message depends on whether the final choice is local.
            timeElapsedMessage = chosenMedia != null && chosenMedia.IsLocal ?
                 "Something went wrong!" + "\r\n" + "PowerNap is closing..." :
                 "Internet connection is too weak." + "\r\n" + "Switching the default PowerNap content.";
        }

        private void PrepareMedia()
        {
            if (chosenMedia != null)
            {
                // Local files are resolved under the app's files directory, so a Filename of a.mp3
                // becomes FilesDir/a.mp3. Remote filenames are already URLs.
                Uri uri = Uri.Parse(chosenMedia.IsLocal ? Path.Combine(FilesDir.AbsolutePath, chosenMedia.Filename) : chosenMedia.Filename);

                if (chosenMedia.IsAudio)
                {
                    try
                    {
                        // Setting the data source needs an idle player. StopMedia resets it before
                        // each retry.
                        player.SetDataSource(this, uri);

                        player.Completion += Player_OnCompletion;
                        player.Prepared += Player_OnPrepared;
                        player.PrepareAsync();
                        player.SeekComplete += Player_OnSeekComplete;

                        videoView.SetBackgroundResource(Resource.Drawable.transparent);
                    }
                    catch (Java.IO.FileNotFoundException fileException)
                    {
                        // A source that cannot be opened goes through the same retry path as a
                        // playback error.
                        Media_OnError(null, null);
                    }
                    catch (Java.IO.IOException ioException)
                    {
                        Media_OnError(null, null);
                    }
                    catch (Java.Lang.IllegalStateException stateException)
                    {
                        Media_OnError(null, null);
                    }
                }
                else
                {
                    // Video content reports errors through the view. StopMedia removes this
                    // handler before a retry attaches it again.
                    videoView.SetVideoURI(uri);
                    videoView.Error += Media_OnError;
                }

                // Attached for both kinds, so the video view's prepare, seek and completion flow
                // also runs for audio content.
                videoView.Prepared += Video_OnPrepared;
                videoView.Completion += Video_OnCompletion;
            }
        }

        private void TriggerMedia()
        {
            if (chosenMedia.IsAudio)
            {
                // Audio content waits only for the audio player's seek. Both flags are cleared
                // before starting so a later seek cannot start playback twice.
                if (IsPlayerOnSeekComplete)
                {
                    IsVideoOnSeekComplete = false;
                    IsPlayerOnSeekComplete = false;

                    videoView.Start();
                    player.Start();

                    LoadingVisibility(ViewStates.Invisible, ViewStates.Invisible);
                }
            }
            else
            {
                // Video content waits for the video view's first seek, then hides the loading
                // overlay.
                if (IsVideoOnSeekComplete)
                {
                    IsVideoOnSeekComplete = false;

                    videoView.Start();

                    LoadingVisibility(ViewStates.Invisible, ViewStates.Invisible);
                }
            }
        }

        private void PauseMedia()
        {
            if (chosenMedia.IsAudio)
                player.Pause();

            videoView.Pause();
        }

        /// <summary>
        /// Removes each handler PrepareMedia attached so the next PrepareMedia does not attach them
        /// twice. When nothing has been chosen yet it takes the video branch.
        /// </summary>
        private void StopMedia()
        {
            if (chosenMedia != null && chosenMedia.IsAudio)
            {
                player.Completion -= Player_OnCompletion;
                player.SeekComplete -= Player_OnSeekComplete;
                player.Prepared -= Player_OnPrepared;

                player.Stop();
                // Reset returns the player to idle so the same instance can take a new data
                // source.
                player.Reset();
            }
            else
            {
                videoView.Error -= Media_OnError;
            }

            videoView.Completion -= Video_OnCompletion;
            videoView.Prepared -= Video_OnPrepared;
            videoView.StopPlayback();
        }

        /// <summary>
        /// Tracks attachment in the field so a detach request runs only when the handler is
        /// actually attached.
        /// </summary>
        private void SetVideoSeekCompleteHandler(bool hasVideoSeekComplete)
        {
            if (hasVideoSeekComplete)
                videoPlayer.SeekComplete += Video_OnSeekComplete;
            else if (this.hasVideoSeekComplete)
                videoPlayer.SeekComplete -= Video_OnSeekComplete;

            this.hasVideoSeekComplete = hasVideoSeekComplete;
        }

        private void LoadingVisibility(ViewStates background, ViewStates progress)
        {
            RelativeLayout loading = FindViewById<RelativeLayout>(Resource.Id.powerNapProgressBackground);
            ProgressBar loadingProgress = FindViewById<ProgressBar>(Resource.Id.powerNapProgressBar);

            if (loading != null)
                loading.RequestLayout();

            if (loadingProgress != null)
                loadingProgress.RequestLayout();

            loading.Visibility = background;
            loadingProgress.Visibility = progress;

            // A visible background puts the loading overlay on top and blacks out the video view.
            // Otherwise the video view is brought forward with a transparent background.
            if (background == ViewStates.Visible)
            {
                loading.BringToFront();
                videoView.Background = new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Black);
            }
            else
            {
                videoView.BringToFront();
                videoView.Background = new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent);
            }

            // The progress bar is raised last so it sits above the overlay.
            if (progress == ViewStates.Visible)
                loadingProgress.BringToFront();
        }

        #endregion
    }
}
