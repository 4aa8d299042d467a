/*
 * Holds the user fields of a Twitter login response; each JsonProperty maps a snake_case JSON key
 * onto a property when Json.NET deserializes.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Social;
using Xamarin.Social.Services;
using Newtonsoft.Json;


namespace AlarmClock.Droid.Services
{
    public class TwitterLoginResult
    {
        [JsonProperty (PropertyName="id")]
        public long Id { get; set; }

        /// <summary>
        /// The same numeric id, in string form.
        /// </summary>
        [JsonProperty (PropertyName="id_str")]
        public string IdString { get; set; }

        [JsonProperty (PropertyName="name")]
        public string Name { get; set; }

        [JsonProperty (PropertyName="screen_name")]
        public string ScreenName { get; set; }

        [JsonProperty (PropertyName="verified")]
        public bool Verified { get; set; }

        [JsonProperty (PropertyName="lang")]
        public string Language { get; set; }

        /// <summary>
        /// The plain HTTP image link; the next property holds the HTTPS link.
        /// </summary>
        [JsonProperty (PropertyName="profile_image_url")]
        public string ProfileImageUrl { get; set; }

        [JsonProperty (PropertyName="profile_image_url_https")]
        public string ProfileImageUrlHttps { get; set; }
    }
}
