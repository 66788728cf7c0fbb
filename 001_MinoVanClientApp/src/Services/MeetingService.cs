/*
 * Loads meetings, meeting details and meeting types from the server, caches each non-null 200 OK
 * result through CacheHelper, and checks whether the user may read a given site. The filtered
 * meeting list is merged into the cached list rather than replacing it, so the cache builds up
 * meetings across different filters. CheckMeetingPermission first gets an extra access token for
 * the site's authority, using identity values from secure storage. It calls the permissions
 * endpoint only when that token is present.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Models.Filters;
using MinoVan.Client.App.Utilities;
using MinoVan.Models.Shared.Enums;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using static MinoVan.Client.App.Utilities.SharedUtilityFunctions;

namespace MinoVan.Client.App.Services
{
    public class MeetingService : MinoVanService
    {

        #region Properties

        IAuthenticationService _authenticationService;
        ISecureStorageService _secureStorage;
        private readonly string getMeetingsUrl = "/api/1.2.0/Meetings/GetFiltered";
        /// <summary>
        /// Takes the API version as the first placeholder and the meeting id as the second.
        /// </summary>
        private readonly string getMeetingByMeetingTypeIdUrl = "/api/{0}/Meetings/Get?meetingId={1}";
        private readonly string getMeetingTypesUrl = "/api/1.2.0/MeetingTypes/Get";
        private string _getPermissionsUrl = "/api/{0}/Permissions/Get?spHostUrl={1}";
        #endregion


        #region Constructor

        public MeetingService()
        {
             _secureStorage = DependencyService.Resolve<ISecureStorageService>();
            _authenticationService = DependencyService.Resolve<IAuthenticationService>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Get All Meetings by Filter
        /// </summary>
        public async Task<IEnumerable<Meeting>> GetAllMeetingsByFilter(MeetingFillter meetingFillter)
        {
            IEnumerable<Meeting> retVal = null;

            if (meetingFillter == null)
                throw new ArgumentNullException(nameof(meetingFillter));

            var resultData = await PostRequest<IEnumerable<Meeting>>(new PostRequestValues(getMeetingsUrl,meetingFillter));

            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                retVal = resultData.Result;
                if (retVal != null)
                {
                    IEnumerable<Meeting> savedList = CacheHelper.Get<IEnumerable<Meeting>>("Meetings_By_Filter");
                    if (savedList != null)
                    {
                        // Server results come first, and cached meetings are kept only when no
                        // server meeting has the same Id. For example, server [A, B] and cache
                        // [old B, C] give [A, B, C], with the fresh B winning.
                        List<Meeting> merged = new List<Meeting>(retVal.ToList());
                        merged.AddRange(savedList.ToList().Where(m2 => retVal.ToList().All(m1 => m1.Id != m2.Id)));
                        CacheHelper.Add("Meetings_By_Filter", merged);
                    }
                    else
                    {
                        CacheHelper.Add("Meetings_By_Filter", retVal);
                    }
                }
            }
            // Returns only the server results, not the merged list, and null when the request
            // failed or returned nothing.
            return retVal;
        }

        /// <summary>
        /// Get MeetingS with details Meeting based in the Id
        /// </summary>
        public async Task<Meeting> GetMeetingDetails(Guid? meetingId)
        {
            Meeting retVal = null;

            if (meetingId == null)
                throw new ArgumentNullException("meetingId");

            var url = string.Format(getMeetingByMeetingTypeIdUrl, "1.2.0", meetingId);

            var resultData = await GetRequest<Meeting>(url);

            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                retVal = resultData.Result;
                if (retVal != null)
                {
                    
                    // Cached under one key per meeting id, so details for different meetings are
                    // kept apart.
                    CacheHelper.Add<Meeting>($"MeetingDetails_By_MeetingId_{meetingId}", retVal);
                    
                }
                else
                {
                    // A 200 OK with no body shows the server's error message to the user; a non-OK
                    // response returns null without an alert.
                    await Application.Current.MainPage.DisplayAlert("Error", resultData.ErrorMessage, "ok");
                }

            }
            else
            {
            }
            return retVal;
        }
                    

        public async Task<bool> CheckMeetingPermission(string hostUrl)
        {
            // The host URL is encoded because it travels as a query value inside the permissions
            // URL.
            var encodedUrl = WebUtility.UrlEncode(hostUrl);
            var url = string.Format(_getPermissionsUrl, "1.2.0", encodedUrl);

            string additionalToken = await GetToken(hostUrl);

            // Without the extra token the permissions endpoint is not called and the answer is
            // false.
            if (!string.IsNullOrEmpty(additionalToken))
            {
                var resultData = await GetRequest<bool>(url, additionalToken);

                if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
                {
                    // The server's boolean is returned as is, and any non-OK status also ends in
                    // false.
                    return resultData.Result;
                }
            }
            return false;
        }

        private async Task<string> GetToken(string hostUrl)
        {
            // Both identity values are read from secure storage under keys suffixed with the
            // logged-in user's email.
            string UserObjectId = await _secureStorage.Get("uniqueId_" + MinoVanContext.Instance.GetLoginUserEmail);
            string UserTenantId = await _secureStorage.Get("tenantId_" + MinoVanContext.Instance.GetLoginUserEmail);

            var msalConfig = MinoVanContext.Instance.GetMsalConfig(MsalAuthType.Login);
            msalConfig.UserObjectId = UserObjectId;
            msalConfig.UserTenantId = UserTenantId;
            msalConfig.UserDisplayableId = MinoVanContext.Instance.GetLoginUserEmail;

            // The scope is the site's scheme, host and port followed by "/AllSites.Read". The path
            // of hostUrl is dropped, so every site on one host shares one scope.
            msalConfig.Scopes = new[] { GetCorrectResource(hostUrl) + "/AllSites.Read" };
            
            msalConfig.ForceSilent = true;

            try
            {
                AuthenticationResult authenticationResult = await _authenticationService.AcquireToken(msalConfig);
                return authenticationResult?.AccessToken;
            }
            catch
            {
                // Any failure to get a token becomes null, which CheckMeetingPermission treats as
                // no permission.
                return null;
            }

        }
        private  string GetCorrectResource(string hostUrl)
        {
            // Throws for a null or relative URL; this call happens outside the try in GetToken, so
            // the exception reaches CheckMeetingPermission's caller.
            var uri = new Uri(hostUrl);
            return uri.GetLeftPart(UriPartial.Authority);
        }

        public async Task<IEnumerable<MinoVan.Client.App.Models.MeetingType>> GetMeetingTypes()
        {
            // Starts as an empty list, so a failed request returns an empty sequence, while a 200
            // OK with no body replaces it with null.
            IEnumerable<MinoVan.Client.App.Models.MeetingType> retVal = new List<MinoVan.Client.App.Models.MeetingType>();

            var url = string.Format(getMeetingTypesUrl);

            var resultData = await GetRequest<IEnumerable<MinoVan.Client.App.Models.MeetingType>>(url);

            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                retVal = resultData.Result;

                if (retVal != null)
                {
                    CacheHelper.Add<IEnumerable<MinoVan.Client.App.Models.MeetingType>>("MeetingType", retVal);
                }
                else
                {
                }
            }
            else
            {
            }

            return retVal;
        }
        #endregion
    }
}
