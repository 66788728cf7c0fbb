/*
 * Fetches decisions from the API, either all of them or only those for one meeting. Each non-null
 * list returned with a 200 OK status is cached. Both methods return null for a non-OK response or
 * a null body instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using Xamarin.Forms;

namespace MinoVan.Client.App.Services
{
    public class DecisionsService : MinoVanService
    {
        IPreferencesService _preferencesService;

        int _cachedDataDaysExpireIn;

        /// <summary>
        /// Used as it stands only by GetAllDecisions, since GetDecisionsByMeetingId builds its own
        /// URL with a meetingId query.
        /// </summary>
        string _getDecisionsUrl = $"/api/1.2.0/Decisions/Get";

        public DecisionsService()
        {
            _preferencesService = DependencyService.Resolve<IPreferencesService>();

            // Read once per instance from the logged-in user's preferences under the
            // CachedDataExpireIn key.
            _cachedDataDaysExpireIn = _preferencesService.GetCachedDays("CachedDataExpireIn", MinoVanContext.Instance.GetLoginUserEmail);
        }

        /// <summary>
        /// A null meetingId throws ArgumentNullException before any request is made. The meeting's
        /// list is cached under Decisions_By_MeetingId_ followed by its Guid.
        /// </summary>
        public async Task<IEnumerable<Decision>> GetDecisionsByMeetingId(Guid? meetingId)
        {
            IEnumerable<Decision> retVal = null;

            if (!meetingId.HasValue)
                throw new ArgumentNullException("meetingId");

            string url = $"/api/1.2.0/Decisions/Get?meetingId={meetingId}";

            ApiResult<IEnumerable<Decision>> resultData = await GetRequest<IEnumerable<Decision>>(url);

            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                retVal = resultData.Result;

                if (retVal != null)
                {

                    CacheHelper.Add<IEnumerable<Decision>>($"Decisions_By_MeetingId_{meetingId}", retVal);
                }
                else
                {
                    //Let caller handle
                }
            }
            else
            {
                //Error!!
            }

            return retVal;
        }

        /// <summary>
        /// Requests every decision with no filter and caches the list under the fixed AllDecisions
        /// key, which each successful call writes again.
        /// </summary>
        public async Task<IEnumerable<Decision>> GetAllDecisions()
        {
            IEnumerable<Decision> retVal = null;

            ApiResult<IEnumerable<Decision>> resultData = await GetRequest<IEnumerable<Decision>>(_getDecisionsUrl);

            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                retVal = resultData.Result;

                if (retVal != null)
                {

                    CacheHelper.Add<IEnumerable<Decision>>("AllDecisions", retVal);
                }
                else
                {
                    //Let caller handle
                }
            }
            else
            {
                //Error!!
            }

            return retVal;
        }

    }
}
