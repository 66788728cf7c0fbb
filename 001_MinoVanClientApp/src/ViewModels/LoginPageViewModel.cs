/*
 * Drives the login screen, which offers three ways to sign in (a demo account, an
 * email-and-password account and an interactive Microsoft account) and also lets the user request
 * a password reset. Demo and password logins post form fields to the token endpoint in
 * RequestUserNewToken, parse the JSON reply in SetValueFromToken and store the token in the shared
 * MinoVanContext singleton. The Microsoft path gets a token from the authentication service, reads
 * the user's name and email from the JWT claims, then asks LoginService to verify it. Every login
 * path first checks the offline flag and the connection, then records the user in MinoVanContext
 * and pushes MeetingPage on success. MessagingCenter subscriptions keep the internet, offline and
 * orientation flags in step with the rest of the app.
 */
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Mail;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using MinoVan.Client.App.Services;
using MinoVan.Client.App.Views;
using MinoVan.Models.Shared.Enums;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Exceptions;
using System.Windows.Input;
using Xamarin.Essentials;

namespace MinoVan.Client.App.ViewModels
{
    public class LoginPageViewModel : BasePropertyChanged
    {
        /// <summary>
        /// Resolved in the constructor and used to acquire Microsoft tokens and to clear the token
        /// cache when server verification fails.
        /// </summary>
        private IAuthenticationService _authenticationService;
        private readonly IPreferencesService _preferencesService;
        /// <summary>
        /// Holds the object id and tenant id read from the Microsoft token, keyed per user as
        /// "uniqueId_{email}" and "tenantId_{email}".
        /// </summary>
        private ISecureStorageService _secureStorage;
        private string _privateLoginEmail;
        private string _privateLoginPassword;
        private string _resetEmail;
        /// <summary>
        /// Flipped by OpenSelectEviromentCommand; the selected entry from EnvironmentOptins is then
        /// applied through SetCorrectEnvironment.
        /// </summary>
        private bool _isSelectEviromentVisible;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Set only by the MessagingCenter handlers wired in SubscribeMessagCenter.
        /// </summary>
        private bool _haveInternet;
        private bool _isLandScapeMode;
        private bool _isOfflineMode;
        private bool _isLoading;
        public IAsyncCommand DemoClickedCommannd { get; set; }
        public IAsyncCommand SigninMicrosoftCommand { get; set; }
        public ICommand OpenSelectEviromentCommand { get; set; }
        public ICommand IsResetPasswordViewVisibleCommand { get; set; }
        public IAsyncCommand PrivateLoginCommand { get; set; }
        public IAsyncCommand SendResetPasswordCommand { get; set; }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Builds a new list on every read, so a binding that reads it twice gets two separate list
        /// instances with the same five names.
        /// </summary>
        public List<string> EnvironmentOptins
        {
            get
            {
                return new List<string>()
                {
                    "Production", "Acceptance", "Testing", "Development", "Localhost"
                };
            }
        }

        public bool IsSelectEviromentVisible
        {
            get => _isSelectEviromentVisible;
            set
            {
                _isSelectEviromentVisible = value;
                OnPropertyChanged();
            }
        }

        public string PrivateLoginEmail
        {
            get => _privateLoginEmail;
            set
            {
                _privateLoginEmail = value;
                OnPropertyChanged();
            }
        }

        public string PrivateLoginPassword
        {
            get => _privateLoginPassword;
            set
            {
                _privateLoginPassword = value;
                OnPropertyChanged();
            }
        }

