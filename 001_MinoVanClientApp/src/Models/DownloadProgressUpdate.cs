/*
 * Pairs a download with its progress percentage; the int passed in is stored as a double.
 */
namespace MinoVan.Client.App.Models
{
    public class DownloadProgressUpdate
    {
        public DownloadInfo DownloadInfo;
        public double Percentage = 0;

        public DownloadProgressUpdate(int percentage, DownloadInfo downloadInfo)
        {
            Percentage = percentage;
            DownloadInfo = downloadInfo;
        }
    }
}
