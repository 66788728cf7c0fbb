/*
 * Carries a download's total length, bytes read so far and percentage to progress handlers.
 */
using System;
namespace MinoVan.Client.App.Services
{
    public class DownloadProgressUpdatedEventArgs : EventArgs
    {
        public int ContentLength { get; set; }
        public int BytesRead { get; set; }
        public double Percentage { get; set; }
    }
}
