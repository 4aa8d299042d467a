/*
 * JSON model for a user-profile response. JsonProperty binds each property to its snake_case
 * field, such as given_name and family_name. Only verified_email is typed as a bool; picture, link
 * and the rest are kept as raw strings.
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
	public class GoogleLoginResult
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("email")]
		public string Email { get; set; }

		[JsonProperty("verified_email")]
		public bool VerifiedEmail { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("given_name")]
		public string GivenName { get; set; }

		[JsonProperty("family_name")]
		public string FamilyName { get; set; }

		[JsonProperty("link")]
		public string Link { get; set; }

		[JsonProperty("picture")]
		public string Picture { get; set; }

		[JsonProperty("gender")]
		public string Gender { get; set; }
	}
}