        public string ResetEmail
        {
            get => _resetEmail;
            set
            {
                _resetEmail = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The {0} slot takes the app version and the {1} slot takes the device type. Because the
        /// path starts with a slash, combining it with BaseUri replaces any path part of BaseUri
        /// and keeps only scheme, host and port.
        /// </summary>
        private string _tokenUrl = "/token?versionNumber={0}&deviceType={1}";
        /// <summary>
        /// Backs AuthToken. The sign-in methods assign this field directly, so those writes bypass
        /// SetProperty and raise no change notification.
        /// </summary>
        string accessToken = string.Empty;

        public string AuthToken
        {
            get => accessToken;
            set => SetProperty(ref accessToken, value);
        }

        /// <summary>
        /// Read once when the view model is built; later changes to the context value are not
        /// reflected here.
        /// </summary>
        public string VersionNumber { get; set; } = MinoVanContext.Instance.APP_VERSION;

        public bool HaveInternet
        {
            get => _haveInternet;
            set
            {
                _haveInternet = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only a false value is written back to the context. A true value arrives from
        /// MinoVanContext's own "IsOfflineMode" message, so the context already holds it.
        /// </summary>
        public bool IsOfflineMode
        {
            get => _isOfflineMode;
            set
            {
                _isOfflineMode = value;
                if (!_isOfflineMode)
                {
                    MinoVanContext.Instance.OfflineModeStatus = false;
                }
                OnPropertyChanged();
            }
        }

        public bool IsLandScapeMode
        {
            get { return _isLandScapeMode; }
            set
            {
                // Returns early when the value is unchanged, so repeated orientation messages do
                // not trigger rebinding.
                if (_isLandScapeMode == value) return;
                _isLandScapeMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Services come from DependencyService; only navigation is injected, and it is used to
        /// push MeetingPage after a successful login.
        /// </summary>
        public LoginPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            _authenticationService = DependencyService.Resolve<IAuthenticationService>();
            _secureStorage = DependencyService.Resolve<ISecureStorageService>();
            _preferencesService = DependencyService.Resolve<IPreferencesService>();
            
            // Removes any earlier subscriptions for this instance before adding them, so each
            // message has a single handler here.
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
            InitCommands();
            
        }

        /// <summary>
        /// AsyncCommand wraps the Task-returning handlers so a button can await them;
        /// OpenSelectEviroment is synchronous and uses a plain Command.
        /// </summary>
        private void InitCommands()
        {
            DemoClickedCommannd = new AsyncCommand(DemoClicked);
            SigninMicrosoftCommand = new AsyncCommand(SignInByMicroSoft);
            OpenSelectEviromentCommand = new Command(OpenSelectEviroment);
            PrivateLoginCommand = new AsyncCommand(PrivateLoginClicked);
            SendResetPasswordCommand = new AsyncCommand(SendResetPasswordClicked);
        }

        private async Task SendResetPasswordClicked()
        {
            if (IsEmailValid(ResetEmail))
            {
                var loginService = new LoginService();
                var isResetSuccess = await loginService.ResetPasswordByEmail(ResetEmail.Trim().ToLower());
                if (isResetSuccess)
                {
                    ResetEmail = "";
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(Localization.Localize("ALERTS_HEADER"), Localization.Localize("FORMS_EMAILINVALID"), Localization.Localize("BUTTON_OK"));
            }
        }

        public bool IsEmailValid(string emailaddress)
        {
            if (string.IsNullOrWhiteSpace(emailaddress)) return false;
            try
            {
                MailAddress m = new MailAddress(emailaddress);

                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private async Task PrivateLoginClicked()
        {
            // The offline check comes first, so no connection test or request happens while
            // offline mode is on.
            if (MinoVanContext.Instance.OfflineModeStatus)
            {
                await Application.Current.MainPage.DisplayAlert(Localization.Localize("ALERTS_HEADER"), Localization.Localize("MESSAGES_OFFLINEMODE_CANNOTSIGNIN"), Localization.Localize("BUTTON_OK"));
            }
            else
            {
                if (MinoVanContext.Instance.CheckConnection)
                {
                    IsLoading = true;
                    // The login type is recorded before the token request, so it is already set
                    // while the request is in flight.
                    MinoVanContext.Instance.CheckLoginBy = LoginType.Private;
                    var currentLogedUser = await UserAccessToken(false, privateLoginEmail: PrivateLoginEmail, privateLoginPassword: PrivateLoginPassword);
                    // UserAccessToken returns an empty User when the request fails, so a blank
                    // email is the failure signal and leaves the user on this page.
                    if (!string.IsNullOrWhiteSpace(currentLogedUser.Emailaddress))
                    {
                        MinoVanContext.Instance.SetLoginUser(currentLogedUser.Name, currentLogedUser.Emailaddress);
                        // The password is kept in the context only after a successful token
                        // request.
                        MinoVanContext.Instance.SetLoginUserPassword(PrivateLoginPassword);
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            // Offline status is checked again after the awaits, because it can
                            // change while the request runs; navigation then happens on the UI
                            // thread.
                            if (!MinoVanContext.Instance.OfflineModeStatus)
                            {
                                await _navigationService.PushAsync(new MeetingPage(), false);
                                _navigationService.RemoveLastPage();
                            }
                        });
                    }
                    // The spinner is reset whether or not login succeeded. This line is not
                    // reached if an await above throws.
                    IsLoading = false;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(Localization.Localize("BUTTON_NOTE"), Localization.Localize("NOCONNECTION"), Localization.Localize("BUTTON_OK"));
                }
            }
        }

        private void OpenSelectEviroment()
        {
            IsSelectEviromentVisible = !IsSelectEviromentVisible;
        }

        /// <summary>
        /// Follows the same steps as PrivateLoginClicked, but takes its credentials from
        /// MinoVanContext.DemoUser and stores no password.
        /// </summary>
        private async Task DemoClicked()
        {
            try
            {
                if (MinoVanContext.Instance.OfflineModeStatus)
                {
                    await Application.Current.MainPage.DisplayAlert(Localization.Localize("ALERTS_HEADER"), Localization.Localize("MESSAGES_OFFLINEMODE_CANNOTSIGNIN"), Localization.Localize("BUTTON_OK"));
                }
                else
                {
                    if (MinoVanContext.Instance.CheckConnection)
                    {
                        IsLoading = true;
                        MinoVanContext.Instance.CheckLoginBy = LoginType.Demo;
                        var currentLogedUser = await UserAccessToken(true);
                        if (!string.IsNullOrWhiteSpace(currentLogedUser.Emailaddress))
                        {
                            MinoVanContext.Instance.SetLoginUser(currentLogedUser.Name, currentLogedUser.Emailaddress);
                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                if (!MinoVanContext.Instance.OfflineModeStatus)
                                {
                                    await _navigationService.PushAsync(new MeetingPage(), false);
                                    _navigationService.RemoveLastPage();
                                }
                            });
                        }
                        IsLoading = false;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(Localization.Localize("BUTTON_NOTE"), Localization.Localize("NOCONNECTION"), Localization.Localize("BUTTON_OK"));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The popup runs before IsLoading is set, so no spinner covers the interactive sign-in
        /// screen; the spinner is shown only for server verification.
        /// </summary>
        private async Task SignInByMicroSoft()
        {
            try
            {
                if (MinoVanContext.Instance.OfflineModeStatus)
                {
                    await Application.Current.MainPage.DisplayAlert(Localization.Localize("ALERTS_HEADER"), Localization.Localize("MESSAGES_OFFLINEMODE_CANNOTSIGNIN"), Localization.Localize("BUTTON_OK"));
                }
                else
                {
                    if (MinoVanContext.Instance.CheckConnection)
                    {
                        var currentLogedUser = await LoginInByMicrosoftPopup();
                        IsLoading = true;
                        // A null user means LoginInByMicrosoftPopup caught an exception, which it
                        // has already reported if it was a FriendlyException.
                        if (currentLogedUser != null)
                        {
                            MinoVanContext.Instance.SetLoginUser(currentLogedUser.Name, currentLogedUser.Emailaddress);
                            var loginService = new LoginService();
                            // The server check runs after the user is stored in the context. The
                            // login type is recorded only when the check passes.
                            var verificationSuccessful = await loginService.VerfiyOauthToken();
                            if (verificationSuccessful)
                            {
                                MinoVanContext.Instance.CheckLoginBy = LoginType.Microsoft;
                                if (!MinoVanContext.Instance.OfflineModeStatus)
                                {
                                    await _navigationService.PushAsync(new MeetingPage(), false);
                                    _navigationService.RemoveLastPage();
                                }
                            }
                            else
                            {
                                // Undoes what the popup and SetLoginUser stored: the cached MSAL
                                // token, the saved access token for this email and the login user.
                                IsLoading = false;
                                await _authenticationService.ClearTokenCache(MinoVanContext.Instance.GetMsalConfig(MsalAuthType.Login));
                                MinoVanContext.Instance.RemoveAccessToken(currentLogedUser.Emailaddress);
                                MinoVanContext.Instance.ClearLoginUser();
                            }
                        }
                        IsLoading = false;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(Localization.Localize("BUTTON_NOTE"), Localization.Localize("NOCONNECTION"), Localization.Localize("BUTTON_OK"));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Token acquisition runs on the main thread because it can show interactive UI. The email
        /// comes from the first claim found in this order: verified_primary_email, email and upn in
        /// the access token, then email in the ID token. For example, a work account with only a
        /// upn claim gets the upn as its email.
        /// </summary>
        private async Task<User> LoginInByMicrosoftPopup()
        {
            try
            {
                var signedUser = new User();
                var userName = "";
                var userEmail = "";
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    var msalConfig = MinoVanContext.Instance.GetMsalConfig(MsalAuthType.Login);
                    var authenticationResult = await _authenticationService.AcquireToken(msalConfig);
                    if (authenticationResult != null)
                    {
                        accessToken = authenticationResult.AccessToken;
                        JwtSecurityToken jwtAccessToken = new JwtSecurityToken(authenticationResult.AccessToken);
                        JwtSecurityToken jwtIdToken = new JwtSecurityToken(authenticationResult.IdToken);
                        userName = jwtAccessToken.Claims.First(c => c.Type == "name").Value;
                        userEmail = jwtAccessToken.Claims.FirstOrDefault(c => c.Type == "verified_primary_email")?.Value
                              ?? jwtAccessToken.Claims.FirstOrDefault(c => c.Type == "email")?.Value
                              ?? jwtAccessToken.Claims.FirstOrDefault(c => c.Type == "upn")?.Value
                              ?? jwtIdToken.Claims.FirstOrDefault(c => c.Type == "email")?.Value;
                        // FriendlyException is caught below and its localized message is shown;
                        // any other exception is swallowed and the method returns null.
                        if (string.IsNullOrEmpty(userEmail)) throw new FriendlyException(Localization.Localize("ERROR_EMAILNOTFOUND"));
                        var objectId = jwtAccessToken.Claims.FirstOrDefault(c => c.Type == "oid").Value;
                        var tenantId = jwtAccessToken.Claims.FirstOrDefault(c => c.Type == "tid")?.Value;
                        // Both ids are stored before the user fields are filled, under keys that
                        // include the resolved email.
                        await _secureStorage.Set($"uniqueId_{userEmail}", objectId);
                        await _secureStorage.Set($"tenantId_{userEmail}", tenantId);
                        signedUser.Name = userName;
                        signedUser.Emailaddress = userEmail;
                        // The whole MSAL result is handed to the context, which keeps the token
                        // for later requests.
                        await MinoVanContext.Instance.ResetAccessToken(authenticationResult);
                    }
                });
                // Returns a User with unset fields when AcquireToken yields null, because the
                // fields are filled only inside that branch.
                return signedUser;
            }
            catch (Exception ex)
            {
                if (ex is FriendlyException) await Application.Current.MainPage.DisplayAlert(Localization.Localize("ALERTS_HEADER"), ex.Message, Localization.Localize("BUTTON_OK"));
                return null;
            }
        }

        public void SetCorrectEnvironment(string selectedEnviroment)
        {
            MinoVanContext.Instance.SetCorrectEnvironment(selectedEnviroment);
        }

        /// <summary>
        /// The User's fields are filled only when the request succeeds; callers treat an empty
        /// Emailaddress as failure.
        /// </summary>
        public async Task<User> UserAccessToken(bool isDemo, string privateLoginEmail = "", string privateLoginPassword = "")
        {
            var signedUser = new User();
            var result = await RequestUserNewToken<string>(isDemo: isDemo, privateLoginEmail: privateLoginEmail, privateLoginPassword: privateLoginPassword);
            if (result.IsSuccessful)
            {
                await SetValueFromToken(signedUser, isDemo, result.TokenInf, privateLoginEmail);
            }
            return signedUser;
        }

        /// <summary>
        /// Builds an OAuth password-grant form. Demo logins take the user name and password from
        /// MinoVanContext.DemoUser, and other logins use the arguments. Callers pass string as T,
        /// so TokenInf carries the raw JSON body that SetValueFromToken parses.
        /// </summary>
        public async Task<ApiResult<T>> RequestUserNewToken<T>(bool isDemo, string privateLoginEmail, string privateLoginPassword)
        {
            var keyValues = new List<KeyValuePair<string, string>>();
            keyValues.Add(new KeyValuePair<string, string>("client_id", "AllApps"));
            keyValues.Add(new KeyValuePair<string, string>("client_secret", "<client-secret>"));
            keyValues.Add(new KeyValuePair<string, string>("grant_type", "password"));

            if (isDemo)
            {
                keyValues.Add(new KeyValuePair<string, string>("userName", MinoVanContext.Instance.DemoUser.Emailaddress));
                keyValues.Add(new KeyValuePair<string, string>("password", MinoVanContext.Instance.DemoUser.DemoPassword));
            }
            else
            {
                keyValues.Add(new KeyValuePair<string, string>("userName", privateLoginEmail));
                keyValues.Add(new KeyValuePair<string, string>("password", privateLoginPassword));
            }

            var minoVanService = new MinoVanService();
            // With app version 2.1 and device type Android, the relative part becomes
            // "/token?versionNumber=2.1&deviceType=Android".
            var uri = new Uri(new Uri(MinoVanContext.Instance.BaseUri), string.Format(_tokenUrl, MinoVanContext.Instance.APP_VERSION, MinoVanContext.Instance.DeviceType));
            var headers = new Dictionary<string, string>();
            // Sends empty headers with nativeLogin set, and passes the form pairs as keyValuePairs
            // rather than as a serialized body.
            return await minoVanService.PerformRequest<T>(HttpMethod.Post, uri, headers, nativeLogin: true, keyValuePairs: keyValues);
        }

        /// <summary>
        /// Reads access_token, userName, fullName and expires from the JSON reply and fills the
        /// passed User in place. "expires" is relabelled as UTC without conversion, so a parsed
        /// 14:00 stays 14:00 and is treated as UTC. Demo tokens are filed under the demo email, or
        /// an empty key if that is null, and other tokens under the typed email.
        /// </summary>
        private async Task SetValueFromToken(User singedUser, bool isDemo, object response, string privateLoginEmail)
        {
            JObject jwtDynamic = JsonConvert.DeserializeObject<dynamic>((string)response);
            accessToken = jwtDynamic.Value<string>("access_token");
            singedUser.Emailaddress = jwtDynamic.Value<string>("userName");
            singedUser.Name = jwtDynamic.Value<string>("fullName");
            DateTime tokenExpiredTime = jwtDynamic.Value<DateTime>("expires");
            DateTime tokenExpiredTimeUtc = DateTime.SpecifyKind(tokenExpiredTime, DateTimeKind.Utc);
            if (isDemo)
            {
                await MinoVanContext.Instance.ResetAccessToken(accessToken, tokenExpiredTimeUtc, MinoVanContext.Instance.DemoUser.Emailaddress ?? "");
            }
            else
            {
                await MinoVanContext.Instance.ResetAccessToken(accessToken, tokenExpiredTimeUtc, privateLoginEmail);
            }
        }

        /// <summary>
        /// Message names and sender types must match the publishers exactly, including the spelling
        /// "IsLandscapMode"; otherwise the handler never fires.
        /// </summary>
        private void SubscribeMessagCenter()
        {
            MessagingCenter.Subscribe<App, bool>(this, "IsAppHaveInternet", (sender, _isAppHaveInternet) =>
            {
                HaveInternet = _isAppHaveInternet;
            });

            MessagingCenter.Subscribe<MinoVanContext, bool>(this, "IsOfflineMode", (sender, _isOfflineMode) =>
            {
                IsOfflineMode = _isOfflineMode;
            });
            MessagingCenter.Subscribe<ContainerViewModel, bool>(this, "IsLandscapMode", (sender, isLandScapeMode) =>
            {
                IsLandScapeMode = isLandScapeMode;
            });
        }

        /// <summary>
        /// Must use the same sender types and message names as SubscribeMessagCenter, or the
        /// subscriptions stay attached to this instance.
        /// </summary>
        public void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<App, bool>(this, "IsAppHaveInternet");
            MessagingCenter.Unsubscribe<MinoVanContext, bool>(this, "IsOfflineMode");
            MessagingCenter.Unsubscribe<ContainerViewModel, bool>(this, "IsLandscapMode");
        }
    }
}
