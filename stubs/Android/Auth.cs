// Plain stand-ins for the sign-in and crash-reporting services: Xamarin.Auth (an authenticator's screen is a
// dialog asking for the identity to sign in as; the provider's profile request answers for that account, or fails
// while the device is offline),
// Xamarin.Social (accounts of a service) and HockeyApp.Android (crash reports go nowhere).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Newtonsoft.Json;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account(string username)
        {
            Username = username;
        }

        public string Username { get; }
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        internal AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        public bool IsAuthenticated => Account != null;
        public Account Account { get; }
    }

    public abstract class Authenticator
    {
        internal static Authenticator Pending;
        internal string Provider;

        public bool AllowCancel { get; set; } = true;
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        /// <summary>The intent of the sign-in screen.</summary>
        public Intent GetUI(Context context)
        {
            Pending = this;
            return new Intent(context, typeof(SignInActivity));
        }

        internal void Complete(Account account) => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
    }

    public abstract class WebAuthenticator : Authenticator
    {
        public bool ClearCookiesBeforeLogin { get; set; }
    }

    public class OAuth2Authenticator : WebAuthenticator
    {
        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl)
        {
            // Only the authorize URL's host is kept, and no web page or token exchange follows,
            // unlike Xamarin.Auth. The client id, the scope and the other URL are ignored.
            Provider = authorizeUrl.Host;
        }
    }

    public class OAuth1Authenticator : WebAuthenticator
    {
        public OAuth1Authenticator(string consumerKey, string consumerSecret, Uri requestTokenUrl, Uri authorizeUrl, Uri accessTokenUrl, Uri callbackUrl)
        {
            Provider = authorizeUrl.Host;
        }
    }

    /// <summary>The provider's sign-in screen: a dialog with a field for the identity, "Sign in" and "Cancel".</summary>
    internal class SignInActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var authenticator = Authenticator.Pending;
            Authenticator.Pending = null;
            var identity = new EditText(this);
            var builder = new AlertDialog.Builder(this).SetTitle("Sign in to " + authenticator.Provider)
                .SetMessage("Type the identity to sign in as").SetView(identity)
                .SetPositiveButton("Sign in", (s, e) =>
                {
                    var account = new Account(identity.Text);
                    account.Properties["access_token"] = "token-" + identity.Text;
                    Finish();
                    authenticator.Complete(account);
                });
            if (authenticator.AllowCancel)
                builder.SetNegativeButton("Cancel", (s, e) =>
                {
                    Finish();
                    authenticator.Complete(null);
                });
            builder.Show();
        }
    }

    /// <summary>Keeps the accounts of each service.</summary>
    public class AccountStore
    {
        /// <summary>
        /// Accounts live only in this in-memory list while the process runs, unlike Xamarin.Auth,
        /// which stores them on the device.
        /// </summary>
        internal static readonly List<(Account Account, string Service)> Accounts = new List<(Account, string)>();

        public static AccountStore Create(Context context) => new AccountStore();

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (Accounts)
                return Accounts.Where(a => a.Service == serviceId).Select(a => a.Account).ToList();
        }

        public void Save(Account account, string serviceId)
        {
            lock (Accounts)
            {
                Accounts.RemoveAll(a => a.Service == serviceId && a.Account.Username == account.Username);
                Accounts.Add((account, serviceId));
            }
        }

        public void Delete(Account account, string serviceId)
        {
            lock (Accounts)
                Accounts.RemoveAll(a => a.Service == serviceId && a.Account == account);
        }
    }

    public abstract class Request
    {
        private readonly Uri url;
        private readonly Account account;

        /// <summary>
        /// The method and parameters are dropped, and the response is made from the account's
        /// username rather than fetched from the URL.
        /// </summary>
        protected Request(string method, Uri url, IDictionary<string, string> parameters, Account account)
        {
            this.url = url;
            this.account = account;
        }

        /// <summary>The provider's profile of the signed-in account: its identity as id and name; offline, the request fails.</summary>
        public Task<Response> GetResponseAsync()
        {
            if (StandIn.Device.Offline)
                return Task.Run(new Func<Response>(() => throw new WebException("No connection", WebExceptionStatus.ConnectFailure)));
            string id = account.Username;
            object profile = url.Host.Contains("twitter")
                ? new { id_str = id, screen_name = id, name = id }
                : (object)new { id, email = id, name = id };
            return Task.FromResult(new Response(JsonConvert.SerializeObject(profile)));
        }
    }

    public class OAuth1Request : Request
    {
        public OAuth1Request(string method, Uri url, IDictionary<string, string> parameters, Account account) : base(method, url, parameters, account) { }
    }

    public class OAuth2Request : Request
    {
        public OAuth2Request(string method, Uri url, IDictionary<string, string> parameters, Account account) : base(method, url, parameters, account) { }
    }

    public class Response
    {
        private readonly string text;

        internal Response(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Always OK, whatever the request was.
        /// </summary>
        public HttpStatusCode StatusCode => HttpStatusCode.OK;
        public string GetResponseText() => text;
    }
}

namespace Xamarin.Social
{
    using Xamarin.Auth;

    public abstract class Service
    {
        protected Service(string serviceId)
        {
            ServiceId = serviceId;
        }

        public string ServiceId { get; }

        public void SaveAccount(Context context, Account account) => AccountStore.Create(context).Save(account, ServiceId);
        public void DeleteAccount(Context context, Account account) => AccountStore.Create(context).Delete(account, ServiceId);
    }
}

namespace Xamarin.Social.Services
{
    public class FacebookService : Service
    {
        public FacebookService() : base("Facebook") { }
    }
}

namespace HockeyApp.Android
{
    public static class CrashManager
    {
        /// <summary>
        /// Does nothing: no crash handler is set and no reports are sent, unlike HockeyApp.
        /// </summary>
        public static void Register(Context context, CrashManagerListener listener) { }
    }

    public class CrashManagerListener : Java.Lang.Object
    {
    }
}

namespace HockeyApp.Android.Metrics { internal static class Namespace { } }
