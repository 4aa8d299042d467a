using System;

namespace AlarmClock.MVVM
{
    public static class ServicesConfiguration
    {
        public const string CookieName = "DORVEFENAlarmAuth";

        // The web API's root, ending in "/": the setting ALARMCLOCK_API_URL, else the local server
        public static string BaseUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("ALARMCLOCK_API_URL");
                return (string.IsNullOrWhiteSpace(url) ? "http://localhost:5080/" : url).TrimEnd('/') + "/";
            }
        }

        public static string VideoImagesBaseUrl
        {
            get { return BaseUrl.TrimEnd('/'); }
        }
    }
}
