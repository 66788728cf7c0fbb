/*
 * Downloads an attachment or meeting-minutes file with a WebClient into app storage, reporting
 * progress through OnProgressUpdate and the result through OnCompleted. SetAttachmentDownloadInfo
 * and SetMinutesInfo build the DownloadInfo whose URL, folder and token StartDownload uses.
 * Neither builder sets FileName, which StartDownload needs. While a download runs, its file name
 * sits in the shared LoadingAttachment collection until completion removes it. A failed download
 * has its file removed before failure is reported.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Services;
using MinoVan.Client.App.WebCallbackServices;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using Xamarin.Forms;
namespace MinoVan.Client.App.Utilities
{
    public class DownloadManager : MinoVanService
    {
        /// <summary>
        /// The placeholders are API version, query parameter name and id. For example, version
        /// 1.2.0, idProperty attachmentId and id 5 give
        /// /api/1.2.0/Attachment/DownloadFile?attachmentId=5.
        /// </summary>
        private string _downloadFileUrl = "/api/{0}/Attachment/DownloadFile?{1}={2}";
        /// <summary>
        /// Holds the last reported attachment id and percentage pair, so the same percentage is not
        /// reported twice.
        /// </summary>
        private string lastUpdate;
        private AttachmentRelativePathHelper _attachmentRelativePath;

        /// <summary>
        /// Holds the client of the most recent StartDownload, and the completion handler disposes
        /// whichever client this field then refers to.
        /// </summary>
        private WebClient webClient;

        public Action<DownloadProgressUpdate> OnProgressUpdate;
        public Action<DownloadResult> OnCompleted;

        public DownloadManager()
        {
            _attachmentRelativePath = new AttachmentRelativePathHelper();
        }

        public void StartDownload(DownloadInfo downloadInfo)
        {
            MinoVanContext.Instance.LoadingAttachment.Add(downloadInfo.FileName);

            var fileFolder = SharedUtilityFunctions.GetFullPath(downloadInfo.RelativePath, null);
            if (!Directory.Exists(fileFolder))
                Directory.CreateDirectory(fileFolder);

            var localPath = Path.Combine(fileFolder, downloadInfo.FileName);

            webClient = new WebClient();

            webClient.Headers.Add("Authorization", "bearer " + downloadInfo.AccessToken);

            // downloadInfo is passed as user state, so both handlers read it back from
            // e.UserState.
            webClient.DownloadFileAsync(new Uri(new Uri(MinoVanContext.Instance.BaseUri), downloadInfo.DownloadUrl), localPath, downloadInfo);

            webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
            webClient.DownloadFileCompleted += WebClient_DownloadCompleted;
        }

        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // The total comes from the Content-Length header, and with no header no progress is
            // reported.
            var contentLength = ((WebClient)sender).ResponseHeaders["Content-Length"];
            if (contentLength == null) return;
            var totalBytes = double.Parse(contentLength);

            var bytesReceived = Convert.ToDouble(e.BytesReceived);
            // For example, 512000 of 2048000 bytes gives 25. Convert.ToInt16 rounds, so anything
            // up to 0.5 percent becomes 0 and is skipped below.
            var percentage = Convert.ToInt16((bytesReceived / totalBytes) * 100);

            if (percentage == 0) return;

            var downloadInfo = (DownloadInfo)e.UserState;

            if (lastUpdate != downloadInfo.AttachmentId.ToString() + "_" + percentage.ToString())
            {
                lastUpdate = downloadInfo.AttachmentId.ToString() + "_" + percentage.ToString();
                OnProgressUpdate.Invoke(new DownloadProgressUpdate(percentage, downloadInfo));
            }
        }

        private void WebClient_DownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var downloadInfo = (DownloadInfo)e.UserState;
            MinoVanContext.Instance.LoadingAttachment.Remove(downloadInfo.FileName);
            webClient.Dispose();

            // On error the file is removed by its relative path and failure is reported with a
            // null path.
            if (e.Error != null)
            {
                DeleteAttachment(downloadInfo);

                OnCompleted.Invoke(new DownloadResult(false, downloadInfo, null));
            }
            else
            {
                // This returned path is "MinoVan" combined with the relative path, after leading
                // slashes are trimmed, and the file name.
                var localPath = Path.Combine("MinoVan", downloadInfo.RelativePath.TrimStart('/'), downloadInfo.FileName);
                OnCompleted.Invoke(new DownloadResult(true, downloadInfo, localPath));
            }
        }

        private void DeleteAttachment(DownloadInfo downloadInfo)
        {
            try
            {
                var fileService = new FileStorageService();

                // Leading slashes are trimmed and a forward slash joins folder and name. Removal
                // errors are logged, not thrown.
                var filePath = downloadInfo.RelativePath.TrimStart('/') + "/" + downloadInfo.FileName;

                fileService.RemoveFile(filePath);
            }
            catch (Exception ex)
            {
                var loggerService = Xamarin.Forms.DependencyService.Resolve<ILoggerService>();
                loggerService.LogError("Cannot delete incorrect downloaded file", ex);
            }
        }

        public DownloadInfo SetAttachmentDownloadInfo(Attachment attachment, FileDetail fileDetail, string accessToken, string idProperty)
        {
            var downloadInfo = new DownloadInfo
            {
                AccessToken = accessToken,
                AttachmentId = attachment.Id,
                TenantId = attachment.TenantId,
                DownloadUrl = string.Format(this._downloadFileUrl, "1.2.0", idProperty, attachment.Id),
                RelativePath = _attachmentRelativePath.GetFolderName(fileDetail),
            };
            return downloadInfo;
        }


        /// <summary>
        /// Uses the same URL pattern but with the meeting id. AttachmentId is null and TenantId is
        /// not set.
        /// </summary>
        public DownloadInfo SetMinutesInfo(FileDetail fileDetail, string accessToken, string idProperty)
        {
            var downloadInfo = new DownloadInfo
            {
                AccessToken = accessToken,
                AttachmentId = null,
                DownloadUrl = string.Format(this._downloadFileUrl, "1.2.0", idProperty, fileDetail.MeetingId),
                RelativePath = _attachmentRelativePath.GetFolderName(fileDetail)
            };

            return downloadInfo;
        }

        
    }

    
}
