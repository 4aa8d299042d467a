/*
 * Shows a full-screen, landscape popup when an alarm or reminder fires, plays its audio or video,
 * and offers stop and snooze buttons. OnCreate reads the alarm or snoozed-alarm id, advances and
 * saves the alarm's next time, claims the single popover slot kept in MyGlobals and starts
 * watching the network. OnAttachedToWindow then runs CheckAlarmMedia, SetMedia and PrepareMedia
 * once. Playback starts through prepare and seek-complete events that end in TriggerMedia. Errors,
 * lost connectivity and the snooze-disable phase stop the media and re-run selection and
 * preparation. Volume, the wake lock, the network receiver and the messenger subscription are
 * taken on create and given back in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AlarmClock.Droid.Services;
using AlarmClock.MVVM;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.Support;
using MvvmCross.Droid.Views;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;
using Java.IO;

namespace AlarmClock.Droid.Views
{
    /// <summary>
    /// Landscape only. Listing orientation, screen size and keyboard changes in
    /// ConfigurationChanges keeps those changes from recreating the activity and restarting the
    /// media already playing in it.
    /// </summary>
    [Activity(Label = "DORVEFEN ALARM", ScreenOrientation = ScreenOrientation.Landscape, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize | ConfigChanges.Orientation, Theme = "@style/Theme.Popup")]
    public class AlarmPopoverActivity : BaseView
    {
        /// <summary>
        /// Plays audio content. It is created in OnCreate and reset by StopMedia so PrepareMedia
        /// can give it a new data source.
        /// </summary>
        MediaPlayer player;
        /// <summary>
        /// The VideoView's internal player, captured in Video_OnPrepared and used to set volume and
        /// hook the seek-complete event.
        /// </summary>
        MediaPlayer videoPlayer;
        VideoView videoView;
        IAlarmDataService alarmDataService;
        ISnoozeDataService snoozeDataService;
        /// <summary>
        /// The alarm that fired. It is loaded from the snoozed id when one was passed, otherwise
        /// from the alarm id; null closes the activity in OnCreate.
        /// </summary>
        Alarm currentAlarm;
        /// <summary>
        /// The media chosen to play. It is set by SetMedia, SetRandomMedia or SetSnoozeDisableMedia
        /// and read by PrepareMedia, TriggerMedia and StopMedia.
        /// </summary>
        Media chosenMedia;
        /// <summary>
        /// Fallback media marked as default content, preferring the alarm's own kind (audio or
        /// video).
        /// </summary>
        Media defaultMedia;

        /// <summary>
        /// Screen and keyguard state captured in OnCreate. OnPause uses them to tell a pause caused
        /// by waking or unlocking the device from one where the user leaves.
        /// </summary>
        bool isScreenOn;
        bool isScreenLocked;
        /// <summary>
        /// Handshake flags between the seek-complete handlers and TriggerMedia. Setting either one
        /// to true through its property calls TriggerMedia.
        /// </summary>
        bool isPlayerOnSeekComplete;
        bool isVideoOnSeekComplete;
        /// <summary>
        /// Records whether Video_OnSeekComplete is attached to videoPlayer, so it is detached only
        /// when it was attached.
        /// </summary>
        bool hasVideoSeekComplete;
        /// <summary>
        /// True while the snooze-disable media plays instead of the alarm content. The completion
        /// handlers then call EndAgeOfSnooze instead of finishing.
        /// </summary>
        bool ageOfDisableSnooze;
        /// <summary>
        /// Guards OnAttachedToWindow so media selection and preparation run once per activity.
        /// </summary>
        bool didFirstMediaSet;
        /// <summary>
        /// Whether R-rated content may play. SetMedia and SetSnoozeDisableMedia read it from the
        /// rating service.
        /// </summary>
        bool AllowRContent;

        PowerManager.WakeLock wakeLock;
        AudioManager audioManager;

        /// <summary>
        /// Music stream volume before and after SetVolume(true). OnDestroy restores the old level
        /// only when the two differ.
        /// </summary>
        int systemOldVolLevel;
        int systemNewVolLevel;

        /// <summary>
        /// Counts playback errors and connection losses. Media_OnError retries with random content
        /// while the count is at most maxMediaError, so with 5 the sixth failure closes the popup.
        /// </summary>
        int mediaErrorCounter;
        int maxMediaError = 5;

        NetworkReceiver networkReceiver;
        string timeElapsedMessage;
        /// <summary>
        /// Whether this popup came from an alarm or from a snooze. It is copied into
        /// MyGlobals.popoverState once the popup takes over.
        /// </summary>
        PopoverState activityPopoverState;
        SnoozeReceiver snoozeReceiver;
        /// <summary>
        /// Background fetch of remote media. The media selectors start it at most once and wait up
        /// to 5000 ms for it; OnLogout starts a new one.
        /// </summary>
        Task getRemoteMediasTask;
        IMediaDataService mediaDataService;
        Button popoverSnoozeButton;
        /// <summary>
        /// Software gain applied to both channels of the players, set by SetVolume(true).
        /// </summary>
        float mediaSoundVolume = 1.0f;
        /// <summary>
        /// Last snooze media played, so the next random snooze pick avoids repeating its title.
        /// </summary>
        Media prevSnooze;

        /// <summary>
        /// The first snooze press with snooze disabled plays the bundled snooze media; later
        /// presses pick at random.
        /// </summary>
        private bool firstSnoozeClick = true;
        /// <summary>
        /// Makes the first SetMedia call on a random alarm draw fresh content; later calls reuse
        /// Session.PrevAlarm.
        /// </summary>
        private bool isFirstTime = true;
        IMvxMessenger _messenger;
        MvxSubscriptionToken _token;

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                // Full screen and no title are requested before SetContentView, because window
                // features cannot be requested after the content is set.
                Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
                RequestWindowFeature(WindowFeatures.NoTitle);
                SetContentView(Resource.Layout.AlarmPopoverView);

                // Subscribe to logouts
                _messenger = Mvx.Resolve<IMvxMessenger>();
                // OnLogout runs on the main thread. The token is kept so OnDestroy can
                // unsubscribe.
                _token = _messenger.SubscribeOnMainThread<UserLoggedOutMessage>(OnLogout);

                // Records whether the device was awake and unlocked when the alarm fired; OnPause
                // depends on this.
                isScreenOn = ((PowerManager)GetSystemService(PowerService)).IsScreenOn;
                isScreenLocked = ((KeyguardManager)GetSystemService(KeyguardService)).InKeyguardRestrictedInputMode();

                // A partial wake lock keeps the CPU running while the alarm plays. It is released
                // in OnPause, or in OnDestroy if it is still held then.
                wakeLock = ((PowerManager)GetSystemService(PowerService)).NewWakeLock(WakeLockFlags.Partial, "NotificationReceiver");
                wakeLock.Acquire();

                Window.AddFlags(WindowManagerFlags.ShowWhenLocked); // Show this activity while device is locked.
                Window.AddFlags(WindowManagerFlags.TurnScreenOn); // Turn the screen on
                Window.AddFlags(WindowManagerFlags.KeepScreenOn); // Keep the screen turned on

                alarmDataService = Mvx.Resolve<IAlarmDataService>();
                // Either extra may be missing, which GetIntExtra reports as 0.
                int alarmId = Intent.GetIntExtra("AlarmId", 0);
                int snoozedAlarmId = Intent.GetIntExtra("SnoozedAlarmId", 0);

                // When phone shut down (deep sleep) and AlarmPopoverActivity don't initialize till Home screen (MainView) is open
                if (alarmId == 0 && MyGlobals.AlarmId != 0) alarmId = MyGlobals.AlarmId;
                else if (snoozedAlarmId == 0 && MyGlobals.SnoozedAlarmId != 0) snoozedAlarmId = MyGlobals.SnoozedAlarmId;

                // The fallback ids in MyGlobals are used only when the intent carried none, and
                // the snoozed one only when the alarm one was not taken. Both are cleared here so
                // a later launch cannot reuse them.
                MyGlobals.AlarmId = 0;
                MyGlobals.SnoozedAlarmId = 0;

                // A snoozed id wins over an alarm id when both are present.
                if (snoozedAlarmId != 0)
                {
                    activityPopoverState = PopoverState.InUseFromSnooze;
                    currentAlarm = alarmDataService.Get(snoozedAlarmId);
                }
                else
                {
                    activityPopoverState = PopoverState.InUseFromAlarm;
                    currentAlarm = alarmDataService.Get(alarmId);
                }

                TextView titleTextView = FindViewById<TextView>(Resource.Id.popover_title_textview);
                Button stopButton = FindViewById<Button>(Resource.Id.popover_stop_button);
                popoverSnoozeButton = FindViewById<Button>(Resource.Id.popover_snooze_button);

                titleTextView.SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
                stopButton.SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
                popoverSnoozeButton.SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);

                // UpdateCurrentAlarm advances and saves the alarm's next time before the checks
                // below, so this happens even when the popup then closes.
                if (currentAlarm != null)
                {
                    UpdateCurrentAlarm();
                }

                // Closes when the alarm is unknown, or when a snooze would interrupt a popup
                // already showing a fresh alarm. Because && binds tighter than ||, the state test
                // applies only to the second case.
                if (currentAlarm == null || MyGlobals.popoverState == PopoverState.InUseFromAlarm && activityPopoverState == PopoverState.InUseFromSnooze)
                {
                    Finish();
                }
                else
                {
                    // Raises the system volume now; OnDestroy restores it.
                    SetVolume(true);

                    // Only one popup or nature sound may play at a time. A previous popup is
                    // finished, or a nature sound player is released, before this activity
                    // registers itself in MyGlobals.
                    switch (MyGlobals.popoverState)
                    {
                        case PopoverState.InUseFromAlarm:
                        case PopoverState.InUseFromSnooze:
                            MyGlobals.popover.Finish();
                            break;

                        case PopoverState.InUseFromNatureSound:
                            MyGlobals.natureSoundPlayer.Release();
                            MyGlobals.natureSoundPlayer = null;
                            break;

                        default:
                            break;
                    }

                    MyGlobals.popover = this;
                    MyGlobals.popoverState = activityPopoverState;
                    // An alarm titled "Untitled Alarm" shows no title.
                    titleTextView.Text = (currentAlarm.Title == "Untitled Alarm") ? string.Empty : currentAlarm.Title;
                    stopButton.Click += StopButton_OnClick;

                    videoView = FindViewById<VideoView>(Resource.Id.alarmVideoView);
                    // Stores the current connection state in MyGlobals.networkState. The media
                    // selectors read it to choose between local and remote content.
                    SetNetworkState();

                    networkReceiver = new NetworkReceiver();
                    networkReceiver.Start();
                    networkReceiver.ConnectionStatusChanged += OnNetworkStatusChanged;

                    mediaDataService = Mvx.Resolve<IMediaDataService>();

                    // Errors from the audio player go to Media_OnError, which retries with random
                    // content.
                    player = new MediaPlayer();
                    player.Error += Media_OnError;
                    mediaErrorCounter = 0;

                    float screenWidthRatio = (float)MyGlobals.screenWidth / MyGlobals.baseScreenWidth;
                    float screenHeightRatio = (float)MyGlobals.screenHeight / MyGlobals.baseScreenHeight;

                    // Title size scales with screen width against the base width. For example, a
                    // screen 1.5 times the base width gives 1.5 × 30 = 45.
                    titleTextView.TextSize = screenWidthRatio * 30f;
                }
            }
            catch (Exception e)
            {
                // Setup failures are only logged, and the activity stays in whatever state it had
                // reached.
                Log.Error("Error", e.Message);
            }
        }

        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            // Runs once, after the window is attached. CheckAlarmMedia first fixes the saved
            // alarm's media references, SetMedia then picks chosenMedia, and PrepareMedia hands it
            // to the player or the video view.
            if (!didFirstMediaSet)
            {
                CheckAlarmMedia();
                SetMedia();
                PrepareMedia();
                didFirstMediaSet = true;
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            // If the popup appeared over an awake, unlocked screen, any pause means the user left,
            // so it gives up the popover slot, releases the wake lock and closes. Otherwise the
            // first pause comes from waking or unlocking, and the flags are set so the next pause
            // closes it.
            if (isScreenOn && !isScreenLocked)
            {
                if (MyGlobals.popoverState == PopoverState.InUseFromAlarm || MyGlobals.popoverState == PopoverState.InUseFromSnooze)
                {
                    // Clears the global slot only when an alarm popup holds it, so a nature sound
                    // state is left alone.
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

            // Media is stopped before the player is released, because StopMedia still calls Stop
            // and Reset on it.
            StopMedia();

            _messenger.Unsubscribe<UserLoggedOutMessage>(_token);

            if (player != null)
            {
                player.Error -= Media_OnError;
                player.Release();
            }

            // OnPause may already have released the lock; checking IsHeld keeps it from being
            // released twice.
            if (wakeLock != null && wakeLock.IsHeld)
            {
                wakeLock.Release();
            }

            if (networkReceiver != null)
            {
                networkReceiver.Stop();
                networkReceiver.ConnectionStatusChanged -= OnNetworkStatusChanged;
                networkReceiver.Dispose();
                networkReceiver = null;
            }

            // Restores the music volume saved in SetVolume(true).
            SetVolume(false);
        }

        public bool IsVideoOnSeekComplete
        {
            get { return isVideoOnSeekComplete; }
            // Setting true starts playback through TriggerMedia. Setting false only clears the
            // flag, which is how TriggerMedia resets it without calling itself again.
            set
            {
                isVideoOnSeekComplete = value;
                if (value)
                    TriggerMedia();
            }
        }

        public bool IsPlayerOnSeekComplete
        {
            get { return isPlayerOnSeekComplete; }
            set
            {
                isPlayerOnSeekComplete = value;
                if (value)
                    TriggerMedia();
            }
        }

        void StopButton_OnClick(object sender, EventArgs args)
        {
            var packageName = this.Resources.GetString(Resource.String.DORVEFEN_PACKAGE_NAME);

            // If the app whose package name is in DORVEFEN_PACKAGE_NAME is installed, its launcher
            // activity is started; otherwise its store page is opened.
            if (isAppInstalled())
            {
                var intent = new Intent(Intent.ActionMain);
                intent.AddCategory(Intent.CategoryLauncher);
                intent.AddFlags(ActivityFlags.NoAnimation);

                IList<ResolveInfo> activities = this.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.Activities);
                int i = 0;
                // Scans launcher activities for the first one whose package matches, ignoring
                // case. An empty list skips the loop, and reaching the end without a match
                // launches nothing.
                bool done = activities.Count == 0;
                while (!done)
                {
                    done = (activities[i].ActivityInfo.PackageName.ToUpperInvariant() == packageName.ToUpperInvariant());

                    if (done)
                        LaunchFenveTro(activities[i].ActivityInfo.PackageName, activities[i++].ActivityInfo.Name);
                    else
                        done = activities.Count == ++i;
                }

            }
            else
            {
                try
                {
                    // The market: scheme needs a store app. When no app handles it,
                    // ActivityNotFoundException falls back to the Google Play web page.
                    StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + packageName)));
                }
                catch (ActivityNotFoundException)
                {
                    StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + packageName)));
                }
            }
        }

        void LaunchFenveTro(string packageName, string Name)
        {
            Intent LaunchIntent = new Intent(Intent.ActionMain);
            LaunchIntent.AddCategory(Intent.CategoryLauncher);
            // Targets the exact component found in StopButton_OnClick instead of letting the
            // system resolve the intent.
            LaunchIntent.SetComponent(new ComponentName(packageName, Name));
            LaunchIntent.SetFlags(ActivityFlags.NewTask);
            this.StartActivity(LaunchIntent);
        }

        bool isAppInstalled()
        {
            var manager = this.PackageManager;
            bool appInstalled = false;
            try
            {

                // GetPackageInfo throws NameNotFoundException when the package is absent; that is
                // the only way this method returns false.
                var packageInfo = manager.GetPackageInfo(this.Resources.GetString(Resource.String.DORVEFEN_PACKAGE_NAME), PackageInfoFlags.Activities);
                List<ActivityInfo> packageActivities = packageInfo.Activities.ToList();
                appInstalled = true;
            }
            catch (PackageManager.NameNotFoundException)
            {

                appInstalled = false;
            }
            return appInstalled;
        }

        void SnoozeButton_OnClick(object sender, EventArgs args)
        {
            DateTime now = new CurrentTimeZone().Now();

            // Hidden at once; the completion handlers make it visible again.
            popoverSnoozeButton.Visibility = ViewStates.Invisible;
            Snooze snooze = snoozeDataService.Get();

            // With snooze enabled, the alarm is rescheduled and the popup closes. With no snooze
            // record, or snooze disabled, the snooze-disable media plays instead.
            if (snooze != null && snooze.IsEnabled)
            {
                // For example, pressing at 07:00 with a 9-minute snooze stores 07:09.
                currentAlarm.SnoozeTime = now.AddMinutes(snooze.Minutes);
                currentAlarm.IsSnoozed = true;

                alarmDataService.Update(currentAlarm);

                // No snooze is scheduled when the snooze time equals the alarm's own time.
                if (currentAlarm.SnoozeTime != currentAlarm.Time)
                {
                    // Scheduling runs on a separate high-priority thread; Finish below does not
                    // wait for it.
                    var thread = new Thread(() => snoozeReceiver.SetSnooze(this, currentAlarm.Id, currentAlarm.SnoozeTime))
                    {
                        Priority = ThreadPriority.Highest
                    };
                    thread.Start();
                }

                Finish();
            }
            else
            {
                StartAgeOfSnooze();
            }
        }

        void OnNetworkStatusChanged(object sender, EventArgs args)
        {
            // Reacts only when the state is not Connected and the playing media is remote; local
            // media keeps playing. SetMedia then falls back to local content: a random alarm
            // reuses its previous pick only if that is local, and a remote-media alarm drops to
            // the default.
            if (MyGlobals.networkState != NetworkInfo.State.Connected && chosenMedia != null && !chosenMedia.IsLocal)
            {
                // Counts toward the same limit as playback errors.
                mediaErrorCounter++;

                Toast.MakeText(this, "Internet connection is lost.\r\nPreparing default " + (currentAlarm.IsAudio ? " audio..." : " video..."), ToastLength.Long).Show();

                StopMedia();
                LoadingVisibility(ViewStates.Visible, ViewStates.Visible);
                SetMedia();
                PrepareMedia();
            }
        }

        void Player_OnCompletion(object sender, EventArgs args)
        {
            // Attached only for non-alarm audio, because alarm audio loops.
            popoverSnoozeButton.Visibility = ViewStates.Visible;

            // After the snooze-disable media, the normal content resumes; otherwise the end of a
            // reminder's audio closes the popup.
            if (ageOfDisableSnooze == true)
                EndAgeOfSnooze();
            else
                Finish();
        }

        void Player_OnPrepared(object sender, EventArgs args)
        {
            // Seeking to 1 ms after prepare makes the player raise SeekComplete. That event, not
            // Prepared, starts playback through IsPlayerOnSeekComplete.
            player.SetVolume(mediaSoundVolume, mediaSoundVolume);
            player.SeekTo(1);
        }

        void Player_OnSeekComplete(object sender, EventArgs args)
        {
            IsPlayerOnSeekComplete = true;
        }

        void Video_OnPrepared(object sender, EventArgs args)
        {
            // The VideoView passes its internal MediaPlayer as the sender. It is kept for volume
            // and for the seek-complete hook.
            videoPlayer = (MediaPlayer)sender;
            videoPlayer.SetVolume(mediaSoundVolume, mediaSoundVolume);
            // Video_OnSeekComplete is attached before seeking so that the seek to 1 ms raises it.
            SetVideoSeekCompleteHandler(true);
            SetVideoAspectRatio(videoPlayer);
            videoView.SeekTo(1);
            videoView.Start();
        }

        void Video_OnSeekComplete(object sender, EventArgs args)
        {
            // Detached after the first seek, so the handler runs once per preparation before
            // playback is triggered.
            SetVideoSeekCompleteHandler(false);
            IsVideoOnSeekComplete = true;
        }

        void Video_OnCompletion(object sender, EventArgs args)
        {
            popoverSnoozeButton.Visibility = ViewStates.Visible;

            // For audio content the video view is only a backdrop and restarts while the player is
            // still playing. Otherwise the snooze-disable phase ends, alarm video loops, and a
            // finished reminder video closes the popup.
            if (chosenMedia.IsAudio && player.IsPlaying)
            {
                videoView.Start();
            }
            else if (ageOfDisableSnooze == true)
            {
                EndAgeOfSnooze();
            }
            else if (currentAlarm.IsAlarm)
            {
                videoView.Start();
            }
            else
            {
                Finish();
            }
        }

        void Media_OnError(object sender, EventArgs args)
        {
            // Also called directly, with null arguments, from PrepareMedia when setting the data
            // source throws.
            StopMedia();
            mediaErrorCounter++;

            // Errors 1 through maxMediaError pick random content and try again; the toasts are
            // posted through RunOnUiThread.
            if (mediaErrorCounter <= maxMediaError)
            {
                RunOnUiThread(() => Toast.MakeText(this, "Can not play the content.\nSelecting random content...", ToastLength.Long).Show());

                // SetRandomMedia may leave chosenMedia unchanged when no content matches, in which
                // case the same media is prepared again.
                SetRandomMedia();
                PrepareMedia();
            }
            else
            {
                RunOnUiThread(() => Toast.MakeText(this, "Something went wrong.\nAlarm Popup closed...", ToastLength.Long).Show());
                Finish();
            }
        }

        void SetVolume(bool beforeAlarm)
        {
            if (beforeAlarm)
            {
                // Gets the blocked volume slider to move as the user taps the phone's physical volume buttons
                VolumeControlStream = Stream.Music;

                // Set software sound maximum volume but not to let it distortion
                int maxValue = 100;
                // With x = 99 the formula gives 1 - ln(1)/ln(100) = 1 - 0 = 1.0, so the software
                // gain stays at full scale.
                int x = 99;
                mediaSoundVolume = 1 - (float)(Math.Log(maxValue - x) / Math.Log(maxValue));

                // Save and modify the system default intensity according to the percentage
                audioManager = GetSystemService(AudioService) as AudioManager;
                // The stream is raised to 85% of its maximum only when it is lower. For example,
                // with a maximum of 15 the target is (int)12.75 = 12, so a level of 10 becomes 12
                // and a level of 14 stays at 14.
                systemOldVolLevel = audioManager.GetStreamVolume(Stream.Music);
                int systemMaxVolume = audioManager.GetStreamMaxVolume(Stream.Music);
                systemNewVolLevel = (int)(systemMaxVolume * 0.85f);

                if (systemNewVolLevel <= systemOldVolLevel)
                {
                    systemNewVolLevel = systemOldVolLevel;
                }
                else
                {
                    audioManager.SetStreamVolume(Stream.Music, systemNewVolLevel, VolumeNotificationFlags.RemoveSoundAndVibrate);
                }

                // Unmutes the music stream whether or not the level changed.
                audioManager.SetStreamMute(Stream.Music, false);
            }
            else
            {
                // Only a level this activity raised is put back; an unchanged stream is not
                // touched.
                if (systemNewVolLevel != systemOldVolLevel)
                {
                    audioManager.SetStreamVolume(Stream.Music, systemOldVolLevel, VolumeNotificationFlags.RemoveSoundAndVibrate);
                }
            }
        }

        void SetNetworkState()
        {
            NetworkInfo network = ((ConnectivityManager)GetSystemService(ConnectivityService)).ActiveNetworkInfo;
            // No active network is recorded as Unknown. Every selector tests for Connected, so
            // Unknown counts as offline.
            MyGlobals.networkState = network != null ? network.GetState() : NetworkInfo.State.Unknown;
        }

        void SetVideoAspectRatio(MediaPlayer videoPlayer)
        {
            float screenHeightRatio = (float)MyGlobals.screenHeight / MyGlobals.baseScreenHeight;
            int newWidth = videoView.Width;
            int newHeight = videoView.Height;

            if (!chosenMedia.IsAudio)
            {
                newHeight = (int)((float)(videoView.Width * videoPlayer.VideoHeight) / (float)videoPlayer.VideoWidth);

                if (newHeight > videoView.Height)
                {
                    newHeight = videoView.Height;
                    newWidth = (int)((float)(videoPlayer.VideoWidth * videoView.Height) / (float)videoPlayer.VideoHeight);
                }
            }
        }

        void StartAgeOfSnooze()
        {
            // Resets the error budget, shows the loading overlay and swaps the alarm content for
            // snooze-disable media. The completion handlers later call EndAgeOfSnooze.
            mediaErrorCounter = 0;
            LoadingVisibility(ViewStates.Visible, ViewStates.Visible);

            ageOfDisableSnooze = true;
            StopMedia();
            SetSnoozeDisableMedia();
            PrepareMedia();
        }

        void EndAgeOfSnooze()
        {
            LoadingVisibility(ViewStates.Visible, ViewStates.Visible);

            // The flag is cleared before SetMedia so completions again finish or loop as usual. A
            // random alarm replays Session.PrevAlarm here, because isFirstTime is already false.
            ageOfDisableSnooze = false;
            StopMedia();
            SetMedia();
            PrepareMedia();
        }

        void SetSnoozeDisableMedia()
        {
            IPGRatingDataService service = Mvx.Resolve<IPGRatingDataService>();
            AllowRContent = service.Get().AllowRContent;

            // Starts from local snooze media that is not default content.
            List<Media> snoozeMedias = mediaDataService.GetAll().Where(s => s.MediaTypeId == Convert.ToInt16(MediaTypes.Snooze) && !s.IsDefaultContent).ToList();

            if (firstSnoozeClick)
            {
                // The first press uses the entry named Snooze1.mp4, which PrepareMedia maps to a
                // bundled raw resource. If no entry has that name, chosenMedia becomes null and
                // nothing is prepared. The early return skips the message update at the end.
                chosenMedia = snoozeMedias.Where(x => x.Filename == "Snooze1.mp4").FirstOrDefault();
                prevSnooze = chosenMedia;
                firstSnoozeClick = false;
                return;
            }
            else
            {
                if (MyGlobals.networkState != NetworkInfo.State.Connected)
                {
                    // Offline, only local entries are candidates, minus R-rated ones when those
                    // are not allowed.
                    if(!AllowRContent)
                        snoozeMedias = snoozeMedias.Where(s => s.IsRRated == false).ToList();

                    if (snoozeMedias.Count > 0)
                    {
                        chosenMedia = snoozeMedias[new Random().Next(snoozeMedias.Count)];
                        prevSnooze = chosenMedia;
                    }
                    else
                    {
                        Toast.MakeText(this, "Snooze is disabled.", ToastLength.Long).Show();
                    }

                }
                else
                {
                    // The remote list is fetched once per activity. The wait is capped at 5000 ms,
                    // after which whatever Session.RemoteContent holds is used.
                    if (getRemoteMediasTask == null)
                    {
                        GetRemoteMediasAsync();
                        if (!getRemoteMediasTask.IsCompleted)
                        {
                            getRemoteMediasTask.Wait(5000);
                        }
                    }
                    List<RemoteContentResult> remoteSnoozeMedias = AlarmClock.MVVM.Session.RemoteContent.Where(s => s.MediaTypeId == Convert.ToInt16(MediaTypes.Snooze)).ToList();

                    // When both sources are empty only a toast is shown, and chosenMedia keeps its
                    // previous value.
                    if (snoozeMedias.Count + remoteSnoozeMedias.Count <= 0)
                    {
                        Toast.MakeText(this, "Snooze is disabled.", ToastLength.Long).Show();
                    }

                    if (remoteSnoozeMedias.Count > 0)
                    {
                        foreach (RemoteContentResult rm in remoteSnoozeMedias)
                        {
                            snoozeMedias.Add(new Media()
                            {
                                Filename = rm.MobileContentUrl,
                                IsAudio = rm.IsAudio,
                                IsDefaultContent = false,
                                IsLocal = false,
                                IsRRated = rm.IsRRated,
                                Title = rm.Title
                            });
                        }

                        // The rating filter runs after the merge, so it covers local and remote
                        // entries alike.
                        if (!AllowRContent)
                            snoozeMedias = snoozeMedias.Where(s => s.IsRRated == false).ToList();
                    }

                    if (snoozeMedias.Count > 0)
                    {
                        int chosenIndex = new Random().Next(snoozeMedias.Count);

                        // Draws again until the title differs from the previous snooze, but only
                        // when some other title exists, so the loop always ends. For example, with
                        // titles A, A, B and previous A, only index 2 is accepted.
                        if (prevSnooze != null && snoozeMedias.Any(s => !s.Title.Equals(prevSnooze.Title)))
                        {
                            while (snoozeMedias[chosenIndex].Title.Equals(prevSnooze.Title))
                                chosenIndex = new Random().Next(snoozeMedias.Count);
                        }
                        chosenMedia = snoozeMedias[chosenIndex];
                        prevSnooze = chosenMedia;
                    }
                }
            }


            timeElapsedMessage = chosenMedia.IsLocal ? "Something went wrong!\r\nAlarm is closing..." : "Internet connection is too weak.\r\nSwitching the default alarm content.";
        }

        void CheckAlarmMedia()
        {
            // An alarm that is not random but has neither local media nor a remote id is converted
            // to a random alarm of the same kind and saved.
            if (!currentAlarm.IsRandom && currentAlarm.Media == null && currentAlarm.RemoteMediaId == 0)
            {
                string randomTitle = currentAlarm.IsAudio ? "RANDOM AUDIO" : "RANDOM VIDEO";

                currentAlarm.FileName = randomTitle;
                currentAlarm.MediaId = 0;
                currentAlarm.MobileContentUrl = null;
                currentAlarm.RemoteMediaId = 0;
                currentAlarm.RemoteMediaTitle = randomTitle;
                currentAlarm.ThumbnailImageUrl = null;
                currentAlarm.IsRandom = true;
                alarmDataService.Update(currentAlarm);

                return;
            }

            // A remote choice that has since been downloaded (a local entry whose DownloadedId
            // matches) is switched to that local entry and saved, so it plays without the network.
            if (!currentAlarm.IsRandom && currentAlarm.RemoteMediaId != 0)
            {
                Media remoteToLocalMedia = mediaDataService.GetAll().Where(m => m.DownloadedId == currentAlarm.RemoteMediaId).FirstOrDefault();

                if (remoteToLocalMedia != null)
                {
                    currentAlarm.FileName = remoteToLocalMedia.Filename;
                    currentAlarm.MediaId = remoteToLocalMedia.Id;
                    currentAlarm.MobileContentUrl = null;
                    currentAlarm.RemoteMediaId = 0;
                    currentAlarm.RemoteMediaTitle = null;
                    currentAlarm.ThumbnailImageUrl = null;
                    alarmDataService.Update(currentAlarm);
                }
            }
        }

        void SetRandomMedia()
        {
            // Ref #19234
            List<Media> medias = mediaDataService.GetAll().Where(a => a.IsAudio == currentAlarm.IsAudio && !a.IsDefaultContent).ToList();

            // Offline, the candidates are local non-default entries of the alarm's kind, narrowed
            // to the alarm or reminder type and by rating.
            if (MyGlobals.networkState != NetworkInfo.State.Connected)
            {
                medias = currentAlarm.IsAlarm ?
                    medias.Where(a => a.MediaTypeId == Convert.ToInt16(MediaTypes.Alarm)).ToList() :
                    medias.Where(a => a.MediaTypeId == Convert.ToInt16(MediaTypes.Reminder)).ToList();

                if (!AllowRContent)
                    medias = medias.Where(a => a.IsRRated == false).ToList();

                if (medias.Count > 0)
                {
                    // Prevent background sounds repeat!
                    int mediaIndex = new Random().Next(medias.Count);
                    // Draws again while the pick repeats the previous random title, but only when
                    // another title exists, so the loop ends.
                    if (Session.PrevAlarm != null && medias.Any(a => !a.Title.Equals(Session.PrevAlarm.Title)))
                        while (Session.PrevAlarm.Title.Equals(medias[mediaIndex].Title))
                            mediaIndex = new Random().Next(medias.Count);

                    chosenMedia = medias[mediaIndex];
                }
                else
                {
                    // Returns before Session.PrevAlarm is updated, leaving chosenMedia as it was.
                    Toast.MakeText(this, "There is no " + (currentAlarm.IsAudio ? "audio" : "video") + " content!", ToastLength.Long).Show();
                    return;
                }
            }
            else
            {
                // Online, remote entries of the alarm or reminder type are added to the local ones
                // before the same type and rating filters run.
                if (getRemoteMediasTask == null)
                {
                    GetRemoteMediasAsync();
                    if (!getRemoteMediasTask.IsCompleted)
                    {
                        getRemoteMediasTask.Wait(5000);
                    }
                }
                List<RemoteContentResult> remoteMedias = AlarmClock.MVVM.Session.RemoteContent.Where(r => r.IsAudio == currentAlarm.IsAudio).ToList();

                if (remoteMedias.Count > 0)
                {
                    medias.AddRange(
                        remoteMedias
                            .Where(rm => rm.MediaTypeId == Convert.ToInt16(MediaTypes.Alarm) || rm.MediaTypeId == Convert.ToInt16(MediaTypes.Reminder))
                            .Select(rm =>
                                    new Media
                                    {
                                        Id = rm.Id,
                                        Title = rm.Title,
                                        MediaTypeId = rm.MediaTypeId,
                                        Filename = rm.MobileContentUrl,
                                        IsAudio = rm.IsAudio,
                                        IsLocal = false,
                                        IsRRated = rm.IsRRated
                                    }));
                }

                if (currentAlarm.IsAlarm)
                {
                    // In this branch alarms also show the snooze button.
                    popoverSnoozeButton.Visibility = ViewStates.Visible;

                    medias = medias.Where(a => a.MediaTypeId == Convert.ToInt16(MediaTypes.Alarm)).ToList();
                }
                else
                    medias = medias.Where(a => a.MediaTypeId == Convert.ToInt16(MediaTypes.Reminder)).ToList();

                if (!AllowRContent)
                    medias = medias.Where(a => a.IsRRated == false).ToList();

                if (medias.Count > 0)
                {
                    int mediaIndex = new Random().Next(medias.Count);

                    if (Session.PrevAlarm != null && medias.Any(a => !a.Title.Equals(Session.PrevAlarm.Title)))
                        while (Session.PrevAlarm.Title.Equals(medias[mediaIndex].Title))
                            mediaIndex = new Random().Next(medias.Count);

                    chosenMedia = medias[mediaIndex];
                }
                else
                {
                    Toast.MakeText(this, "There is no " + (currentAlarm.IsAudio ? "audio" : "video") + " content!", ToastLength.Long).Show();
                    return;
                }
            }

            // Kept in the session so the next random choice avoids this title and SetMedia can
            // replay it.
            Session.PrevAlarm = chosenMedia;
        }

        void SetMedia()
        {
            IPGRatingDataService service = Mvx.Resolve<IPGRatingDataService>();
            // Default content of the same kind is preferred; if there is none, default content of
            // the other kind is used.
            defaultMedia = mediaDataService.GetAll().Where(a => a.IsDefaultContent == true && a.IsAudio == currentAlarm.IsAudio).FirstOrDefault(); // Ref #16238
            if (defaultMedia == null)
                defaultMedia = mediaDataService.GetAll().Where(a => a.IsDefaultContent == true && a.IsAudio != currentAlarm.IsAudio).FirstOrDefault(); // Ref #16238
            
            AllowRContent = service.Get().AllowRContent;

            // For a random alarm, the first call draws fresh content. Later calls, from a network
            // loss or the end of the snooze phase, replay Session.PrevAlarm when it is local or
            // the device is online, and use the default otherwise.
            if (currentAlarm.IsRandom)
            {
                if (Session.PrevAlarm == null || isFirstTime)
                    SetRandomMedia();
                else
                    chosenMedia = (Session.PrevAlarm.IsLocal || MyGlobals.networkState == NetworkInfo.State.Connected) ? Session.PrevAlarm : defaultMedia;
                isFirstTime = false;
            }
            else if (currentAlarm.Media != null)
            {
                // A local media choice plays unless it is R-rated and R content is not allowed.
                chosenMedia = (currentAlarm.Media.IsRRated && AllowRContent == false) ? defaultMedia : currentAlarm.Media;
            }
            else if (currentAlarm.RemoteMediaId != 0 && MyGlobals.networkState == NetworkInfo.State.Connected)
            {
                // A remote choice is used only online, and only if the remote list (fetched once,
                // with a 5000 ms wait) still contains its id, the rating allows it and the alarm
                // has a content URL. Otherwise the default plays.
                if (getRemoteMediasTask == null)
                {
                    GetRemoteMediasAsync();
                    if (!getRemoteMediasTask.IsCompleted)
                    {
                        getRemoteMediasTask.Wait(5000);
                    }
                }

                RemoteContentResult remote = AlarmClock.MVVM.Session.RemoteContent.Where(r => r.Id == currentAlarm.RemoteMediaId).FirstOrDefault();
                if (remote == null) // When not exist in session because of network connection issue!
                    chosenMedia = defaultMedia;
                else
                    chosenMedia = ((remote.IsRRated && AllowRContent == false) || String.IsNullOrWhiteSpace(currentAlarm.MobileContentUrl)) ? defaultMedia : new Media()
                {
                    Filename = currentAlarm.MobileContentUrl,
                    IsAudio = currentAlarm.IsAudio,
                    IsDefaultContent = false,
                    IsLocal = false,
                    IsRRated = remote.IsRRated,
                    Title = currentAlarm.Title
                };
            }
            else
            {
                // Covers an alarm with a remote id while offline, and any alarm with no media
                // reference.
                chosenMedia = defaultMedia;
            }

            timeElapsedMessage = chosenMedia != null && chosenMedia.IsLocal ? "Something went wrong!\r\nAlarm is closing..." : "Internet connection is too weak.\r\nSwitching the default alarm content.";
        }

        void PrepareMedia()
        {
            if (chosenMedia != null)
            {
                // Local file names are resolved under the app's files directory; remote names are
                // URLs and are used as they are.
                Android.Net.Uri uri = Android.Net.Uri.Parse(chosenMedia.IsLocal ? System.IO.Path.Combine(FilesDir.AbsolutePath, chosenMedia.Filename) : chosenMedia.Filename);

                // Snooze1.mp4 is never read from disk; it points at a raw resource inside the
                // package.
                if (chosenMedia.Filename.Equals("Snooze1.mp4"))
                {
                    uri = Android.Net.Uri.Parse("android.resource://" + PackageName + "/" + Resource.Raw.Raw_AlarmSnooze_DisableSound);
                }

                if (chosenMedia.IsAudio)
                {
                    try
                    {
                        // SetDataSource needs an idle player, which StopMedia's Reset provides
                        // before re-preparation. Any failure goes to Media_OnError.
                        player.SetDataSource(this, uri);

                        // Reminders end on completion; alarms loop until stopped.
                        if (!currentAlarm.IsAlarm)
                        {
                            player.Completion += Player_OnCompletion;
                        }
                        else
                        {
                            player.Looping = true;
                        }

                        player.Prepared += Player_OnPrepared;
                        // Preparation is asynchronous. Player_OnPrepared then seeks, and
                        // SeekComplete, attached right after, drives TriggerMedia.
                        player.PrepareAsync();
                        player.SeekComplete += Player_OnSeekComplete;
                        // The video view shows a still image behind audio content.
                        videoView.SetBackgroundResource(Resource.Drawable.
                                                        AlarmImage);
                    }
                    catch (FileNotFoundException)
                    {
                        Media_OnError(null, null);
                    }
                    catch (IOException)
                    {
                        Media_OnError(null, null);
                    }
                    catch (Java.Lang.IllegalStateException)
                    {
                        Media_OnError(null, null);
                    }
                }
                else
                {
                    // Video errors also go to Media_OnError; StopMedia detaches this handler.
                    videoView.SetVideoURI(uri);
                    videoView.Error += Media_OnError;
                }

                // Each handler attached here is detached in StopMedia, so re-preparing does not
                // stack handlers.
                videoView.Prepared += Video_OnPrepared;
                videoView.Completion += Video_OnCompletion;
            }
        }

        void TriggerMedia()
        {
            // Audio starts only after the player's seek completes, and the video view starts
            // alongside the player. Both flags are cleared first so the next preparation begins a
            // fresh handshake.
            if (chosenMedia.IsAudio)
            {
                if (IsPlayerOnSeekComplete)
                {
                    IsVideoOnSeekComplete = false;
                    IsPlayerOnSeekComplete = false;

                    videoView.Start();
                    player.Start();

                    // Local media hides the loading overlay at once. Remote media waits 500 ms
                    // before hiding it, and RunOnUiThread is used because the continuation is not
                    // bound to the UI thread.
                    if (chosenMedia.IsLocal)
                        RunOnUiThread(() =>
                                      {
                                          LoadingVisibility(ViewStates.Invisible, ViewStates.Invisible);
                                      });
                    else
                        Task.Delay(500).ContinueWith(t => RunOnUiThread(() =>
                                                                        {
                                                                            LoadingVisibility(ViewStates.Invisible, ViewStates.Invisible);
                                                                        }));
                }
            }
            else if (IsVideoOnSeekComplete)
            {
                IsVideoOnSeekComplete = false;
                videoView.Start();

                if (chosenMedia.IsLocal)
                    RunOnUiThread(() =>
                                  {
                                      LoadingVisibility(ViewStates.Invisible, ViewStates.Invisible);
                                  });
                else
                    Task.Delay(500).ContinueWith(t => RunOnUiThread(() =>
                                                                    {
                                                                        LoadingVisibility(ViewStates.Invisible, ViewStates.Invisible);
                                                                    }));
            }
        }

        void PauseMedia()
        {
            if (chosenMedia.IsAudio)
                player.Pause();

            videoView.Pause();
        }

        void StopMedia()
        {
            try
            {
                // The null checks let this run from OnDestroy after a partial OnCreate, and on
                // paths where no media was chosen.
                if (chosenMedia != null && chosenMedia.IsAudio)
                {
                    // Player_OnCompletion was attached only for non-alarm audio.
                    if ((currentAlarm != null) && (!currentAlarm.IsAlarm) && (player != null))
                    {
                        player.Completion -= Player_OnCompletion;
                    }

                    if (player != null)
                    {
                        player.SeekComplete -= Player_OnSeekComplete;
                        player.Prepared -= Player_OnPrepared;
                        player.Stop();
                        // Reset returns the player to the idle state so PrepareMedia can set a new
                        // data source.
                        player.Reset();
                    }
                }
                else if (videoView != null)
                {
                    // The video error handler is attached only for video content.
                    videoView.Error -= Media_OnError;
                }

                if (videoView != null)
                {
                    videoView.Completion -= Video_OnCompletion;
                    videoView.Prepared -= Video_OnPrepared;
                    // These detaches match the attaches in PrepareMedia, so each re-preparation
                    // starts with one handler of each kind.
                    videoView.StopPlayback();
                }
            }
            catch (Exception e)
            {
                Log.Error("Error", e.Message);
            }
        }

        /* Solution to handle short alarms */
        void SetVideoSeekCompleteHandler(bool hasVideoSeekComplete)
        {
            // The field records the current attachment, so a false call detaches only what was
            // attached; this. tells the field apart from the parameter.
            if (hasVideoSeekComplete)
                videoPlayer.SeekComplete += Video_OnSeekComplete;
            else if (this.hasVideoSeekComplete)
                videoPlayer.SeekComplete -= Video_OnSeekComplete;

            this.hasVideoSeekComplete = hasVideoSeekComplete;
        }

        void LoadingVisibility(ViewStates background, ViewStates progress)
        {
            RelativeLayout loadingLayout = FindViewById<RelativeLayout>(Resource.Id.loadingContainer);
            ProgressBar loadingProgressBar = FindViewById<ProgressBar>(Resource.Id.loadingProgressBar);

            if (loadingLayout != null)
                loadingLayout.RequestLayout();

            if (loadingProgressBar != null)
                loadingProgressBar.RequestLayout();

            loadingLayout.Visibility = background;
            loadingProgressBar.Visibility = progress;

            if (background == ViewStates.Visible) // BringToFront problem ++ Thread issue
            {
                // While the overlay is shown the video view gets a black background; when the
                // overlay is hidden it gets a transparent one so the video is not covered.
                loadingLayout.BringToFront();
                videoView.Background = new ColorDrawable(Color.Black);
            }
            else
            {
                videoView.Background = new ColorDrawable(Color.Transparent);
            }

            // The progress bar is raised after the overlay so it stays above it.
            if (progress == ViewStates.Visible)
                loadingProgressBar.BringToFront();
        }

        void UpdateCurrentAlarm()
        {
            // GetAlarmDate moves Time to the next occurrence and also writes it into the alarm
            // itself.
            currentAlarm.Time = GetAlarmDate(currentAlarm);

            if (currentAlarm.IsAlarm)
            {
                // Only alarms get snooze support; reminders go straight to rescheduling.
                snoozeDataService = Mvx.Resolve<ISnoozeDataService>();
                snoozeReceiver = new SnoozeReceiver();

                // Looks up the same view as the popoverSnoozeButton field; the click handler is
                // attached here, once per activity.
                Button popoverSnoozeButton = FindViewById<Button>(Resource.Id.popover_snooze_button);
                popoverSnoozeButton.Visibility = ViewStates.Visible;
                popoverSnoozeButton.Click += SnoozeButton_OnClick;

                if (currentAlarm.IsSnoozed)
                {
                    // Compared with the newly advanced Time, a snooze later than the next
                    // occurrence was missed. The alarm is then disabled if its mask has no active
                    // day ("0000000"), or rescheduled otherwise.
                    if (currentAlarm.SnoozeTime > currentAlarm.Time)
                    {
                        // Cancel snooze of alarm missed snooze time
                        if (currentAlarm.Frequency == "0000000")
                        {
                            currentAlarm.Enabled = false;
                        }
                        else
                        {
                            new AlarmReceiver().UpdateAlarm(this, currentAlarm.Id, currentAlarm.Time);
                        }
                    }
                    else if (currentAlarm.SnoozeTime == currentAlarm.Time)
                    {
                        // A snooze that lands exactly on the next occurrence is cancelled and
                        // cleared before the alarm is rescheduled.
                        snoozeReceiver.CancelSnooze(this, currentAlarm.Id);
                        currentAlarm.IsSnoozed = false;
                        currentAlarm.SnoozeTime = new DateTime();

                        if (currentAlarm.Frequency == "0000000")
                        {
                            currentAlarm.Enabled = false;
                        }
                        else
                        {
                            new AlarmReceiver().UpdateAlarm(this, currentAlarm.Id, currentAlarm.Time);
                        }
                    }
                    else
                    {
                        // An earlier snooze time only clears the snooze fields; the alarm schedule
                        // is left as it is.
                        currentAlarm.IsSnoozed = false;
                        currentAlarm.SnoozeTime = new DateTime();
                    }
                }
                else
                {
                    // A one-shot alarm is disabled after firing; a repeating one is scheduled for
                    // its next Time.
                    if (currentAlarm.Frequency == "0000000")
                    {
                        currentAlarm.Enabled = false;
                    }
                    else
                    {
                        new AlarmReceiver().UpdateAlarm(this, currentAlarm.Id, currentAlarm.Time);
                    }
                }
            }
            else
            {
                if (currentAlarm.Frequency == "0000000")
                {
                    currentAlarm.Enabled = false;
                }
                else
                {
                    new AlarmReceiver().UpdateAlarm(this, currentAlarm.Id, currentAlarm.Time);
                }
            }

            // Saves Time, Enabled and the snooze fields together.
            alarmDataService.Update(currentAlarm);
        }

        DateTime GetAlarmDate(Alarm alarm)
        {
            // Frequency is a seven-character day mask indexed by DayOfWeek (Sunday 0 to Saturday
            // 6), with '1' for an active day. With no days or all days, a Time not later than now
            // moves forward exactly one day; for example, 07:00 checked at 07:00:05 becomes 07:00
            // the next day.
            if (alarm.Frequency == "0000000" || alarm.Frequency == "1111111")
            {
                if (alarm.Time <= new CurrentTimeZone().Now())
                {
                    alarm.Time = alarm.Time.AddDays(1);
                }
            }
            else
            {
                int day = -1; // Ref #19067

                DateTime currentTime = new CurrentTimeZone().Now();

                // Maps today to its DayOfWeek number, 0 to 6.
                switch (currentTime.DayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        day = (int)DayOfWeek.Sunday;
                        break;
                    case DayOfWeek.Monday:
                        day = (int)DayOfWeek.Monday;
                        break;
                    case DayOfWeek.Tuesday:
                        day = (int)DayOfWeek.Tuesday;
                        break;
                    case DayOfWeek.Wednesday:
                        day = (int)DayOfWeek.Wednesday;
                        break;
                    case DayOfWeek.Thursday:
                        day = (int)DayOfWeek.Thursday;
                        break;
                    case DayOfWeek.Friday:
                        day = (int)DayOfWeek.Friday;
                        break;
                    case DayOfWeek.Saturday:
                        day = (int)DayOfWeek.Saturday;
                        break;
                }

                // Days from today to the next active day; 0 means today is active.
                int daysCount = AddDaysCount(alarm.Frequency, day);

                // If today is active but its time has passed, the search restarts from tomorrow
                // with a starting count of 1. For example, on Monday with mask "0100010" (Monday
                // and Friday), indices 2, 3 and 4 are '0', so 4 days are added, reaching Friday.
                if (daysCount == 0 && alarm.Time <= new CurrentTimeZone().Now())
                {
                    alarm.Time = alarm.Time.AddDays(AddDaysCount(alarm.Frequency, ++day, 1));
                }
                else
                {
                    alarm.Time = alarm.Time.AddDays(daysCount);
                }
            }

            return alarm.Time;
        }

        private async void GetRemoteMediasAsync()
        {
            // The task is stored before the first await, so a caller sees a non-null
            // getRemoteMediasTask as soon as this returns and can wait on it.
            getRemoteMediasTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                mediaDataService.GetAllRemote();
            });
            await getRemoteMediasTask;
        }

        void OnLogout(UserLoggedOutMessage obj)
        {
            // Should be anytime even without internet since there is a problem (No Yes button) in the settings dialog otherwise!
            Session.DeleteSocialAccounts(this, "facebook");
            Session.DeleteSocialAccounts(this, "twitter");
            Session.DeleteSocialAccounts(this, "google");

            try
            {
                // Remote logout and removal of the stored login run on a background task, and only
                // when a user name is set. UserName is checked again after LogoutIfNeeded before
                // the login is deleted. Remote media is then fetched again, which replaces
                // getRemoteMediasTask.
                if (SecurityContext.UserName != null)
                {
                    Task.Factory.StartNew(() =>
                    {
                        SecurityContext.LogoutIfNeeded();
                        if (SecurityContext.UserName != null)
                            Mvx.Resolve<ILoginDataService>().Delete(SecurityContext.UserName);
                        SecurityContext.Clear();
                        GetRemoteMediasAsync();
                    }).ContinueWith(task =>
                    {
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        int AddDaysCount(string frequency, int dayofWeek, int defaultValue = 0)
        {
            // Counts forward from dayofWeek, wrapping with % 7, until it reaches a character that
            // is not '0'; defaultValue is the starting count. The mask must contain such a
            // character or the loop never ends, and GetAlarmDate sends "0000000" elsewhere.
            // Example: mask "0100010" from Wednesday (3) skips indices 3 and 4 and stops at 5,
            // returning 2.
            for (int i = 0; frequency[(i + dayofWeek) % 7] == '0'; i++)
            {
                defaultValue = defaultValue + 1;
            }

            return defaultValue;
        }
    }
}
