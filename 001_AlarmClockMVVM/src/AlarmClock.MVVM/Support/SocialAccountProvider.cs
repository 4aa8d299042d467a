/*
 * Groups three lowercase provider name strings as compile-time constants.
 */
namespace AlarmClock.MVVM.Support
{
    public class SocialAccountProvider
    {
        public const string Google = "google";
        public const string Facebook = "facebook";
        public const string Twitter = "twitter";
    }
}
