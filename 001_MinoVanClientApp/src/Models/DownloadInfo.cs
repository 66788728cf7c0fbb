/*
 * Describes one file to download: its URL, access token, relative path, tenant and file detail.
 */
using MinoVan.Client.App.ViewModels;
using System;

namespace MinoVan.Client.App.Models
{
    public class DownloadInfo: BasePropertyChanged
    {
        public Guid? AttachmentId { get; set; }
        public string DownloadUrl { get; set; }
        public string AccessToken { get; set; }
        public string RelativePath { get; set; }
        public int TenantId { get; set; }
        public FileDetail FileDetail { get; set; }
        public string FileName
        {
            get
            {
                // Without an attachment id the name falls back to minutes.pdf. With an id, the
                // name is the id in standard Guid text followed by .pdf.
                string name = "minutes.pdf";
                if (AttachmentId != null)
                {
                    name = AttachmentId.ToString() + ".pdf";
                }

                return name;
            }
        }       
    }
}
