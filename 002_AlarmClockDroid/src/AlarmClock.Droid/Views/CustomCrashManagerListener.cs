using HockeyApp.Android;

namespace AlarmClock.Droid.Views
{
    /// <summary>
    /// Carries the signed-in user to HockeyApp's crash manager.
    /// </summary>
    public class CustomCrashManagerListener : CrashManagerListener
    {
        /// <summary>
        /// Plain fields with no validation; either may be null.
        /// </summary>
        public string userID;
        public string userContact;
    }
}
