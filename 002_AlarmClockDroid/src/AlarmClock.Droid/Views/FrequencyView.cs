/*
 * Three landscape activities. FrequencyView shows an alarm's repeat setting, a seven-character day
 * mask from the view model, on eight buttons; the selected state of each button is kept in its own
 * label as surrounding brackets. Each click first runs the view model's toggle command and then
 * updates the labels locally. The two popover activities play media, even over the lock screen,
 * and share one popover slot held in MyGlobals: PriorityCheck decides whether a new popover may
 * take that slot, and OnDestroy gives the slot back only if the closing activity still holds it.
 * Each popover holds a partial wake lock from OnCreate until OnDestroy.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

using MvvmCross.Droid.Views;
using MvvmCross.Core.ViewModels;

using AlarmClock.MVVM.ViewModels;
using AlarmClock.Droid.Services;
using Android.Media;

namespace AlarmClock.Droid.Views
{
	[Activity (Label = "DAWN ALARM", ScreenOrientation = ScreenOrientation.Landscape, Theme = "@style/Theme.Default")]			
	public class FrequencyView : BaseView
	{
		/// <summary>
		/// Casts the MvvmCross view model to the type this view uses for Frequency and
		/// ToggleFrequencyCommand; it throws if a different view model is attached.
		/// </summary>
		private FrequencyViewModel VM{ get { return (FrequencyViewModel)ViewModel; } }

		protected override void OnCreate (Bundle bundle)
		{		
			base.OnCreate (bundle);	
			SetContentView (Resource.Layout.FrequencyView);

			Intent.AddFlags (ActivityFlags.ClearTop);

			Button onceButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_one);
			Button sundayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_two);
			Button mondayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_three);
			Button tuesdayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_four);
			Button wednesdayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_five);
			Button thursdayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_six);
			Button fridayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_seven);
			Button saturdayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_eight);

			TextView titleView = FindViewById<TextView> (Resource.Id.frequency_view_title_view);

			titleView.SetTypeface (TypefaceAsh (this), TypefaceStyle.Normal);

			onceButton.SetTypeface (TypefaceAsh (this), TypefaceStyle.Normal);
			sundayButton.SetTypeface (TypefaceAsh (this), TypefaceStyle.Normal);
			mondayButton.SetTypeface (TypefaceAsh (this), TypefaceStyle.Normal);
			tuesdayButton.SetTypeface (TypefaceAsh (this), TypefaceStyle.Normal);
			wednesdayButton.SetTypeface (TypefaceAsh (this), TypefaceStyle.Normal);
			thursdayButton.SetTypeface (TypefaceAsh (this), TypefaceStyle.Normal);
			fridayButton.SetTypeface (TypefaceAsh (this), TypefaceStyle.Normal);
			saturdayButton.SetTypeface (TypefaceAsh (this), TypefaceStyle.Normal);

			ImageView onceFocus = FindViewById<ImageView> (Resource.Id.frequency_button_view_focus_one);
			ImageView sundayFocus = FindViewById<ImageView> (Resource.Id.frequency_button_view_focus_two);
			ImageView mondayFocus = FindViewById<ImageView> (Resource.Id.frequency_button_view_focus_three);
			ImageView tuesdayFocus = FindViewById<ImageView> (Resource.Id.frequency_button_view_focus_four);
			ImageView wednesdayFocus = FindViewById<ImageView> (Resource.Id.frequency_button_view_focus_five);
			ImageView thursdayFocus = FindViewById<ImageView> (Resource.Id.frequency_button_view_focus_six);
			ImageView fridayFocus = FindViewById<ImageView> (Resource.Id.frequency_button_view_focus_seven);
			ImageView saturdayFocus = FindViewById<ImageView> (Resource.Id.frequency_button_view_focus_eight);

			onceFocus.SetBackgroundDrawable (Session.borderDrawable);
			sundayFocus.SetBackgroundDrawable (Session.borderDrawable);
			mondayFocus.SetBackgroundDrawable (Session.borderDrawable);
			tuesdayFocus.SetBackgroundDrawable (Session.borderDrawable);
			wednesdayFocus.SetBackgroundDrawable (Session.borderDrawable);
			thursdayFocus.SetBackgroundDrawable (Session.borderDrawable);
			fridayFocus.SetBackgroundDrawable (Session.borderDrawable);
			saturdayFocus.SetBackgroundDrawable (Session.borderDrawable);

			// Draws the initial selection from the stored mask; the default index -2 tells
			// ChangeButtonState to render fully from the string.
			ChangeButtonState (VM.Frequency);

			VideoView gears = FindViewById<VideoView> (Resource.Id.frequency_view_video_view);
			StartGears (gears);

			RelativeLayout contentHolder = FindViewById<RelativeLayout> (Resource.Id.frequency_view_content_holder);					
			Bitmap bitmap = Session.SettingsBg;
			// All settings screens draw these backgrounds from the same Session bitmaps, so the
			// bitmaps are not decoded again here.
			using (BitmapDrawable bgDrawable = new BitmapDrawable (bitmap)) {
				contentHolder.SetBackgroundDrawable (bgDrawable);
				bgDrawable.Dispose ();
			}

			RelativeLayout headerDivison = FindViewById<RelativeLayout> (Resource.Id.frequency_view_header_division);					
			Bitmap menuBarBitmap = Session.SettingsMenuBg;
			using (BitmapDrawable bgDrawable = new BitmapDrawable (menuBarBitmap)) {
				headerDivison.SetBackgroundDrawable (bgDrawable);
				bgDrawable.Dispose ();
			}

			ImageButton backButton = FindViewById<ImageButton> (Resource.Id.frequency_view_back_button);

			// The back image is decoded only the first time and cached on Session, so every later
			// instance of this view reuses the same drawable.
			if (Session.backDrawable == null) {				
				Bitmap buttonImage = BitmapFactory.DecodeResource (Resources, Resource.Drawable.back);
				Session.backDrawable = new BitmapDrawable (buttonImage);
			}

			backButton.SetBackgroundDrawable (Session.backDrawable);
		}

		/// <summary>
		/// Click handlers are attached on resume and removed in OnPause, so each button holds
		/// exactly one ClickFrequency subscription while the activity is in the foreground. Adding
		/// a subscription in only one of these methods would stack up duplicate handlers.
		/// </summary>
		protected override void OnResume ()
		{
			base.OnResume ();

			Button onceButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_one);
			Button sundayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_two);
			Button mondayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_three);
			Button tuesdayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_four);
			Button wednesdayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_five);
			Button thursdayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_six);
			Button fridayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_seven);
			Button saturdayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_eight);

			onceButton.Click += ClickFrequency;
			sundayButton.Click += ClickFrequency;
			mondayButton.Click += ClickFrequency;
			tuesdayButton.Click += ClickFrequency;
			wednesdayButton.Click += ClickFrequency;
			thursdayButton.Click += ClickFrequency;
			fridayButton.Click += ClickFrequency;
			saturdayButton.Click += ClickFrequency;
		}

		protected override void OnPause ()
		{
			base.OnPause ();

			Button onceButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_one);
			Button sundayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_two);
			Button mondayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_three);
			Button tuesdayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_four);
			Button wednesdayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_five);
			Button thursdayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_six);
			Button fridayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_seven);
			Button saturdayButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_eight);

			onceButton.Click -= ClickFrequency;
			sundayButton.Click -= ClickFrequency;
			mondayButton.Click -= ClickFrequency;
			tuesdayButton.Click -= ClickFrequency;
			wednesdayButton.Click -= ClickFrequency;
			thursdayButton.Click -= ClickFrequency;
			fridayButton.Click -= ClickFrequency;
			saturdayButton.Click -= ClickFrequency;
		}

		/// <summary>
		/// The navigation command runs before the base call finishes this activity, so the view
		/// model can act while the activity still exists.
		/// </summary>
		public override void OnBackPressed ()
		{
			VM.NavigateToPreviousViewCommand.Execute (null);

			base.OnBackPressed ();
		}

		/// <summary>
		/// frequency is read only when clickedButtonIndex is -2, the full render. Index -1 (ONCE)
		/// and indexes 0 to 6 (Sunday to Saturday) change only the labels already shown. Those
		/// paths therefore rely on the labels matching the view model, which ClickFrequency keeps
		/// true by toggling both together.
		/// </summary>
		private void ChangeButtonState (string frequency, int clickedButtonIndex = -2)
		{
			Color selectedColor = new Color (21, 155, 215);
			Color defaultColor = new Color (213, 213, 213);

			Button onceButton = FindViewById<Button> (Resource.Id.frequency_button_view_button_one);
			// buttons[i] lines up with frequency[i] and with the index ClickFrequency sends: 0 is
			// Sunday and 6 is Saturday. The ONCE button is kept apart because it is not a position
			// in the mask.
			Button[] buttons = {
				FindViewById<Button> (Resource.Id.frequency_button_view_button_two),
				FindViewById<Button> (Resource.Id.frequency_button_view_button_three),
				FindViewById<Button> (Resource.Id.frequency_button_view_button_four),
				FindViewById<Button> (Resource.Id.frequency_button_view_button_five),
				FindViewById<Button> (Resource.Id.frequency_button_view_button_six),
				FindViewById<Button> (Resource.Id.frequency_button_view_button_seven),
				FindViewById<Button> (Resource.Id.frequency_button_view_button_eight)
			};

			if (clickedButtonIndex == -2) {
				// The all-zero mask means no weekday repeats, so ONCE is shown as selected and
				// every day is cleared.
				if (frequency == "0000000") {
					onceButton.Text = "[ONCE]";
					onceButton.SetTextColor (selectedColor);				
					buttons [0].Text = "EVERY SUNDAY";
					buttons [0].SetTextColor (defaultColor);
					buttons [1].Text = "EVERY MONDAY";
					buttons [1].SetTextColor (defaultColor);
					buttons [2].Text = "EVERY TUESDAY";
					buttons [2].SetTextColor (defaultColor);
					buttons [3].Text = "EVERY WEDNESDAY";
					buttons [3].SetTextColor (defaultColor);
					buttons [4].Text = "EVERY THURSDAY";
					buttons [4].SetTextColor (defaultColor);
					buttons [5].Text = "EVERY FRIDAY";
					buttons [5].SetTextColor (defaultColor);
					buttons [6].Text = "EVERY SATURDAY";
					buttons [6].SetTextColor (defaultColor);
				} else {
					// Any mask with a set day clears ONCE. The mask must hold at least seven
					// characters, because indexes 0 to 6 are read directly.
					if (onceButton.Text == "[ONCE]") {
						onceButton.Text = "ONCE";
						onceButton.SetTextColor (defaultColor);
					}

					if (frequency [0] == '1') {
						buttons [0].Text = "[EVERY SUNDAY]";
						buttons [0].SetTextColor (selectedColor);
					} else {
						buttons [0].Text = "EVERY SUNDAY";
						buttons [0].SetTextColor (defaultColor);
					}
					if (frequency [1] == '1') {
						buttons [1].Text = "[EVERY MONDAY]";
						buttons [1].SetTextColor (selectedColor);
					} else {
						buttons [1].Text = "EVERY MONDAY";
						buttons [1].SetTextColor (defaultColor);
					}
					if (frequency [2] == '1') {
						buttons [2].Text = "[EVERY TUESDAY]";
						buttons [2].SetTextColor (selectedColor);
					} else {
						buttons [2].Text = "EVERY TUESDAY";
						buttons [2].SetTextColor (defaultColor);
					}
					if (frequency [3] == '1') {
						buttons [3].Text = "[EVERY WEDNESDAY]";
						buttons [3].SetTextColor (selectedColor);
					} else {
						buttons [3].Text = "EVERY WEDNESDAY";
						buttons [3].SetTextColor (defaultColor);
					}
					if (frequency [4] == '1') {
						buttons [4].Text = "[EVERY THURSDAY]";
						buttons [4].SetTextColor (selectedColor);
					} else {
						buttons [4].Text = "EVERY THURSDAY";
						buttons [4].SetTextColor (defaultColor);
					}
					if (frequency [5] == '1') {
						buttons [5].Text = "[EVERY FRIDAY]";
						buttons [5].SetTextColor (selectedColor);
					} else {
						buttons [5].Text = "EVERY FRIDAY";
						buttons [5].SetTextColor (defaultColor);
					}
					if (frequency [6] == '1') {
						buttons [6].Text = "[EVERY SATURDAY]";
						buttons [6].SetTextColor (selectedColor);
					} else {
						buttons [6].Text = "EVERY SATURDAY";
						buttons [6].SetTextColor (defaultColor);
					}
				}
			} else if (clickedButtonIndex == -1) {
				// Clicking ONCE while it is already selected changes nothing, so ONCE cannot be
				// turned off by clicking it again.
				if (onceButton.Text != "[ONCE]") {
					onceButton.Text = "[ONCE]";
					onceButton.SetTextColor (selectedColor);
					buttons [0].Text = "EVERY SUNDAY";
					buttons [0].SetTextColor (defaultColor);
					buttons [1].Text = "EVERY MONDAY";
					buttons [1].SetTextColor (defaultColor);
					buttons [2].Text = "EVERY TUESDAY";
					buttons [2].SetTextColor (defaultColor);
					buttons [3].Text = "EVERY WEDNESDAY";
					buttons [3].SetTextColor (defaultColor);
					buttons [4].Text = "EVERY THURSDAY";
					buttons [4].SetTextColor (defaultColor);
					buttons [5].Text = "EVERY FRIDAY";
					buttons [5].SetTextColor (defaultColor);
					buttons [6].Text = "EVERY SATURDAY";
					buttons [6].SetTextColor (defaultColor);
				}
			} else {
				// The brackets hold the selection state. For example, "[EVERY MONDAY]" has length
				// 14, and Substring(1, 12) gives back "EVERY MONDAY". An unbracketed label is
				// wrapped in brackets instead.
				if (buttons [clickedButtonIndex].Text.StartsWith ("[") && buttons [clickedButtonIndex].Text.EndsWith ("]")) {
					buttons [clickedButtonIndex].Text = buttons [clickedButtonIndex].Text.Substring (1, buttons [clickedButtonIndex].Text.Length - 2);
					buttons [clickedButtonIndex].SetTextColor (defaultColor);
				} else {
					buttons [clickedButtonIndex].Text = string.Format ("[{0}]", buttons [clickedButtonIndex].Text);
					buttons [clickedButtonIndex].SetTextColor (selectedColor);
				}						

				// Selecting or clearing any single day always clears ONCE, even when the click
				// leaves no day selected.
				if (onceButton.Text == "[ONCE]") {
					onceButton.Text = "ONCE";
					onceButton.SetTextColor (defaultColor);
				}
			}
		}

		/// <summary>
		/// The day is found by matching the label, not the sender's id, and Contains still matches
		/// when the label is bracketed. ONCE is tested first. The number passed to the command is
		/// the same index later given to ChangeButtonState, so the view model and the labels move
		/// together.
		/// </summary>
		private void ClickFrequency (object sender, System.EventArgs args)
		{
			var button = (Button)sender;

			if (button.Text.Contains ("ONCE")) {
				VM.ToggleFrequencyCommand.Execute (-1);
				ChangeButtonState (VM.Frequency, -1);
			} else if (button.Text.Contains ("SUNDAY")) {
				VM.ToggleFrequencyCommand.Execute (0);
				ChangeButtonState (VM.Frequency, 0);
			} else if (button.Text.Contains ("MONDAY")) {
				VM.ToggleFrequencyCommand.Execute (1);
				ChangeButtonState (VM.Frequency, 1);
			} else if (button.Text.Contains ("TUESDAY")) {
				VM.ToggleFrequencyCommand.Execute (2);
				ChangeButtonState (VM.Frequency, 2);
			} else if (button.Text.Contains ("WEDNESDAY")) {
				VM.ToggleFrequencyCommand.Execute (3);
				ChangeButtonState (VM.Frequency, 3);
			} else if (button.Text.Contains ("THURSDAY")) {
				VM.ToggleFrequencyCommand.Execute (4);
				ChangeButtonState (VM.Frequency, 4);
			} else if (button.Text.Contains ("FRIDAY")) {
				VM.ToggleFrequencyCommand.Execute (5);
				ChangeButtonState (VM.Frequency, 5);
			} else if (button.Text.Contains ("SATURDAY")) {
				VM.ToggleFrequencyCommand.Execute (6);
				ChangeButtonState (VM.Frequency, 6);
			}
		}
	}

	/// <summary>
	/// Popover that plays the bundled intro clip under the title "INFORMATION".
	/// </summary>
	[Activity (Label = "DAWN ALARM", ScreenOrientation = ScreenOrientation.Landscape, Theme = "@style/Theme.Popup")]			
	public class InfoPopoverActivity : BasePopoverView
	{
		/// <summary>
		/// Screen state captured when the activity is created; OnPause uses it to decide whether a
		/// pause should close the popover.
		/// </summary>
		bool isScreenOn;
		bool isScreenLocked;
		PowerManager.WakeLock wakeLock;

		/// <summary>
		/// When PriorityCheck refuses, the activity finishes at once: it sets no layout and takes
		/// no wake lock, and OnDestroy then finds wakeLock still null.
		/// </summary>
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			if (PriorityCheck ()) {
				this.SetContentView (Resource.Layout.BasePopover);

				isScreenOn = ((PowerManager)GetSystemService (Android.Content.Context.PowerService)).IsScreenOn;
				isScreenLocked = ((KeyguardManager)GetSystemService (Context.KeyguardService)).InKeyguardRestrictedInputMode ();

				// A partial wake lock keeps the CPU running while the popover is alive. OnDestroy
				// releases it.
				wakeLock = ((PowerManager)GetSystemService (Android.Content.Context.PowerService)).NewWakeLock (WakeLockFlags.Partial, "NotificationReceiver");
				wakeLock.Acquire ();

				// These window flags let the popover appear over the keyguard and switch the
				// screen on and keep it on.
				this.Window.AddFlags (WindowManagerFlags.ShowWhenLocked);
				this.Window.AddFlags (WindowManagerFlags.KeepScreenOn);
				this.Window.AddFlags (WindowManagerFlags.TurnScreenOn);

				TextView titleView = FindViewById<TextView> (Resource.Id.popover_title_view);
				titleView.SetTypeface (TypefaceAsh (this), TypefaceStyle.Normal);
				titleView.Text = "INFORMATION";

				popoverStopButton = FindViewById<Button> (Resource.Id.popover_stop_button);
				popoverStopButton.SetTypeface (TypefaceAsh (this), TypefaceStyle.Normal);

				logoView = FindViewById<ImageView> (Resource.Id.popover_logo_view);
				videoView = FindViewById<VideoView> (Resource.Id.popover_video_view);
				progressBar = FindViewById<SeekBar> (Resource.Id.popover_media_progress);
				playPauseButton = FindViewById<ImageButton> (Resource.Id.popover_media_playpause_button);
				mediaController = FindViewById<RelativeLayout> (Resource.Id.popover_media_controller);
				popoverCover = FindViewById<RelativeLayout> (Resource.Id.popover_cover);
				popoverLoadingProgress = FindViewById<ProgressBar> (Resource.Id.popover_loading_progress);
				// The loading indicators are shown before playback starts.
				LoadingVisibility (ViewStates.Visible, ViewStates.Visible);

				string path = "android.resource://" + this.PackageName + "/" +
					Resource.Raw.intro;

				StartMedia (path);

				LoadMemory ();
			} else {
				Finish ();
			}
		}

		/// <summary>
		/// If the screen was on and unlocked at creation, a pause closes the popover, provided
		/// PriorityCheck passes again; that repeated call takes over the slot a second time with
		/// the same side effects. Otherwise the flags are reset, so the first pause after launching
		/// onto a locked screen keeps the popover, and the next pause closes it.
		/// </summary>
		protected override void OnPause ()
		{
			base.OnPause ();

			if (isScreenOn && !isScreenLocked && PriorityCheck ()) {
				Finish ();
				return;
			}

			isScreenOn = true;
			isScreenLocked = false;
		}

		/// <summary>
		/// The slot is cleared only while this instance owns it with the Information state. A newer
		/// popover that has already taken the slot is left alone.
		/// </summary>
		protected override void OnDestroy ()
		{
			UnloadMemory ();
			StopMedia ();

			if (MyGlobals.popoverState == PopoverState.InUseFromInformation && MyGlobals.popover == this) {
				MyGlobals.popover = null;
				MyGlobals.popoverState = PopoverState.NotWorking;
			}

			if (wakeLock != null) {
				wakeLock.Release ();
			}

			base.OnDestroy ();
		}

		/// <summary>
		/// Sets the order of priority among popovers. Power nap, alarm, snooze and inspire-me
		/// popovers block this one. An intro or another information popover is finished and
		/// replaced. A nature-sound session has its player released and then gives up the slot. For
		/// any state not listed, the method returns true and leaves the globals unchanged.
		/// </summary>
		private bool PriorityCheck ()
		{
			var result = true;

			switch (MyGlobals.popoverState) {
			case PopoverState.InUseFromPowerNap:
			case PopoverState.InUseFromAlarm:
			case PopoverState.InUseFromSnooze:
			case PopoverState.InUseFromInspireMe:
				result = false;
				break;
			case PopoverState.InUseFromInformation:
				// MyGlobals.popover must be set whenever the state is InUseFromInformation or
				// InUseFromIntro, because it is finished here without a null check.
				MyGlobals.popover.Finish ();
				MyGlobals.popover = this;
				result = true;
				break;
			case PopoverState.InUseFromIntro:
				MyGlobals.popover.Finish ();
				MyGlobals.popover = this;
				MyGlobals.popoverState = PopoverState.InUseFromInformation;
				result = true;
				break;
			case PopoverState.InUseFromNatureSound:
				MyGlobals.natureSoundPlayer.Release ();
				MyGlobals.natureSoundPlayer = null;
				MyGlobals.popover = this;
				MyGlobals.popoverState = PopoverState.InUseFromInformation;
				result = true;
				break;
			}

			return result;
		}
	}

	/// <summary>
	/// Popover that plays one motivational clip, chosen by the "media" intent extra, from either
	/// the bundled list or the remote content list.
	/// </summary>
	[Activity (Label = "DAWN ALARM", ScreenOrientation = ScreenOrientation.Landscape, Theme = "@style/Theme.Popup")]			
	public class InspireMePopoverActivity : BasePopoverView
	{
		bool isScreenOn;
		bool isScreenLocked;
		PowerManager.WakeLock wakeLock;

		protected override void OnCreate (Bundle bundle)
		{
			// The no-title feature and fullscreen flag are set before base.OnCreate and before any
			// content view exists, because a window feature must be requested before content is
			// added.
			this.RequestWindowFeature (WindowFeatures.NoTitle);
			this.Window.SetFlags (WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

			base.OnCreate (bundle);

			// A refused check ends the activity without a layout or a wake lock. An accepted check
			// has already claimed the shared slot, so OnDestroy frees it even when no media is
			// found below.
			if (PriorityCheck ()) {
				this.SetContentView (Resource.Layout.BasePopover);

				isScreenOn = ((PowerManager)GetSystemService (Android.Content.Context.PowerService)).IsScreenOn;
				isScreenLocked = ((KeyguardManager)GetSystemService (Context.KeyguardService)).InKeyguardRestrictedInputMode ();

				wakeLock = ((PowerManager)GetSystemService (Android.Content.Context.PowerService)).NewWakeLock (WakeLockFlags.Partial, "NotificationReceiver");
				wakeLock.Acquire ();

				this.Window.AddFlags (WindowManagerFlags.ShowWhenLocked);
				this.Window.AddFlags (WindowManagerFlags.KeepScreenOn);
				this.Window.AddFlags (WindowManagerFlags.TurnScreenOn);

				TextView titleView = FindViewById<TextView> (Resource.Id.popover_title_view);
				titleView.SetTypeface (TypefaceAsh (this), TypefaceStyle.Normal);

				popoverStopButton = FindViewById<Button> (Resource.Id.popover_stop_button);
				popoverStopButton.SetTypeface (TypefaceAsh (this), TypefaceStyle.Normal);

				logoView = FindViewById<ImageView> (Resource.Id.popover_logo_view);
				videoView = FindViewById<VideoView> (Resource.Id.popover_video_view);
				progressBar = FindViewById<SeekBar> (Resource.Id.popover_media_progress);
				playPauseButton = FindViewById<ImageButton> (Resource.Id.popover_media_playpause_button);
				mediaController = FindViewById<RelativeLayout> (Resource.Id.popover_media_controller);
				popoverCover = FindViewById<RelativeLayout> (Resource.Id.popover_cover);
				popoverLoadingProgress = FindViewById<ProgressBar> (Resource.Id.popover_loading_progress);
				LoadingVisibility (ViewStates.Visible, ViewStates.Visible);

				var mediaService = MvvmCross.Platform.Mvx.Resolve<MVVM.Services.IMediaDataService> ();
				// Starts from the built-in motivational items that come from resources and are not
				// default content.
				var medias = mediaService.GetAll ().Where (m => !m.IsDefaultContent && m.FromResource && m.MediaTypeId == (int)MVVM.Services.MediaTypes.Motivational).ToList();

				// Remote items are added only once the session reports them ready. Each is turned
				// into a Media with IsLocal false and its download URL as Filename, so it can be
				// matched and streamed the same way as a local item.
				if (MVVM.Session.RemoteContentReady == true) {
					medias.AddRange (MVVM.Session.RemoteContent.Where (rm => rm.MediaTypeId == (int)MVVM.Services.MediaTypes.Motivational)
						.Select (rm => new MVVM.Services.Media { 
						Id = rm.Id, 
						Filename = rm.MobileContentUrl, 
						IsAudio = rm.IsAudio, 
						IsLocal = false, 
						IsRRated = rm.IsRRated,
						Title = rm.Title
					}));
				}

				// The extra is compared with Filename, which is a file name for bundled items and
				// a URL for remote ones. The first match wins, and a missing extra matches only an
				// item whose Filename is null.
				string filename = this.Intent.GetStringExtra ("media");
				var media = medias.Where (x => x.Filename == filename).FirstOrDefault ();

				if (media != null) {
					isAudio = false;

					// A local item plays from the app's private files directory and is titled by
					// its file name without the extension. A remote item streams straight from its
					// URL and uses its own title.
					if (media.IsLocal) {
						titleView.Text = System.IO.Path.GetFileNameWithoutExtension (media.Filename);
						StartMedia (System.IO.Path.Combine (this.FilesDir.AbsolutePath, media.Filename));
					} else {
						titleView.Text = media.Title;
						StartMedia (media.Filename);
					}

					LoadMemory ();
				} else {
					// When nothing matches, a toast is shown and the activity finishes. The wake
					// lock taken above is still released in OnDestroy.
					Toast.MakeText (this, "Sorry! There is no media content to show.", ToastLength.Short).Show ();
					this.Finish ();
				}
			} else {
				Finish ();
			}
		}

		/// <summary>
		/// Same pause rule as the information popover: close on pause only if the screen was on and
		/// unlocked at creation and PriorityCheck passes again; otherwise reset the flags so the
		/// next pause closes it.
		/// </summary>
		protected override void OnPause ()
		{
			base.OnPause ();

			if (isScreenOn && !isScreenLocked && PriorityCheck ()) {
				Finish ();
				return;
			}

			isScreenOn = true;
			isScreenLocked = false;
		}

		protected override void OnDestroy ()
		{
			UnloadMemory ();
			StopMedia ();

			// The slot is released only if this instance still holds it with the InspireMe state.
			if (MyGlobals.popoverState == PopoverState.InUseFromInspireMe && MyGlobals.popover == this) {
				MyGlobals.popover = null;
				MyGlobals.popoverState = PopoverState.NotWorking;
			}

			if (wakeLock != null) {
				wakeLock.Release ();
			}

			base.OnDestroy ();
		}

		/// <summary>
		/// Alarm-type popovers (power nap, alarm, snooze) block this one. An information, intro or
		/// earlier inspire-me popover is finished and replaced, so this popover outranks the
		/// information popover, which is itself blocked by inspire-me. A nature-sound session has
		/// its player released. Each accepted case except the default also records this activity
		/// and the InspireMe state.
		/// </summary>
		private bool PriorityCheck ()
		{
			var result = true;

			switch (MyGlobals.popoverState) {
			case PopoverState.InUseFromPowerNap:
			case PopoverState.InUseFromAlarm:
			case PopoverState.InUseFromSnooze:
				result = false;
				break;
			case PopoverState.InUseFromInformation:
			case PopoverState.InUseFromInspireMe:
			case PopoverState.InUseFromIntro:
				MyGlobals.popover.Finish ();
				MyGlobals.popover = this;
				MyGlobals.popoverState = PopoverState.InUseFromInspireMe;
				result = true;
				break;
			case PopoverState.InUseFromNatureSound:
				MyGlobals.natureSoundPlayer.Release ();
				MyGlobals.natureSoundPlayer = null;
				MyGlobals.popover = this;
				MyGlobals.popoverState = PopoverState.InUseFromInspireMe;
				result = true;
				break;
			}

			return result;
		}
	}
}
