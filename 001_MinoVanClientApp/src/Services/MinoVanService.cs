/*
 * Sends requests to the app's backend over one shared HttpClient and returns each reply as an
 * ApiResult<T>. PostRequest and GetRequest build the headers: language, Accept and, in most cases,
 * a bearer token from getToken. They then hand off to PerformRequest, which sends the request and
 * unwraps a JsonWrapper body on status 200. On any other outcome it recurses: one token refresh on
 * 401 or 403, up to five resends for failures other than 400 or 500, then an offline or try-again
 * prompt or an error alert. RefreshToken picks a silent MSAL refresh or a password-grant token
 * request by login type and stores the new token in MinoVanContext. The retry counter and refresh
 * flag are instance state, reset at the start of each GetRequest or PostRequest.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Utilities;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using MinoVan.Models.Shared.Enums;
using Microsoft.Identity.Client;
using JsonSerializer = MinoVan.Client.App.Utilities.JsonSerializer;

namespace MinoVan.Client.App.Services
{
    public class MinoVanService
    {
        private readonly ISecureStorageService _secureStorage;
        private readonly IAuthenticationService _authenticationService;
        private readonly ILoggerService _loggerService;
        private readonly IHttpMessageHandlerProvider _httpMessageHandlerProvider;
        private bool _disposed;
        protected readonly string AccessToken;
        private readonly TransferInfo _currentTransferInfo;
        /// <summary>
        /// Static, so every MinoVanService instance, including the throwaway one made for token
        /// requests, shares one client and its handler.
        /// </summary>
        private static System.Net.Http.HttpClient _httpClient;
        /// <summary>
        /// Static and handed to the handler when the client is built, so cookies set by any
        /// response are sent again by later requests from any instance.
        /// </summary>
        private static CookieContainer _cookieContainer = new CookieContainer();

        #region Properties

        /// <summary>
        /// Counts resends in PerformRequest's retry branch; it is set back to 0 on a 200 response
        /// and at the start of each top-level call.
        /// </summary>
        private int requestsNumber { get; set; }

        /// <summary>
        /// Built lazily on first use from the injected handler provider, with a default Accept of
        /// application/json that applies to every request.
        /// </summary>
        private System.Net.Http.HttpClient HttpClient
        {
            get
            {
                if (_httpClient == null)
                {
                    var HttpClientHandler = _httpMessageHandlerProvider.GetHttpClientHandler(_cookieContainer);
                    _httpClient = new System.Net.Http.HttpClient(HttpClientHandler);
                    _httpClient.DefaultRequestHeaders.Accept.Add(
                                     new MediaTypeWithQualityHeaderValue("application/json"));
                }
                return _httpClient;
            }
        }

        /**
         * To subscribe to this event, callback must be of type: EventHandler<TransferInfo>
         */
        public event EventHandler<TransferInfo> DownloadStarted;
        public event EventHandler<DownloadProgressUpdatedEventArgs> DownloadProgressUpdated;
        public event EventHandler<TransferInfo> DownloadCompleted;
        public event EventHandler<TransferInfo> DownloadFailed;

        #endregion
        /// <summary>
        /// Format string with two slots, filled with the app version and device type in
        /// RequestUserNewToken.
        /// </summary>
        private string _tokenUrl = "/token?versionNumber={0}&deviceType={1}";
        /// <summary>
        /// Set once a 401 or 403 has triggered a refresh, so later unauthorized responses in the
        /// same call fall through to the resend count instead of refreshing again.
        /// </summary>
        private bool triedRefreshingToken {get;set;}
        public MinoVanService()
        {
            #region Resolve dependencies
            // Initialize Interfaces
            _secureStorage = (ISecureStorageService)DependencyService.Resolve<ISecureStorageService>();
            _authenticationService = (IAuthenticationService)DependencyService.Resolve<IAuthenticationService>();
            _loggerService = DependencyService.Resolve<ILoggerService>();
            _httpMessageHandlerProvider = DependencyService.Resolve<IHttpMessageHandlerProvider>();
            #endregion
            // The static field already has an initializer; this check only replaces it if it has
            // been set to null.
            if (_cookieContainer == null)
                _cookieContainer = new CookieContainer();
            requestsNumber = 0;
            triedRefreshingToken = false;
        }

        #region Methods
        /// <summary>
        /// Picks headers by request kind, then posts the serialized Content as JSON; the
        /// reset-password flag changes how PerformRequest reads the reply, and the change-password
        /// flag likewise.
        /// </summary>
        public async Task<ApiResult<T>> PostRequest<T>(PostRequestValues postRequestValues)
        {
            // Both counters live on the instance, so they are reset here to give each top-level
            // call a fresh budget of one refresh and five resends.
            requestsNumber = 0;
            triedRefreshingToken = false;
            var uri = new Uri(new Uri(MinoVanContext.Instance.BaseUri), postRequestValues.RelativeUrl);

            Dictionary<string, string> headers = new Dictionary<string, string>();
            var language = MinoVanContext.Instance.CheckIsDutchLanguage ? "nl" : "en";
            headers.Add("Accept-Language", language);
            // Serialized before the branch so all the paths that send content use the same JSON
            // string.
            var stringContent = postRequestValues.Content != null ? JsonSerializer.Serialize(postRequestValues.Content) : null;
            // Reset-password posts never carry an Authorization header; without content they go
            // straight out with only Accept-Language.
            if (postRequestValues.ResetPassword)
            {
                if (postRequestValues.Content == null)
                    return await PerformRequest<T>(HttpMethod.Post, uri, headers); //post without content
                headers.Add("Accept", "application/json");
            }
            else if (postRequestValues.SignOut)
            {
                // Sign-out always attaches a bearer token, even when Content is null, in which
                // case the body is simply left empty.
                var token = await getToken();
                headers.Add("Accept", "application/json");
                headers.Add("Authorization", "bearer " + token);
            }
            else if (postRequestValues.ChangePassword)
            {
                // Without content, change-password posts skip the token and also lose the
                // changePassword flag, so PerformRequest treats the reply as a normal wrapped
                // response.
                if (postRequestValues.Content == null)
                    return await PerformRequest<T>(HttpMethod.Post, uri, headers); //post without content
                string accessToken = await getToken();
                headers.Add("Accept", "application/json");
                headers.Add("Authorization", "bearer " + accessToken);

            }
            else
            {
                // An empty default post goes out unauthenticated and without the explicit Accept
                // header.
                if (postRequestValues.Content == null)
                    return await PerformRequest<T>(HttpMethod.Post, uri, headers); //post without content
                string accessToken = await getToken();
                headers.Add("Accept", "application/json");
                headers.Add("Authorization", "bearer " + accessToken);
            }
            // nativeLogin is always false here, so a 200 reply is unwrapped unless it is a reset-
            // or change-password call.
            return await PerformRequest<T>(HttpMethod.Post, uri,
                                                 headers, stringContent, false, postRequestValues.ResetPassword, postRequestValues.ChangePassword, postRequestValues.FailSilently);
        }

        /// <summary>
        /// Authenticated GET; a non-empty additionalToken switches Accept to a broader list and
        /// adds the AdditionalAccessToken and Origin headers.
        /// </summary>
        public async Task<ApiResult<T>> GetRequest<T>(string relativeUrl, string additionalToken = "")
        {
            requestsNumber = 0;
            triedRefreshingToken = false;
            var uri = new Uri(new Uri(MinoVanContext.Instance.BaseUri), relativeUrl);

            Dictionary<string, string> headers = new Dictionary<string, string>();
            var language = MinoVanContext.Instance.CheckIsDutchLanguage ? "nl" : "en";
            headers.Add("Accept-Language", language);
            // getToken may refresh the token first if the stored one has expired, so this await
            // can itself make a token request.
            string accessToken = await getToken();

            headers.Add("Authorization", "bearer " + accessToken);
            if (string.IsNullOrEmpty(additionalToken))
            {
                headers.Add("Accept", "application/json");
            }
            else
            {
                headers.Add("Accept", "application/json, text/plain, */*");
                headers.Add("AdditionalAccessToken", additionalToken ?? "");
                headers.Add("Origin", "https://app.meetingplanner.example");

            }

            return await PerformRequest<T>(HttpMethod.Get, uri, headers);
        }

        /// <summary>
        /// Core send and retry routine, which reaches all its retries by calling itself with the
        /// same arguments; the headers dictionary is shared across those calls and may be changed
        /// by them.
        /// </summary>
        public async Task<ApiResult<T>> PerformRequest<T>(HttpMethod httpMethod, Uri uri, Dictionary<string, string> headers, string stringContent = null, bool nativeLogin = false, bool resetPassword = false, bool changePassword = false, bool failSilently = false, List<KeyValuePair<string, string>> keyValuePairs = null)
        {

            var requestMessage = new HttpRequestMessage(httpMethod, uri);



            // A JSON string takes precedence over form pairs; only when stringContent is null or
            // empty are keyValuePairs sent as form-urlencoded data.
            if (!string.IsNullOrEmpty(stringContent))
            {
                var content = new StringContent(stringContent);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                requestMessage.Content = content;
            }
            else if (keyValuePairs != null)
            {
                var content = new FormUrlEncodedContent(keyValuePairs);
                requestMessage.Content = content;
            }

            // Added to the request's own headers, so a key repeated on the client's default
            // headers, such as Accept, adds a further value rather than replacing it.
            foreach (var header in headers)
            {
                requestMessage.Headers.Add(header.Key, header.Value);
            }
            var ApiResult = new ApiResult<T>();
            HttpResponseMessage httpResponse = null;
            string contentString = null;
            // Any send or read failure is logged and swallowed, leaving httpResponse null, which
            // the error branch below treats as a timeout-like failure.
            try
            {
                httpResponse = await HttpClient.SendAsync(requestMessage);
                contentString = await httpResponse.Content.ReadAsStringAsync();

            }
            catch (Exception e)
            {
                _loggerService.LogError("Execution of request has failed.", e);
            }

            T ActualData = default(T);
            // Only status 200 counts as success; every other status, including other 2xx codes,
            // and a null response take the error branch.
            if (httpResponse?.StatusCode == HttpStatusCode.OK)
            {
                // A success clears the resend count, so a deeper recursive call that succeeds
                // leaves the instance ready for the next request.
                this.requestsNumber = 0;
                if (nativeLogin)
                {
                    // For login, the raw token body is kept in TokenInf and Result stays default;
                    // SetValueFromToken parses it later.
                    ApiResult.StatusCode = httpResponse.StatusCode;
                    ApiResult.ResponseCategory = VerifyResponse(httpResponse);
                    ApiResult.Result = ActualData;
                    ApiResult.TokenInf = contentString;
                }
                else if (resetPassword)
                {
                    ApiResult.StatusCode = httpResponse.StatusCode;
                    ApiResult.ResponseCategory = VerifyResponse(httpResponse);
                    ApiResult.Result = ActualData;
                }
                else if (changePassword)
                {

                    ApiResult.StatusCode = httpResponse.StatusCode;
                    ApiResult.ResponseCategory = VerifyResponse(httpResponse);
                    ApiResult.Result = ActualData;

                }
                else
                {
                    // Normal replies are a JsonWrapper envelope; its Content becomes Result, and
                    // the HTTP category is set from the real status before the Success check.
                    var jsonWrapper = JsonSerializer.Deserialize<JsonWrapper<T>>(contentString);
                    ActualData = jsonWrapper.Content;
                    ApiResult.StatusCode = httpResponse.StatusCode;
                    ApiResult.ResponseCategory = VerifyResponse(httpResponse);
                    // A 200 with Success false is downgraded to FriendlyError and carries the
                    // server's message, so callers must check the category and not just the
                    // status.
                    if (!jsonWrapper.Success)
                    {
                        ApiResult.ResponseCategory = ResponseCategory.FriendlyError;
                        ApiResult.ErrorMessage = jsonWrapper.ErrorMessage;
                    }
                    ApiResult.Result = ActualData;
                }



            }
            else
            {
                if (resetPassword && !string.IsNullOrEmpty(contentString))
                {

                    // The reset-password error path reads the "message" field of the server's JSON
                    // body; when the request itself failed there is no body and it is skipped.
                    JObject errorBody = JsonConvert.DeserializeObject<dynamic>(contentString);
                    ApiResult.StatusCode = httpResponse.StatusCode;
                    ApiResult.ResponseCategory = VerifyResponse(httpResponse);
                    ApiResult.ResetPasswordMessage = errorBody.Value<string>("message");

                }
                // Reset-password errors skip this block and still go through the retry and alert
                // logic below, after their message has been set.
                if (changePassword)
                {

                    // An empty body on the change-password path, or no response at all, is
                    // reported as a connection timeout instead of being parsed.
                    if (string.IsNullOrEmpty(contentString))
                    {
                        // With no response, the status falls back to the enum default of 0 and the
                        // category to Unknown, because VerifyResponse needs a response object.
                        ApiResult.StatusCode = httpResponse?.StatusCode ?? default;
                        ApiResult.ResponseCategory = httpResponse == null ? ResponseCategory.Unknown : VerifyResponse(httpResponse);
                        ApiResult.ChangePasswordMessage = Localization.Localize("CONNECTION_TIMEOUT");
                    }
                    else
                    {
                        JObject errorBody = JsonConvert.DeserializeObject<dynamic>(contentString);
                        ApiResult.StatusCode = httpResponse.StatusCode;
                        ApiResult.ResponseCategory = VerifyResponse(httpResponse);
                        ApiResult.ChangePasswordMessage = errorBody.Value<string>("message");
                    }



                }
                else
                {
                    // 400 and 500 are treated as final: they skip the resend loop and go straight
                    // to the alert handling.
                    var badRequest = httpResponse?.StatusCode == HttpStatusCode.BadRequest || httpResponse?.StatusCode == HttpStatusCode.InternalServerError;
                    var unauthorized = httpResponse?.StatusCode == HttpStatusCode.Unauthorized || httpResponse?.StatusCode == HttpStatusCode.Forbidden;
                    // With the counter starting at 0, the initial send plus five resends (counter
                    // 0 through 4) happen before this turns false; for example, the sixth failure
                    // sees 5 and stops.
                    var repeatWebRequest = !badRequest && requestsNumber <= 4;
                    // triedRefreshingToken is set on the first refresh, whether it succeeds or
                    // not, so each top-level call refreshes the token and resends at most once. A
                    // second 401 or 403 then moves on to the retry count.
                    if (unauthorized && !triedRefreshingToken)
                    {
                        var tokenRefreshed = await RefreshToken();
                        triedRefreshingToken = true;
                        if (tokenRefreshed)
                        {
                            var newToken = await getToken();
                            // Replaced in the shared dictionary, so the resend and any deeper
                            // retries carry the refreshed token.
                            headers.Remove("Authorization");
                            headers.Add("Authorization", "bearer " + newToken);
                            ApiResult = await PerformRequest<T>(httpMethod, uri,
                                                             headers, stringContent, nativeLogin, resetPassword, changePassword,
                                                             failSilently, keyValuePairs);
                        }
                        else
                        {
                            // failSilently suppresses the user alert only; the resend below still
                            // happens.
                            if (!failSilently)
                            {
                                await Application.Current.MainPage.DisplayAlert(Localization.Localize("ALERTS_HEADER"), Localization.Localize("REFRESHTOKEN_MESSAGE"), Localization.Localize("BUTTON_OK"));
                            }
                            // When the refresh fails, the request is still resent with the old
                            // Authorization header; a further 401 goes to the retry count.
                            ApiResult = await PerformRequest<T>(httpMethod, uri,
                                                              headers, stringContent, nativeLogin, resetPassword, changePassword,
                                                              failSilently, keyValuePairs);
                        }
                    }
                    else if (repeatWebRequest)
                    {
                        // Incremented before recursing, so the nested call sees the updated count
                        // when it decides whether to resend again.
                        this.requestsNumber += 1;
                        ApiResult = await PerformRequest<T>(httpMethod, uri,
                                                          headers, stringContent, nativeLogin, resetPassword, changePassword,
                                                          failSilently, keyValuePairs);
                    }
                    else if (!failSilently)
                    {
                        //only if the response is from timeout we repeat the call once again)
                        var isTimeout = httpResponse?.StatusCode == null || (httpResponse?.StatusCode == HttpStatusCode.Unauthorized || httpResponse?.StatusCode == HttpStatusCode.Forbidden || httpResponse?.StatusCode == HttpStatusCode.GatewayTimeout || httpResponse?.StatusCode == HttpStatusCode.ServiceUnavailable || httpResponse?.StatusCode == HttpStatusCode.BadGateway || httpResponse?.StatusCode == HttpStatusCode.RequestTimeout || (int)httpResponse.StatusCode == 0 || (httpResponse.StatusCode == (HttpStatusCode)(-1)));
                        // isTimeout is true for no response, for 401 or 403 left after the refresh
                        // and resends, for 408, 502, 503 and 504, and for status 0 or -1; any
                        // other status, such as 400, 500 or 404 after its resends, goes to
                        // ShowErrorMessage.
                        if (isTimeout)
                        {
                            // DisplayAlert returns true when the first button, work offline, is
                            // chosen, and false for try again.
                            var workOffline = await Application.Current.MainPage.DisplayAlert(Localization.Localize("BUTTON_NOTE"), Localization.Localize("MESSAGES_OFFLINEMODE"), Localization.Localize("WORKOFFLINE"), Localization.Localize("TRYAGAIN"));
                            if (workOffline)
                            {
                                // Choosing offline mode sets the app-wide flag and returns the
                                // ApiResult without data.
                                MinoVanContext.Instance.OfflineModeStatus = workOffline;
                            }
                            else
                            {
                                // The counter is already past 4 at this point, so a further
                                // failure returns straight to this prompt, which repeats until the
                                // user goes offline or a request succeeds.
                                this.requestsNumber += 1;
                                ApiResult = await PerformRequest<T>(httpMethod, uri,
                                                                    headers, stringContent, nativeLogin, resetPassword, changePassword,
                                                                    failSilently, keyValuePairs);
                            }

                        }
                        else
                        {
                            // Reached for non-timeout failures when failSilently is false; the
                            // body is parsed for a message to show.
                            await ShowErrorMessage(httpResponse, contentString);
                        }

                    }

                }
            }

            // Recursive results replace the local ApiResult, so the caller gets the outcome of the
            // last attempt in the chain.
            return ApiResult;
        }
        /// <summary>
        /// Shows the server's error text in an alert. error_description is used first and message
        /// as the fallback; a body that fails to parse shows the exception's message instead.
        /// </summary>
        private async Task ShowErrorMessage(HttpResponseMessage response, string contentString)
        {

            try
            {
                JObject errorBody = JsonConvert.DeserializeObject<dynamic>(contentString);
                var errorMessage = errorBody.Value<string>("error_description");
                if (string.IsNullOrEmpty(errorMessage))
                {
                    errorMessage = errorBody.Value<string>("message");
                }
                if (string.IsNullOrEmpty(errorMessage))
                {
                    await Application.Current.MainPage.DisplayAlert(Localization.Localize("ALERTS_HEADER"), errorMessage, Localization.Localize("BUTTON_OK"));
                }
                else
                {
                    var OkClicked = await Application.Current.MainPage.DisplayAlert(Localization.Localize("ALERTS_HEADER"), errorMessage, null, Localization.Localize("BUTTON_OK"));
                }


            }
            catch (Exception ex)
            {
                if (string.IsNullOrEmpty(ex.Message.ToString()))
                {
                    await Application.Current.MainPage.DisplayAlert(Localization.Localize("ALERTS_HEADER"), ex.Message.ToString(), Localization.Localize("BUTTON_OK"));
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(Localization.Localize("ALERTS_HEADER"), ex.Message.ToString(), Localization.Localize("BUTTON_OK"));
                }


            }
        }
        /// <summary>
        /// Returns true after a silent Microsoft refresh that yields a result. The password-grant
        /// branches return true once the token request completes, whatever its outcome.
        /// </summary>
        public  async Task<bool> RefreshToken()
        {
            if(MinoVanContext.Instance.CheckLoginBy == LoginType.Microsoft)
            {
                AuthenticationResult authenticationResult = await RefreshMicrosoftToken_Silent();
            
                if(authenticationResult != null)
                {
                    await MinoVanContext.Instance.ResetAccessToken(authenticationResult);
                    return true;
                }
            }
            else if (MinoVanContext.Instance.CheckLoginBy == LoginType.Private)
            {
                // Private logins reuse the stored email and password; the remaining login types go
                // through the demo user's credentials.
                await RefreshToken(false);
                return true;
            }
            else
            {
                await RefreshToken(true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the MSAL acquire-token config for the signed-in user from the object and tenant
        /// ids kept in secure storage under keys that include the user's email. Any exception
        /// yields null, which makes RefreshToken return false.
        /// </summary>
        private async Task<AuthenticationResult> RefreshMicrosoftToken_Silent()
        {
            try
            {
                //Setup msal config
                var UserObjectId = await _secureStorage.Get("uniqueId_" + MinoVanContext.Instance.GetLoginUserEmail);
                var UserTenantId = await _secureStorage.Get("tenantId_" + MinoVanContext.Instance.GetLoginUserEmail);

                var msalConfig = MinoVanContext.Instance.GetMsalConfig(MsalAuthType.AcquireToken);
                msalConfig.UserObjectId = UserObjectId;
                msalConfig.UserTenantId = UserTenantId;
                msalConfig.UserDisplayableId = MinoVanContext.Instance.GetLoginUserEmail;


                return await _authenticationService.AcquireToken(msalConfig);

            }
            catch (Exception e)
            {

            }
            return null;
        }

        /// <summary>
        /// Stores the new token only when the token request reports success; otherwise the stored
        /// token is left as it was.
        /// </summary>
        private async Task RefreshToken(bool isDemo)
        {
            var result = await RequestUserNewToken<string>(isDemo);
            if (result.IsSuccessful)
            {
                await SetValueFromToken(isDemo, result.TokenInf);
            }
        }

        /// <summary>
        /// response is the raw JSON text saved in TokenInf. The access_token and expires fields are
        /// read from it and stored against the demo or the logged-in email.
        /// </summary>
        private async Task SetValueFromToken(bool isDemo, object response)
        {
            JObject jwtDynamic = JsonConvert.DeserializeObject<dynamic>((string)response);
            var accessToken = jwtDynamic.Value<string>("access_token");
            var tokenExpiredTime = jwtDynamic.Value<DateTime>("expires");
            // SpecifyKind relabels the parsed time as UTC without shifting it; for example, a
            // parsed 14:00 stays 14:00 but is now marked UTC.
            var tokenExpiredTimeUtc = DateTime.SpecifyKind(tokenExpiredTime, DateTimeKind.Utc);
            if (isDemo)
            {
                await MinoVanContext.Instance.ResetAccessToken(accessToken, tokenExpiredTimeUtc, MinoVanContext.Instance.DemoUser.Emailaddress);
            }
            else
            {
                await MinoVanContext.Instance.ResetAccessToken(accessToken, tokenExpiredTimeUtc, MinoVanContext.Instance.GetLoginUserEmail);
            }
        }

        /// <summary>
        /// Builds a password-grant form and posts it to the token endpoint with no Authorization
        /// header. nativeLogin is set, so on a 200 reply the raw body comes back in TokenInf.
        /// </summary>
        public  async Task<ApiResult<T>> RequestUserNewToken<T>(bool isDemo)
        {
            List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>();
            keyValues.Add(new KeyValuePair<string, string>("client_id", "<CLIENT_ID>"));
            keyValues.Add(new KeyValuePair<string, string>("client_secret", "<CLIENT_SECRET>"));
            keyValues.Add(new KeyValuePair<string, string>("grant_type", "password"));

            var lastLoginUserEmail = MinoVanContext.Instance.GetLoginUserEmail;
            var lastLoginUserPassword = await MinoVanContext.Instance.GetLoginUserPassword();
            // Demo mode sends the demo user's fixed credentials instead of the stored login.
            if (isDemo)
                {
                    keyValues.Add(new KeyValuePair<string, string>("userName", MinoVanContext.Instance.DemoUser.Emailaddress));
                    keyValues.Add(new KeyValuePair<string, string>("password", MinoVanContext.Instance.DemoUser.DemoPassword));
                }
                else
                {
                    keyValues.Add(new KeyValuePair<string, string>("userName", lastLoginUserEmail));
                    keyValues.Add(new KeyValuePair<string, string>("password", lastLoginUserPassword));
                }

            // _tokenUrl's two slots are filled with the app version and the device type, and the
            // result is resolved against the base URI.
            var uri = new Uri(new Uri(MinoVanContext.Instance.BaseUri), string.Format(_tokenUrl, MinoVanContext.Instance.APP_VERSION,
            MinoVanContext.Instance.DeviceType));

            Dictionary<string, string> headers = new Dictionary<string, string>();
                // A separate instance keeps this request's resend count and refresh flag apart
                // from the calling instance's, which may be in the middle of its own retry chain.
                var tokenService = new MinoVanService();
            return await tokenService.PerformRequest<T>(HttpMethod.Post, uri,
                                                                headers, nativeLogin: true, keyValuePairs: keyValues);
        }

        /// <summary>
        /// Refreshes first when the stored token has expired, then reads the token from
        /// MinoVanContext; the refresh result is not checked, so the stored value is returned
        /// either way.
        /// </summary>
        private async Task<string> getToken()
        {
            bool tokenExpired = await MinoVanContext.Instance.CheckTokenIsExpired();
            if (!tokenExpired)
            {
                return await MinoVanContext.Instance.GetAccessToken();
            }
            else
            {
               await RefreshToken();
                return await MinoVanContext.Instance.GetAccessToken();
            }
        }

        /// <summary>
        /// Maps a status code to a broad category by its hundreds range; for example, 204 gives
        /// Success, 404 gives ClientError, 409 gives Conflict, 503 gives ServerError and 0 gives
        /// Unknown.
        /// </summary>
        private static ResponseCategory VerifyResponse(HttpResponseMessage httpResponse)
        {
            switch (httpResponse.StatusCode)
            {
                case var value when (int)value >= 100 && (int)value <= 199:
                    return ResponseCategory.Informational;
                case var value when (int)value >= 200 && (int)value <= 299:
                    return ResponseCategory.Success;
                case var value when (int)value >= 300 && (int)value <= 399:
                    return ResponseCategory.Redirected;
                case var value when (int)value >= 400 && (int)value <= 499:

                    switch (httpResponse.StatusCode)
                    {
                        // 409 Conflict is split out from other 4xx codes as Conflict.
                        case HttpStatusCode.Conflict:
                            return ResponseCategory.Conflict;
                        default:
                            return ResponseCategory.ClientError;
                    }

                case var value when (int)value >= 500 && (int)value <= 599:
                    return ResponseCategory.ServerError;
                // Codes outside 100 to 599, such as 0 or -1, end up here.
                default:
                    return ResponseCategory.Unknown;
            }
        }
        #endregion
    }
}
