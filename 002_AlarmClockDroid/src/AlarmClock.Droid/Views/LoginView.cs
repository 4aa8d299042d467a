/*
 * Sign-in screen offering username and password login plus external login through Facebook,
 * Twitter and Google. Every path ends in LoginViewModel.LoginCore, run on a background task. The
 * form login passes a null provider and id; the external logins pass the provider name and the
 * user id returned by the service. A true result leads to DoNavigateToAudioVideoViewCommand. Each
 * external path launches an authenticator UI whose Completed handler fetches the user profile,
 * deserializes it with the MvvmCross JSON converter and registers crash reporting. ShowLoading and
 * DismissLoading share one _progress field, so each new dialog replaces the reference to the
 * previous one.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AlarmClock.MVVM.ViewModels;
using HockeyApp;
using HockeyApp.Android;
using MvvmCross.Platform;
using Xamarin.Auth;
using System.Threading.Tasks;
using AlarmClock.Droid.Services;
using AlarmClock.MVVM.Services;
using HockeyApp.Android.Metrics;
using Newtonsoft.Json;
using AlarmClock.MVVM;
using Xamarin.Social;
using System.Net;
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;
using Android.Media;
using MvvmCross.Platform.Core;

namespace AlarmClock.Droid.Views
{
    [Activity(Label = "DORVEFEN ALARM", ScreenOrientation = ScreenOrientation.Landscape, Theme = "@style/Theme.Default")]
    public class LoginView : BaseView
    {
        /// <summary>
        /// Cast once in OnCreate and used by every handler below.
        /// </summary>
        LoginViewModel vm;
        /// <summary>
        /// Most recent loading dialog. ShowLoading overwrites it, and DismissLoading and OnDestroy
        /// dismiss only the dialog it points to.
        /// </summary>
        ProgressDialog _progress;

		float densityRatio = 1f;
        Button btnFaceLogin;
        Button btnTwitLogin;
        Button btnGmailLogin;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.LoginView);
            Intent.AddFlags(ActivityFlags.ClearTop);
            vm = (LoginViewModel)ViewModel;

            var lblSignIn = FindViewById<TextView>(Resource.Id.lblSignIn);
            var lblExternal = FindViewById<TextView>(Resource.Id.lblExternal);
            var lblTo = FindViewById<TextView>(Resource.Id.lblTo);
            var lblDORVEFEN = FindViewById<TextView>(Resource.Id.lblDORVEFEN);
            lblSignIn.SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
            lblExternal.SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
            lblTo.SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
            lblDORVEFEN.SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);

            btnFaceLogin = FindViewById<Button>(Resource.Id.btnFaceLogin);
            btnTwitLogin = FindViewById<Button>(Resource.Id.btnTwitLogin);
            btnGmailLogin = FindViewById<Button>(Resource.Id.btnGmailLogin);
            // All three external buttons share btnExtLogin_Click, which tells them apart by view
            // id.
            btnFaceLogin.Click += btnExtLogin_Click;
            btnTwitLogin.Click += btnExtLogin_Click;
            btnGmailLogin.Click += btnExtLogin_Click;

            using (var dinTypeface = Typeface.CreateFromAsset(Assets, "DINCond-Medium.otf"))
            {
                FindViewById<EditText>(Resource.Id.txtUsername).SetTypeface(dinTypeface, TypefaceStyle.Normal);
                FindViewById<EditText>(Resource.Id.txtPassword).SetTypeface(dinTypeface, TypefaceStyle.Normal);
            }


            // The animated gears video plays only when the layout background is background_1.
            if (Resource.Drawable.background_1 == BaseView.LayoutBackgroundImageId)
            {
                var loginBackgroundView = FindViewById<VideoView>(Resource.Id.loginBackgroundView);
                StartGears(loginBackgroundView);
            }

            var loginButton = FindViewById<ImageButton>(Resource.Id.loginButton);
            loginButton.Click += new EventHandler(LoginView_Click);

            var layout = FindViewById<RelativeLayout>(Resource.Id.loginContent);
            var layoutBg = FindViewById<RelativeLayout>(Resource.Id.loginContentBackground);

            using (var sb = new BitmapDrawable(Session.SettingsBg))
            {
                layout.SetBackgroundDrawable(sb);
                sb.Dispose();
            } 

            using (var drawable = new BitmapDrawable(Session.SettingsMenuBg))
            {
                layoutBg.SetBackgroundDrawable(drawable);
                drawable.Dispose();
            }

            // back button
            using (var backButton= FindViewById<ImageButton>(Resource.Id.backButton))
            {
                // The back arrow drawable is decoded once and cached in Session, where LayoutView
                // also reads it.
                if (Session.backDrawable == null)
                {
                    Session.backDrawable = new BitmapDrawable(BitmapFactory.DecodeResource(Resources, Resource.Drawable.back_indicator_svg));
                }
                FindViewById<ImageButton>(Resource.Id.backButton).SetBackgroundDrawable(Session.backDrawable);
            }

            // label holders
            FindViewById<ImageView>(Resource.Id.signInLabelHolder).SetBackgroundDrawable(Session.borderDrawable);
            FindViewById<ImageView>(Resource.Id.logInToDORVEFENLabelHolder).SetBackgroundDrawable(Session.borderDrawable);
            
 
            try
            {
                // Decoded off the UI thread and applied on it; as in LayoutView, the catch covers
                // only starting the task.
                Task.Factory.StartNew(() =>
                {
                    Bitmap bitmap1 = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.signin_arrow);
                    RunOnUiThread(() =>
                    {

                        using (var sb = new BitmapDrawable(bitmap1))
                        {
                            FindViewById<ImageButton>(Resource.Id.loginButton).SetBackgroundDrawable(sb);
                            sb.Dispose();
                        }

                        bitmap1.Dispose();
                    });
                });
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }
        }
  
        protected override void OnDestroy()
        {
            // Detaches the arrow drawable and the external login handlers, and closes any loading
            // dialog still referenced, before the base teardown.
            FindViewById<ImageButton>(Resource.Id.loginButton).SetBackgroundDrawable(null);
            btnFaceLogin.Click -= btnExtLogin_Click;
            btnTwitLogin.Click -= btnExtLogin_Click;
            btnGmailLogin.Click -= btnExtLogin_Click;
            if (_progress != null)
            {
                _progress.Dismiss();
            }
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            // Back goes to the audio-video view through the view model before the base back
            // handling runs.
            vm.NavigateToAudioVideoViewCommand.Execute(null);

            base.OnBackPressed();
        }

        /// <summary>
        /// Touches that reach the activity itself hide the soft keyboard when a view holds focus.
        /// Returning true marks every such touch as consumed.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            var inputMethodManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
            if (CurrentFocus != null)
            {
                inputMethodManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.None);
            }
            return true;
        }

        /// <summary>
        /// Form login runs only when vm.Validate passes. LoginCore gets a null provider and id and
        /// runs on the thread pool. The continuation returns to the UI thread to close the dialog
        /// and read task.Result, which rethrows if LoginCore failed. Unlike the external logins,
        /// success here sets Session.isLoggedIn and does not register crash reporting.
        /// </summary>
        private void LoginView_Click(object sender, EventArgs e)
        {
            if (vm.Validate())
            {
                _progress = ProgressDialog.Show(this, "", "Loading", true, true);
                Task.Run(() => vm.LoginCore(null, null)).
                    ContinueWith((task) =>
                    {
                        RunOnUiThread(() =>
                        {
                            _progress.Dismiss();
                            var result = task.Result;
                            if (result)
                            {
                                Session.isLoggedIn = result;

                                vm.DoNavigateToAudioVideoViewCommand();
                            }
                        });
                    });
            }
        }

        /// <summary>
        /// Facebook and Google build their authenticator on a background task behind a loading
        /// dialog. Those methods return as soon as the login UI has been started, so the
        /// continuation closes that dialog right away. Their Completed handlers open a new dialog
        /// when the profile request begins. Twitter is started directly on the UI thread with no
        /// dialog.
        /// </summary>
        void btnExtLogin_Click(object sender, EventArgs e)
        {
            var btn = (Button)sender;
            if (btn.Id == btnFaceLogin.Id)
            {
                ShowLoading();
                Task.Factory.StartNew(() =>
                {
                    LoginToFacebook(true);
                }).ContinueWith(t =>
                {
                    RunOnUiThread(() =>
                    {
                        DismissLoading();
                    });
                });
            }
            else if (btn.Id == btnTwitLogin.Id)
            {
                LoginToTwitter();
            }
            else if (btn.Id == btnGmailLogin.Id)
            {
                ShowLoading();
                Task.Factory.StartNew(() =>
                {
                    LoginToGoogle();
                }).ContinueWith(t =>
                {
                    RunOnUiThread(() =>
                    {
                        DismissLoading();
                    });
                });
            }
        }

        /// <summary>
        /// OAuth2 login to Google with the email scope. After the user finishes in the
        /// authenticator UI, Completed reads the access token and requests the user's profile.
        /// </summary>
        async void LoginToGoogle()
        {
            var auth = new OAuth2Authenticator("YOUR_GOOGLE_CLIENT_ID",
                "https://www.googleapis.com/auth/userinfo.email",
                new Uri("https://accounts.google.com/o/oauth2/auth"),
                new Uri("http://www.login.example/account/externallogincallback")
            );

            auth.Completed += async (s, args) =>
            {
                if (args.IsAuthenticated)
                {
                    string accessToken;
                    // TryGetValue leaves accessToken null when the account has no such property.
                    args.Account.Properties.TryGetValue("access_token", out accessToken);
                    var requestUrl = "https://www.googleapis.com/oauth2/v1/userinfo?access_token=" + accessToken;
                    var client = new WebClient();
                    try
                    {
                        this.RunOnUiThread(() => 
                        {
                            ShowLoading();
                        });

                        var uri = new Uri(requestUrl);
                        // The profile is fetched with a request signed by the authenticated
                        // account.
                        var result = (await new OAuth2Request("GET", uri, null, args.Account).GetResponseAsync()).GetResponseText();
                        var response = result;
                        // An empty or whitespace reply counts as a failed login.
                        if (string.IsNullOrWhiteSpace(response))
                        {
                            vm.ErrorText = "An unknown error occured while logging you in. Please try again later.";
                            DismissLoading();
                            return;
                        }

                        var json = response;
                        var jsonConverter = Mvx.Resolve<MvvmCross.Platform.Platform.IMvxJsonConverter>();
                        var loginResult = jsonConverter.DeserializeObject<GoogleLoginResult>(json);

                        // LoginCore receives the provider name and the Google user id from the
                        // deserialized profile.
                        var loggedIn = await Task.Run(() => vm.LoginCore("google", loginResult.Id));
                        DismissLoading();
                        // Only a successful login registers crash reporting and navigates on; a
                        // false result just closes the dialog.
                        if (loggedIn)
                        {
                            RegisterHockeyApp();
                            vm.DoNavigateToAudioVideoViewCommand();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the request, the deserialization or LoginCore is logged,
                        // shown through vm.ErrorText, and the dialog is closed.
                        Mvx.Error(ex.ToString());
                        vm.ErrorText = "An unknown error occured while logging you in. Please try again later.";
                        DismissLoading();
                    }
                    finally
                    {
                        client.Dispose();
                    }
                }
                else
                {
                    this.RunOnUiThread(() => {
                        vm.ErrorText = "Could not login to your Google account";
                    });
                }
            };

            // GetUI returns the intent for the authenticator's login screen; Completed fires when
            // that screen finishes.
            var intent = auth.GetUI(this);

            this.StartActivity(intent);
        }


        /// <summary>
        /// Gives the crash manager a listener that carries the logged-in user id as both id and
        /// contact. It is called only after LoginCore returned true.
        /// </summary>
        void RegisterHockeyApp()
        {
            var crashListener = new CustomCrashManagerListener();
            crashListener.userID = SecurityContext.UserId.ToString();
            crashListener.userContact = SecurityContext.UserId.ToString();
            CrashManager.Register(this, crashListener);
        }

        /// <summary>
        /// Does nothing when no dialog has been shown yet; otherwise it dismisses only the latest
        /// dialog.
        /// </summary>
        void DismissLoading()
        {
            if (_progress != null)
            {
                _progress.Dismiss();
            }
        }

        void ShowLoading()
        {
            _progress = ProgressDialog.Show(this, "", "Loading", true, true);
        }

        /// <summary>
        /// OAuth1 login to Twitter. Cookies are cleared before login so an earlier browser session
        /// is not reused, and the user may cancel.
        /// </summary>
        void LoginToTwitter()
        {
            var authenticator = new OAuth1Authenticator("YOUR_TWITTER_CONSUMER_KEY",
                "YOUR_TWITTER_CONSUMER_SECRET",
                new Uri("https://api.twitter.com/oauth/request_token"),
                new Uri("https://api.twitter.com/oauth/authorize"),
                new Uri("https://api.twitter.com/oauth/access_token"),
                new Uri("https://mobile.twitter.com/")
                );
            authenticator.AllowCancel = true;
            authenticator.ClearCookiesBeforeLogin = true;
            authenticator.Completed += async (s, args) =>
            {
                if (args.IsAuthenticated)
                {
                    // verify_credentials returns the signed-in user's profile, whose IdString
                    // becomes the id passed to LoginCore.
                    var request = new OAuth1Request("GET",
                        new Uri("https://api.twitter.com/1.1/account/verify_credentials.json "), // Get required user data
                        null,
                        args.Account);
                    this.RunOnUiThread(() => 
                    {
                        ShowLoading();
                    });
                    // A failed request is only logged, which leaves response null so the status
                    // check below reports the error.
                    Response response = null;
                    try
                    {
                        response = await request.GetResponseAsync();
                    }
                    catch (Exception ex)
                    {
                        Mvx.Error(ex.ToString());
                    }

                    // A null response or any status other than 200 ends the attempt with an error
                    // message set on the UI thread.
                    if (response == null || response.StatusCode != HttpStatusCode.OK)
                    {
                        this.RunOnUiThread(() => 
                        {
                            vm.ErrorText = "An unknown error occured while logging you in. Please try again later.";
                            DismissLoading();
                        });
                        return;
                    }

                    var json = response.GetResponseText();
                    var jsonConverter = Mvx.Resolve<MvvmCross.Platform.Platform.IMvxJsonConverter>();
                    var loginResult = jsonConverter.DeserializeObject<TwitterLoginResult>(json);

                    var loggedIn = await Task.Run(() => vm.LoginCore("twitter", loginResult.IdString));
                    DismissLoading();
                    if (loggedIn)
                    {
                        RegisterHockeyApp();
                        vm.DoNavigateToAudioVideoViewCommand();
                    }
                }
                else
                {
                    this.RunOnUiThread(() => 
                    {
                        vm.ErrorText = "Could not login to your twitter account";
                    });
                }
            };
                          
            var intent = authenticator.GetUI(this);

            // Started with request code -1. Android treats a negative code like StartActivity, so
            // no result returns to this activity and the Completed handler carries the outcome.
            StartActivityForResult(intent, -1);
        }

        /// <summary>
        /// OAuth2 login to Facebook with the email and publish_actions scopes; allowCancel controls
        /// whether the user can back out of the login screen.
        /// </summary>
        void LoginToFacebook(bool allowCancel)
        {
            var authenticator = new OAuth2Authenticator("YOUR_FACEBOOK_APP_ID",
                "email+publish_actions",
                new Uri("https://m.facebook.com/dialog/oauth/"),
                new Uri("http://www.facebook.com/connect/login_success.html"));

            authenticator.AllowCancel = allowCancel;
            authenticator.ClearCookiesBeforeLogin = true;
            authenticator.Completed += async (s, ee) =>
            {
                // On failure or cancel only the error text is set, since this handler has not
                // opened a dialog yet.
                if (!ee.IsAuthenticated)
                {
                    vm.ErrorText = "Could not login to your facebook account";
                    return;
                }

                // The account is persisted under the facebook service id before the profile
                // request, so it is kept even if the login below fails.
                var accounts = AccountStore.Create(this);
                accounts.Save(ee.Account, "facebook");
                // for sharing 
                Session.Facebook.SaveAccount(this, ee.Account);
                this.RunOnUiThread(() => {
                    ShowLoading();
                });
                // The Graph me request returns the user's profile, whose Id is passed to
                // LoginCore.
                var request = new OAuth2Request("GET", new Uri("https://graph.facebook.com/me"), null, ee.Account);
                Response response = null;
                try
                {
                    response = await request.GetResponseAsync();
                }
                catch (Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
              
                // A null response or any status other than 200 ends the attempt with an error
                // message and closes the dialog.
                if (response == null || response.StatusCode != HttpStatusCode.OK)
                {
                    vm.ErrorText = "An unknown error occured while logging you in. Please try again later.";
                    DismissLoading();
                    return;
                }

                var json = response.GetResponseText();
                var jsonConverter = Mvx.Resolve<MvvmCross.Platform.Platform.IMvxJsonConverter>();
                var loginResult = jsonConverter.DeserializeObject<FacebookLoginResult>(json);

                var loggedIn = await Task.Run(() => vm.LoginCore("facebook", loginResult.Id));
                DismissLoading();
                if (loggedIn)
                {
                    RegisterHockeyApp();
                    vm.DoNavigateToAudioVideoViewCommand();
                }
            };

            var intent = authenticator.GetUI(this);

            StartActivity(intent);
        }
		    }
}
