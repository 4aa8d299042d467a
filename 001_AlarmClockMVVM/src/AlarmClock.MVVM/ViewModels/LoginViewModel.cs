/*
 * Signs a user in with email and password against the services API and, on success, moves on to
 * the audio/video settings screen. Init stores the requesting view model name and the id passed
 * during navigation. LoginCommand clears ErrorText, runs LoginCore and, if it returns true,
 * forwards those two values to SettingsAudioVideoViewModel. LoginCore posts the credentials,
 * copies the returned login into the shared SecurityContext and saves a Login record through
 * ILoginDataService. Each failure path sets ErrorText to a user-facing message and returns false
 * instead of throwing.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using AlarmClock.MVVM.Messages;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.Support;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;

namespace AlarmClock.MVVM.ViewModels {
    public class LoginViewModel : MvxViewModel
    {
        private int _id;
        private string _email;
        private string _password;
        /// <summary>
        /// Starts as an empty string rather than null, so a bound error label shows nothing before
        /// the first attempt.
        /// </summary>
        private string _errorText=string.Empty;
        /// <summary>
        /// Resolved when the instance is constructed, so a JSON converter must already be
        /// registered with the container.
        /// </summary>
        private readonly IMvxJsonConverter _jsonConverter = Mvx.Resolve<IMvxJsonConverter>();
        /// <summary>
        /// Set only by Init and passed on unchanged when navigating forward.
        /// </summary>
        private string _requestingViewModel;
        private readonly ILoginDataService _dataService;

        public LoginViewModel(ILoginDataService dataService)
        {
            _dataService = dataService;
        }
        
        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged(()=>Id);
            }
        }

        public string EmailAddress
        {
            get { return _email; }
            set
            {
                _email = value;
                RaisePropertyChanged(()=>EmailAddress);
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value; 
                RaisePropertyChanged(()=>Password);
            }
        }

        public string ErrorText {
            get { return _errorText; }
            set {
                _errorText = value;
                RaisePropertyChanged(()=>ErrorText);
            }
        }

        #region Commands
        
        private MvxCommand _navigateToAudioVideoViewCommand;

        public ICommand NavigateToAudioVideoViewCommand
        {
            get
            {
                _navigateToAudioVideoViewCommand = _navigateToAudioVideoViewCommand ??
                                                   new MvxCommand(DoNavigateToAudioVideoViewCommand);
                return _navigateToAudioVideoViewCommand;
            }
        }

        public void DoNavigateToAudioVideoViewCommand()
        {
            // Set before ShowViewModel, so the shared Session flag already holds true when the
            // next screen is shown.
            Session.ShouldReverseTransition = true;
            // Forwards the requesting view model name and id received in Init as navigation
            // parameters; the requested-by tag names AddEditAlarmViewModel.
            ShowViewModel<SettingsAudioVideoViewModel>(new {requestingViewModelType = _requestingViewModel, id= Id}, 
                new MvxRequestedBy(MvxRequestedByType.Other, "AddEditAlarmViewModel"));
            var deviceDataService = Mvx.Resolve<IDeviceDataService>();
            var device = deviceDataService.Get();
            // A null device is checked here. The view model is then closed only for a stored iOS
            // device; other platforms keep it open.
            if (device != null)
            {
                if (device.Id != 0 && device.OS == OperatingSystem.IOS)
                {
                    Close(this);
                }
            }
        }

        private MvxCommand _loginCommand;

        public ICommand LoginCommand
        {
            get
            {
                _loginCommand = _loginCommand ?? new MvxCommand(DoLoginCommand);
                return _loginCommand;
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, so ErrorText names only one problem.
        /// The email is trimmed, with null treated as empty; the password is checked as entered,
        /// untrimmed.
        /// </summary>
        public bool Validate()
        {
            //Validate email
            if (!IsValidEmail((EmailAddress ?? string.Empty).Trim()))
            {
                ErrorText = "Please enter a valid email address";
                return false;
            }
            //Validate password
            if (!IsValidPassword(Password))
            {
                ErrorText = "Password should be at least 6 characters long";
                return false;
            }
            return true;
        }

        private void DoLoginCommand()
        {
            // Cleared first so an old message disappears before a new attempt. Validate is a
            // separate public method: this command goes straight to LoginCore with both overrides
            // null, so the bound EmailAddress and Password are used.
            ErrorText = string.Empty;
            if (LoginCore(null,null))
            {
                DoNavigateToAudioVideoViewCommand();
            }
        }

        #endregion

        /// <summary>
        /// Called by MvvmCross with the navigation parameters of the same names; the values are
        /// kept for the onward navigation.
        /// </summary>
        public void Init(string requestingViewModelType,int id)
        {
            Mvx.Trace("-- " + requestingViewModelType);
            _requestingViewModel = requestingViewModelType;
            Id = id;
        }

        private static bool IsValidEmail(string email)
        {
            var regex = new Regex("^(?!\\.)(\"([^\"\\r\\\\]|\\\\[\"\\r\\\\])*\"|" +
                    "([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\\.)\\.)*)(?<!\\.)" +
                    "@[a-z0-9][\\w\\.-]*[a-z0-9]\\.[a-z][a-z\\.]*[a-z]$", RegexOptions.IgnoreCase);
            // Null or empty input is rejected before any matching; the case-insensitive pattern is
            // rebuilt on each call.
            return !string.IsNullOrEmpty(email) && regex.IsMatch(email);
        }

        private static bool IsValidPassword(string pass)
        {
            // Length counts characters as typed: "abc12" (5) fails, "abc123" (6) passes, and null
            // fails.
            return ((pass != null) && (pass.Length >= 6));
        }

        public bool LoginCore(string providerName, string loginId)
        {
            try
            {
                // Non-empty arguments replace the stored email and password by writing the backing
                // fields directly, so no change notification reaches the bound inputs.
                if (!string.IsNullOrEmpty(providerName))
                {
                    _email = providerName;
                }
                if (!string.IsNullOrEmpty(loginId))
                {
                    _password = loginId;
                }
                // The client is disposed when the block ends, both on success and on every early
                // return.
                using (var servicesClient = new ServicesClient())
                {
                    //Authenticate
                    var content = new StringContent(_jsonConverter.SerializeObject(new
                    {
                        username = _email.Trim(),
                        password = _password,
                        cookieName = ServicesConfiguration.CookieName,
                        createPersistCookie = true,
                        authenticationType = (int)AuthenticationType.Mobile
                    }), Encoding.UTF8, "application/json");
                    // Blocks on the request with .Result, so the calling thread waits for the
                    // reply; a network failure surfaces as an exception that the catch below
                    // handles.
                    var response = servicesClient.Client.PostAsync("api/account/mobilelogin", content).Result;
                    // Only a 500 status is handled specially. Any other status still has its body
                    // deserialized and is judged by IsLoggedIn.
                    if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        var obj = response.Content.ReadAsStringAsync().Result;
                        ErrorText = "We are experiencing a problem. Please try again later.";
                        return false;
                    }
                    var contentString = response.Content.ReadAsStringAsync().Result;
                    var login = _jsonConverter.DeserializeObject<LoginResult>(contentString);
                    if (!login.IsLoggedIn)
                    {
                        ErrorText = "Invalid email/password. Please check your credentials and try again.";
                        return false;
                    }
                    // An expired subscription still records its role type in SecurityContext
                    // before failing, so SettingsViewModel computes IsLoggedIn as false from it;
                    // the cookie and the other fields are not stored.
                    if (login.UserRoleType == "Expired")
                    {
                        ErrorText = "Your subscription has expired. Please update your subscription to unlock additional alarms.";
                        SecurityContext.UserRoleType = login.UserRoleType;
                        return false;
                    }
                    
                    //Save Login to session
                    SecurityContext.AuthCookie = servicesClient.GetAuthCookie("api/account/mobilelogin", response);
                    SecurityContext.AuthenticationType = login.AuthenticationType;
                    SecurityContext.CreatedOn = login.CreatedOn;
                    SecurityContext.IsAuhenticated = login.IsAuhenticated;
                    SecurityContext.IsLockedOut = login.IsLockedOut;
                    SecurityContext.LastPasswordChanged = login.LastPasswordChanged;
                    SecurityContext.Roles = login.Roles;
                    SecurityContext.UserName = login.UserName;
                    SecurityContext.Nickname = login.Nickname;
                    SecurityContext.Email = login.Email;
                    SecurityContext.Age = login.Age;
                    SecurityContext.UserId = login.UserId;
                    SecurityContext.UserRoleType = login.UserRoleType;

                    // The stored record mirrors SecurityContext, with the cookie serialized to
                    // JSON and Roles joined by commas. For example, roles Admin and User become
                    // "Admin,User".
                    var dbLogin = new Login
                    {
                        AuthenticationType = SecurityContext.AuthenticationType,
                        AuthCookie = _jsonConverter.SerializeObject(SecurityContext.AuthCookie),
                        CreatedOn = SecurityContext.CreatedOn,
                        IsAuhenticated = SecurityContext.IsAuhenticated,
                        IsLockedOut = SecurityContext.IsLockedOut,
                        LastPasswordChanged = SecurityContext.LastPasswordChanged,
                        Roles = string.Join(",", SecurityContext.Roles),
                        UserName = SecurityContext.UserName,
                        Nickname = SecurityContext.Nickname,
                        Age = SecurityContext.Age,
                        Email = SecurityContext.Email,
                        UserId = SecurityContext.UserId,
                        UserRoleType = SecurityContext.UserRoleType
                    };
                    // Inserted only after SecurityContext is filled; true is returned only when
                    // every step above has succeeded.
                    _dataService.Insert(dbLogin);
                    return true;
                }
            }
            catch (Exception exc)
            {
                // Any exception ends here, including one raised by Trim on a null email. It is
                // reported as a warning, traced, and shown to the user as a connection message.
                Logger.Report(exc, null, LoggerSeverity.Warning);
                Mvx.Error(exc.ToString());
                ErrorText = "Please make sure you are connected to the internet and try again.";
                return false;
            }

        }
    }
}
