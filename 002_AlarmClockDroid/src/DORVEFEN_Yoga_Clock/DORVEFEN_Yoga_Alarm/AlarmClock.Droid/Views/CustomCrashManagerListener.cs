using HockeyApp.Android;

namespace AlarmClock.Droid.Views
{
    /// <summary>
    /// Hands HockeyApp the signed-in user with each crash report.
    /// </summary>
    public class CustomCrashManagerListener : CrashManagerListener
    {
        public string userID;
        public string userContact;

        public override string UserID
        {
            get { return userID; }
        }

        public override string Contact
        {
            get { return userContact; }
        }
    }
}
