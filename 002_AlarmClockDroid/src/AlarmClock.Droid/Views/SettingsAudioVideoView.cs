/*
 * Screen for choosing the audio or video media of the current alarm or power nap. OnCreate finds
 * the views, sets fonts and backgrounds (some decoded in background tasks), starts the network
 * receiver and subscribes to logout messages. OnResume and OnLogout load the media lists off the
 * UI thread, then show either the audio list or the video grid to match the current item's
 * IsAudio. Showing one side pauses and releases the other side's adapter and clears that side's
 * global selected index. OnPause does the same for the visible side, and OnDestroy unsubscribes
 * and disposes what LoadMemory set up.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AlarmClock.Droid.Adapters;
using AlarmClock.Droid.Services;
using AlarmClock.MVVM;
using AlarmClock.MVVM.Services;
using HockeyApp.Android;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using IComparer = System.Collections.IComparer;

namespace AlarmClock.Droid.Views
{
	[Activity(Label = "DORVEFEN ALARM", Theme = "@style/Theme.Default", ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape)]
	public class SettingsAudioVideoView : BaseView
	{
		/// <summary>
		/// The ratios stay at 1 in this class, so the button bitmaps are requested at 123 x 56.
		/// </summary>
		float densityRatio = 1f;
		float smallRatio = 1f;
		float baseWidthRatio = 1f;
		float baseHeightRatio = 1f;
		
		ImageButton MediaAudioButton;
		ImageButton MediaVideoButton;

		VideoGridItemAdapter videoGridItemAdapter;
		AudioListItemAdapter audioListItemAdapter;

		GridView MediaGridView;
		ListView MediaListView;

		NetworkReceiver networkReceiver;

		private SettingsAudioVideoViewModel VM
		{
			get { return (SettingsAudioVideoViewModel)base.ViewModel; }
		}

		/// <summary>
		/// Set when OnCreate has already applied login visibility. The next OnResume or OnLogout
		/// skips re-checking once and clears the flag, and later passes check again.
		/// </summary>
		bool IsLoginVisibilityCheckedOnCreate;
		/// <summary>
		/// Lets the OnResume continuation skip showing views when the activity was paused while
		/// media were still loading.
		/// </summary>
		bool pauseCalled;
		ProgressDialog loadingProgress;

		VideoView popupVideo;
		RelativeLayout popupVideoLayout;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// Crash reporting is registered only for a logged-in session, tagged with the user id.
			if (Session.isLoggedIn)
			{
				RegisterHockeyApp();
			}
			Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
			_messenger = Mvx.Resolve<IMvxMessenger>();
			_token = _messenger.SubscribeOnMainThread<UserLoggedOutMessage>(OnLogout);
			Intent.AddFlags(ActivityFlags.ClearTop);
			SetContentView(Resource.Layout.SettingsAudioVideo);

			FindViewById<TextView>(Resource.Id.btnBackToClock).SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
			using (Typeface tf = Typeface.CreateFromAsset(Assets, "DINPro-Medium.otf"))
			{
				FindViewById<TextView>(Resource.Id.btnLogin).SetTypeface(tf, TypefaceStyle.Normal);
			}
			popupVideo = FindViewById<VideoView>(Resource.Id.popupVideo);
			popupVideoLayout = FindViewById<RelativeLayout>(Resource.Id.popupVideoLayout);
			StartGears(FindViewById<VideoView>(Resource.Id.videoGears));

			SetLoginVisibility();
			IsLoginVisibilityCheckedOnCreate = true;

			LoadMemory();
			// The settings background comes ready from the session and is applied at once. The
			// header and settings-button images are decoded from resources in background tasks.
			using (var tmpDrawable = new BitmapDrawable(Session.SettingsBg))
			{
				FindViewById<RelativeLayout>(Resource.Id.settingsLayout).SetBackgroundDrawable(tmpDrawable);
				tmpDrawable.Dispose();
			}
			try
			{
				Task.Factory.StartNew(() =>
				{
					var headDrawable = BitmapFactory.DecodeResource(Resources, Resource.Drawable.head);
					RunOnUiThread(() =>
					{
						using (var settingsDrawable = new BitmapDrawable(headDrawable))
						{
							FindViewById<RelativeLayout>(Resource.Id.headerLayout).SetBackgroundDrawable(settingsDrawable);
						}
						headDrawable.Dispose();
					});
				});
			}
			catch (Exception ex)
			{
				var t = ex.Message;
			}
			// The back-button drawable is cached in the session and reused by later instances.
			if (Session.backDrawable == null)
				Session.backDrawable = new BitmapDrawable(BitmapFactory.DecodeResource(Resources,Resource.Drawable.back));
			FindViewById<ImageButton>(Resource.Id.btnBack).SetBackgroundDrawable(Session.backDrawable);
			
			try
			{
				Task.Factory.StartNew(() =>
				{
					var videoBackgroundDrawable = BitmapFactory.DecodeResource(Resources, Resource.Drawable.video);
					RunOnUiThread(() =>
					{
						using (var videoDrawable = new BitmapDrawable(videoBackgroundDrawable))
						{
							FindViewById<ImageButton>(Resource.Id.btnSettings).SetBackgroundDrawable(videoDrawable);
						}
						videoBackgroundDrawable.Dispose();
					});
				});
			}
			catch (Exception ex)
			{
				var t = ex.Message;
			}
			
		}

		void RegisterHockeyApp()
		{
			CustomCrashManagerListener listner = new CustomCrashManagerListener();
			listner.userID = SecurityContext.UserId.ToString();
			listner.userContact = SecurityContext.UserId.ToString();
			CrashManager.Register(this, listner);
		}

		/// <summary>
		/// All three social accounts are removed first, on every logout message. The rest runs only
		/// while a user name is set: a background logout, then deletion of the stored login and
		/// clearing of the security context. After that the media lists are reloaded and the audio
		/// or video view is shown again. Any exception only dismisses the wait dialog.
		/// </summary>
		async void OnLogout(UserLoggedOutMessage obj)
		{
			Session.DeleteSocialAccounts(this, "facebook");
			Session.DeleteSocialAccounts(this, "twitter");
			Session.DeleteSocialAccounts(this, "google");
			ProgressDialog loading = null;
			try
			{
				if (SecurityContext.UserName != null)
				{
					loading = ProgressDialog.Show(this, "", "Please wait...", true, false);
					await Task.Factory.StartNew(() =>
					{
						SecurityContext.LogoutIfNeeded();
					});
					// Checked again because LogoutIfNeeded may have changed the user name.
					if (SecurityContext.UserName != null)
					{
						Mvx.Resolve<ILoginDataService>().Delete(SecurityContext.UserName);
					}
					SecurityContext.Clear();
					await Task.Run(() => LoadMediaFiles());
					if (loading != null)
						loading.Dismiss();

					if (VM.IsAlarm)
					{
						if (VM.CurrentAlarm().IsAudio)
						{
							ShowAudioListView();
						} else
						{
							ShowVideoGridView();
						}
					} else
					{
						if (VM.CurrentPowerNap().IsAudio)
						{
							ShowAudioListView();
						} else
						{
							ShowVideoGridView();
						}
					}
					if (!IsLoginVisibilityCheckedOnCreate)
					{
						SetLoginVisibility();
					} else
					{
						IsLoginVisibilityCheckedOnCreate = false;
					}
				}
			} catch (Exception)
			{
				if (loading != null)
					loading.Dismiss();
			}
		}

		private IMvxMessenger _messenger;
		private MvxSubscriptionToken _token;

		void txtClose_Click(object sender, EventArgs e)
		{
			// The grid is invisible exactly when the audio list is showing, so this pauses
			// whichever adapter is active.
			if (MediaGridView.Visibility == ViewStates.Invisible)
			{
				audioListItemAdapter.PauseMedia();
			}
			else
			{
				videoGridItemAdapter.PauseMedia(0);
			}
		}

		protected override void OnResume()
		{
			pauseCalled = false;
			base.OnResume();
			try
			{
				loadingProgress = ProgressDialog.Show(this, "", "Please wait...", true, false);
				// ContinueWith runs whether LoadMediaFiles succeeded or threw, so the wait dialog
				// is always dismissed.
				Task.Factory.StartNew(() => LoadMediaFiles()).ContinueWith(t =>
				{
					RunOnUiThread(() =>
					{
						if (!pauseCalled)
						{
							if (VM.IsAlarm)
							{
								if (VM.CurrentAlarm() != null)
								{
									if (VM.CurrentAlarm().IsAudio)
									{
										ShowAudioListView();
									}
									else
									{
										ShowVideoGridView();
									}
								}
							}
							else
							{
								if (VM.CurrentPowerNap().IsAudio)
								{
									ShowAudioListView();
								}
								else
								{
									ShowVideoGridView();
								}
							}
							if (!IsLoginVisibilityCheckedOnCreate)
							{
								SetLoginVisibility();
							}
							else
							{
								IsLoginVisibilityCheckedOnCreate = false;
							}
						}
						if (loadingProgress != null)
							loadingProgress.Dismiss();
					});
				});
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
		}

		protected override void OnPause()
		{
			pauseCalled = true;
			base.OnPause();
			// Only the visible side has an active adapter. The other side's selected index is
			// cleared, and the visible adapter is paused and has its resources released.
			if (MediaGridView.Visibility == ViewStates.Visible)
			{
				if (VM.IsAlarm)
				{
					MyGlobals.selectedAudioAlarmIndex = -1;
				} else
				{
					MyGlobals.selectedAudioPowerNapIndex = -1;
				}
				if (videoGridItemAdapter != null)
				{
					videoGridItemAdapter.PauseMedia(0);
					videoGridItemAdapter.ReleaseResources();
				}
			} else
			{
				if (VM.IsAlarm)
				{
					MyGlobals.selectedVideoAlarmIndex = -1;
				} else
				{
					MyGlobals.selectedVideoPowerNapIndex = -1;
				}
				if (audioListItemAdapter != null)
				{
					audioListItemAdapter.PauseMedia();
					audioListItemAdapter.ReleaseResources();
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// UnloadMemory still needs the views found in LoadMemory, and it undoes the messenger
			// subscription made in OnCreate.
			UnloadMemory();
			FindViewById<RelativeLayout>(Resource.Id.headerLayout).Background.Dispose();
			FindViewById<RelativeLayout>(Resource.Id.headerLayout).Background = null;
		}

		public override void OnBackPressed()
		{
			((SettingsAudioVideoViewModel)ViewModel).NavigateToPreviousViewCommand.Execute(null);
			base.OnBackPressed();

		}

		void LoadMemory()
		{
			MediaAudioButton = FindViewById<ImageButton>(Resource.Id.btnSoundsOfTheOcean);
			MediaVideoButton = FindViewById<ImageButton>(Resource.Id.btnGentleMotions);
			MediaGridView = FindViewById<GridView>(Resource.Id.mediaGridView);
			MediaListView = FindViewById<ListView>(Resource.Id.mediaListView);

			MediaAudioButton.Click += MediaAudioButton_Click;
			MediaVideoButton.Click += MediaVideoButton_Click;

			// One receiver is shared with both adapters and is stopped in UnloadMemory.
			networkReceiver = new NetworkReceiver();
			networkReceiver.Start();
		}

		void UnloadMemory()
		{
			MediaVideoButton.SetBackgroundDrawable(null);
			MediaAudioButton.SetBackgroundDrawable(null);
			FindViewById<ImageButton>(Resource.Id.btnSettings).SetBackgroundDrawable(null);
			_messenger.Unsubscribe<UserLoggedOutMessage>(_token);
			MediaAudioButton.Click -= MediaAudioButton_Click;
			MediaVideoButton.Click -= MediaVideoButton_Click;
			MediaListView.Dispose();
			MediaGridView.Dispose();
			MediaAudioButton.Dispose();
			MediaVideoButton.Dispose();

			networkReceiver.Stop();
			networkReceiver.Dispose();
			
		}

		bool IsNetworkAvailable()
		{
			ConnectivityManager cm = (ConnectivityManager)GetSystemService(ConnectivityService);
			NetworkInfo activeNetwork = cm.ActiveNetworkInfo;
			// No active network, or one that is not connected, counts as unavailable.
			if (activeNetwork == null)
			{
				return false;
			}
			if (!activeNetwork.IsConnected)
			{
				return false;
			}
			return activeNetwork.IsAvailable;
		}

		/// <summary>
		/// Called from background threads. Local video and audio are read first, and remote files
		/// are added only with a network. The lists are then built, a selection is ensured, and it
		/// is corrected if needed.
		/// </summary>
		void LoadMediaFiles()
		{
			VM.GetVideoFiles();
			VM.GetAudioFiles();

			if (IsNetworkAvailable())
			{
				VM.GetRemoteFiles();
			}
			VM.SetupActualLists();
			VM.EnsureMediaSelected();

			VM.CorrectSelectedMediaIfNeeded();
		}

		void SetLoginVisibility()
		{
			FindViewById<RelativeLayout>(Resource.Id.btnLoginLayout).Visibility = SecurityContext.IsAuhenticated ? ViewStates.Invisible : ViewStates.Visible;
		}

		void ShowVideoGridView()
		{
			// Both button images are swapped so the video one shows as active.
			int maxX = (int)(smallRatio * 123f);
			int maxY = (int)(smallRatio * 56f);
			SetBackgroundOptimizedBitmap(Resource.Id.btnSoundsOfTheOcean, Resource.Drawable.video_audio_buttons__audio, maxX, maxY, densityRatio);
			SetBackgroundOptimizedBitmap(Resource.Id.btnGentleMotions, Resource.Drawable.video_audio_buttons__video_active, maxX, maxY, densityRatio);
			MediaListView.Visibility = ViewStates.Invisible;
			MediaGridView.Visibility = ViewStates.Visible;
			MediaGridView.BringToFront();
			if (VM.IsAlarm)
			{
				MyGlobals.selectedAudioAlarmIndex = -1;
			}
			else
			{
				MyGlobals.selectedAudioPowerNapIndex = -1;
			}
			if (audioListItemAdapter != null)
			{
				audioListItemAdapter.PauseMedia();
				audioListItemAdapter.ReleaseResources();
			}

			// The adapter is created on first use. Later calls hand it the current VideoFiles and
			// reload its resources, which were released when the audio side was shown.
			if (videoGridItemAdapter == null)
			{
				videoGridItemAdapter = new VideoGridItemAdapter(this, VM.VideoFiles, VM, MediaGridView, networkReceiver);
				MediaGridView.Adapter = videoGridItemAdapter;
			}
			else
			{
				videoGridItemAdapter.SetItems(VM.VideoFiles);
				videoGridItemAdapter.ReloadResources();
			}
		}

		void ShowAudioListView()
		{
			int maxX = (int)(smallRatio * 123f);
			int maxY = (int)(smallRatio * 56f);
			// Mirror of ShowVideoGridView with the audio side active.
			SetBackgroundOptimizedBitmap(Resource.Id.btnSoundsOfTheOcean, Resource.Drawable.video_audio_buttons__audio_active, maxX, maxY, densityRatio);
			SetBackgroundOptimizedBitmap(Resource.Id.btnGentleMotions, Resource.Drawable.video_audio_buttons_video, maxX, maxY, densityRatio);
			MediaGridView.Visibility = ViewStates.Invisible;
			MediaListView.Visibility = ViewStates.Visible;
			MediaListView.BringToFront();
			if (VM.IsAlarm)
			{
				MyGlobals.selectedVideoAlarmIndex = -1;
			}
			else
			{
				MyGlobals.selectedVideoPowerNapIndex = -1;
			}
			if (videoGridItemAdapter != null)
			{
				videoGridItemAdapter.PauseMedia(0);
				videoGridItemAdapter.ReleaseResources();
			}
			if (audioListItemAdapter == null)
			{
				audioListItemAdapter = new AudioListItemAdapter(this, VM.AudioFiles, VM, MediaListView, networkReceiver);
				MediaListView.Adapter = audioListItemAdapter;
			}
			else
			{
				audioListItemAdapter.SetItems(VM.AudioFiles);
				audioListItemAdapter.ReloadResources();
			}
		}

		void MediaVideoButton_Click(object sender, EventArgs args)
		{
			// A wait dialog is shown only when none is already showing and the video adapter is
			// still to be created. Otherwise the grid is shown directly.
			bool isNeedToReloadVideo = !loadingProgress.IsShowing && videoGridItemAdapter == null;
			if (isNeedToReloadVideo)
			{
				loadingProgress.Show();
				// The task only posts ShowVideoGridView to the UI thread. The dismiss is posted
				// after that task ends, so it queues behind the view change.
				Task.Factory.StartNew(() =>
					{
						RunOnUiThread(() =>
							{
								ShowVideoGridView();
							});
					})
					.ContinueWith(t =>
						{
							RunOnUiThread(() =>
								{
									loadingProgress.Dismiss();
								});
						});
			}
			else
			{
				ShowVideoGridView();
			}
		}

		void MediaAudioButton_Click(object sender, EventArgs args)
		{
			// Same rule as the video button, applied to the audio adapter.
			bool isNeedToReloadAudio = !loadingProgress.IsShowing && audioListItemAdapter == null;
			if (isNeedToReloadAudio)
			{
				loadingProgress.Show();
				Task.Factory.StartNew(() =>
					{
						RunOnUiThread(() =>
							{
								ShowAudioListView();
							});
					})
					.ContinueWith(t =>
						{
							RunOnUiThread(() =>
								{
									loadingProgress.Dismiss();
								});
						});
			}
			else
			{
				ShowAudioListView();
			}
		}
	}
}
