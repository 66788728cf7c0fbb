using System;
using System.Collections.Generic;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Models.Filters;
using MinoVan.Models.Shared.Enums;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MinoVan.Client.App
{
    /// <summary>
    /// Session and settings shared by the whole app: the signed-in user and its tokens, the
    /// chosen environment and language, connectivity and offline mode, and the current selections.
    /// What must survive a restart is kept in preferences (under the app-level user key "") or,
    /// for passwords and tokens, in secure storage keyed by e-mail address.
    /// </summary>
    public sealed class MinoVanContext
    {
        private const string AppKey = "";

        /// <summary>
        /// Hosts the code names for production. Other environments take their URL from the setting
        /// MINOVAN_&lt;ENVIRONMENT&gt;_URL (environment variable, else preference), e.g.
        /// MINOVAN_LOCALHOST_URL=http://127.0.0.1:5080/; without it they point at
        /// https://&lt;environment&gt;.app-webservice.example/, a host that is not served here.
        /// </summary>
        private const string ProductionBaseUri = "https://app-webservice.example/";
        private const string ProductionOrganizerBaseUrl = "https://app.meetingplanner.example/";

        private bool _offlineModeStatus;
        private string _msalAppId;

        public static MinoVanContext Instance { get; } = new MinoVanContext();

        private MinoVanContext()
        {
        }

        private static IPreferencesService PreferenceStore => DependencyService.Resolve<IPreferencesService>();

        private static ISecureStorageService SecureStore => DependencyService.Resolve<ISecureStorageService>();

        #region Environment
        public string BaseUri { get; private set; }

        public string OrganizerBaseUrl { get; private set; }

        public string GetCorrectEnvironment()
        {
            return PreferenceStore.Get("Environment", "Production", AppKey);
        }

        public void SetCorrectEnvironment(string environment)
        {
            PreferenceStore.Set("Environment", environment, AppKey);
        }

        /// <summary>
        /// Rebuilds BaseUri, OrganizerBaseUrl and the MSAL app id from the stored environment.
        /// </summary>
        public void SetContextVariables()
        {
            var environment = GetCorrectEnvironment();
            var url = WithSlash(Setting($"MINOVAN_{environment.ToUpperInvariant()}_URL"));
            var isProduction = environment == "Production";
            BaseUri = url ?? (isProduction ? ProductionBaseUri : $"https://{environment.ToLowerInvariant()}.app-webservice.example/");
            OrganizerBaseUrl = isProduction ? ProductionOrganizerBaseUrl : BaseUri;
            _msalAppId = Setting("MINOVAN_MSAL_APPID");
        }

        /// <summary>
        /// The MSAL settings of the Microsoft sign-in. AcquireToken (the refresh) stays silent: a
        /// needed sign-in makes it fail instead of prompting.
        /// </summary>
        public MsalConfig GetMsalConfig(MsalAuthType authType = MsalAuthType.Login)
        {
            return new MsalConfig
            {
                AppId = _msalAppId,
                Authority = "https://login.microsoftonline.com/common",
                Scopes = new[] { "User.Read" },
                ForceSilent = authType == MsalAuthType.AcquireToken
            };
        }

        private static string Setting(string name)
        {
            return System.Environment.GetEnvironmentVariable(name) ?? PreferenceStore.Get(name, (string)null, AppKey);
        }

        private static string WithSlash(string url)
        {
            return string.IsNullOrEmpty(url) ? null : url.TrimEnd('/') + "/";
        }
        #endregion

        #region Device, language and connectivity
        public string APP_VERSION => AppInfo.VersionString;

        public string DeviceType => Device.RuntimePlatform;

        public double DeviceWidth => DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;

        public bool IsLandscapMode { get; set; }

        /// <summary>
        /// "en" or "nl"; until one is chosen, Dutch devices get "nl" and all others "en".
        /// </summary>
        public string AppLanguage
        {
            get
            {
                var device = DependencyService.Resolve<ILocalizationPlatformService>()?.GetCurrentCultureInfo() ?? CultureInfo.CurrentUICulture;
                return PreferenceStore.Get("AppLanguage", device.TwoLetterISOLanguageName == "nl" ? "nl" : "en", AppKey);
            }
            set => PreferenceStore.Set("AppLanguage", value, AppKey);
        }

        public bool CheckIsDutchLanguage => AppLanguage.StartsWith("nl");

        public bool CheckConnection => Connectivity.NetworkAccess == NetworkAccess.Internet;

        /// <summary>
        /// Work offline. A change is sent as "IsOfflineMode" to the view models; setting the same
        /// value again sends nothing, since subscribers write the value back.
        /// </summary>
        public bool OfflineModeStatus
        {
            get => _offlineModeStatus;
            set
            {
                if (_offlineModeStatus == value) return;
                _offlineModeStatus = value;
                MessagingCenter.Send(this, "IsOfflineMode", value);
            }
        }

        public bool OpenFromLink { get; set; }

        /// <summary>
        /// File names being downloaded now.
        /// </summary>
        public List<string> LoadingAttachment { get; set; }
        #endregion

        #region Signed-in user
        public LoginType CheckLoginBy
        {
            get => (LoginType)PreferenceStore.Get("CheckLoginBy", 0, AppKey);
            set => PreferenceStore.Set("CheckLoginBy", (int)value, AppKey);
        }

        public User DemoUser => new User
        {
            Emailaddress = Setting("MINOVAN_DEMO_EMAIL"),
            DemoPassword = Setting("MINOVAN_DEMO_PASSWORD")
        };

        /// <summary>
        /// Empty when nobody is signed in.
        /// </summary>
        public string GetLoginUserEmail => PreferenceStore.Get("LoginUserEmail", string.Empty, AppKey);

        public string GetLoginUserName => PreferenceStore.Get("LoginUserName", string.Empty, AppKey);

        public void SetLoginUser(string name, string email)
        {
            PreferenceStore.Set("LoginUserName", name, AppKey);
            PreferenceStore.Set("LoginUserEmail", email, AppKey);
        }

        public void ClearLoginUser()
        {
            PreferenceStore.RemoveKey("LoginUserName", AppKey);
            PreferenceStore.RemoveKey("LoginUserEmail", AppKey);
        }

        public Task<string> GetLoginUserPassword()
        {
            return SecureStore.Get(PasswordKey(GetLoginUserEmail));
        }

        public Task<bool> SetLoginUserPassword(string password)
        {
            return SecureStore.Set(PasswordKey(GetLoginUserEmail), password);
        }

        public void RemoveLoginUserPassword()
        {
            SecureStore.Remove(PasswordKey(GetLoginUserEmail));
        }
        #endregion

        #region Access token (per e-mail address)
        /// <summary>
        /// Stores an MSAL token under the e-mail its claims give, read in the order the sign-in
        /// reads them, since the sign-in stores it before it sets the login user.
        /// </summary>
        public Task ResetAccessToken(AuthenticationResult result)
        {
            var accessToken = new JwtSecurityToken(result.AccessToken);
            string claim(JwtSecurityToken token, string type) => token?.Claims.FirstOrDefault(c => c.Type == type)?.Value;
            var email = claim(accessToken, "verified_primary_email") ?? claim(accessToken, "email") ?? claim(accessToken, "upn")
                        ?? claim(string.IsNullOrEmpty(result.IdToken) ? null : new JwtSecurityToken(result.IdToken), "email")
                        ?? GetLoginUserEmail;
            return ResetAccessToken(result.AccessToken, result.ExpiresOn.UtcDateTime, email);
        }

        public async Task ResetAccessToken(string accessToken, DateTime expiresUtc, string email)
        {
            await SecureStore.Set(TokenKey(email), accessToken);
            await SecureStore.Set(TokenExpiryKey(email), expiresUtc.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
        }

        public Task<string> GetAccessToken()
        {
            return SecureStore.Get(TokenKey(GetLoginUserEmail));
        }

        /// <summary>
        /// True when the signed-in user has no token or its expiry has passed.
        /// </summary>
        public async Task<bool> CheckTokenIsExpired()
        {
            var token = await GetAccessToken();
            var expires = await SecureStore.Get(TokenExpiryKey(GetLoginUserEmail));
            return string.IsNullOrEmpty(token)
                   || !DateTime.TryParse(expires, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var expiresUtc)
                   || expiresUtc.ToUniversalTime() <= DateTime.UtcNow;
        }

        public void RemoveAccessToken(string email)
        {
            SecureStore.Remove(TokenKey(email));
            SecureStore.Remove(TokenExpiryKey(email));
        }

        private static string TokenKey(string email) => "accessToken_" + email?.ToLowerInvariant();

        private static string TokenExpiryKey(string email) => "accessTokenExpiresUtc_" + email?.ToLowerInvariant();

        private static string PasswordKey(string email) => "password_" + email?.ToLowerInvariant();
        #endregion

        #region Current selections
        public Meeting CurrentMeeting { get; set; }

        public NumberedListRenderType CurrentMeeting_NumberedListRenderType { get; set; }

        public Topic SelectedTopicItem { get; set; }

        public Principal SelectedPrincipal { get; set; }

        public FilterItem SelectedFilterByTimeFrames { get; set; }

        public FilterItem SelectedFilterByMeetingType { get; set; }

        public FilterItem SelectedFilterOptionsSearchByTimeFrames { get; set; }

        public FilterItem SelectedFilterOptionsSearchByMeetingType { get; set; }

        public bool IsMeetingFilterSortByAscendeing { get; set; }

        public bool IsSearchFilterSortByAscending { get; set; }
        #endregion
    }
}
