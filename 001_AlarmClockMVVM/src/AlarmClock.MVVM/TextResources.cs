/*
 * String constants shared across the app at compile time. DbFileName is the SQLite file that
 * DownloadLimitService opens, and the rest hold labels, header names, a request identifier and the
 * JSON MIME type.
 */
namespace AlarmClock.MVVM
{
    public static class TextResources
    {
        public const string Random = "RANDOM ";

        public const string Audio = "AUDIO";

        public const string Video = "VIDEO";

        public const string RandomVideo = "RANDOM VIDEO";

        public const string DbFileName = "ddpyogaAlarm.sql";

        public const string Asterisk = "*";

        public const string AlarmRequestIdentifier = "com.ddpalarm.request";

        public const string AlarmRequestHeader = "X-DORVEFENAlarm-Request";

        public const string XCookieNameHeader = "X-CookieName";

        public const string JsonMimeType = "application/json";
    }
}
