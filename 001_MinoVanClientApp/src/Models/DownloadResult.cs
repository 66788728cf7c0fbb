/*
 * Reports whether a download's file was saved and where; FilePath stays null when no path is
 * given.
 */
namespace MinoVan.Client.App.Models
{
    public class DownloadResult
    {
        public string FilePath;
        public DownloadInfo DownloadInfo;
        public bool FileSaved = false;

        public DownloadResult(bool fileSaved, DownloadInfo downloadInfo, string filePath = null)
        {
            FileSaved = fileSaved;
            DownloadInfo = downloadInfo;
            FilePath = filePath;
        }
    }
}
