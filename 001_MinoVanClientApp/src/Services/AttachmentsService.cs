/*
 * Fetches a meeting's attachment list from the server through the inherited GetRequest and caches
 * each non-null result by meeting id.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace MinoVan.Client.App.Services
{
    public class AttachmentsService : MinoVanService
    {
        #region Const
        // Use the formatString to replace the version info {0} must be version number
        private string _getAttachmentsOnMeetingUrl = "/api/{0}/Attachments/Get?meetingId={1}";   // GetRequest
        private string _downloadUrl = "/api/1.2.0/Attachment/DownloadFile";                      // PostRequest
        private string _downloadThumbnailsUrl = "/api/1.2.0/Attachment/DownloadThumbnails";   // PostRequest
        #endregion

        public AttachmentsService()
        {
        }

        /// <summary>
        /// Because the method is async, a null meetingId surfaces as an ArgumentNullException on
        /// the returned task, not at the call. Success here means StatusCode OK, not IsSuccessful;
        /// any other outcome returns null and leaves the cache untouched.
        /// </summary>
        public async Task<IEnumerable<Attachment>> GetAttachmentsByMeetingId(Guid? meetingId)
        {
            IEnumerable<Attachment> retVal = null;
            if (meetingId == null)
                throw new ArgumentNullException("meetingId");

            var url = string.Format(_getAttachmentsOnMeetingUrl, "1.2.0", meetingId);
            var resultData = await GetRequest<IEnumerable<Attachment>>(url);
            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                retVal = resultData.Result;
                if (retVal != null)
                {
                    CacheHelper.Add($"Attachments_By_MeetingId_{meetingId}", retVal);
                }
            }
            return retVal;
        }
    }
}
