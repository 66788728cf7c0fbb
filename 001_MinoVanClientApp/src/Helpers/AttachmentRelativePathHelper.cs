using MinoVan.Client.App.Models;
using Xamarin.Essentials;

namespace MinoVan.Client.App.Helpers
{
    public class AttachmentRelativePathHelper
    {
        /// <summary>
        /// Folder path relative to the attachment root, one folder for each meeting, e.g.
        /// "MinoVan/{meetingId}".
        /// </summary>
        public string GetFolderName(FileDetail fileDetail)
        {
            return $"MinoVan/{fileDetail.MeetingId}";
        }
    }
}
