/*
 * Fetches tasks either for one meeting or for all meetings, caching each non-null 200 OK result
 * through CacheHelper. The all-tasks call removes completed tasks before caching and returning
 * them.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Models.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MinoVan.Client.App.Services
{
    public class TasksService : MinoVanService
    {
        private string _getTaskUrl = "/api/1.2.0/Tasks/Get?taskId=0";

        private string _getTasksUrl = $"/api/1.2.0/Tasks/Get";

        public TasksService()
        {
        }

        /// <summary>
        /// To get all task based on the  Meeting Id
        /// </summary>
        /// <param name="meetingId"></param>
        /// <returns></returns>
        public async Task<IEnumerable<MinoVanTask>> GetAllTasksByMeetingId(Guid? meetingId)
        {
            IEnumerable<MinoVanTask> retVal = null;

            if (meetingId == null)
                throw new ArgumentNullException(nameof(meetingId));

            // The meeting id goes into the query in its hyphenated Guid form.
            var url = $"/api/1.2.0/Tasks/Get?meetingId={meetingId}";

            var resultData = await GetRequest<IEnumerable<MinoVanTask>>(url);

            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                retVal = resultData.Result;
                if (retVal != null)
                {
                    // Cached under one key per meeting, so each meeting's tasks are kept apart.
                    CacheHelper.Add<IEnumerable<MinoVanTask>>($"AllTasks_By_MeetingId_{meetingId}", retVal);
                }

            }
            return retVal;
        }
        public async Task<IEnumerable<MinoVanTask>> GetAllTasks()
        {
            IEnumerable<MinoVanTask> retVal = null;


            var resultData = await GetRequest<IEnumerable<MinoVanTask>>(_getTasksUrl); if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                retVal = resultData.Result;
                if (retVal != null)
                {

                    //remove all closed tasks
                    IEnumerable<MinoVanTask> filterdAllTask =  retVal.Where(allOpenTasks => !(allOpenTasks.Status == MinoVan.Models.Shared.Enums.Status.Completed));
                    // The returned sequence is the lazy filter, while the cache gets a
                    // materialized list. With three tasks of which one is Completed, both hold the
                    // other two.
                    retVal = filterdAllTask;
                    CacheHelper.Add<List<MinoVanTask>>("AllTasks", filterdAllTask.ToList());
                }

            }
            // Null when the request fails or returns no body; otherwise it holds only tasks that
            // are not Completed.
            return retVal;

        }
    }


}
