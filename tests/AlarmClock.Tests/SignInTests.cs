/*
 * Drives the Android app end to end against a local API server to test signing in, signing out and
 * the media picker's content. The nested Server class starts that API on a free loopback port, on
 * a temporary copy of its seed data, and points the app at it through the ALARMCLOCK_API_URL
 * environment variable. Each test creates the Server before AppSetup, so disposal runs in reverse
 * and the app is torn down before the setting is restored. The helpers OpenPicker, SignIn and
 * Settle tap through the screens and wait until the app has finished its work. Settle and SignIn
 * rely on the progress-dialog list to tell when that work is done.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AlarmClock.Droid.Views;
using AlarmClock.MVVM;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.ViewModels;
using AlarmClock.Server;
using Android.Widget;
using MvvmCross.Platform;
using Newtonsoft.Json.Linq;
using Xunit;
using Device = StandIn.Device;
using Session = AlarmClock.MVVM.Session;

namespace AlarmClock.Tests
{
    public class SignInTests
    {
        // The server replacement on a free loopback port (running or not), on a copy of its data file; the app
        // pointed at it. Disposing restores the setting.
        private sealed class Server : IDisposable
        {
            /// <summary>
            /// Holds the previous value, possibly null, so that Dispose can put it back. Setting a
            /// variable to null removes it.
            /// </summary>
            private readonly string _setting = Environment.GetEnvironmentVariable("ALARMCLOCK_API_URL");
            /// <summary>
            /// GetTempFileName creates an empty file, which the constructor then overwrites with
            /// the seed data.
            /// </summary>
            private readonly DorvefenServer _api = new DorvefenServer { DataFile = Path.GetTempFileName() };
            private readonly bool _running;

            public Server(bool running = true)
            {
                _running = running;
                File.Copy(Path.Combine(AppContext.BaseDirectory, "ServerData.json"), DataFile, true);
                // Port 0 lets the operating system pick a free port. The listener is stopped again
                // so that the port is open for the API to bind.
                var port = new TcpListener(IPAddress.Loopback, 0);
                port.Start();
                var url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
                port.Stop();
                Environment.SetEnvironmentVariable("ALARMCLOCK_API_URL", url);
                // When the server is not started, the app is still pointed at this closed port,
                // which is what the offline test depends on.
                if (running)
                    _api.Start(url);
            }

            public string DataFile => _api.DataFile;

            /// <summary>
            /// Rewrites the data file in place. First throws if no user has that name.
            /// </summary>
            public void SetRole(string userName, string role)
            {
                var data = JObject.Parse(File.ReadAllText(DataFile));
                data["Users"].First(u => (string)u["UserName"] == userName)["RoleType"] = role;
                File.WriteAllText(DataFile, data.ToString());
            }

            public void Dispose()
            {
                // Stop is called only when the constructor started the server.
                if (_running)
                    _api.Stop();
                File.Delete(DataFile);
                Environment.SetEnvironmentVariable("ALARMCLOCK_API_URL", _setting);
            }
        }

        // Runs what the app started until its progress dialogs are gone
        private static void Settle()
        {
            // Each round pumps once and then waits up to 10 until no dialog is open. The second
            // round also waits out dialogs opened by work that finished during the first.
            for (var i = 0; i < 2; i++)
            {
                Device.Pump();
                Device.Pump(10, () => Device.Dialogs.Count == 0);
            }
        }

        // From the start: (the intro stopped), clock → Settings → power-nap media picker
        private static void OpenPicker()
        {
            // Waits either for the clock screen or for the intro video to start playing. The intro
            // is stopped only if it is the current screen, which lets this also run after a
            // restart.
            Device.Pump(5, () => Device.Current is FirstView || ((VideoView)Device.Find("videoView")).IsPlaying);
            if (Device.Current is IntroPopoverActivity)
                Device.Tap(Device.Find("popoverStopButton"));
            Device.Pump();
            Device.Tap(Device.Find("MenuButton"));
            Device.Pump();
            Device.Tap(Device.Find("powerNapButton"));
            Settle();
        }

        // The picker's login button, the form filled, the login button; returns the error shown
        private static string SignIn(string email, string password)
        {
            // A failed sign-in leaves the login form open, so on repeated calls the picker's login
            // button is tapped only when the form is not already showing.
            if (!(Device.Current is LoginView))
            {
                Device.Tap(Device.Find("btnLogin"));
                Device.Pump();
            }
            ((EditText)Device.Find("txtUsername")).Text = email;
            ((EditText)Device.Find("txtPassword")).Text = password;
            // The label is taken before the tap, so its text is read from this form even if a
            // successful sign-in has moved to another screen.
            var error = (TextView)Device.Find("lblError");
            Device.Tap(Device.Find("loginButton"));
            Settle();
            return error.Text;
        }

        // Whether the screen shows the text within a few seconds (grid items fill in as their thumbnails load)
        private static bool Shows(string text)
        {
            return Device.Pump(5, () => Device.Screen().Contains(text));
        }

        /// <summary>
        /// Counts the stored logins; 0 means no sign-in is saved on the device.
        /// </summary>
        private static int Logins => Mvx.Resolve<ILoginDataService>().Count;

        [Fact]
        public void SubscriberSignsInAndIsStillSignedInAfterARestartWhileWrongAndExpiredUsersStaySignedOut()
        {
            using (new Server())
            using (var app = new AppSetup())
            {
                OpenPicker();
                // Before sign-in, the picker shows MORNING FLOW but not SUN SALUTATION, which
                // appears only for a subscriber.
                Assert.True(Shows("MORNING FLOW"));
                Assert.DoesNotContain("SUN SALUTATION", Device.Screen());

                // A wrong password and an expired account each give their own message. Neither
                // opens a session or stores a login.
                Assert.Equal("Invalid email/password. Please check your credentials and try again.", SignIn("subscriber@example.com", "wrong-password"));
                Assert.Equal("Your subscription has expired. Please update your subscription to unlock additional alarms.", SignIn("expired@example.com", "expired1"));
                Assert.IsType<LoginView>(Device.Current);
                Assert.True(AppSetup.ShowsImage("loginButton", "signin_arrow"));
                Assert.False(SecurityContext.IsAuhenticated);
                Assert.Equal(0, Logins);

                // A valid sign-in returns to the picker, stores the login with its role and
                // removes the picker's login button.
                SignIn("subscriber@example.com", "subscriber1");
                Assert.IsType<SettingsAudioVideoView>(Device.Current);
                Assert.Equal("Subscriber", Mvx.Resolve<ILoginDataService>().LoginsMatching("subscriber@example.com").Single().UserRoleType);
                Assert.True(Shows("SUN SALUTATION"));
                Assert.DoesNotContain("btnLogin TextView", Device.Screen());

                // After the restart, the stored login signs the same user in again without the
                // form.
                app.Restart();
                OpenPicker();
                Assert.Equal("subscriber@example.com", SecurityContext.UserName);
                Assert.True(Shows("SUN SALUTATION"));
            }
        }

        [Fact]
        public void SigningOutInSettingsForgetsTheUserHereAndOnTheServer()
        {
            using (new Server())
            using (new AppSetup())
            {
                OpenPicker();
                SignIn("subscriber@example.com", "subscriber1");
                // The cookie is kept so that, after logout, the test can show the server no longer
                // accepts it.
                var cookie = SecurityContext.AuthCookie;
                Device.Back();
                Device.Pump();

                Device.Tap(Device.Find("logoutButton"));
                Assert.True(Device.Pump(5, () => Device.Current is FirstView));
                Assert.Equal(0, Logins);
                Assert.Null(SecurityContext.UserName);
                using (var client = new ServicesClient(cookie))
                {
                    client.Client.DefaultRequestHeaders.Add("X-DORVEFENAlarm-Request", "com.ddpalarm.request");
                    // A 417 ExpectationFailed answer to the old cookie shows that the server ended
                    // the session.
                    Assert.Equal(HttpStatusCode.ExpectationFailed, client.Client.GetAsync("api/alarm/getalarms").Result.StatusCode);
                }

                Device.Tap(Device.Find("MenuButton"));
                Device.Pump();
                Device.Tap(Device.Find("powerNapButton"));
                Settle();
                Assert.Contains("btnLogin TextView", Device.Screen());
                Assert.DoesNotContain("SUN SALUTATION", Device.Screen());
            }
        }

        [Fact]
        public void ContentListRefusedForAUserWhoExpiredSignsTheAppOut()
        {
            using (var server = new Server())
            using (new AppSetup())
            {
                OpenPicker();
                SignIn("subscriber@example.com", "subscriber1");
                // The role changes only on the server, after the app has signed in as a
                // subscriber.
                server.SetRole("subscriber@example.com", "Expired");
                Device.Back();
                Device.Pump();

                // Back has left the settings screen current, so the picker can be opened without
                // the menu button.
                Device.Tap(Device.Find("powerNapButton"));
                // The refused content request returns the app to the clock, deletes the stored
                // login and sets the session's expectation-failed flag.
                Assert.True(Device.Pump(10, () => Device.Current is FirstView && Logins == 0));
                Assert.True(Session.HasExpectationFailed);
                Assert.Null(SecurityContext.UserName);
                Assert.False(SecurityContext.IsAuhenticated);
            }
        }

        [Fact]
        public void WithoutTheServerSignInAsksForAConnectionAndThePickerListsLocalMedia()
        {
            using (new Server(running: false))
            using (new AppSetup())
            {
                OpenPicker();
                // Without the server, the picker lists only local media such as PEACEFUL, and
                // remote items are missing.
                Assert.True(Shows("PEACEFUL"));
                Assert.DoesNotContain("MORNING FLOW", Device.Screen());

                Assert.Equal("Please make sure you are connected to the internet and try again.", SignIn("subscriber@example.com", "subscriber1"));
                Assert.IsType<LoginView>(Device.Current);
                Assert.Equal(0, Logins);
            }
        }

        [Fact]
        public void SignInReportsAServerFault()
        {
            using (var server = new Server())
            using (new CoreSetup())
            {
                // Replaces the server's data with text that cannot be parsed, so that the sign-in
                // request fails on the server side.
                File.WriteAllText(server.DataFile, "not json");
                var login = CoreSetup.Construct<LoginViewModel>();
                login.EmailAddress = "subscriber@example.com";
                login.Password = "subscriber1";

                // Calls LoginCore directly with null arguments, bypassing the views. The result is
                // false and the generic problem message is shown.
                Assert.False(login.LoginCore(null, null));
                Assert.Equal("We are experiencing a problem. Please try again later.", login.ErrorText);
            }
        }
    }
}
