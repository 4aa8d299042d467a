/*
 * Runs the main clock screen of the alarm app. OnCreate sizes and draws a six-digit clock from
 * stacked digit images, restores the power-nap slider from its stored popup time and may open the
 * intro, alarm or power-nap popovers. OnResume/LoadMemory attach handlers, location updates and
 * the next-alarm display, and OnPause/UnloadMemory detach them again, so the two must stay paired.
 * ViewModel_PropertyChanged pushes the view model's digits, AM/PM, city and date onto the screen.
 * Sliders drive a power-nap alarm with a per-minute countdown and a looping nature sound with a
 * one-hour stop timer. State is shared with other screens through MyGlobals and Session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AlarmClock.Droid.Services;
using AlarmClock.MVVM;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.Support;
using AlarmClock.MVVM.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using System.Threading.Tasks;

namespace AlarmClock.Droid.Views
{
	/// <summary>
	/// The activity is locked to portrait, so the scale ratios and pixel sizes worked out once in
	/// OnCreate from the MyGlobals screen dimensions keep applying for the activity's whole life.
	/// </summary>
	[Activity(Label = "DORVEFEN ALARM", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.FirstView", HardwareAccelerated = true)]
    public class FirstView : BaseView, ILocationListener
    {
		/// <summary>
		/// Casts the base ViewModel on each access, so it throws InvalidCastException if anything
		/// other than a FirstViewModel is bound to this view.
		/// </summary>
		private FirstViewModel VM
		{
			get
			{ return (FirstViewModel)ViewModel; }
		}
       
		/// <summary>
		/// The order of steps matters here: SetContentView must run before any FindViewById,
		/// Session.createDigitalClockBitmaps must run before the Session digit bitmaps are read,
		/// and smallRatio and densityRatio must be set before any size is derived from them.
		/// </summary>
		protected async override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.FirstLayout);
			// The time updater starts now, but ViewModel_PropertyChanged is only attached in
			// LoadMemory during OnResume, so the digit views first change once the activity is
			// resumed.
			VM.StartTimeUpdater();

			introDataService = Mvx.Resolve<IIntroDataService>();
			// With no intro record stored, or one whose IsPlayed is false, the intro popover opens
			// and the device record is marked as Android; a played intro skips both.
			if (introDataService.Count == 0)
			{
				
				StartActivity(typeof(IntroPopoverActivity));
				NotifyDeviceOS();
			}
			else
			{
				IntroMovie info = introDataService.Get();
				if (!info.IsPlayed)
				{
					StartActivity(typeof(IntroPopoverActivity));
					NotifyDeviceOS();
				}
			}

			// The download limit is written only once, when the service holds no record yet; any
			// failure while reading storage is written to the console and the limit is left unset.
			try
			{
				var ls = Mvx.Resolve<IDownloadLimitService>();
				if (ls.Count == 0)
				{
					var stat = new StatFs(Android.OS.Environment.RootDirectory.AbsolutePath);
					var Estat = new StatFs(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath);
					// The (long) casts make each blocks-times-size product 64-bit, so large
					// volumes do not wrap an int. For example, 2,000,000 free blocks of 4096 bytes
					// on root (about 8.2 GB) plus 6,000,000 on external storage (about 24.6 GB)
					// gives about 32.8 GB, and the stored limit is a tenth of that, about 3.3 GB.
					var availableSpace = (long)stat.AvailableBlocks * stat.BlockSize + (long)Estat.AvailableBlocks * Estat.BlockSize;
					ls.Insert(new DownloadLimit() { Limit = (availableSpace / 10) });
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
			// The subscription token is kept in a field because MvvmCross messenger subscriptions
			// last only while their token stays referenced; OnDestroy unsubscribes with the same
			// token.
			_messenger = Mvx.Resolve<IMvxMessenger>();
			_token = _messenger.SubscribeOnMainThread<UserLoggedOutMessage>(OnLogout);
			var videoView = FindViewById<VideoView>(Resource.Id.video1);

			var natureSoundTextView = FindViewById<TextView>(Resource.Id.NatureSoundTextView);
			natureSoundTextView.SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
			var dateTextView = FindViewById<TextView>(Resource.Id.DateTextView);
			dateTextView.SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);

			var typeface = Typeface.CreateFromAsset(Assets, "light_led_board-7.ttf");
			FindViewById<TextView>(Resource.Id.NextAlarmDayTextView).SetTypeface(typeface, TypefaceStyle.Normal);
			FindViewById<TextView>(Resource.Id.NextAlarmTextView).SetTypeface(typeface, TypefaceStyle.Normal);
			FindViewById<TextView>(Resource.Id.NextalarmTextView2).SetTypeface(typeface, TypefaceStyle.Normal);
			FindViewById<TextView>(Resource.Id.NextAlarmAMPMTextView).SetTypeface(typeface, TypefaceStyle.Normal);
			typeface.Dispose();

			var cityTextView = FindViewById<TextView>(Resource.Id.cityTextView);
			var typeface2 = Typeface.CreateFromAsset(Assets, "DINPro-Medium.otf");
			cityTextView.SetTypeface(typeface2, TypefaceStyle.Normal);
			typeface2.Dispose();

			// Builds the ten shared digit bitmaps in Session; the six digit groups below all read
			// them, and DisposeImages disposes and nulls them when the activity is destroyed.
			Session.createDigitalClockBitmaps(this);

			// The power-nap slider value is a number of minutes. Dragging it cancels any pending
			// alarm, releasing it schedules a new one, and powerNapTimer counts the slider down
			// once a minute.
			powerNap = FindViewById<SeekBar>(Resource.Id.seekbarPowerNap);
			powerNap.StartTrackingTouch += PowerNap_StartTrackingTouch;
			powerNap.StopTrackingTouch += PowerNap_StopTrackingTouch;
			powerNapReceiver = new PowerNapReceiver();
			powerNapDataService = Mvx.Resolve<IPowerNapDataService>();
			powerNapTimer.Elapsed += PowerNapTimer_Elapsed;
			// Restores the slider from the stored popup time without awaiting it; the method
			// itself waits out the partial minute before the countdown timer starts.
			SetPowerNapAsync();


			var MenuButton = FindViewById<Button>(Resource.Id.MenuButton);
			MenuButton.Click += Menu_Click;

			StartGears(FindViewById<VideoView>(Resource.Id.video1));

			// This player is the one used by StartMedia and StopMedia; StopMedia releases it and
			// sets the field to null.
			player = new MediaPlayer();

			// smallRatio is the smaller of the width and height scale factors against the base
			// screen, so scaled items fit in both directions. For example, factors of 1.5 wide and
			// 1.4 high give 1.4.
			float screenWidthScaleFactor = (float)MyGlobals.screenWidth / (float)MyGlobals.baseScreenWidth;
			float screenHeightScaleFactor = (float)MyGlobals.screenHeight / (float)MyGlobals.baseScreenHeight;
			smallRatio = screenWidthScaleFactor < screenHeightScaleFactor ? screenWidthScaleFactor : screenHeightScaleFactor;
			densityRatio = MyGlobals.density / MyGlobals.baseDensity;

			// Set network state variable.
			SetNetworkState();
			// The network receiver runs from here until OnDestroy stops it; SetNetworkState just
			// before records the state at startup for the checks later in OnCreate and in
			// InspireMe_Click.
			networkReceiver = new NetworkReceiver();
			networkReceiver.Start();

			var dimmerLayout = FindViewById<ImageView>(Resource.Id.Dark);
			using (var d = new BitmapDrawable(BitmapFactory.DecodeResource(Resources, Resource.Drawable.alarm_daylightLayout)))
			{
				dimmerLayout.SetBackgroundDrawable(d);
			}

			var natureSound = FindViewById<SeekBar>(Resource.Id.seekbarSoundBar);
			// Thumb size in pixels scales by both ratios. For example, with smallRatio 1.4 and
			// densityRatio 1.0 the thumb is 137 by 140, and the int cast truncates any fraction.
			int natureSoundWidth = (int)(smallRatio * 98 * densityRatio);
			int natureSoundHeight = (int)(smallRatio * 100 * densityRatio);
			using (var b = ScaledGreaterBitmap(DecodeFile(Resource.Drawable.alarm_thumb, natureSoundWidth, natureSoundHeight), natureSoundWidth, natureSoundHeight))
			using (var d = new BitmapDrawable(b))
			{
				natureSound.SetThumb(d);
			}
			// Left, top and right padding scale with smallRatio; the bottom padding stays a fixed
			// 5 pixels on every screen.
			natureSound.SetPadding((int)(smallRatio * 25.3125), (int)(smallRatio * 12.59375), (int)(smallRatio * 25), 5);

			var nextAlarmLineImageView = FindViewById<ImageView>(Resource.Id.NextAlarmLine);
			nextAlarmLineImageView.BringToFront();

			var infoImageButton = FindViewById<ImageButton>(Resource.Id.InfoImageButton);
			infoImageButton.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.alarm_info));

			// The four hour and minute digit containers all get the same scaled size;
			// SetSecondLayout gives the two seconds containers a smaller one further down.
			SetHourMinuteLayout(Resource.Id.HourFirstLayout, smallRatio);
			SetHourMinuteLayout(Resource.Id.HourSecondLayout, smallRatio);
			SetHourMinuteLayout(Resource.Id.MinuteFirstLayout, smallRatio);
			SetHourMinuteLayout(Resource.Id.MinuteSecondLayout, smallRatio);

			var screenWidth = (int)(smallRatio * 173.12906);
			var screenHeight = (int)(smallRatio * 260.25937);
			var BigZero = FindViewById<ImageView>(Resource.Id.vZero);
			var BigOne = FindViewById<ImageView>(Resource.Id.vOne);
			var BigTwo = FindViewById<ImageView>(Resource.Id.vTwo);
			var BigThree = FindViewById<ImageView>(Resource.Id.vThree);
			var BigFour = FindViewById<ImageView>(Resource.Id.vFour);
			var BigFive = FindViewById<ImageView>(Resource.Id.vFive);
			var BigSix = FindViewById<ImageView>(Resource.Id.vSix);
			var BigSeven = FindViewById<ImageView>(Resource.Id.vSeven);
			var BigEight = FindViewById<ImageView>(Resource.Id.vEight);
			var BigNine = FindViewById<ImageView>(Resource.Id.vNine);
			// Each digit position holds ten stacked image views, one per digit, all sharing the
			// same ten Session bitmaps; SetClockView then shows the correct one by toggling
			// visibility instead of swapping images.
			BigZero.SetImageBitmap(Session.DigitalZero);
			BigOne.SetImageBitmap(Session.DigitalOne);
			BigTwo.SetImageBitmap(Session.DigitalTwo);
			BigThree.SetImageBitmap(Session.DigitalThree);
			BigFour.SetImageBitmap(Session.DigitalFour);
			BigFive.SetImageBitmap(Session.DigitalFive);
			BigSix.SetImageBitmap(Session.DigitalSix);
			BigSeven.SetImageBitmap(Session.DigitalSeven);
			BigEight.SetImageBitmap(Session.DigitalEight);
			BigNine.SetImageBitmap(Session.DigitalNine);

			// Second hour digit: the same ten bitmaps are assigned to this position's own set of
			// ten views.
			var SecBigZero = FindViewById<ImageView>(Resource.Id.vZero2);
			var SecBigOne = FindViewById<ImageView>(Resource.Id.vOne2);
			var SecBigTwo = FindViewById<ImageView>(Resource.Id.vTwo2);
			var SecBigThree = FindViewById<ImageView>(Resource.Id.vThree2);
			var SecBigFour = FindViewById<ImageView>(Resource.Id.vFour2);
			var SecBigFive = FindViewById<ImageView>(Resource.Id.vFive2);
			var SecBigSix = FindViewById<ImageView>(Resource.Id.vSix2);
			var SecBigSeven = FindViewById<ImageView>(Resource.Id.vSeven2);
			var SecBigEight = FindViewById<ImageView>(Resource.Id.vEight2);
			var SecBigNine = FindViewById<ImageView>(Resource.Id.vNine2);
			SecBigZero.SetImageBitmap(Session.DigitalZero);
			SecBigOne.SetImageBitmap(Session.DigitalOne);
			SecBigTwo.SetImageBitmap(Session.DigitalTwo);
			SecBigThree.SetImageBitmap(Session.DigitalThree);
			SecBigFour.SetImageBitmap(Session.DigitalFour);
			SecBigFive.SetImageBitmap(Session.DigitalFive);
			SecBigSix.SetImageBitmap(Session.DigitalSix);
			SecBigSeven.SetImageBitmap(Session.DigitalSeven);
			SecBigEight.SetImageBitmap(Session.DigitalEight);
			SecBigNine.SetImageBitmap(Session.DigitalNine);

			// Third and fourth groups are the two minute digits, wired the same way as the hour
			// digits above.
			var ThirdBigZero = FindViewById<ImageView>(Resource.Id.vZero3);
			var ThirdBigOne = FindViewById<ImageView>(Resource.Id.vOne3);
			var ThirdBigTwo = FindViewById<ImageView>(Resource.Id.vTwo3);
			var ThirdBigThree = FindViewById<ImageView>(Resource.Id.vThree3);
			var ThirdBigFour = FindViewById<ImageView>(Resource.Id.vFour3);
			var ThirdBigFive = FindViewById<ImageView>(Resource.Id.vFive3);
			var ThirdBigSix = FindViewById<ImageView>(Resource.Id.vSix3);
			var ThirdBigSeven = FindViewById<ImageView>(Resource.Id.vSeven3);
			var ThirdBigEight = FindViewById<ImageView>(Resource.Id.vEight3);
			var ThirdBigNine = FindViewById<ImageView>(Resource.Id.vNine3);
			var FourthBigZero = FindViewById<ImageView>(Resource.Id.vZero4);
			var FourthBigOne = FindViewById<ImageView>(Resource.Id.vOne4);
			var FourthBigTwo = FindViewById<ImageView>(Resource.Id.vTwo4);
			var FourthBigThree = FindViewById<ImageView>(Resource.Id.vThree4);
			var FourthBigFour = FindViewById<ImageView>(Resource.Id.vFour4);
			var FourthBigFive = FindViewById<ImageView>(Resource.Id.vFive4);
			var FourthBigSix = FindViewById<ImageView>(Resource.Id.vSix4);
			var FourthBigSeven = FindViewById<ImageView>(Resource.Id.vSeven4);
			var FourthBigEight = FindViewById<ImageView>(Resource.Id.vEight4);
			var FourthBigNine = FindViewById<ImageView>(Resource.Id.vNine4);
			ThirdBigZero.SetImageBitmap(Session.DigitalZero);
			ThirdBigOne.SetImageBitmap(Session.DigitalOne);
			ThirdBigTwo.SetImageBitmap(Session.DigitalTwo);
			ThirdBigThree.SetImageBitmap(Session.DigitalThree);
			ThirdBigFour.SetImageBitmap(Session.DigitalFour);
			ThirdBigFive.SetImageBitmap(Session.DigitalFive);
			ThirdBigSix.SetImageBitmap(Session.DigitalSix);
			ThirdBigSeven.SetImageBitmap(Session.DigitalSeven);
			ThirdBigEight.SetImageBitmap(Session.DigitalEight);
			ThirdBigNine.SetImageBitmap(Session.DigitalNine);
			FourthBigZero.SetImageBitmap(Session.DigitalZero);
			FourthBigOne.SetImageBitmap(Session.DigitalOne);
			FourthBigTwo.SetImageBitmap(Session.DigitalTwo);
			FourthBigThree.SetImageBitmap(Session.DigitalThree);
			FourthBigFour.SetImageBitmap(Session.DigitalFour);
			FourthBigFive.SetImageBitmap(Session.DigitalFive);
			FourthBigSix.SetImageBitmap(Session.DigitalSix);
			FourthBigSeven.SetImageBitmap(Session.DigitalSeven);
			FourthBigEight.SetImageBitmap(Session.DigitalEight);
			FourthBigNine.SetImageBitmap(Session.DigitalNine);

			// Fifth and sixth groups are the two seconds digits; their containers are sized by
			// SetSecondLayout rather than SetHourMinuteLayout.
			var FifthBigZero = FindViewById<ImageView>(Resource.Id.vZero5);
			var FifthBigOne = FindViewById<ImageView>(Resource.Id.vOne5);
			var FifthBigTwo = FindViewById<ImageView>(Resource.Id.vTwo5);
			var FifthBigThree = FindViewById<ImageView>(Resource.Id.vThree5);
			var FifthBigFour = FindViewById<ImageView>(Resource.Id.vFour5);
			var FifthBigFive = FindViewById<ImageView>(Resource.Id.vFive5);
			var FifthBigSix = FindViewById<ImageView>(Resource.Id.vSix5);
			var FifthBigSeven = FindViewById<ImageView>(Resource.Id.vSeven5);
			var FifthBigEight = FindViewById<ImageView>(Resource.Id.vEight5);
			var FifthBigNine = FindViewById<ImageView>(Resource.Id.vNine5);
			var SixthBigZero = FindViewById<ImageView>(Resource.Id.vZero6);
			var SixthBigOne = FindViewById<ImageView>(Resource.Id.vOne6);
			var SixthBigTwo = FindViewById<ImageView>(Resource.Id.vTwo6);
			var SixthBigThree = FindViewById<ImageView>(Resource.Id.vThree6);
			var SixthBigFour = FindViewById<ImageView>(Resource.Id.vFour6);
			var SixthBigFive = FindViewById<ImageView>(Resource.Id.vFive6);
			var SixthBigSix = FindViewById<ImageView>(Resource.Id.vSix6);
			var SixthBigSeven = FindViewById<ImageView>(Resource.Id.vSeven6);
			var SixthBigEight = FindViewById<ImageView>(Resource.Id.vEight6);
			var SixthBigNine = FindViewById<ImageView>(Resource.Id.vNine6);
			FifthBigZero.SetImageBitmap(Session.DigitalZero);
			FifthBigOne.SetImageBitmap(Session.DigitalOne);
			FifthBigTwo.SetImageBitmap(Session.DigitalTwo);
			FifthBigThree.SetImageBitmap(Session.DigitalThree);
			FifthBigFour.SetImageBitmap(Session.DigitalFour);
			FifthBigFive.SetImageBitmap(Session.DigitalFive);
			FifthBigSix.SetImageBitmap(Session.DigitalSix);
			FifthBigSeven.SetImageBitmap(Session.DigitalSeven);
			FifthBigEight.SetImageBitmap(Session.DigitalEight);
			FifthBigNine.SetImageBitmap(Session.DigitalNine);
			SixthBigZero.SetImageBitmap(Session.DigitalZero);
			SixthBigOne.SetImageBitmap(Session.DigitalOne);
			SixthBigTwo.SetImageBitmap(Session.DigitalTwo);
			SixthBigThree.SetImageBitmap(Session.DigitalThree);
			SixthBigFour.SetImageBitmap(Session.DigitalFour);
			SixthBigFive.SetImageBitmap(Session.DigitalFive);
			SixthBigSix.SetImageBitmap(Session.DigitalSix);
			SixthBigSeven.SetImageBitmap(Session.DigitalSeven);
			SixthBigEight.SetImageBitmap(Session.DigitalEight);
			SixthBigNine.SetImageBitmap(Session.DigitalNine);

			try
			{
				// The bitmap is decoded on a worker thread, and only the view assignment goes back
				// to the UI thread, because Android views may only be touched from the thread that
				// created them. The bitmap is disposed after its drawable is set.
				Task.Factory.StartNew(() =>
				{
					var ampmBitmap = BitmapFactory.DecodeResource(Resources, Resource.Drawable.alarm_ampmTime_blank);
					RunOnUiThread(() =>
					{
						using (var d = new BitmapDrawable(ampmBitmap))
						{
							FindViewById<ImageView>(Resource.Id.imgAmPm).SetBackgroundDrawable(d);
						}
						ampmBitmap.Dispose();
					});
				});
				
			}
			catch (Exception ee)
			{
				string Error = ee.Message;
			}

			try
			{
				Task.Factory.StartNew(() =>
				{
					var ampmBitmap = BitmapFactory.DecodeResource(Resources, Resource.Drawable.alarm_ampmTime_blank);
					RunOnUiThread(() =>
					{
						using (var d = new BitmapDrawable(ampmBitmap))
						{
							FindViewById<ImageView>(Resource.Id.imgAmPm2).SetBackgroundDrawable(d);
						}
						ampmBitmap.Dispose();
					});
				});
			}
			catch (Exception ee)
			{
				string Error = ee.Message;
			}


			// The seconds digits sit in smaller containers than the hour and minute digits, and
			// SetSecondLayout centres them vertically in the grid row.
			SetSecondLayout(Resource.Id.SecondFirstLayout, smallRatio);
			SetSecondLayout(Resource.Id.SecondSecondLayout, smallRatio);

			var dotScreenWidth = (int)(smallRatio * 113.15625);
			var dotScreenHeight = (int)(smallRatio * 181.05);
			// The AM/PM image sits right of DigitalLightLayout1 and aligned to its top, pushed
			// down by a scaled margin; SetAmPm later fills it at the same scaled width and height.
			using (var l = new RelativeLayout.LayoutParams((int)(smallRatio * 58.708126), (int)(smallRatio * 49.123123)))
			{
				l.AddRule(LayoutRules.RightOf, Resource.Id.DigitalLightLayout1);
				l.AddRule(LayoutRules.AlignTop, Resource.Id.DigitalLightLayout1);
				l.TopMargin = (int)(smallRatio * 53.25);
				FindViewById<ImageView>(Resource.Id.AmPmImageView).LayoutParameters = l;
			}

			try
			{
				Task.Factory.StartNew(() =>
				{
					var bottomBitmap = BitmapFactory.DecodeResource(Resources, Resource.Drawable.alarm_bottomnav);
					RunOnUiThread(() =>
					{
						using (var d = new BitmapDrawable(bottomBitmap))
						{
							FindViewById<RelativeLayout>(Resource.Id.IntroMovieLayout).SetBackgroundDrawable(d);
						}
						bottomBitmap.Dispose();
					});
				});	
			}
			catch (Exception ee)
			{
				string Error = ee.Message;
			}

			using (var lp = new RelativeLayout.LayoutParams(-1, -1))
			{
				// The power-nap thumb is scaled the same way as the nature-sound thumb, by both
				// smallRatio and densityRatio.
				int powerNapWidth = (int)(smallRatio * 83.86875 * densityRatio);
				int powerNapHeight = (int)(smallRatio * 89.19375 * densityRatio);
				using (var b = ScaledGreaterBitmap(DecodeFile(Resource.Drawable.alarm_seek_sleep_small, powerNapWidth, powerNapHeight), powerNapWidth, powerNapHeight))
				using (var d = new BitmapDrawable(b))
				{
					FindViewById<SeekBar>(Resource.Id.seekbarPowerNap).SetThumb(d);
				}
			}

			try
			{
				Task.Factory.StartNew(() =>
				{
					var bottomBackgroundBitmap = BitmapFactory.DecodeResource(Resources, Resource.Drawable.alarm_bottom);
					RunOnUiThread(() =>
					{
						using (var d = new BitmapDrawable(bottomBackgroundBitmap))
						{
							FindViewById<RelativeLayout>(Resource.Id.PowerNapLayout).SetBackgroundDrawable(d);
						}
						bottomBackgroundBitmap.Dispose();
					});
				});	
			}
			catch (Exception ee)
			{
				string Error = ee.Message;
			}
			

			try
			{
				Task.Factory.StartNew(() =>
				{
					var bottomForwardBitmap = BitmapFactory.DecodeResource(Resources, Resource.Drawable.alarm_forward);
					RunOnUiThread(() =>
					{
						using (var d = new BitmapDrawable(bottomForwardBitmap))
						{
							FindViewById<Button>(Resource.Id.InfoButton).SetBackgroundDrawable(d);
						}
						bottomForwardBitmap.Dispose();
					});
				});	
			}
			catch (Exception ee)
			{
				string Error = ee.Message;
			}

			mediaDataService = Mvx.Resolve<IMediaDataService>();
			// A pending alarm notification takes priority: the flag is cleared so it is handled
			// once, the alarm popover opens, and the return skips the remote content fetch and the
			// power-nap popover check below.
			if (MyGlobals.HasAlarmNotification)
			{
				MyGlobals.HasAlarmNotification = false;

				Android.Util.Log.Warn("Warning", "Reached here");
				StartActivity(typeof(AlarmPopoverActivity));
				return;
			}

			// Remote media is fetched in the background only when the network is connected and
			// Session does not yet hold ready remote content; InspireMe_Click reads that content
			// later.
			if (MyGlobals.networkState == NetworkInfo.State.Connected && !AlarmClock.MVVM.Session.RemoteContentReady)
			{
				Task.Run(() =>
				{
					mediaDataService.GetAllRemote();
				});
			}

			if (MyGlobals.HasPowernapNotification)
			{
				// The flag is cleared before the popover starts, so a second OnCreate does not
				// open it again.
				RunOnUiThread(() =>
				{
					MyGlobals.HasPowernapNotification = false;
					StartActivity(typeof(PowerNapPopoverActivity));
				});
			}
		}

       
		/// <summary>
		/// Deletes the stored facebook, twitter and google accounts on the calling thread, then, if
		/// a user name is set, logs out, deletes that user's login record and clears the security
		/// context on a worker thread.
		/// </summary>
		private void OnLogout(UserLoggedOutMessage obj)
		{
			Session.DeleteSocialAccounts(this, "facebook");
			Session.DeleteSocialAccounts(this, "twitter");
			Session.DeleteSocialAccounts(this, "google");


			try
			{
				if (SecurityContext.UserName != null)
				{
					Task.Factory.StartNew(() =>
					{
						SecurityContext.LogoutIfNeeded();
						// The user name is checked again after LogoutIfNeeded because that call
						// may already have cleared it; when it is gone, no login record is
						// deleted.
						if (SecurityContext.UserName != null)
						{
							var loginService = Mvx.Resolve<ILoginDataService>();
							loginService.Delete(SecurityContext.UserName);
						}
						SecurityContext.Clear();
					}).ContinueWith(task =>
					{
					});
				}
			}
			catch (Exception e) { }
		}
       
		private void SetNetworkState()
		{
			// When there is no active network, ActiveNetworkInfo is null and the state is recorded
			// as Unknown, which later counts as not connected.
			var networkInfo = ((ConnectivityManager)GetSystemService(ConnectivityService)).ActiveNetworkInfo;
			MyGlobals.networkState = networkInfo != null ? networkInfo.GetState() : NetworkInfo.State.Unknown;
		}

		protected override void OnStart()
		{
			base.OnStart();
			// Creates a fresh nature-sound player at each start; LoadMemory creates another on
			// resume, and UnloadMemory releases whichever one is current on pause.
			MyGlobals.natureSoundPlayer = new MediaPlayer();
		}

		protected override void OnResume()
		{
			base.OnResume();
			// The AM/PM image is hidden when the view model hides AM/PM, matching
			// ViewModel_PropertyChanged, which skips SetAmPm in that case.
			FindViewById<ImageView>(Resource.Id.AmPmImageView).Visibility = VM.IsAmPmHidden ? ViewStates.Invisible : ViewStates.Visible;
			LoadMemory();
			FenveTroConnection();
            
			var intro = introDataService.Get();
			// Location permission is requested only after the intro has been played and only on
			// API 23 or later. Both coarse and fine location are asked for whenever fine location
			// is not yet granted, with request code 0.
			if (intro.IsPlayed && Build.VERSION.SdkInt >= BuildVersionCodes.M)
				if (CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
				{
					string[] permissions = {Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation };
					RequestPermissions(permissions, 0);
				}
		}

		/// <summary>
		/// Pause undoes everything LoadMemory set up on resume, so handlers and location updates
		/// are attached only while the screen is in the foreground.
		/// </summary>
		protected override void OnPause()
		{
			base.OnPause();
			UnloadMemory();
		}

		/// <summary>
		/// Teardown order: gears, messenger subscription and network receiver stop first, then the
		/// image memory is freed, and then the view-model updaters and the power-nap timer stop.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			StopGears();
			_messenger.Unsubscribe<UserLoggedOutMessage>(_token);
			networkReceiver.Stop();

			DisposeImages(imageViewIds);
			VM.StopTimeUpdater();
			VM.StopNextAlarmUpdater();
			StopPowerNapTimer();
			powerNap.StartTrackingTouch -= PowerNap_StartTrackingTouch;
			powerNap.StopTrackingTouch -= PowerNap_StopTrackingTouch;
			
			// Close disposes the timer, so it cannot be restarted; it is created per instance in
			// its field initializer.
			natureSoundStopTimer.Close();
		}

		/// <summary>
		/// Clears the bitmap from each of the sixty digit views, disposes and detaches the
		/// background drawables, and finally disposes the shared Session digit bitmaps and sets
		/// them to null so the next OnCreate rebuilds them.
		/// </summary>
		private void DisposeImages(int[] imageViewIdList)
		{
			foreach (int viewId in imageViewIdList)
			{
				FindViewById<ImageView>(viewId).SetImageBitmap(null);
			}

			FindViewById<RelativeLayout>(Resource.Id.DigitalClockLayout).Background.Dispose();
			FindViewById<RelativeLayout>(Resource.Id.DigitalClockLayout).Background = null;

			FindViewById<ImageView>(Resource.Id.LogoImageView).SetImageDrawable(null);

			// A view without a background throws when Dispose is called on the null Background,
			// and the empty catch skips the rest of that block. In the third block that means a
			// failure on the first layout leaves the later two untouched.
			try
			{
				FindViewById<ImageView>(Resource.Id.Dark).Background.Dispose();
				FindViewById<ImageView>(Resource.Id.Dark).Background = null;
			}
			catch (Exception e) { }

			try
			{
				FindViewById<Button>(Resource.Id.InfoButton).Background.Dispose();
				FindViewById<Button>(Resource.Id.InfoButton).Background = null;
			}
			catch (Exception e) { }

			try
			{
				FindViewById<RelativeLayout>(Resource.Id.IntroMovieLayout).Background.Dispose();
				FindViewById<RelativeLayout>(Resource.Id.IntroMovieLayout).Background = null;
				FindViewById<RelativeLayout>(Resource.Id.PowerNapLayout).Background.Dispose();
				FindViewById<RelativeLayout>(Resource.Id.PowerNapLayout).Background = null;
				FindViewById<RelativeLayout>(Resource.Id.NextAlarmLayout).Background.Dispose();
				FindViewById<RelativeLayout>(Resource.Id.NextAlarmLayout).Background = null;
			}
			catch (Exception e) { }

			FindViewById<SeekBar>(Resource.Id.seekbarSoundBar).SetThumb(null);
			FindViewById<Button>(Resource.Id.MenuButton).SetBackgroundDrawable(null);
			FindViewById<ImageView>(Resource.Id.FenveTroImageView).SetBackgroundDrawable(null);
			FindViewById<ImageView>(Resource.Id.NextAlarmLine).SetBackgroundDrawable(null);
			FindViewById<ImageButton>(Resource.Id.InfoImageButton).SetBackgroundDrawable(null);
			FindViewById<ImageView>(Resource.Id.imgAmPm).SetBackgroundDrawable(null);
			FindViewById<ImageView>(Resource.Id.imgAmPm2).SetBackgroundDrawable(null);
			FindViewById<ImageView>(Resource.Id.AmPmImageView).SetBackgroundDrawable(null);
			FindViewById<SeekBar>(Resource.Id.seekbarPowerNap).SetThumb(null);


			// The Session digit bitmaps are disposed only after every image view has been cleared
			// above, so no view still draws a disposed bitmap.
			if (Session.DigitalZero != null)
			{
				Session.DigitalZero.Dispose();
			}
			if (Session.DigitalOne != null)
			{
				Session.DigitalOne.Dispose();
			}
			if (Session.DigitalTwo != null)
			{
				Session.DigitalTwo.Dispose();
			}
			if (Session.DigitalThree != null)
			{
				Session.DigitalThree.Dispose();
			}
			if (Session.DigitalFour != null)
			{
				Session.DigitalFour.Dispose();
			}
			if (Session.DigitalFive != null)
			{
				Session.DigitalFive.Dispose();
			}
			if (Session.DigitalSix != null)
			{
				Session.DigitalSix.Dispose();
			}
			if (Session.DigitalSeven != null)
			{
				Session.DigitalSeven.Dispose();
			}
			if (Session.DigitalEight != null)
			{
				Session.DigitalEight.Dispose();
			}
			if (Session.DigitalNine != null)
			{
				Session.DigitalNine.Dispose();
			}
			Session.DigitalZero = null;
			Session.DigitalOne = null;
			Session.DigitalTwo = null;
			Session.DigitalThree = null;
			Session.DigitalFour = null;
			Session.DigitalFive = null;
			Session.DigitalSix = null;
			Session.DigitalSeven = null;
			Session.DigitalEight = null;
			Session.DigitalNine = null;
		}

		/// <summary>
		/// The provider and status callbacks of ILocationListener are required by the interface and
		/// do nothing here.
		/// </summary>
		public void OnProviderEnabled(string provider) { }

		public void OnProviderDisabled(string provider) { }

		public void OnStatusChanged(string provider, Availability status, Bundle extras) { }

		/// <summary>
		/// Geocodes the new fix into at most one address and shows its locality, or its
		/// sub-locality when the locality is null, in upper case. Location updates and the stop
		/// timer end as soon as an address is found; any exception leaves the city as "--".
		/// </summary>
		public async void OnLocationChanged(Location location)
		{
			try
			{
				var geoCoder = new Geocoder(this);

				IList<Address> addresses = await geoCoder.GetFromLocationAsync(location.Latitude, location.Longitude, 1);

				if (addresses != null && addresses.Count > 0)
				{
					var address = addresses.First();
					if (address.Locality != null)
					{
						VM.City = address.Locality.ToLower().ToUpper();
					}
					else
					{
						VM.City = address.SubLocality.ToLower().ToUpper();
					}
					// Once a city is resolved no further fixes are needed, so both providers
					// requested in LoadMemory are removed and the two-minute stop timer is
					// stopped.
					locationManager.RemoveUpdates(this);
					locationWatcherStopTimer.Stop();
				}
			}
			catch
			{
				VM.City = "--";
			}
		}

		/// <summary>
		/// Attaches everything that UnloadMemory detaches: button and slider handlers, the text
		/// animation, both timers' Elapsed handlers and the view-model PropertyChanged handler. It
		/// also starts location updates and refreshes the next alarm.
		/// </summary>
		private void LoadMemory()
		{
			natureSoundTextAnim = AnimationUtils.LoadAnimation(this, Resource.Animation.natureSoundTextAnim);
			MyGlobals.natureSoundPlayer = new MediaPlayer();

			natureSound = FindViewById<SeekBar>(Resource.Id.seekbarSoundBar);
			natureSoundText = FindViewById<TextView>(Resource.Id.NatureSoundTextView);
			var inspireMeButton = FindViewById<Button>(Resource.Id.InspireMeButton);
			inspireMeButton.Click += InspireMe_Click;

			var infoButton = FindViewById<Button>(Resource.Id.InfoButton);
			infoButton.Click += Info_Click;

			natureSoundTextAnim.AnimationEnd += NatureSound_OnAnimationEnd;
			natureSound.StartTrackingTouch += NatureSound_StartTrackingTouch;
			natureSound.StopTrackingTouch += NatureSound_StopTrackingTouch;

			locationWatcherStopTimer.Elapsed += LocationWatcherStopTimer_Elapsed;

			natureSoundStopTimer.Elapsed += NatureSoundTimer_Elapsed;

			VM.PropertyChanged += ViewModel_PropertyChanged;

			// GetBestProvider with true returns only an enabled provider that matches fine
			// accuracy and medium power, or null when none exists, in which case no updates are
			// requested and the stop timer does not start.
			locationManager = GetSystemService(Context.LocationService) as LocationManager;
			if (locationManager != null)
			{
				Criteria criteria = new Criteria
				{
					Accuracy = Accuracy.Fine,
					PowerRequirement = Power.Medium
				};

				string locationProvider = locationManager.GetBestProvider(criteria, true);
				Mvx.Trace(locationProvider);
				if (locationProvider != null)
				{
					// Make sure to setup your location/privacy definitions
					// in the Android Manifest...

					// Without these, your app will have problems getting 
					// the GPS location...
					locationManager.RequestLocationUpdates(
						locationProvider, 2000, 1, this);
					locationManager.RequestLocationUpdates(LocationManager.NetworkProvider, 0, 0, this);
					locationWatcherStopTimer.Start();
				}
				else
				{
					// No Location Providers Found ... tell the user...
					Mvx.Trace("No location providers available");
				}
			}
			else
			{
				Mvx.Trace("Does the device have location services enabled?");
			}

			// The next alarm is refreshed on every resume, so changes made on other screens show
			// up when returning here.
			SetNextAlarm();
		}

		private void UnloadMemory()
		{
			// The stop timer and location updates are stopped first, so no fix or Elapsed event
			// arrives while the handlers below are detached.
			locationWatcherStopTimer.Stop();
			if (locationManager != null)
			{
				locationManager.RemoveUpdates(this);
			}
			// The text view and slider wrappers are disposed here and looked up again in
			// LoadMemory on the next resume.
			natureSoundText.Dispose();
			FindViewById<SeekBar>(Resource.Id.seekbarSoundBar).Progress = 0;
			// The nature sound is stopped along with its one-hour timer, and the player is
			// released and cleared; OnStart and LoadMemory create a new one.
			if (MyGlobals.natureSoundPlayer.IsPlaying)
			{
				natureSoundStopTimer.Stop();
				MyGlobals.natureSoundPlayer.Stop();
			}
			MyGlobals.natureSoundPlayer.Release();
			MyGlobals.natureSoundPlayer = null;
			// If the nature sound had claimed the shared popover slot, it is given back so other
			// screens can use it.
			if (MyGlobals.popoverState == PopoverState.InUseFromNatureSound)
			{
				MyGlobals.popoverState = PopoverState.NotWorking;
				MyGlobals.popover = null;
			}
			StopMedia();
			var inspireMeButton = FindViewById<Button>(Resource.Id.InspireMeButton);
			inspireMeButton.Click -= InspireMe_Click;

			var infoButton = FindViewById<Button>(Resource.Id.InfoButton);
			infoButton.Click -= Info_Click;

			natureSoundTextAnim.Cancel();
			natureSoundTextAnim.AnimationEnd -= NatureSound_OnAnimationEnd;
			natureSoundTextAnim.Dispose();
			natureSound.StartTrackingTouch -= NatureSound_StartTrackingTouch;
			natureSound.StopTrackingTouch -= NatureSound_StopTrackingTouch;
			natureSound.Dispose();

			locationWatcherStopTimer.Elapsed -= LocationWatcherStopTimer_Elapsed;

			natureSoundStopTimer.Elapsed -= NatureSoundTimer_Elapsed;

			VM.PropertyChanged -= ViewModel_PropertyChanged;
		}

		/// <summary>
		/// Each of the six fields caches the digit currently shown at one position. When the new
		/// digit differs, the old digit's view is hidden and the new digit's view is shown. For
		/// example, a minute going from 4 to 5 hides vFive3's neighbour vFour3 and shows vFive3
		/// only if that digit changed.
		/// </summary>
		private void SetClockView(int HourFirst, int HourSecond, int MinuteFirst, int MinuteSecond, int SecondFirst, int SecondSecond)
		{
			// The fields start at 0, so a first call with 0 at a position changes nothing and
			// leaves that position as the layout set it. A value outside 0 to 9 matches no branch:
			// nothing is shown, but the value is still cached.
			if (hourFirst != HourFirst)
			{
				if (hourFirst == 0)
				{
					FindViewById<ImageView>(Resource.Id.vZero).Visibility = ViewStates.Invisible;
				}
				else if (hourFirst == 1)
				{
					FindViewById<ImageView>(Resource.Id.vOne).Visibility = ViewStates.Invisible;
				}
				else if (hourFirst == 2)
				{
					FindViewById<ImageView>(Resource.Id.vTwo).Visibility = ViewStates.Invisible;
				}
				else if (hourFirst == 3)
				{
					FindViewById<ImageView>(Resource.Id.vThree).Visibility = ViewStates.Invisible;
				}
				else if (hourFirst == 4)
				{
					FindViewById<ImageView>(Resource.Id.vFour).Visibility = ViewStates.Invisible;
				}
				else if (hourFirst == 5)
				{
					FindViewById<ImageView>(Resource.Id.vFive).Visibility = ViewStates.Invisible;
				}
				else if (hourFirst == 6)
				{
					FindViewById<ImageView>(Resource.Id.vSix).Visibility = ViewStates.Invisible;
				}
				else if (hourFirst == 7)
				{
					FindViewById<ImageView>(Resource.Id.vSeven).Visibility = ViewStates.Invisible;
				}
				else if (hourFirst == 8)
				{
					FindViewById<ImageView>(Resource.Id.vEight).Visibility = ViewStates.Invisible;
				}
				else if (hourFirst == 9)
				{
					FindViewById<ImageView>(Resource.Id.vNine).Visibility = ViewStates.Invisible;
				}
				if (HourFirst == 0)
				{
					FindViewById<ImageView>(Resource.Id.vZero).Visibility = ViewStates.Visible;
				}
				else if (HourFirst == 1)
				{
					FindViewById<ImageView>(Resource.Id.vOne).Visibility = ViewStates.Visible;
				}
				else if (HourFirst == 2)
				{
					FindViewById<ImageView>(Resource.Id.vTwo).Visibility = ViewStates.Visible;
				}
				else if (HourFirst == 3)
				{
					FindViewById<ImageView>(Resource.Id.vThree).Visibility = ViewStates.Visible;
				}
				else if (HourFirst == 4)
				{
					FindViewById<ImageView>(Resource.Id.vFour).Visibility = ViewStates.Visible;
				}
				else if (HourFirst == 5)
				{
					FindViewById<ImageView>(Resource.Id.vFive).Visibility = ViewStates.Visible;
				}
				else if (HourFirst == 6)
				{
					FindViewById<ImageView>(Resource.Id.vSix).Visibility = ViewStates.Visible;
				}
				else if (HourFirst == 7)
				{
					FindViewById<ImageView>(Resource.Id.vSeven).Visibility = ViewStates.Visible;
				}
				else if (HourFirst == 8)
				{
					FindViewById<ImageView>(Resource.Id.vEight).Visibility = ViewStates.Visible;
				}
				else if (HourFirst == 9)
				{
					FindViewById<ImageView>(Resource.Id.vNine).Visibility = ViewStates.Visible;
				}
				hourFirst = HourFirst;
			}
			// Second hour digit, using the vZero2 to vNine2 views and the hourSecond cache.
			if (hourSecond != HourSecond)
			{
				if (hourSecond == 0)
				{
					FindViewById<ImageView>(Resource.Id.vZero2).Visibility = ViewStates.Invisible;
				}
				else if (hourSecond == 1)
				{
					FindViewById<ImageView>(Resource.Id.vOne2).Visibility = ViewStates.Invisible;
				}
				else if (hourSecond == 2)
				{
					FindViewById<ImageView>(Resource.Id.vTwo2).Visibility = ViewStates.Invisible;
				}
				else if (hourSecond == 3)
				{
					FindViewById<ImageView>(Resource.Id.vThree2).Visibility = ViewStates.Invisible;
				}
				else if (hourSecond == 4)
				{
					FindViewById<ImageView>(Resource.Id.vFour2).Visibility = ViewStates.Invisible;
				}
				else if (hourSecond == 5)
				{
					FindViewById<ImageView>(Resource.Id.vFive2).Visibility = ViewStates.Invisible;
				}
				else if (hourSecond == 6)
				{
					FindViewById<ImageView>(Resource.Id.vSix2).Visibility = ViewStates.Invisible;
				}
				else if (hourSecond == 7)
				{
					FindViewById<ImageView>(Resource.Id.vSeven2).Visibility = ViewStates.Invisible;
				}
				else if (hourSecond == 8)
				{
					FindViewById<ImageView>(Resource.Id.vEight2).Visibility = ViewStates.Invisible;
				}
				else if (hourSecond == 9)
				{
					FindViewById<ImageView>(Resource.Id.vNine2).Visibility = ViewStates.Invisible;
				}
				if (HourSecond == 0)
				{
					FindViewById<ImageView>(Resource.Id.vZero2).Visibility = ViewStates.Visible;
				}
				else if (HourSecond == 1)
				{
					FindViewById<ImageView>(Resource.Id.vOne2).Visibility = ViewStates.Visible;
				}
				else if (HourSecond == 2)
				{
					FindViewById<ImageView>(Resource.Id.vTwo2).Visibility = ViewStates.Visible;
				}
				else if (HourSecond == 3)
				{
					FindViewById<ImageView>(Resource.Id.vThree2).Visibility = ViewStates.Visible;
				}
				else if (HourSecond == 4)
				{
					FindViewById<ImageView>(Resource.Id.vFour2).Visibility = ViewStates.Visible;
				}
				else if (HourSecond == 5)
				{
					FindViewById<ImageView>(Resource.Id.vFive2).Visibility = ViewStates.Visible;
				}
				else if (HourSecond == 6)
				{
					FindViewById<ImageView>(Resource.Id.vSix2).Visibility = ViewStates.Visible;
				}
				else if (HourSecond == 7)
				{
					FindViewById<ImageView>(Resource.Id.vSeven2).Visibility = ViewStates.Visible;
				}
				else if (HourSecond == 8)
				{
					FindViewById<ImageView>(Resource.Id.vEight2).Visibility = ViewStates.Visible;
				}
				else if (HourSecond == 9)
				{
					FindViewById<ImageView>(Resource.Id.vNine2).Visibility = ViewStates.Visible;
				}
				hourSecond = HourSecond;
			}
			// First minute digit, using the vZero3 to vNine3 views and the minuteFirst cache.
			if (minuteFirst != MinuteFirst)
			{
				if (minuteFirst == 0)
				{
					FindViewById<ImageView>(Resource.Id.vZero3).Visibility = ViewStates.Invisible;
				}
				else if (minuteFirst == 1)
				{
					FindViewById<ImageView>(Resource.Id.vOne3).Visibility = ViewStates.Invisible;
				}
				else if (minuteFirst == 2)
				{
					FindViewById<ImageView>(Resource.Id.vTwo3).Visibility = ViewStates.Invisible;
				}
				else if (minuteFirst == 3)
				{
					FindViewById<ImageView>(Resource.Id.vThree3).Visibility = ViewStates.Invisible;
				}
				else if (minuteFirst == 4)
				{
					FindViewById<ImageView>(Resource.Id.vFour3).Visibility = ViewStates.Invisible;
				}
				else if (minuteFirst == 5)
				{
					FindViewById<ImageView>(Resource.Id.vFive3).Visibility = ViewStates.Invisible;
				}
				else if (minuteFirst == 6)
				{
					FindViewById<ImageView>(Resource.Id.vSix3).Visibility = ViewStates.Invisible;
				}
				else if (minuteFirst == 7)
				{
					FindViewById<ImageView>(Resource.Id.vSeven3).Visibility = ViewStates.Invisible;
				}
				else if (minuteFirst == 8)
				{
					FindViewById<ImageView>(Resource.Id.vEight3).Visibility = ViewStates.Invisible;
				}
				else if (minuteFirst == 9)
				{
					FindViewById<ImageView>(Resource.Id.vNine3).Visibility = ViewStates.Invisible;
				}
				if (MinuteFirst == 0)
				{
					FindViewById<ImageView>(Resource.Id.vZero3).Visibility = ViewStates.Visible;
				}
				else if (MinuteFirst == 1)
				{
					FindViewById<ImageView>(Resource.Id.vOne3).Visibility = ViewStates.Visible;
				}
				else if (MinuteFirst == 2)
				{
					FindViewById<ImageView>(Resource.Id.vTwo3).Visibility = ViewStates.Visible;
				}
				else if (MinuteFirst == 3)
				{
					FindViewById<ImageView>(Resource.Id.vThree3).Visibility = ViewStates.Visible;
				}
				else if (MinuteFirst == 4)
				{
					FindViewById<ImageView>(Resource.Id.vFour3).Visibility = ViewStates.Visible;
				}
				else if (MinuteFirst == 5)
				{
					FindViewById<ImageView>(Resource.Id.vFive3).Visibility = ViewStates.Visible;
				}
				else if (MinuteFirst == 6)
				{
					FindViewById<ImageView>(Resource.Id.vSix3).Visibility = ViewStates.Visible;
				}
				else if (MinuteFirst == 7)
				{
					FindViewById<ImageView>(Resource.Id.vSeven3).Visibility = ViewStates.Visible;
				}
				else if (MinuteFirst == 8)
				{
					FindViewById<ImageView>(Resource.Id.vEight3).Visibility = ViewStates.Visible;
				}
				else if (MinuteFirst == 9)
				{
					FindViewById<ImageView>(Resource.Id.vNine3).Visibility = ViewStates.Visible;
				}
				minuteFirst = MinuteFirst;
			}
			// Second minute digit, using the vZero4 to vNine4 views and the minuteSecond cache.
			if (minuteSecond != MinuteSecond)
			{
				if (minuteSecond == 0)
				{
					FindViewById<ImageView>(Resource.Id.vZero4).Visibility = ViewStates.Invisible;
				}
				else if (minuteSecond == 1)
				{
					FindViewById<ImageView>(Resource.Id.vOne4).Visibility = ViewStates.Invisible;
				}
				else if (minuteSecond == 2)
				{
					FindViewById<ImageView>(Resource.Id.vTwo4).Visibility = ViewStates.Invisible;
				}
				else if (minuteSecond == 3)
				{
					FindViewById<ImageView>(Resource.Id.vThree4).Visibility = ViewStates.Invisible;
				}
				else if (minuteSecond == 4)
				{
					FindViewById<ImageView>(Resource.Id.vFour4).Visibility = ViewStates.Invisible;
				}
				else if (minuteSecond == 5)
				{
					FindViewById<ImageView>(Resource.Id.vFive4).Visibility = ViewStates.Invisible;
				}
				else if (minuteSecond == 6)
				{
					FindViewById<ImageView>(Resource.Id.vSix4).Visibility = ViewStates.Invisible;
				}
				else if (minuteSecond == 7)
				{
					FindViewById<ImageView>(Resource.Id.vSeven4).Visibility = ViewStates.Invisible;
				}
				else if (minuteSecond == 8)
				{
					FindViewById<ImageView>(Resource.Id.vEight4).Visibility = ViewStates.Invisible;
				}
				else if (minuteSecond == 9)
				{
					FindViewById<ImageView>(Resource.Id.vNine4).Visibility = ViewStates.Invisible;
				}
				if (MinuteSecond == 0)
				{
					FindViewById<ImageView>(Resource.Id.vZero4).Visibility = ViewStates.Visible;
				}
				else if (MinuteSecond == 1)
				{
					FindViewById<ImageView>(Resource.Id.vOne4).Visibility = ViewStates.Visible;
				}
				else if (MinuteSecond == 2)
				{
					FindViewById<ImageView>(Resource.Id.vTwo4).Visibility = ViewStates.Visible;
				}
				else if (MinuteSecond == 3)
				{
					FindViewById<ImageView>(Resource.Id.vThree4).Visibility = ViewStates.Visible;
				}
				else if (MinuteSecond == 4)
				{
					FindViewById<ImageView>(Resource.Id.vFour4).Visibility = ViewStates.Visible;
				}
				else if (MinuteSecond == 5)
				{
					FindViewById<ImageView>(Resource.Id.vFive4).Visibility = ViewStates.Visible;
				}
				else if (MinuteSecond == 6)
				{
					FindViewById<ImageView>(Resource.Id.vSix4).Visibility = ViewStates.Visible;
				}
				else if (MinuteSecond == 7)
				{
					FindViewById<ImageView>(Resource.Id.vSeven4).Visibility = ViewStates.Visible;
				}
				else if (MinuteSecond == 8)
				{
					FindViewById<ImageView>(Resource.Id.vEight4).Visibility = ViewStates.Visible;
				}
				else if (MinuteSecond == 9)
				{
					FindViewById<ImageView>(Resource.Id.vNine4).Visibility = ViewStates.Visible;
				}
				minuteSecond = MinuteSecond;
			}
			// First seconds digit, using the vZero5 to vNine5 views and the secondFirst cache; it
			// changes every ten seconds.
			if (secondFirst != SecondFirst)
			{
				if (secondFirst == 0)
				{
					FindViewById<ImageView>(Resource.Id.vZero5).Visibility = ViewStates.Invisible;
				}
				else if (secondFirst == 1)
				{
					FindViewById<ImageView>(Resource.Id.vOne5).Visibility = ViewStates.Invisible;
				}
				else if (secondFirst == 2)
				{
					FindViewById<ImageView>(Resource.Id.vTwo5).Visibility = ViewStates.Invisible;
				}
				else if (secondFirst == 3)
				{
					FindViewById<ImageView>(Resource.Id.vThree5).Visibility = ViewStates.Invisible;
				}
				else if (secondFirst == 4)
				{
					FindViewById<ImageView>(Resource.Id.vFour5).Visibility = ViewStates.Invisible;
				}
				else if (secondFirst == 5)
				{
					FindViewById<ImageView>(Resource.Id.vFive5).Visibility = ViewStates.Invisible;
				}
				else if (secondFirst == 6)
				{
					FindViewById<ImageView>(Resource.Id.vSix5).Visibility = ViewStates.Invisible;
				}
				else if (secondFirst == 7)
				{
					FindViewById<ImageView>(Resource.Id.vSeven5).Visibility = ViewStates.Invisible;
				}
				else if (secondFirst == 8)
				{
					FindViewById<ImageView>(Resource.Id.vEight5).Visibility = ViewStates.Invisible;
				}
				else if (secondFirst == 9)
				{
					FindViewById<ImageView>(Resource.Id.vNine5).Visibility = ViewStates.Invisible;
				}
				if (SecondFirst == 0)
				{
					FindViewById<ImageView>(Resource.Id.vZero5).Visibility = ViewStates.Visible;
				}
				else if (SecondFirst == 1)
				{
					FindViewById<ImageView>(Resource.Id.vOne5).Visibility = ViewStates.Visible;
				}
				else if (SecondFirst == 2)
				{
					FindViewById<ImageView>(Resource.Id.vTwo5).Visibility = ViewStates.Visible;
				}
				else if (SecondFirst == 3)
				{
					FindViewById<ImageView>(Resource.Id.vThree5).Visibility = ViewStates.Visible;
				}
				else if (SecondFirst == 4)
				{
					FindViewById<ImageView>(Resource.Id.vFour5).Visibility = ViewStates.Visible;
				}
				else if (SecondFirst == 5)
				{
					FindViewById<ImageView>(Resource.Id.vFive5).Visibility = ViewStates.Visible;
				}
				else if (SecondFirst == 6)
				{
					FindViewById<ImageView>(Resource.Id.vSix5).Visibility = ViewStates.Visible;
				}
				else if (SecondFirst == 7)
				{
					FindViewById<ImageView>(Resource.Id.vSeven5).Visibility = ViewStates.Visible;
				}
				else if (SecondFirst == 8)
				{
					FindViewById<ImageView>(Resource.Id.vEight5).Visibility = ViewStates.Visible;
				}
				else if (SecondFirst == 9)
				{
					FindViewById<ImageView>(Resource.Id.vNine5).Visibility = ViewStates.Visible;
				}
				secondFirst = SecondFirst;
			}
			// Second seconds digit, using the vZero6 to vNine6 views; it changes every second, so
			// this block runs on almost every update.
			if (secondSecond != SecondSecond)
			{
				if (secondSecond == 0)
				{
					FindViewById<ImageView>(Resource.Id.vZero6).Visibility = ViewStates.Invisible;
				}
				else if (secondSecond == 1)
				{
					FindViewById<ImageView>(Resource.Id.vOne6).Visibility = ViewStates.Invisible;
				}
				else if (secondSecond == 2)
				{
					FindViewById<ImageView>(Resource.Id.vTwo6).Visibility = ViewStates.Invisible;
				}
				else if (secondSecond == 3)
				{
					FindViewById<ImageView>(Resource.Id.vThree6).Visibility = ViewStates.Invisible;
				}
				else if (secondSecond == 4)
				{
					FindViewById<ImageView>(Resource.Id.vFour6).Visibility = ViewStates.Invisible;
				}
				else if (secondSecond == 5)
				{
					FindViewById<ImageView>(Resource.Id.vFive6).Visibility = ViewStates.Invisible;
				}
				else if (secondSecond == 6)
				{
					FindViewById<ImageView>(Resource.Id.vSix6).Visibility = ViewStates.Invisible;
				}
				else if (secondSecond == 7)
				{
					FindViewById<ImageView>(Resource.Id.vSeven6).Visibility = ViewStates.Invisible;
				}
				else if (secondSecond == 8)
				{
					FindViewById<ImageView>(Resource.Id.vEight6).Visibility = ViewStates.Invisible;
				}
				else if (secondSecond == 9)
				{
					FindViewById<ImageView>(Resource.Id.vNine6).Visibility = ViewStates.Invisible;
				}
				if (SecondSecond == 0)
				{
					FindViewById<ImageView>(Resource.Id.vZero6).Visibility = ViewStates.Visible;
				}
				else if (SecondSecond == 1)
				{
					FindViewById<ImageView>(Resource.Id.vOne6).Visibility = ViewStates.Visible;
				}
				else if (SecondSecond == 2)
				{
					FindViewById<ImageView>(Resource.Id.vTwo6).Visibility = ViewStates.Visible;
				}
				else if (SecondSecond == 3)
				{
					FindViewById<ImageView>(Resource.Id.vThree6).Visibility = ViewStates.Visible;
				}
				else if (SecondSecond == 4)
				{
					FindViewById<ImageView>(Resource.Id.vFour6).Visibility = ViewStates.Visible;
				}
				else if (SecondSecond == 5)
				{
					FindViewById<ImageView>(Resource.Id.vFive6).Visibility = ViewStates.Visible;
				}
				else if (SecondSecond == 6)
				{
					FindViewById<ImageView>(Resource.Id.vSix6).Visibility = ViewStates.Visible;
				}
				else if (SecondSecond == 7)
				{
					FindViewById<ImageView>(Resource.Id.vSeven6).Visibility = ViewStates.Visible;
				}
				else if (SecondSecond == 8)
				{
					FindViewById<ImageView>(Resource.Id.vEight6).Visibility = ViewStates.Visible;
				}
				else if (SecondSecond == 9)
				{
					FindViewById<ImageView>(Resource.Id.vNine6).Visibility = ViewStates.Visible;
				}
				secondSecond = SecondSecond;
			}
		}

		/// <summary>
		/// The image is redrawn only when the AM/PM flag changes. The field starts false, so a
		/// first call with false draws nothing and leaves the layout's image in place.
		/// </summary>
		private void SetAmPm(bool amPm)
		{
			if (this.amPm != amPm)
			{
				SetBackgroundOptimizedBitmap(Resource.Id.AmPmImageView, amPm ? Resource.Drawable.am_em : Resource.Drawable.pm_em, (int)(smallRatio * 58.708126), (int)(smallRatio * 49.123123), densityRatio);
				this.amPm = amPm;
			}
		}

		/// <summary>
		/// The field is updated only when the text view actually changed, so it always holds the
		/// last text written to the screen.
		/// </summary>
		private void SetCity(string city)
		{
			if (SetText(city, FindViewById<TextView>(Resource.Id.cityTextView)))
			{
				this.city = city;
			}
		}

		private void SetDate(string date)
		{
			if (SetText(date, FindViewById<TextView>(Resource.Id.DateTextView)))
			{
				this.date = date;
			}
		}

		/// <summary>
		/// Writes the text only when it differs from what is shown and reports whether it wrote,
		/// which lets callers skip work on unchanged values.
		/// </summary>
		private bool SetText(string newText, TextView textView)
		{
			if (textView.Text != newText)
			{
				textView.Text = newText;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Asks the view model for the next alarm and then shows either an empty state with the
		/// empty-line image, or the day, time and AM/PM designator with the active-line image.
		/// </summary>
		private void SetNextAlarm()
		{
			VM.UpdateNextAlarm();
			if (VM.IsNextAlarmHidden)
			{
				FindViewById<TextView>(Resource.Id.NextAlarmDayTextView).Visibility = ViewStates.Invisible;
				SetText(string.Empty, FindViewById<TextView>(Resource.Id.NextAlarmTextView));
				SetText(string.Empty, FindViewById<TextView>(Resource.Id.NextalarmTextView2));
				FindViewById<TextView>(Resource.Id.NextAlarmAMPMTextView).Visibility = ViewStates.Invisible;
				SetBackgroundOptimizedBitmap(Resource.Id.NextAlarmLine, Resource.Drawable.sound_alarm_empty, (int)(smallRatio * 61.2375), (int)(smallRatio * 58.575), densityRatio);
			}
			else
			{
				FindViewById<TextView>(Resource.Id.NextAlarmDayTextView).Visibility = ViewStates.Visible;
				// The first four letters of the English day name, upper-cased, go into
				// NextAlarmTextView. For example, Wednesday becomes "WEDN", and every day name is
				// long enough for Substring(0, 4).
				SetText(VM.NextAlarm.DayOfWeek.ToString().Substring(0, 4).ToUpperInvariant(), FindViewById<TextView>(Resource.Id.NextAlarmTextView));
				// HH:mm gives a 24-hour time when AM/PM is hidden, and hh:mm a 12-hour one; the
				// designator from "tt" is still written to its text view either way.
				SetText(VM.NextAlarm.ToString(VM.IsAmPmHidden ? "HH:mm" : "hh:mm"), FindViewById<TextView>(Resource.Id.NextalarmTextView2));
				SetText(VM.NextAlarm.ToString("tt"), FindViewById<TextView>(Resource.Id.NextAlarmAMPMTextView));
				FindViewById<TextView>(Resource.Id.NextAlarmAMPMTextView).Visibility = ViewStates.Visible;
				SetBackgroundOptimizedBitmap(Resource.Id.NextAlarmLine, Resource.Drawable.sound_alarm_on, (int)(smallRatio * 61.2375), (int)(smallRatio * 58.575), densityRatio);
			}
		}

		/// <summary>
		/// Puts the slider back to the minutes left until the stored popup time, rounding a partial
		/// minute up. It then waits out the leftover seconds before counting down. Example: 5 min
		/// 20 s left gives Seconds 20 and Minutes 5, so the slider shows 6; after 20 s it drops to
		/// 5 and the per-minute timer starts.
		/// </summary>
		private async void SetPowerNapAsync()
		{
			DateTime popupTime = powerNapDataService.Get().PopupTime;
			DateTime now = new CurrentTimeZone().Now();

			// A past popup time, including the zero date stored when the nap was cancelled, leaves
			// the slider at its layout value.
			if (popupTime >= now)
			{
				int elapsedTimeInSeconds = popupTime.Subtract(now).Seconds;
				powerNap.Progress = elapsedTimeInSeconds > 0 ? popupTime.Subtract(now).Minutes + 1 : popupTime.Subtract(now).Minutes;
				await Task.Delay(elapsedTimeInSeconds * 1000);
				// If the user touched the slider during the wait, the new value and timer they set
				// win, and this restore does nothing further.
				if (!powerNapDidSetBefore)
				{
					if (powerNap.Progress > 1)
					{
						powerNap.Progress--;
						StartPowerNapTimer();
					}
					else
					{
						powerNap.Progress = 0;
					}
				}
			}
		}

		private void StartPowerNapTimer()
		{
			powerNapTimer.Start();
		}

		private void StopPowerNapTimer()
		{
			powerNapTimer.Stop();
		}

		/// <summary>
		/// Setting schedules the receiver's alarm for AlertTime, measured against the current time
		/// zone's now; cancelling ignores AlertTime, so its default value is never used.
		/// </summary>
		private void SetOrCancelPowerNap(bool IsSet, DateTime AlertTime = new DateTime())
		{
			if (IsSet)
			{
				powerNapReceiver.SetAlarm(this, AlertTime, new CurrentTimeZone().Now());
			}
			else
			{
				powerNapReceiver.CancelAlarm(this);
			}
		}

		/// <summary>
		/// Reads the stored device record, marks its OS as Android and writes it back; it runs only
		/// on the intro path in OnCreate.
		/// </summary>
		private void NotifyDeviceOS()
		{

			var deviceService = Mvx.Resolve<IDeviceDataService>();
			Device device = deviceService.Get();
			device.OS = AlarmClock.MVVM.Services.OperatingSystem.Android;
			deviceService.Update(device);

		}

		/// <summary>
		/// Gives an hour or minute digit container the scaled digit size. For example, with ratio
		/// 1.4 it is 242 by 364 pixels after truncation.
		/// </summary>
		private void SetHourMinuteLayout(int viewId, float ratio)
		{
			using (var r = new GridLayout.LayoutParams())
			{
				r.Width = (int)(ratio * 173.12906);
				r.Height = (int)(ratio * 260.25937);
				FindViewById<RelativeLayout>(viewId).LayoutParameters = r;
			}
		}

		/// <summary>
		/// The seconds containers get a smaller scaled size than the hour and minute ones and are
		/// centred vertically in their grid cell.
		/// </summary>
		private void SetSecondLayout(int viewId, float ratio)
		{
			using (var r = new GridLayout.LayoutParams())
			{
				r.Width = (int)(ratio * 113.15625);
				r.Height = (int)(ratio * 181.05);
				r.SetGravity(GravityFlags.CenterVertical);
				FindViewById<RelativeLayout>(viewId).LayoutParameters = r;
			}
		}

		/// <summary>
		/// When MyGlobals enables the app button, the logo image is placed at the top right, the
		/// menu button is resized and moved down, and a button laid over the logo is made visible.
		/// Runs on each resume.
		/// </summary>
		private void FenveTroConnection()
		{
			if (MyGlobals.FENVETROAppButtonVisibility)
			{
				var screenWidthScaleFactor = (float)MyGlobals.screenWidth / (float)MyGlobals.baseScreenWidth;
				var screenHeightScaleFactor = (float)MyGlobals.screenHeight / (float)MyGlobals.baseScreenHeight;

				var b = FindViewById<Button>(Resource.Id.FenveTroAppButton);
				var b2 = FindViewById<ImageView>(Resource.Id.FenveTroImageView);
				var mb = FindViewById<Button>(Resource.Id.MenuButton);

				var lp = (RelativeLayout.LayoutParams)mb.LayoutParameters;

				using (var r = new RelativeLayout.LayoutParams((int)(smallRatio * 127.79789), (int)(smallRatio * 75.88125)))
				{
					r.AddRule(LayoutRules.AlignParentRight);
					// The margins here scale with the separate width and height factors, while the
					// image and menu button sizes scale with smallRatio.
					r.RightMargin = (int)(screenWidthScaleFactor * 133.125);
					r.TopMargin = (int)(screenHeightScaleFactor * 26.625);
					lp.TopMargin = (int)(screenHeightScaleFactor * 31.625);
					lp.Width = lp.Height = (int)(smallRatio * 65.88125);
					mb.LayoutParameters = lp;
					b2.LayoutParameters = r;
					SetBackgroundOptimizedBitmap(Resource.Id.FenveTroImageView, Resource.Drawable.alarm_dorvefen_logo, (int)(screenWidthScaleFactor * 192), (int)(screenHeightScaleFactor * 114), densityRatio);
				}

				using (var r = new RelativeLayout.LayoutParams(-2, -2))
				{
					// Negative margins make the button extend past the logo on every side. For
					// example, a width factor of 1.5 gives -19, so the touch area is 19 pixels
					// larger than the image all round.
					var margin = -(int)(screenWidthScaleFactor * 13.3125);
					r.TopMargin = margin;
					r.LeftMargin = margin;
					r.BottomMargin = margin;
					r.RightMargin = margin;
					r.AddRule(LayoutRules.AlignBottom, Resource.Id.FenveTroImageView);
					r.AddRule(LayoutRules.AlignLeft, Resource.Id.FenveTroImageView);
					r.AddRule(LayoutRules.AlignTop, Resource.Id.FenveTroImageView);
					r.AddRule(LayoutRules.AlignRight, Resource.Id.FenveTroImageView);
					b.LayoutParameters = r;
				}
				// Removing the handler before adding it keeps exactly one attached, even though
				// this runs on every resume.
				b.Click -= FenveTroAppButton_Click;
				b.Click += FenveTroAppButton_Click;
				b.Visibility = ViewStates.Visible;
				b2.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// Starts the given activity of another package as a launcher entry; NewTask is set so it
		/// opens in its own task.
		/// </summary>
		private void LaunchFenveTro(string packageName, string Name)
		{
			// create differing intent to target app
			Intent intent = new Intent(Intent.ActionMain);
			intent.AddCategory(Intent.CategoryLauncher);
			intent.SetComponent(new ComponentName(packageName, Name));
			intent.SetFlags(ActivityFlags.NewTask);
			this.StartActivity(intent);
		}
      
		/// <summary>
		/// The handler detaches itself before navigating, so a quick double tap cannot navigate
		/// twice. It is attached only in OnCreate, so the button works once per creation of this
		/// activity.
		/// </summary>
		private void Menu_Click(object sender, System.EventArgs args)
		{
			FindViewById<Button>(Resource.Id.MenuButton).Click -= Menu_Click;
			VM.NavigateToSettingsCommand.Execute(null);
		}

		/// <summary>
		/// Picks a random motivational item and plays audio in place or opens video in a popover.
		/// The pool is the local resource items that are not default content, plus remote items
		/// when remote content is ready and the network is connected. An empty pool shows a toast.
		/// </summary>
		private void InspireMe_Click(object sender, System.EventArgs args)
		{
			StopMedia();
			var medias = mediaDataService.GetAll().Where(m => !m.IsDefaultContent && m.FromResource && m.MediaTypeId == (int)MediaTypes.Motivational).ToList();

			if (AlarmClock.MVVM.Session.RemoteContentReady && MyGlobals.networkState == NetworkInfo.State.Connected)
			{
				medias.AddRange(AlarmClock.MVVM.Session.RemoteContent.Where(rm => rm.MediaTypeId == (int)MediaTypes.Motivational).Select(rm =>
					new Media()
					{
						Id = rm.Id,
						Filename = rm.MobileContentUrl,
						IsAudio = rm.IsAudio,
						IsLocal = false,
						IsRRated = rm.IsRRated,
						Title = rm.Title
					}));
			}
			if (medias.Count > 0)
			{
				var random = new Random();
				index = random.Next(medias.Count);

				// The re-roll runs only when at least one title differs from the previous pick, so
				// the loop always ends. For example, with titles A, A and B and a previous pick of
				// A, it repeats until index 2 is drawn.
				if (medias.Count > 1 && Session.PrevAlarm != null && medias.Any(m => !Session.PrevAlarm.Title.Equals(m.Title)))
				{
					while (Session.PrevAlarm.Title.Equals(medias[index].Title))
					{
						index = random.Next(medias.Count);
					}
				}

				var alarm = medias[index];
				Session.PrevAlarm = alarm;
				isAudio = alarm.IsAudio;
				var uri = Android.Net.Uri.Parse(alarm.IsLocal ? System.IO.Path.Combine(FilesDir.AbsolutePath, alarm.Filename) : alarm.Filename);
				// Audio plays through StartMedia from the remote URL or from the file under
				// FilesDir; video goes to the popover as the raw file name in the "media" extra.
				if (isAudio)
				{
					if (!alarm.IsLocal)
					{
						StartMedia(alarm.Filename);
					}
					else
					{
						StartMedia(System.IO.Path.Combine(FilesDir.AbsolutePath, alarm.Filename));
					}
				}
				else
				{
					var intent = new Intent(this, typeof(InspireMePopoverActivity));
					intent.PutExtra("media", alarm.Filename);
					StartActivity(intent);
				}
			}

			else
			{
				Toast.MakeText(this, "Sorry! There is no media content to show.", ToastLength.Short).Show();
			}
		}

		/// <summary>
		/// Stops and releases the current player and clears the field, so calling it again or with
		/// no player does nothing.
		/// </summary>
		protected void StopMedia()
		{
			Console.WriteLine(player == null);
			if (player != null)
			{
				player.Stop();
				player.Release();
				player = null;
			}
		}

		private void VideoViewOnPrepared(object sender, System.EventArgs args)
		{
			mediaWasPlaying = true;
			player.Start();
		}

		private void Player_Completion(object sender, System.EventArgs args)
		{
			mediaWasPlaying = false;
		}

		/// <summary>
		/// The isBusy flag makes a second call return at once while a player is still being
		/// created. Creation runs on a worker thread, and a null result, when the media cannot be
		/// opened, leaves nothing playing.
		/// </summary>
		protected async void StartMedia(string path)
		{
			if (isBusy)
				return;
			isBusy = true;
			player = await System.Threading.Tasks.Task.Run(() => MediaPlayer.Create(this, Android.Net.Uri.Parse(path)));
			isBusy = false;
			if (player == null)
				return;
			player.Completion += Player_Completion;
			mediaWasPlaying = true;
			player.Start();
		}

		private void Info_Click(object sender, System.EventArgs args)
		{
			StartActivity(typeof(InfoPopoverActivity));
		}

		/// <summary>
		/// When the fade animation ends the label is cleared, so each nature-sound name is shown
		/// only for the length of the animation.
		/// </summary>
		private void NatureSound_OnAnimationEnd(object sender, System.EventArgs args)
		{
			FindViewById<TextView>(Resource.Id.NatureSoundTextView).Text = string.Empty;
		}

		/// <summary>
		/// Setting powerNapDidSetBefore stops a pending SetPowerNapAsync continuation from changing
		/// the slider. The countdown and any scheduled alarm are cancelled while the user drags.
		/// </summary>
		private void PowerNap_StartTrackingTouch(object sender, System.EventArgs args)
		{
			powerNapDidSetBefore = true;
			StopPowerNapTimer();
			SetOrCancelPowerNap(false);
		}

		/// <summary>
		/// Stores a popup time of now plus the slider's minutes, schedules the alarm and starts the
		/// countdown. A value below 1 cancels instead and stores the zero date. Example: 15 gives
		/// 15 × 1000 × 60 ms, so a popup 15 minutes from now.
		/// </summary>
		private void PowerNap_StopTrackingTouch(object sender, System.EventArgs args)
		{
			var progress = powerNap.Progress;
			PowerNap pn = powerNapDataService.Get();
			if (progress < 1)
			{
				SetOrCancelPowerNap(false);
				pn.PopupTime = new DateTime(0);
				powerNapDataService.Update(pn);
				return;
			}

			var currentTime = new CurrentTimeZone().Now();
			var time = currentTime.AddMilliseconds(progress * 1000 * 60);
			pn.PopupTime = time;
			SetOrCancelPowerNap(true, time);
			StartPowerNapTimer();

			powerNapDataService.Update(pn);
		}

		/// <summary>
		/// Fires once a minute and lowers the slider by one minute. From 1 it goes to 0 and stops
		/// the timer, so the slider ends at zero when the nap time arrives.
		/// </summary>
		private void PowerNapTimer_Elapsed(object sender, ElapsedEventArgs args)
		{
			if (powerNap.Progress > 1)
			{
				powerNap.Progress--;
			}
			else
			{
				powerNap.Progress = 0;
				StopPowerNapTimer();
			}
		}

		/// <summary>
		/// Touching the slider stops any playing sound and its one-hour timer; StopTrackingTouch
		/// then decides what plays.
		/// </summary>
		private void NatureSound_StartTrackingTouch(object sender, System.EventArgs args)
		{
			if (MyGlobals.natureSoundPlayer.IsPlaying)
			{
				// pause nature sound
				MyGlobals.natureSoundPlayer.Stop();
			}
			natureSoundStopTimer.Stop();
		}

		/// <summary>
		/// Slider values 1 to 4 pick ocean, forest, stream or thunderstorm. The previous player is
		/// released first and replaced by a new one, and the chosen name fades in on the label.
		/// </summary>
		private void NatureSound_StopTrackingTouch(object sender, System.EventArgs args)
		{
			if (natureSound.Progress != 0)
				MyGlobals.natureSoundPlayer.Release();
			switch (natureSound.Progress)
			{
				case 1:
					// play ocean
					MyGlobals.natureSoundPlayer = MediaPlayer.Create(this, Resource.Raw.ocean);
					natureSoundText.Text = "OCEAN";
					natureSoundText.StartAnimation(natureSoundTextAnim);
					natureSoundProgressValue = 1;
					break;
				case 2:
					// play forest
					MyGlobals.natureSoundPlayer = MediaPlayer.Create(this, Resource.Raw.forest);
					natureSoundText.Text = "FOREST";
					natureSoundProgressValue = 2;
					natureSoundText.StartAnimation(natureSoundTextAnim);
					break;
				case 3:
					// play stream
					MyGlobals.natureSoundPlayer = MediaPlayer.Create(this, Resource.Raw.stream);
					natureSoundText.Text = "STREAM";
					natureSoundProgressValue = 3;
					natureSoundText.StartAnimation(natureSoundTextAnim);
					break;
				case 4:
					// play thunderstorm
					MyGlobals.natureSoundPlayer = MediaPlayer.Create(this, Resource.Raw.thunderstorm);
					natureSoundText.Text = "THUNDERSTORM";
					natureSoundProgressValue = 4;
					natureSoundText.StartAnimation(natureSoundTextAnim);
					break;
			}

			// A sound plays, looping, only if the shared popover slot is free or already held by
			// the nature sound. Otherwise the slider snaps back to 0 without playing.
			if (natureSound.Progress != 0)
			{
				StopMedia();
				MyGlobals.natureSoundPlayer.Looping = true;
				if (MyGlobals.popoverState == PopoverState.NotWorking || MyGlobals.popoverState == PopoverState.InUseFromNatureSound)
				{
					MyGlobals.popoverState = PopoverState.InUseFromNatureSound;
					natureSoundStopTimer.Start();
					MyGlobals.natureSoundPlayer.Start();
				}
				else
				{
					natureSound.Progress = 0;
				}
			}
			else
			{
				// At 0 the popover slot is given back. The label shows "RELAX KIDDO" only when the
				// previous value was already 0 and is otherwise blank, and the stored value is
				// reset to 0.
				if (MyGlobals.popoverState == PopoverState.InUseFromNatureSound)
				{
					MyGlobals.popover = null;
					MyGlobals.popoverState = PopoverState.NotWorking;
				}
				natureSoundText.Text = natureSoundProgressValue == 0 ? "RELAX KIDDO" : string.Empty;
				natureSoundProgressValue = 0;
				natureSoundText.StartAnimation(natureSoundTextAnim);
			}
		}

		/// <summary>
		/// Fires one hour after a sound started. It stops playback, resets the slider and frees the
		/// popover slot if the nature sound held it.
		/// </summary>
		private void NatureSoundTimer_Elapsed(object sender, ElapsedEventArgs args)
		{
			if (MyGlobals.natureSoundPlayer.IsPlaying)
			{
				MyGlobals.natureSoundPlayer.Stop();
			}
			natureSoundStopTimer.Stop();
			natureSound.Progress = 0;
			if (MyGlobals.popoverState == PopoverState.InUseFromNatureSound)
			{
				MyGlobals.popover = null;
				MyGlobals.popoverState = PopoverState.NotWorking;
			}
		}

		/// <summary>
		/// Fires two minutes after location updates started and stops them whether or not a city
		/// was found.
		/// </summary>
		private void LocationWatcherStopTimer_Elapsed(object sender, EventArgs args)
		{
			if (locationManager != null)
			{
				locationManager.RemoveUpdates(this);
			}
			locationWatcherStopTimer.Stop();
		}

		/// <summary>
		/// Each view-model change refreshes every digit position, the AM/PM image (unless hidden),
		/// the city and the date; the setters skip views whose value has not changed.
		/// </summary>
		private void ViewModel_PropertyChanged(object sender, EventArgs args)
		{
			SetClockView(VM.HoursFirst, VM.HoursSecond, VM.MinutesFirst, VM.MinutesSecond, VM.SecondsFirst, VM.SecondsSecond);
			if (!VM.IsAmPmHidden)
			{
				SetAmPm(VM.AmPm);
			}
			SetCity(VM.City);
			SetDate(VM.Date);
		}

		/// <summary>
		/// Searches the launcher activities for the first whose package name matches the configured
		/// one, ignoring case, and launches it. An empty list or no match launches nothing.
		/// Example: with three activities and a match at index 1, the loop checks 0, then 1,
		/// launches it and stops.
		/// </summary>
		private void FenveTroAppButton_Click(object sender, System.EventArgs args)
		{
			var packageName = Resources.GetString(Resource.String.Package_FenveTro_Name);
			var intent = new Intent(Intent.ActionMain);
			intent.AddCategory(Intent.CategoryLauncher);
			intent.AddFlags(ActivityFlags.NoAnimation);
			var activities = PackageManager.QueryIntentActivities(intent, PackageInfoFlags.Activities);
			var index = 0;
			var bFound = activities.Count == 0;
			while (!bFound)
			{
				bFound = activities[index].ActivityInfo.PackageName.ToUpperInvariant() == packageName.ToUpperInvariant();
				if (bFound)
				{
					LaunchFenveTro(activities[index].ActivityInfo.PackageName, activities[index++].ActivityInfo.Name);
				}
				else
				{
					bFound = activities.Count == ++index;
				}
			}
		}
       
		/// <summary>
		/// Interval of one hour in milliseconds: how long a nature sound may play before
		/// NatureSoundTimer_Elapsed stops it.
		/// </summary>
		private Timer natureSoundStopTimer = new Timer(3600000);

		/// <summary>
		/// Interval of two minutes: how long location updates may run before
		/// LocationWatcherStopTimer_Elapsed removes them.
		/// </summary>
		private Timer locationWatcherStopTimer = new Timer(120000);

		/// <summary>
		/// Interval of one minute: each tick lowers the power-nap slider by one.
		/// </summary>
		private Timer powerNapTimer = new Timer(60000);

		private SeekBar powerNap, natureSound;

		private Animation natureSoundTextAnim;

		private float smallRatio, densityRatio;

		/// <summary>
		/// The last nature-sound choice (0 to 4); it decides which label text appears when the
		/// slider returns to 0.
		/// </summary>
		private int natureSoundProgressValue;

		/// <summary>
		/// The digit currently shown at each of the six clock positions; SetClockView compares
		/// against these to hide only the old view and show only the new one.
		/// </summary>
		private int hourFirst, hourSecond, minuteFirst, minuteSecond, secondFirst, secondSecond;

		private TextView natureSoundText;

		private string city, date;

		private bool amPm;

		/// <summary>
		/// Set once the user touches the power-nap slider; from then on SetPowerNapAsync no longer
		/// adjusts the slider after its wait.
		/// </summary>
		private bool powerNapDidSetBefore = false;

		private LocationManager locationManager;

		private IPowerNapDataService powerNapDataService;
		private PowerNapReceiver powerNapReceiver;

		/// <summary>
		/// isBusy guards StartMedia against overlapping player creation; isAudio holds the type of
		/// the last Inspire Me pick.
		/// </summary>
		private bool  isAudio, isBusy;
		private MediaPlayer player;
		private bool mediaWasPlaying = false;
		private IMediaDataService mediaDataService;
		private int index;
		private NetworkReceiver networkReceiver;
		/// <summary>
		/// The sixty digit view ids, ten per clock position in the order 0 to 9; DisposeImages
		/// clears the bitmap of each.
		/// </summary>
		private static int[] imageViewIds = {Resource.Id.vZero, Resource.Id.vOne, Resource.Id.vTwo, Resource.Id.vThree, Resource.Id.vFour, Resource.Id.vFive, Resource.Id.vSix, Resource.Id.vSeven, Resource.Id.vEight, Resource.Id.vNine,
						Resource.Id.vZero2, Resource.Id.vOne2, Resource.Id.vTwo2, Resource.Id.vThree2, Resource.Id.vFour2, Resource.Id.vFive2, Resource.Id.vSix2, Resource.Id.vSeven2, Resource.Id.vEight2, Resource.Id.vNine2,
						Resource.Id.vZero3, Resource.Id.vOne3, Resource.Id.vTwo3, Resource.Id.vThree3, Resource.Id.vFour3, Resource.Id.vFive3, Resource.Id.vSix3, Resource.Id.vSeven3, Resource.Id.vEight3, Resource.Id.vNine3,
						Resource.Id.vZero4, Resource.Id.vOne4, Resource.Id.vTwo4, Resource.Id.vThree4, Resource.Id.vFour4, Resource.Id.vFive4, Resource.Id.vSix4, Resource.Id.vSeven4, Resource.Id.vEight4, Resource.Id.vNine4,
						Resource.Id.vZero5, Resource.Id.vOne5, Resource.Id.vTwo5, Resource.Id.vThree5, Resource.Id.vFour5, Resource.Id.vFive5, Resource.Id.vSix5, Resource.Id.vSeven5, Resource.Id.vEight5, Resource.Id.vNine5,
						Resource.Id.vZero6, Resource.Id.vOne6, Resource.Id.vTwo6, Resource.Id.vThree6, Resource.Id.vFour6, Resource.Id.vFive6, Resource.Id.vSix6, Resource.Id.vSeven6, Resource.Id.vEight6, Resource.Id.vNine6,
        };

		private IMvxMessenger _messenger;
		private MvxSubscriptionToken _token;
		private IIntroDataService introDataService;
	}
}
