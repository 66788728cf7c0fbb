/*
 * Fetches one meeting's users through the inherited GetRequest call, caches a non-null OK result
 * under a key built from the meeting id, and returns the list. A non-OK status, a null response or
 * a null result gives an empty list instead.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.ViewModels;
using MinoVan.Client.App.Views;
using MinoVan.Models.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Net;

namespace MinoVan.Client.App.Services
{
    public class UserService : MinoVanService
    {

        string _getAllUsersUrl = "/api/1.2.0/Principals/GetAllUsers?meetingId=";
        public UserService()
        {
        }

        public async Task<List<User>> GetAllUserByMeetingId(Guid? meetingId)
        {
            IEnumerable<User> retVal = null;

            // The null check runs before any request is made.
            if (meetingId == null)
                throw new ArgumentNullException(nameof(meetingId));

            // The template has no {0} placeholder, so Format leaves it unchanged and the id text
            // is simply appended after "meetingId=".
            string url = string.Format(_getAllUsersUrl, "1.2.0") + meetingId;
            var resultData = await GetRequest<IEnumerable<User>>(url);

            // A null response object is handled like a non-OK status.
            if (resultData != null && resultData.StatusCode == System.Net.HttpStatusCode.OK)
            {
                retVal = resultData.Result;
                if (retVal != null)
                {
                    // The cached list comes from its own ToList call, so it is a separate list
                    // from the one returned.
                    CacheHelper.Add(string.Format("AllUsers_By_MeetingTypeId_{0}", meetingId), retVal.ToList());
                }
                else
                {

                }
            }
            else
            {

            }
            // When the status is not OK or the result is null, retVal stays null and an empty
            // list is returned.
            return retVal?.ToList() ?? new List<User>();
        }
    }
}
