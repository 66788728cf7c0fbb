/*
 * Fetches one meeting type's tasks from the server's open-tasks endpoint, keeps those not yet
 * approved or completed, and caches that filtered list under a key built from the meeting type id.
 * The HTTP request itself comes from the inherited MinoVanService.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Models;
using MinoVan.Models.Shared.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace MinoVan.Client.App.Services
{
    /// <summary>
    /// Class AllOpenTasksService.
    /// </summary>
    /// <seealso cref="MinoVan.Client.App.Services.MinoVanService" />
    public class AllOpenTasksService : MinoVanService
    {
        /// <summary>
        /// The meeting type id is appended straight after the trailing "=", so this text must stay
        /// the final query parameter.
        /// </summary>
        private string _getOpenTasksUrl = "/api/1.2.0/Tasks/GetOpenTasks?meetingTypeId=";

        public AllOpenTasksService()
        {
        }

        /// <summary>
        /// Gets the meeting all open tasks by meeting type identifier.
        /// </summary>
        /// <param name="meetingTypeId">The meeting type identifier.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">meetingTypeId</exception>
        public async Task<IEnumerable<MinoVanTask>> GetMeetingAllOpenTasksByMeetingTypeId(Guid? meetingTypeId)
        {
            IEnumerable<MinoVanTask> retVal = null;
            if (meetingTypeId == null)
                throw new ArgumentNullException(nameof(meetingTypeId));

            // A Guid formats in its default hyphenated form here.
            string url = $"{_getOpenTasksUrl}{meetingTypeId}";
            var resultData = await GetRequest<IEnumerable<MinoVanTask>>(url, "").ConfigureAwait(true);

            // A missing response or any status other than 200 skips both filtering and caching, so
            // the method returns null.
            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                retVal = resultData.Result;

                if (retVal != null)
                {
                    // Approved and Completed tasks are dropped; every other status is kept.
                    IEnumerable<MinoVanTask> filterdAllOpenTask = retVal.Where(allOpenTasks => allOpenTasks.Status != Status.Approved &&
                        !(allOpenTasks.Status == Status.Completed));

                    retVal = filterdAllOpenTask;
                    // The filter is lazy, so ToList takes a snapshot for the cache, while the
                    // returned value stays a query that re-runs on each enumeration.
                    CacheHelper.Add($"AllOpenTasks_By_MeetingTypeId_{meetingTypeId}", filterdAllOpenTask.ToList());
                }
            }

            // Null when the request failed or the server returned no list; otherwise the filtered
            // tasks.
            return retVal;
        }
    }
}
