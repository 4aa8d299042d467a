/*
 * JSON model for a user-profile response. Each property is bound by JsonProperty to its snake_case
 * field name, so Newtonsoft.Json fills it whatever the C# name is. Timezone is typed as an int and
 * Verified as a bool; every other field, updated_time included, is kept as a raw string.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Net;
using Org.Apache.Http.Client;
using Org.Apache.Http.Client.Methods;
using Org.Apache.Http;
using Org.Apache.Http.Impl.Client;
using Newtonsoft.Json;
using Android.Views.Animations;

namespace AlarmClock.Droid.Services
{
	public class FacebookLoginResult
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("email")]
		public string Email { get; set; }

		[JsonProperty("first_name")]
		public string FirstName { get; set; }

		[JsonProperty("gender")]
		public string Gender { get; set; }

		[JsonProperty("last_name")]
		public string LastName { get; set; }

		[JsonProperty("link")]
		public string Link { get; set; }

		[JsonProperty("locale")]
		public string Locale { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("timezone")]
		public int Timezone { get; set; }

		[JsonProperty("updated_time")]
		public string UpdatedTime { get; set; }

		[JsonProperty("verified")]
		public bool Verified { get; set; }
	}
}
