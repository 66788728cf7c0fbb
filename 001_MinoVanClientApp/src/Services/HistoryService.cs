/*
 * Fetches the history items of one meeting type from the server. On a 200 OK with a non-null body,
 * it stores them in CacheHelper under a key built from the meeting type id. On any other outcome
 * it returns null and leaves the cache as it was.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MinoVan.Client.App.Services
{
   public class HistoryService : MinoVanService
    {
        private IPreferencesService _preferencesService { get; set; }

        /// <summary>
        /// Read once in the constructor from the logged-in user's preferences; when the resolved
        /// service is PreferencesService and nothing is stored, the value is 1.
        /// </summary>
        private int _cachedDataDaysExpireIn { get; set; }

        private string _getMeetingTypeHistoryUrl = "/api/1.2.0/MeetingTypeHistory/Get?meetingTypeId=";

        public HistoryService()
        {
            _preferencesService = DependencyService.Resolve<IPreferencesService>();

            _cachedDataDaysExpireIn = _preferencesService.GetCachedDays("CachedDataExpireIn", MinoVanContext.Instance.GetLoginUserEmail);
        }

        public async Task<IEnumerable<MeetingTypeHistoryItem>> GetMeetingHistoryByMeetingTypeId(Guid? meetingTypeId)
        {
            IEnumerable<MeetingTypeHistoryItem> retVal = null;

            if (meetingTypeId == null)
                throw new ArgumentNullException(nameof(meetingTypeId));

            // The nullable Guid is appended in its standard hyphenated form as the query value,
            // and a null id has already thrown above.
            var url = _getMeetingTypeHistoryUrl + meetingTypeId;

            var resultData = await GetRequest<IEnumerable<MeetingTypeHistoryItem>>(url);

            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                retVal = resultData.Result;
                if (retVal != null)
                {
                    
                    CacheHelper.Add<IEnumerable<MeetingTypeHistoryItem>>($"History_By_MeetingTypeId_{meetingTypeId}", retVal);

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
    }
}
