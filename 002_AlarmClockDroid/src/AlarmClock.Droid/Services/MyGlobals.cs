/*
 * Process-wide static state shared between screens. It holds screen size and density, and the base
 * 1280x800 screen size and base density that other classes divide by when scaling layouts. It also
 * holds selected media indexes (defaulting to -1), notification flags, network state and popover
 * references. screenWidth and screenHeight start at 0 until assigned, so ratios computed before
 * that are 0.
 */
using Android.Media;
using Android.App;
using Android.Net;


namespace AlarmClock.Droid.Services
{
	/// <summary>
	/// Global application state shared across the screens.
	/// </summary>
	public static class MyGlobals
	{
		public static string FirstViewState;
		public static Activity popover;

		public static Android.Media.MediaPlayer natureSoundPlayer;

		public static PopoverState popoverState = PopoverState.NotWorking;

		public static readonly int baseScreenHeight = 800;
		public static readonly int baseScreenWidth = 1280;
		public static readonly float baseDensity = 1.33125f; 

		public static int screenHeight;
		public static int screenWidth;

		public static int selectedAudioPowerNapIndex = -1;
		public static int selectedVideoPowerNapIndex = -1;
		public static int selectedAudioAlarmIndex = -1;
		public static int selectedVideoAlarmIndex = -1;
		public static float density = 1f;

		public static bool FENVETROAppButtonVisibility = false;
		public static bool HasAlarmNotification = false;
		public static bool HasPowernapNotification = false;
		public static int selectedFreqAlarmId = -1;
		/// <summary>
		/// Written by NetworkReceiver; reset to Unknown when there is no active network.
		/// </summary>
		public static NetworkInfo.State networkState = NetworkInfo.State.Unknown;
		public static int AlarmId = 0;
		public static int SnoozedAlarmId = 0;
		public static int MediaTypeId = -1;
        public static float? LastScreenBrightness = null;
		public static bool IsAppRunning = false;

    
		public static bool SplashScreenSaysHello = false;

	}
}
