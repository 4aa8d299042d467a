/*
 * Runs the landscape analog alarm clock screen. OnCreate builds the screen: it scales text,
 * padding and images by screen ratios, decodes background bitmaps on worker tasks and assigns them
 * on the UI thread, and wires the handlers. Clock hands follow the view model's property changes
 * between OnStart and OnStop. A seek bar sets a power nap countdown in minutes, which is stored
 * through IPowerNapDataService, scheduled through PowerNapReceiver and counted down by a
 * one-minute timer. A rotary knob picks one of four looping sounds through NatureSoundState,
 * sharing the player and popover state in MyGlobals. A button plays random motivational media, and
 * location updates after each resume fill in the city name.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Timers;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

using AlarmClock.Droid.Services;
using Android.Graphics.Drawables;
using AlarmClock.MVVM.Services;

using MvvmCross.Platform;
using AlarmClock.MVVM.ViewModels;
using AlarmClock.MVVM;
using AlarmClock.MVVM.Support;
using System.ComponentModel;
using System.Linq;
using Android.Graphics;
using System.Collections.Generic;

namespace AlarmClock.Droid.Views
{
    /// <summary>
    /// The activity is locked to landscape and uses LaunchMode.SingleTask, so at most one instance
    /// of it lives in its task.
    /// </summary>
    [Activity(Label = "DORVEFEN ALARM", Theme = "@style/Theme.Default", HardwareAccelerated = false, ScreenOrientation = ScreenOrientation.Landscape, LaunchMode = LaunchMode.SingleTask)]
    public class FirstAnalogView : BaseView, View.IOnTouchListener, ILocationListener
    {
        #region UI Object variables
        /// <summary>
        /// Screen coordinates of the nature knob's rotation pivot. They are computed on the first
        /// Down touch in OnTouch, and an X of zero is read as "not yet computed".
        /// </summary>
        private float natureSoundPivotX,
                      natureSoundPivotY;

        /// <summary>
        /// Scale factors from the base design size to the real screen. minRatio is the smaller of
        /// widthRatio and heightRatio, so sizes scaled by it fit both dimensions. densityRatio
        /// compares device density with the base density.
        /// </summary>
        private float widthRatio,
                      heightRatio,
                      minRatio,
                      densityRatio;
        
        /// <summary>
        /// The knob view that OnTouch rotates and whose background marks whether a sound is
        /// selected.
        /// </summary>
        private ImageView FirstViewAnalogNatureButton;

        /// <summary>
        /// Backing field for NatureSoundState: 0 means no sound, and 1 to 4 select one of the
        /// sounds in the setter's switch.
        /// </summary>
        private int _natureSoundState = 0;
        #endregion

        /// <summary>
        /// Set once the user touches the power nap seek bar. SetPowerNapAsync checks it after its
        /// delay so it doesn't change a bar the user has already taken over.
        /// </summary>
        private bool powerNapDidSetBefore = false;

        /// <summary>
        /// The custom clock view added to the clock layout in OnCreate; SetClockHandAngles pushes
        /// angles into it.
        /// </summary>
        private AnalogClockView clockView;
        private LocationManager locationManager;
        private IPowerNapDataService powerNapDataService;
        /// <summary>
        /// Schedules and cancels the power nap alarm through SetOrCancelPowerNap.
        /// </summary>
        private PowerNapReceiver powerNapReceiver;

        /// <summary>
        /// The power nap bar. Its Progress is the number of whole minutes left before the nap
        /// alarm.
        /// </summary>
        private SeekBar FirstViewAnalogSeekBar;

        private IMediaDataService mediaDataService;
        /// <summary>
        /// Position of the chosen item in InspireMe_Click's media list.
        /// </summary>
        private int index;
        private bool isAudio;
        private MediaPlayer player;
        /// <summary>
        /// True from the moment playback starts until the player's Completion event fires.
        /// </summary>
        private bool mediaWasPlaying = false;

        private NetworkReceiver networkReceiver;

        /// <summary>
        /// Typed view of the bound view model; the cast assumes this view is always created with a
        /// FirstAnalogViewModel.
        /// </summary>
        private FirstAnalogViewModel VM
        {
            get { return (FirstAnalogViewModel)ViewModel; }
        }

        /// <summary>
        /// System.Timers timers repeat by default and raise Elapsed on a thread-pool thread. So the
        /// one-hour sound timer posts its work to the UI thread, and the one-minute location timer
        /// stops itself in its handler.
        /// </summary>
        private Timer natureSoundStopTimer = new Timer(1000 * 60 * 60); // 1 hour(s)
        private Timer locationWatcherStopTimer = new Timer(1000 * 60); // 1 minute(s)
        /// <summary>
        /// Ticks once a minute while a nap is counting down; PowerNapTimer_Elapsed lowers the bar
        /// by one on each tick.
        /// </summary>
        private Timer powerNapTimer = new Timer(1000 * 60); // 1 minute(s)

        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);
            // The layout must be set before any FindViewById call below, or those lookups return
            // null.
            SetContentView (Resource.Layout.FirstAnalogView);

            /***** UI Object Definitions *****/
            //TextViews
            TextView FirstViewAnalogCurrentTimeHr = FindViewById<TextView> (Resource.Id.FirstViewAnalogCurrentTimeHr),
                     FirstViewNextTimer           = FindViewById<TextView> (Resource.Id.FirstViewNextTimer),
                     FirstViewAnalogCurrentTime   = FindViewById<TextView> (Resource.Id.FirstViewAnalogCurrentTime),
                     FirstViewAnalogAlarmTime     = FindViewById<TextView> (Resource.Id.FirstViewAnalogAlarmTime),
                     FirstViewAnalogAlarmTimeHr   = FindViewById<TextView> (Resource.Id.FirstViewAnalogAlarmTimeHr),
                     FirstViewPowerNapText        = FindViewById<TextView> (Resource.Id.FirstViewPowerNapText),
                     FirstViewAnalogAlarmState    = FindViewById<TextView> (Resource.Id.FirstViewAnalogAlarmState),
                     FirstViewInspireMeTitle      = FindViewById<TextView> (Resource.Id.FirstViewInspireMeTitle);
            
            //RelativeLayouts
            var FirstViewAnalogClockLayout   = FindViewById<RelativeLayout> (Resource.Id.FirstViewAnalogClockLayout);

            //ImageViews
            FirstViewAnalogNatureButton      = FindViewById<ImageView>      (Resource.Id.FirstViewAnalogNatureButton);

            //SeekBar
            FirstViewAnalogSeekBar           = FindViewById<SeekBar>        (Resource.Id.FirstViewAnalogSeekBar);
            /***** ***** ***** ***** *****/


            /***** Font Customizations *****/
            FirstViewAnalogCurrentTime.     SetTypeface (TypefaceAsh(this), TypefaceStyle.Normal);
            FirstViewAnalogCurrentTimeHr.   SetTypeface (TypefaceAsh(this), TypefaceStyle.Normal);
            FirstViewNextTimer.             SetTypeface (TypefaceAsh(this), TypefaceStyle.Normal);
            FirstViewAnalogAlarmTime.       SetTypeface (TypefaceAsh(this), TypefaceStyle.Normal);
            FirstViewAnalogAlarmTimeHr.     SetTypeface (TypefaceAsh(this), TypefaceStyle.Normal);
            FirstViewAnalogAlarmState.      SetTypeface (TypefaceAsh(this), TypefaceStyle.Normal);
            FirstViewPowerNapText.          SetTypeface (TypefaceAsh(this), TypefaceStyle.Normal);
            FirstViewInspireMeTitle.        SetTypeface (TypefaceAsh(this), TypefaceStyle.Normal);
            /***** ***** ***** ***** *****/
            

            /***** Download Limit Init *****/
            try
            {
                // A download limit is created only when the service holds none yet. The limit is
                // one tenth of the free bytes on the root and external storage together. Example:
                // 1,000 free blocks of 4,096 bytes on root plus 250,000 blocks of 4,096 bytes on
                // external is 1,028,096,000 bytes, giving a limit of 102,809,600. Each operand is
                // cast to long before multiplying so large volumes don't overflow int.
                var downloadLimitService = Mvx.Resolve<IDownloadLimitService>();
                if (downloadLimitService.Count == 0)
                {
                    var rootStat = new StatFs(Android.OS.Environment.RootDirectory.AbsolutePath);
                    var externalStat = new StatFs(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath);
                    long availableBytes = (long) rootStat.AvailableBlocks * (long) rootStat.BlockSize + (long) externalStat.AvailableBlocks * (long) externalStat.BlockSize;
                    downloadLimitService.Insert(new DownloadLimit { Limit = availableBytes / 10 });
                }
            }
            catch(Exception e)
            {
                // A failure here is only logged, and screen setup goes on without a limit record.
                Console.WriteLine(e);
            }
            /***** ***** ***** ***** *****/


            /***** Text Color Customizations *****/
            Color clr = Color.ParseColor("#f1511a");
            FirstViewPowerNapText.      SetTextColor(clr);
            FirstViewAnalogAlarmState.  SetTextColor(clr);
            FirstViewInspireMeTitle.    SetTextColor(clr);
            /***** ***** ***** ***** *****/
            

            /***** Touch Event Handlers *****/
            FirstViewAnalogNatureButton.      SetOnTouchListener(this);
            // The power nap background shares this activity's OnTouch with the knob, so drags that
            // start on it also turn the knob.
            FindViewById<RelativeLayout>(Resource.Id.FirstViewPowerNapBG).SetOnTouchListener(this);
            /***** ***** ***** ***** *****/
            
            FindViewById<ImageButton>(Resource.Id.FirstViewAnalogMenuButton).Click += Menu_Click;

            /***** Define Width/Height Ratios, Min-Ratio and Density Ratio *****/
            widthRatio   = (float) MyGlobals.screenWidth  / (float) MyGlobals.baseScreenWidth;
            heightRatio  = (float) MyGlobals.screenHeight / (float) MyGlobals.baseScreenHeight;
            // minRatio takes the tighter of the two axes. Example: with widthRatio 1.5 and
            // heightRatio 1.2, minRatio is 1.2, and a 37 px base text size becomes 44.4 px.
            minRatio     = (widthRatio >= heightRatio) ? heightRatio : widthRatio;
            // Used only for the seek thumb bounds below and, as a local copy, in
            // FenveTroConnection.
            densityRatio = MyGlobals.density / MyGlobals.baseDensity;
            /***** ***** ***** ***** *****/
            

            /***** Check Location Permissions *****/
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M && CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
            {
                string[] permissions = { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation };
                // On API 23 and later, coarse and fine location are requested together when fine
                // is not yet granted. The request code 0 identifies the request in any permission
                // result.
                RequestPermissions(permissions, 0);
            }
            /***** ***** ***** ***** *****/
            

            /***** Set Background *****/
            if (Session.SettingsBg == null)
                Session.createSettingsBackgrounds(this);

            // The shared settings background bitmap is built once per session, when it is still
            // null, and then wrapped for this screen's main layout.
            using (var backgroundDrawable = new BitmapDrawable (Session.SettingsBg))
            {
                FindViewById<RelativeLayout>(Resource.Id.FirstViewAnalogMainLayout).SetBackgroundDrawable(backgroundDrawable);
                backgroundDrawable.Dispose();
            }
            /***** ***** ***** ***** *****/


            /***** Nature Sound Button Init *****/ 
            try{
            // Each image block below follows the same pattern. The bitmap is decoded on a worker
            // task to keep decoding off the UI thread, then attached on the UI thread, because
            // views may only be changed there. The Java bitmap is disposed after it is attached.
            Task.Factory.StartNew(() =>{
                var otherNatureBmp = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.analogNatureBG);
                RunOnUiThread(() =>{
                    using(var dr = new BitmapDrawable(otherNatureBmp))
                        FindViewById<ImageView>(Resource.Id.FirstViewAnalogNatureBG).SetBackgroundDrawable(dr);
                    otherNatureBmp.Dispose();
                });
            });
            }
            catch(Exception e){
                var msg = e.Message;
            }
            try{
            Task.Factory.StartNew(() =>{
                var powerNapBmp = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.powerNapButton);
                RunOnUiThread(() =>{
                    using(var dr = new BitmapDrawable(powerNapBmp)) 
                        FindViewById<ImageButton>(Resource.Id.FirstViewAnalogPowerNapButton).SetBackgroundDrawable(dr);

                    powerNapBmp.Dispose();
                });
            });
            }
            catch(Exception e){
                var msg = e.Message;
            }
            // Text sizes are set in raw pixels scaled by minRatio, so they track the design size,
            // not the system font scale.
            FirstViewAnalogCurrentTimeHr.   SetTextSize(ComplexUnitType.Px, 37 * minRatio);
            try{
            Task.Factory.StartNew(() =>{
                var frame1Bmp = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.powernap_frame);
                RunOnUiThread(() =>{
                    using(var dr = new BitmapDrawable(frame1Bmp)) 
                        FindViewById<RelativeLayout>(Resource.Id.FirstViewPowerNapLayout).SetBackgroundDrawable(dr);

                    frame1Bmp.Dispose();
                });
            });
            }
            catch(Exception e){
                var msg = e.Message;
            }
            FirstViewNextTimer.             SetTextSize(ComplexUnitType.Px, 37 * minRatio);
            FirstViewAnalogAlarmTime.       SetTextSize(ComplexUnitType.Px, 37 * minRatio);
            FirstViewAnalogAlarmTimeHr.     SetTextSize(ComplexUnitType.Px, 37 * minRatio);
            FirstViewPowerNapText.          SetTextSize(ComplexUnitType.Px, 18.5f * minRatio);
            FirstViewAnalogAlarmState.      SetTextSize(ComplexUnitType.Px, 38.23f * minRatio);
            try{
            Task.Factory.StartNew(() =>{
                var frame2Prime = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.dial_background);
                RunOnUiThread(() =>{
                    using(var dr = new BitmapDrawable(frame2Prime)) 
                        FindViewById<ImageView>(Resource.Id.FirstViewAnalogDial).SetBackgroundDrawable(dr);

                    frame2Prime.Dispose();
                });
            });
            }
            catch(Exception e){
                var msg = e.Message;
            }
            FirstViewInspireMeTitle.        SetTextSize(ComplexUnitType.Px, 18.5f * minRatio);
            try{
            Task.Factory.StartNew(() =>{
                var frameBmp = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.intervalbg);
                RunOnUiThread(() =>{
                    using(var dr = new BitmapDrawable(frameBmp)) 
                        FindViewById<ImageView>(Resource.Id.FirstViewAnalogInspireMeBG).SetBackgroundDrawable(dr);

                    frameBmp.Dispose();
                });
            });
            }
            catch(Exception e){
                var msg = e.Message;
            }
            // Thumb bounds scale by both minRatio and densityRatio. Example: minRatio 1.2 and
            // densityRatio 2 give (int)(81.667 × 2.4) = 196 px by (int)(69.167 × 2.4) = 166 px.
            // DecodeFile and ScaledGreaterBitmap receive these bounds.
            var maxWidth = (int) (minRatio * 81.667f * densityRatio);
            var maxHeight = (int) (minRatio * 69.167f * densityRatio);

            using (var seekThumb = ScaledGreaterBitmap(DecodeFile(Resource.Drawable.seeker, maxWidth, maxHeight), maxWidth, maxHeight))
            {
                using (var dr = new BitmapDrawable(seekThumb)) 
                    FirstViewAnalogSeekBar.SetThumb(dr);
                seekThumb.Dispose();
            }
            
            var FirstPowerNavTextLayout = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
            FirstPowerNavTextLayout.AddRule (LayoutRules.AlignRight, Resource.Id.FirstViewAnalogPowerNapButton);
            FirstPowerNavTextLayout.AddRule (LayoutRules.AlignTop,   Resource.Id.FirstViewAnalogInspireMeBG);
            FirstPowerNavTextLayout.AddRule (LayoutRules.AlignLeft,  Resource.Id.FirstViewAnalogInspireMeBG);
            FirstPowerNavTextLayout.LeftMargin = (int) (4 * -minRatio);
            FirstPowerNavTextLayout.RightMargin = (int) (10 * -minRatio);

            // Padding keeps the thumb inside the bar's frame art; every value is scaled by
            // minRatio.
            FirstViewAnalogSeekBar.SetPadding( (int) (22 * minRatio), (int) (10.67f * minRatio), (int) (23 * minRatio), 0 );
            try{
                Task.Factory.StartNew(() =>{
                    var frame3Solid = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.powerNapBG);
                    RunOnUiThread(() =>{
                        using(var dr = new BitmapDrawable(frame3Solid))
                            FindViewById<RelativeLayout>(Resource.Id.FirstViewPowerNapBG).SetBackgroundDrawable(dr);

                        frame3Solid.Dispose();
                    });
                });
            }
            catch(Exception e){
                var msg = e.Message;
            }
            try{
                Task.Factory.StartNew(() =>{
                    var natureIconBmp = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.analogNatureBack);
                    RunOnUiThread(() =>{
                        using(var dr = new BitmapDrawable(natureIconBmp))
                            FindViewById<ImageView>(Resource.Id.FirstViewAnalogNatureButton).SetBackgroundDrawable(dr);

                        natureIconBmp.Dispose();
                    });
                });
            }
            catch(Exception e){
                var msg = e.Message;
            }
            try{
                Task.Factory.StartNew(() =>{
                    var InspireMeIconBmp = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.inspireMeIcon);
                    RunOnUiThread(() =>{
                        using(var dr = new BitmapDrawable(InspireMeIconBmp))
                            FindViewById<Button>(Resource.Id.InspireMeInfoButton).SetBackgroundDrawable(dr);

                        InspireMeIconBmp.Dispose();
                    });
                });
            }
            catch(Exception e){
                var msg = e.Message;
            }
            /***** ***** ***** ***** *****/
            
            natureSoundStopTimer.Elapsed += (sender, args) => 
            {
                // After an hour of play, the sound is switched off on the UI thread, because the
                // setter changes views.
                RunOnUiThread(() => NatureSoundState = 0);
            };

            var DismissButton = FindViewById<Button>(Resource.Id.FirstViewAnalogDismissButton);
            // The dismiss button plays random motivational content through the same handler as the
            // inspire feature.
            DismissButton.Click += InspireMe_Click;

            var infoButton = FindViewById<Button>(Resource.Id.InspireMeInfoButton);
            infoButton.Click += (a, d) => StartActivity(typeof(InfoPopoverActivity));

            // Touch start cancels any pending nap, and touch end schedules a new one from the
            // bar's value.
            FirstViewAnalogSeekBar.StartTrackingTouch += PowerNap_StartTrackingTouch;
            FirstViewAnalogSeekBar.StopTrackingTouch  += PowerNap_StopTrackingTouch;
            powerNapReceiver       = new PowerNapReceiver ();
            powerNapDataService    = Mvx.Resolve<IPowerNapDataService> ();
            powerNapTimer.Elapsed += PowerNapTimer_Elapsed;
            // Restores the bar from a nap time stored before this activity was created.
            SetPowerNapAsync();

            // Location updates are capped at one minute. If no address has been resolved by then,
            // the listener is removed. The timer stops itself here because it would otherwise fire
            // every minute.
            locationWatcherStopTimer.Elapsed += (a, d) => 
            { 
                if(locationManager != null)
                    locationManager.RemoveUpdates(this); 

                locationWatcherStopTimer.Stop();
            };

            clockView = new AlarmClock.Droid.Services.AnalogClockView(this);
            var clockLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            clockView.LayoutParameters = clockLayoutParams;
            FirstViewAnalogClockLayout.AddView(clockView);
            // Centers the clock in its container; the rule is added to the same params object
            // already assigned to the view.
            clockLayoutParams.AddRule(LayoutRules.CenterInParent);

            // Reads the current network state into MyGlobals before the receiver starts, so the
            // remote fetch check below has a value.
            SetNetworkState();
            networkReceiver = new NetworkReceiver();
            networkReceiver.Start();

            // Paired with StopTimeUpdater in OnDestroy.
            VM.StartTimeUpdater();

            mediaDataService = Mvx.Resolve<IMediaDataService>();
            // A pending alarm notification takes priority. The flag is cleared so it fires only
            // once, the alarm popover opens, and the method returns early, skipping both the
            // remote fetch and the power nap popover check.
            if (MyGlobals.HasAlarmNotification)
            {
                MyGlobals.HasAlarmNotification = false;
                StartActivity(typeof(AlarmPopoverActivity));

                return;
            }

            // Remote media is fetched in the background only when connected and not yet loaded
            // this session.
            if (MyGlobals.networkState == NetworkInfo.State.Connected && !AlarmClock.MVVM.Session.RemoteContentReady)
                Task.Run(() => mediaDataService.GetAllRemote());

            // Without a pending power nap notification there is nothing more to do.
            if (!MyGlobals.HasPowernapNotification)
                return;

            RunOnUiThread(() => {
                // The flag is cleared before the popover opens so it is shown only once.
                MyGlobals.HasPowernapNotification = false;
                StartActivity (typeof (PowerNapPopoverActivity));
            });
        }
        
        /// <summary>
        /// Stores Unknown when there is no active network, so later comparisons with Connected fail
        /// safely to false.
        /// </summary>
        void SetNetworkState()
        {
            var manager = (ConnectivityManager)GetSystemService(Context.ConnectivityService);
            var activenetwork = manager.ActiveNetworkInfo;

            MyGlobals.networkState = activenetwork != null ? activenetwork.GetState() : NetworkInfo.State.Unknown;
        }

        /// <summary>
        /// Any playing media is stopped first. The candidates are bundled, non-default motivational
        /// items, plus, when remote content is ready and the device is connected, remote
        /// motivational items mapped to Media with IsLocal false and their URL as Filename. One is
        /// picked at random. Audio plays in place; anything else opens InspireMePopoverActivity
        /// with the filename.
        /// </summary>
        private void InspireMe_Click(object sender, EventArgs args)
        {
            StopMedia (); 
            var media = mediaDataService.GetAll().Where(m => !m.IsDefaultContent && m.FromResource && m.MediaTypeId == (int)MediaTypes.Motivational).ToList();

            if (AlarmClock.MVVM.Session.RemoteContentReady && MyGlobals.networkState == NetworkInfo.State.Connected)
            {
                var remoteMedia = 
                    AlarmClock.MVVM.Session.RemoteContent
                    .Where(rm => rm.MediaTypeId == (int)AlarmClock.MVVM.Services.MediaTypes.Motivational)
                    .Select(rm => new AlarmClock.MVVM.Services.Media
                    { 
                       Id = rm.Id,
                       Filename = rm.MobileContentUrl,
                       IsAudio = rm.IsAudio,
                       IsLocal = false,
                       IsRRated = rm.IsRRated,
                       Title = rm.Title
                    });
                
                media.AddRange(remoteMedia);
            }

            if(media.Count > 0)
            {
                var random = new Random();
                index = random.Next(media.Count);

                //avoid having the same content repeated
                if(media.Count > 1 && Session.PrevAlarm != null && media.Any(m => !Session.PrevAlarm.Title.Equals(m.Title)))
                    while(Session.PrevAlarm.Title.Equals(media[index].Title))
                        index = random.Next(media.Count);

                Media mediaPlayed = media[index];
                // Remembered so the next call avoids repeating this title.
                Session.PrevAlarm = mediaPlayed;

                isAudio = mediaPlayed.IsAudio;

                Android.Net.Uri uri = Android.Net.Uri.Parse (mediaPlayed.IsLocal ? System.IO.Path.Combine (FilesDir.AbsolutePath, mediaPlayed.Filename) : mediaPlayed.Filename);
                // Local audio is played from the app's files directory, and remote audio straight
                // from its URL.
                if (isAudio) 
                {
                    if (!mediaPlayed.IsLocal)
                        StartMedia (mediaPlayed.Filename);
                    else
                        StartMedia(System.IO.Path.Combine(FilesDir.AbsolutePath, mediaPlayed.Filename));

                    if (player != null)
                    {
                        player.Completion += Player_Completion;
                        player.Prepared += VideoViewOnPrepared;
                    }
                } 
                else 
                {
                    // Non-audio content is handed to a popover activity, which receives only the
                    // filename, not the IsLocal flag.
                    var PopUpIntent = new Intent (this, typeof (InspireMePopoverActivity));
                    PopUpIntent.PutExtra ("media", mediaPlayed.Filename);
                    StartActivity(PopUpIntent);
                }
            }
            else
            {
                Toast.MakeText (this, "Sorry! There is no media content to show.", ToastLength.Short).Show ();
            }
        }
		
		/// <summary>
		/// Marks playback as active and starts the player once it is prepared.
		/// </summary>
		private void VideoViewOnPrepared (object sender, EventArgs args)
		{
			mediaWasPlaying = true;
			player.Start ();
		}

        private void Player_Completion(object sender, EventArgs args)
        {
			mediaWasPlaying = false;
        }
		
		/// <summary>
		/// Guards against creating two players at once: a call made while MediaPlayer.Create is
		/// still running returns and does nothing.
		/// </summary>
		private bool isBusy = false;
		protected async void StartMedia(String path)
		{
			//avoid multiple creation of media player
			if (isBusy)
				return;
			
			isBusy = true;
			
			// MediaPlayer.Create runs on a worker thread because it prepares the source
			// synchronously, which can block on a network URL. It returns null when creation
			// fails.
			player = await Task.Run(() => MediaPlayer.Create(this, Android.Net.Uri.Parse(path)));

			isBusy = false;
			
			// A failed creation leaves player null, so StopMedia and later calls see no player.
			if (player==null)
				return;
			
			player.Completion += Player_Completion;
			mediaWasPlaying = true;
			player.Start ();
		}
		
		/// <summary>
		/// Stops and releases the player, then clears the field so repeated calls do nothing.
		/// </summary>
		protected void StopMedia()
		{
			if (player != null) 
			{
				player.Stop ();
				player.Release ();
				player = null;
			}
		}

        /// <summary>
        /// The hands are drawn once right away, then redrawn on every view model property change
        /// until OnStop removes the handler. Subscribing here rather than in OnCreate keeps the
        /// pair balanced across start and stop cycles.
        /// </summary>
        protected override void OnStart ()
        {
            base.OnStart ();
            SetClockHandAngles (null, null);
            VM.PropertyChanged += SetClockHandAngles;
        }

        protected override void OnResume ()
        {
            base.OnResume ();

            // Refreshes the next alarm before its visibility flag is read below.
            VM.UpdateNextAlarm ();
            // When the next alarm is hidden, the power nap text, the inspire title and the dial
            // are hidden together, and they are shown together otherwise.
            if(VM.IsNextAlarmHidden)
            {
                FindViewById<TextView>(Resource.Id.FirstViewPowerNapText).Visibility = ViewStates.Invisible;
                FindViewById<TextView>(Resource.Id.FirstViewInspireMeTitle).Visibility = ViewStates.Invisible;
                FindViewById<ImageView>(Resource.Id.FirstViewAnalogDial).Visibility = ViewStates.Invisible;
            }
            else
            {
                FindViewById<TextView>(Resource.Id.FirstViewPowerNapText).Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.FirstViewInspireMeTitle).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.FirstViewAnalogDial).Visibility = ViewStates.Visible;
            }

            // Any selected sound is switched off on resume, and the knob returns to its rest
            // angle.
            if (NatureSoundState != 0)
                NatureSoundState = 0;

            FirstViewAnalogNatureButton.Rotation = 0;
            
            // Location listening restarts on every resume. The best enabled provider is used for
            // updates every 2 seconds or 1 metre, and the network provider for updates as often as
            // it can. The one-minute timer then ends listening if no address resolves.
            locationManager = GetSystemService(Context.LocationService) as LocationManager;
            if (locationManager != null)
            {
                var criteria = new Criteria 
                { 
                  Accuracy = Accuracy.Fine,
                  PowerRequirement = Power.Medium 
                };
                
                // With enabledOnly true, only enabled providers are considered, and null comes
                // back when none match.
                string provider = locationManager.GetBestProvider(criteria, true);

                Mvx.Trace(provider);
                if (provider != null)
                {
                    locationManager.RequestLocationUpdates(provider, 2000, 1, this);
                    locationManager.RequestLocationUpdates(LocationManager.NetworkProvider, 0, 0, this);
                    locationWatcherStopTimer.Start ();
                }
                else
                    Mvx.Trace("No location providers available");
            }
            else
                Mvx.Trace("Does the device have location services enabled?");

            // Shows and lays out the companion app button when the global flag allows it.
            FenveTroConnection ();
        }

        /// <summary>
        /// Leaving the screen turns the sound off, stops inspire media and ends location listening,
        /// so nothing keeps playing or polling in the background.
        /// </summary>
        protected override void OnPause ()
        {
            base.OnPause ();

            if (NatureSoundState != 0)
            {
                NatureSoundState = 0;
                FirstViewAnalogNatureButton.Rotation = 0;
            }
            StopMedia ();
            locationWatcherStopTimer.Stop ();
            if (locationManager != null)
                locationManager.RemoveUpdates(this);
        }

        protected override void OnStop ()
        {
            base.OnStop ();
            VM.PropertyChanged -= SetClockHandAngles;
        }

        protected override void OnDestroy ()
        {
            // Clears the backgrounds set during creation and resume so the views drop their
            // drawables before destruction.
            FindViewById<ImageView>(Resource.Id.FirstViewAnalogNatureBG).SetBackgroundDrawable (null);
            FindViewById<ImageButton>(Resource.Id.FirstViewAnalogPowerNapButton).SetBackgroundDrawable (null);
            FindViewById<ImageView>(Resource.Id.FirstViewAnalogFenveTroAppImageView).SetBackgroundDrawable (null);
            FindViewById<RelativeLayout>(Resource.Id.FirstViewPowerNapLayout).SetBackgroundDrawable (null);
            FindViewById<ImageView>(Resource.Id.FirstViewAnalogDial).SetBackgroundDrawable (null);
            FindViewById<ImageView>(Resource.Id.FirstViewAnalogInspireMeBG).SetBackgroundDrawable (null);
            FindViewById<SeekBar>(Resource.Id.FirstViewAnalogSeekBar).SetBackgroundDrawable (null);
            FindViewById<RelativeLayout>(Resource.Id.FirstViewPowerNapBG).SetBackgroundDrawable (null);
            FindViewById<ImageView>(Resource.Id.FirstViewAnalogNatureButton).SetBackgroundDrawable (null);
            FindViewById<Button>(Resource.Id.InspireMeInfoButton).SetBackgroundDrawable (null);

            // Stops the receiver started in OnCreate.
            networkReceiver.Stop();

            base.OnDestroy ();
            natureSoundStopTimer.Close ();
            StopPowerNapTimer ();
            // Stops the updaters the view model runs for the clock and the next alarm.
            VM.StopTimeUpdater ();
            VM.StopNextAlarmUpdater ();
        }

        /// <summary>
        /// Grabbing the bar cancels any scheduled nap and its countdown. It also sets the flag so a
        /// pending restore step in SetPowerNapAsync leaves the bar alone.
        /// </summary>
        private void PowerNap_StartTrackingTouch (object sender, EventArgs args)
        {
            powerNapDidSetBefore = true;
            StopPowerNapTimer ();
            SetOrCancelPowerNap (false);
        }

        /// <summary>
        /// The bar's progress is read as minutes. Example: progress 15 released at 10:00 schedules
        /// the alarm for 10:15, stores that time and starts the minute countdown. Progress 0
        /// cancels the alarm and stores DateTime's default, which SetPowerNapAsync treats as
        /// already past. The record is saved in both cases.
        /// </summary>
        private void PowerNap_StopTrackingTouch (object sender, EventArgs args)
        {
            var minutes = FirstViewAnalogSeekBar.Progress;
            var powerNapData = powerNapDataService.Get ();

            if (minutes >= 1)
            {
                var dateTime = new CurrentTimeZone().Now();
                var popUpTime = dateTime.AddMilliseconds (minutes * 1000 * 60);
                powerNapData.PopupTime = popUpTime;

                SetOrCancelPowerNap (true, popUpTime);
                StartPowerNapTimer ();
            }
            else 
            {
                SetOrCancelPowerNap (false);
                powerNapData.PopupTime = new DateTime ();
            }

            powerNapDataService.Update (powerNapData);
        }

        /// <summary>
        /// Each minute lowers the bar by one until it reaches 1, and the following tick sets it to
        /// 0 and stops the timer. Example: 3 becomes 2, then 1, then 0.
        /// </summary>
        private void PowerNapTimer_Elapsed (object sender, ElapsedEventArgs args)
        {
            if (FirstViewAnalogSeekBar.Progress > 1)
                FirstViewAnalogSeekBar.Progress--;
            else
            {
                FirstViewAnalogSeekBar.Progress = 0;
                StopPowerNapTimer ();
            }
        }

        /// <summary>
        /// The handler detaches itself before navigating, so further taps on this instance's menu
        /// button do nothing.
        /// </summary>
        private void Menu_Click (object sender, EventArgs args)
        {
            FindViewById<ImageButton>(Resource.Id.FirstViewAnalogMenuButton).Click -= Menu_Click;
            VM.NavigateToSettingsCommand.Execute (null);
        }

        /// <summary>
        /// Lists every launcher activity on the device and compares each package name, ignoring
        /// case, with the package name stored in resources. It launches the first match and stops.
        /// An empty list or no match ends the loop without doing anything.
        /// </summary>
        private void FenveTroAppButton_Click(object sender, EventArgs args)
        {
            var packageName = Resources.GetString(Resource.String.FENVETROPackageName);
            
            var intent = new Intent(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryLauncher);
            intent.AddFlags(ActivityFlags.NoAnimation);
            
            var availableActivities = PackageManager.QueryIntentActivities(intent, PackageInfoFlags.Activities);
            
            int index = 0;
            bool done = availableActivities.Count == 0;
            while(!done)
            {
                done = availableActivities[index].ActivityInfo.PackageName.ToUpperInvariant() == packageName.ToUpperInvariant();
                if(done)
                    LaunchFenveTro(availableActivities[index].ActivityInfo.PackageName, availableActivities[index++].ActivityInfo.Name);
                else
                    done = availableActivities.Count == (index += 1);
            }
        }

        /// <summary>
        /// Also serves as a PropertyChanged handler, so it redraws the hands from the current
        /// angles whatever property changed.
        /// </summary>
        private void SetClockHandAngles (object sender, PropertyChangedEventArgs e)
        {
            clockView.SetClockHandAngles (VM.HourAngle, VM.MinuteAngle, VM.SecondAngle);
        }

        #region ILocationListener methods
        public void OnProviderEnabled (string provider)
        {
            // Do nothing;
        }

        public void OnProviderDisabled (string provider)
        {
            // Do nothing;
        }

        public void OnStatusChanged (string provider, Availability status, Bundle extras)
        {
            // Do nothing;
        }

        /// <summary>
        /// Reverse-geocodes the fix to one address and shows its locality, or its sub-locality when
        /// the locality is null, in upper case. Once a city is found, updates and the one-minute
        /// stop timer end. Any exception, including a null sub-locality, shows "--" instead.
        /// </summary>
        public async void OnLocationChanged(Location location)
        {
            try
            {
                var geocoder = new Geocoder(this);
                var addressList = await geocoder.GetFromLocationAsync(location.Latitude, location.Longitude, 1);

                if (addressList != null && addressList.Count > 0)
                {
                    var address = addressList.First();

                    if (address.Locality != null)
                        VM.City = address.Locality.ToLower().ToUpper();
                    else
                        VM.City = address.SubLocality.ToLower().ToUpper();

                    locationManager.RemoveUpdates(this);
                    locationWatcherStopTimer.Stop();
                }
            }
            catch(Exception)
            {
                VM.City = "--";
            }
        }
        #endregion

        /// <summary>
        /// Restores a nap saved earlier when its time has not passed yet. Example: alert at
        /// 10:20:30 and now at 10:05:10 give a 15 min 20 s gap, so the bar shows 16. After 20 s, if
        /// the user hasn't touched the bar, it drops to 15 and the minute timer starts. A gap of
        /// exactly 15:00 shows 15, waits 0 s, then shows 14.
        /// </summary>
        private async void SetPowerNapAsync()
        {
            var alertDateTime = powerNapDataService.Get().PopupTime;
            var currentDateTime = new CurrentTimeZone().Now();
                        
            if (alertDateTime >= currentDateTime)
            {
              // Seconds is the seconds part of the gap (0 to 59), not its total; it rounds the
              // minutes up and sets the wait until the next whole minute.
              var seconds = alertDateTime.Subtract(currentDateTime).Seconds;

              FirstViewAnalogSeekBar.Progress = seconds > 0 ? 
                                                alertDateTime.Subtract(currentDateTime).Minutes + 1 : 
                                                alertDateTime.Subtract(currentDateTime).Minutes;

              await Task.Delay(seconds * 1000);

              if (!powerNapDidSetBefore)
              {
                  if (FirstViewAnalogSeekBar.Progress > 1)
                  {
                      FirstViewAnalogSeekBar.Progress--;

                      StartPowerNapTimer();
                  }
                  else
                  {
                      FirstViewAnalogSeekBar.Progress = 0;
                  }
              }
            }
        }

        private void StartPowerNapTimer ()
        {
            powerNapTimer.Start ();
        }

        private void StopPowerNapTimer ()
        {
            powerNapTimer.Stop ();
        }

        /// <summary>
        /// Forwards to the receiver. Setting needs both the alert time and the current time in the
        /// app's time zone, while cancelling needs neither.
        /// </summary>
        private void SetOrCancelPowerNap (bool IsSet, DateTime AlertTime = default(DateTime))
        {
            if (IsSet)
            {
                powerNapReceiver.SetAlarm (this, AlertTime, new CurrentTimeZone ().Now ());
            }
            else 
            {
                powerNapReceiver.CancelAlarm (this);
            }
        }

        /// <summary>
        /// Handles touches on both the knob and the power nap background. Down prepares the pivot
        /// and sound state, Move rotates the knob toward the finger, and Up snaps it to a detent
        /// that selects the sound. It always returns true, so these views consume every touch.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            var matrix = new Matrix();

            switch (e.Action)
            {
                case MotionEventActions.Down:
                    {
                        // The pivot is computed once, on the first press, from the knob's
                        // on-screen position. Its X is shifted by 1155 divided by the knob width
                        // from the center.
                        if (natureSoundPivotX == 0)
                        {
                            int[] loc = { (int) natureSoundPivotX, (int) natureSoundPivotY };

                            FirstViewAnalogNatureButton.GetLocationOnScreen(loc);

                            FirstViewAnalogNatureButton.PivotX = FirstViewAnalogNatureButton.Width / 2 - (1155/(float)FirstViewAnalogNatureButton.Width);
                            FirstViewAnalogNatureButton.PivotY = FirstViewAnalogNatureButton.Height / 2;
                            natureSoundPivotX = loc[0] + FirstViewAnalogNatureButton.PivotX;
                            natureSoundPivotY = loc[1] + FirstViewAnalogNatureButton.PivotY;
                        }

                        // When a sound is already playing, a new press stops it; otherwise the
                        // knob is highlighted. In both cases the one-hour stop timer is reset.
                        if (MyGlobals.natureSoundPlayer != null)
                        {
                            if (MyGlobals.natureSoundPlayer.IsPlaying)
                                MyGlobals.natureSoundPlayer.Stop();
                            else
                                FirstViewAnalogNatureButton.SetBackgroundResource(Resource.Drawable.analogNatureActiveBack);

                            natureSoundStopTimer.Stop();
                        }
                        else
                            FirstViewAnalogNatureButton.SetBackgroundResource(Resource.Drawable.analogNatureActiveBack);

                        FirstViewAnalogNatureButton.Rotation = GetAngle(e.RawX, e.RawY);

                        break;
                    }
                case MotionEventActions.Move:
                    {
                        FirstViewAnalogNatureButton.Rotation = GetAngle(e.RawX, e.RawY);

                        break;
                    }
                case MotionEventActions.Up:
                    {
                        FirstViewAnalogNatureButton.Rotation = SetAngle(e.RawX, e.RawY);

                        break;
                    }
            }

            return true;
        }

        #region NatureSoundState property declaration:
        /// <summary>
        /// Setting 1 to 4 releases any previous shared player, shows that sound's background,
        /// creates a looping player and starts it. Play only starts when no popover is active or
        /// the sound already owns it; otherwise the setter calls itself with 0 and returns. Setting
        /// 0 after a sound resets both backgrounds, gives back the popover claim and stops
        /// playback.
        /// </summary>
        private int NatureSoundState
        {
            get { return _natureSoundState; }
            set
            {
                if (value != 0 && MyGlobals.natureSoundPlayer != null)
                    MyGlobals.natureSoundPlayer.Release();

                switch (value)
                {
                    case 1:
                        FindViewById<RelativeLayout>(Resource.Id.FirstViewPowerNapBG).SetBackgroundResource(Resource.Drawable.powerNapBubbleActive);
                        MyGlobals.natureSoundPlayer =  MediaPlayer.Create(this, Resource.Raw.waterFlowingNatureSound);
                        break;
                    case 2:
                        FindViewById<RelativeLayout>(Resource.Id.FirstViewPowerNapBG).SetBackgroundResource(Resource.Drawable.laughingSoundActive);
                        MyGlobals.natureSoundPlayer =  MediaPlayer.Create(this, Resource.Raw.womanLaughingSound);
                        break;
                    case 3:
                        FindViewById<RelativeLayout>(Resource.Id.FirstViewPowerNapBG).SetBackgroundResource(Resource.Drawable.windChimesActive);
                        MyGlobals.natureSoundPlayer =  MediaPlayer.Create(this, Resource.Raw.windChimesNatureSound);
                        break;
                    case 4:
                        FindViewById<RelativeLayout>(Resource.Id.FirstViewPowerNapBG).SetBackgroundResource(Resource.Drawable.youveGotThisBack);
                        MyGlobals.natureSoundPlayer =  MediaPlayer.Create(this, Resource.Raw.youveGotThisSound);
                        break;
                }

                //play relevant sound or stop playing
                if (value != 0)
                {
                    // Looping keeps the sound going until the one-hour timer, another knob turn or
                    // a pause switches it off.
                    MyGlobals.natureSoundPlayer.Looping = true;

                    if (MyGlobals.popoverState == PopoverState.NotWorking || MyGlobals.popoverState == PopoverState.InUseFromNatureSound)
                    {
                        MyGlobals.popoverState = PopoverState.InUseFromNatureSound;

                        natureSoundStopTimer.Start ();
                        MyGlobals.natureSoundPlayer.Start();
                    }
                    else
                    {
                        // Another feature holds the popover, so the sound is refused and the state
                        // ends at 0.
                        NatureSoundState = 0;
                        return;
                    }
                }
                else if (NatureSoundState != 0)
                {
                    FirstViewAnalogNatureButton.SetBackgroundResource(Resource.Drawable.analogNatureBack);
                    FindViewById<RelativeLayout>(Resource.Id.FirstViewPowerNapBG).SetBackgroundResource(Resource.Drawable.powerNapBG);

                    // The popover is cleared only if this sound claimed it, so one used by another
                    // feature is left as it is.
                    if (MyGlobals.popoverState == PopoverState.InUseFromNatureSound)
                    {
                        MyGlobals.popover = null;
                        MyGlobals.popoverState = PopoverState.NotWorking;
                    }

                    if(MyGlobals.natureSoundPlayer.IsPlaying)
                    {
                        natureSoundStopTimer.Stop ();
                        MyGlobals.natureSoundPlayer.Stop();
                    }
                }
                else
                    FirstViewAnalogNatureButton.SetBackgroundResource(Resource.Drawable.analogNatureBack);

                _natureSoundState = value;
            }
        }
        #endregion

        /// <summary>
        /// Converts the finger position to an angle around the pivot, in degrees from -180 to 180,
        /// with y pointing down the screen. Angles in the lower right clamp to 0 and those in the
        /// lower left to 180, so the knob only follows the finger through the upper half. Example:
        /// a finger straight above the pivot gives -90.
        /// </summary>
        private float GetAngle(float RawX, float RawY)
        {
            var degrees = (float)(Math.Atan2(RawY - natureSoundPivotY, RawX - natureSoundPivotX) * 180 / Math.PI);

            if (degrees >= 0 && degrees <= 90)
                return 0;
            else if (degrees > 90 && degrees < 180)
                return 180;
            return degrees;
        }

        /// <summary>
        /// Snaps the release angle to a 45-degree detent and selects the matching sound. From -22.5
        /// up to 90 is 0 (off). From -67.5 to -22.5 is -45 (sound 1), from -112.5 to -67.5 is -90
        /// (sound 2), and from -147.5 to -112.5 is -135 (sound 3). The rest of the lower half and
        /// from 90 to 180 is -180 (sound 4). Example: a release at -100 snaps to -90 and plays
        /// sound 2.
        /// </summary>
        private float SetAngle(float RawX, float RawY)
        {
            var degrees = (float)(Math.Atan2(RawY - natureSoundPivotY, RawX - natureSoundPivotX) * 180 / Math.PI);

            if (degrees >= -22.5 && degrees < 90)
            {
                degrees = 0;
                NatureSoundState = 0;
            }
            else if ((degrees >= 90 && degrees <= 180) || (degrees >= -180 && degrees < -147.5))
            {
                degrees = -180;
                NatureSoundState = 4;
            }
            else if (degrees >= -147.5 && degrees < -112.5)
            {
                degrees = -135;
                NatureSoundState = 3;
            }
            else if (degrees >= -112.5 && degrees < -67.5)
            {
                degrees = -90;
                NatureSoundState = 2;
            }
            else
            {
                degrees = -45;
                NatureSoundState = 1;
            }

            return degrees;
        }

        #region DORVEFEN Yoga Connection
        /// <summary>
        /// Runs only when the global visibility flag is set. The image box is sized by minRatio,
        /// while its bitmap is sized by the width and height ratios. The button covers the image
        /// and reaches past each edge by 6.65625 × widthRatio px through negative margins; for
        /// example, widthRatio 1.5 gives -9 px.
        /// </summary>
        private void FenveTroConnection()
        {
            if (MyGlobals.FENVETROAppButtonVisibility)
            {
                var density = MyGlobals.density / MyGlobals.baseDensity;
                var FenveTroAppButton = FindViewById<Button>(Resource.Id.FenveTroAppButton);
                var FenveTroAppImageView = FindViewById<ImageView>(Resource.Id.FirstViewAnalogFenveTroAppImageView);

                using(var FenveTroAppLayoutParams = new RelativeLayout.LayoutParams((int)(minRatio*127.79789f), (int)(minRatio*75.88125f)))
                {
                    FenveTroAppLayoutParams.AddRule(LayoutRules.AlignParentLeft);
                    FenveTroAppLayoutParams.LeftMargin = (int)(widthRatio*10);
                    FenveTroAppLayoutParams.TopMargin = (int)(heightRatio*3.99375f);

                    FenveTroAppImageView.LayoutParameters = FenveTroAppLayoutParams;

                    SetBackgroundOptimizedBitmap(Resource.Id.FirstViewAnalogFenveTroAppImageView, Resource.Drawable.abigaelicon, (int)(widthRatio*127.79789f), (int)(heightRatio*75.88125f), density);
                }

                using(var dorvefenButtonLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent))
                {
                    var negativePadding = -(int)(widthRatio*6.65625f);
                    dorvefenButtonLayoutParams.TopMargin = negativePadding;
                    dorvefenButtonLayoutParams.LeftMargin = negativePadding;
                    dorvefenButtonLayoutParams.BottomMargin = negativePadding;
                    dorvefenButtonLayoutParams.RightMargin = negativePadding;
                    dorvefenButtonLayoutParams.AddRule(LayoutRules.AlignTop, Resource.Id.FirstViewAnalogFenveTroAppImageView);
                    dorvefenButtonLayoutParams.AddRule(LayoutRules.AlignLeft, Resource.Id.FirstViewAnalogFenveTroAppImageView);
                    dorvefenButtonLayoutParams.AddRule(LayoutRules.AlignBottom, Resource.Id.FirstViewAnalogFenveTroAppImageView);
                    dorvefenButtonLayoutParams.AddRule(LayoutRules.AlignRight, Resource.Id.FirstViewAnalogFenveTroAppImageView);

                    FenveTroAppButton.LayoutParameters = dorvefenButtonLayoutParams;
                }

                // Removing the handler before adding it keeps a single subscription, even though
                // this runs on every resume.
                FenveTroAppButton.Click -= FenveTroAppButton_Click;
                FenveTroAppButton.Click += FenveTroAppButton_Click;
                FenveTroAppButton.Visibility = ViewStates.Visible;
                FenveTroAppImageView.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Starts the matched launcher activity by its explicit component. The NewTask flag opens
        /// it in its own task rather than on top of this one.
        /// </summary>
        private void LaunchFenveTro(string packageName, string Name)
        {
            var launcherActivity = new Intent(Intent.ActionMain);
            launcherActivity.AddCategory(Intent.CategoryLauncher);

            launcherActivity.SetComponent(new ComponentName(packageName, Name));
            launcherActivity.SetFlags(ActivityFlags.NewTask);
            StartActivity(launcherActivity);
        }
        #endregion
    }
}
