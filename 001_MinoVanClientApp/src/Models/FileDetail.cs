/*
 * Describes a meeting file to fetch: the meeting, an optional file id, whether the file is the
 * minutes, the tenant and the users involved. The meeting id, minutes flag and tenant can only be
 * set through the constructor.
 */
using MinoVan.Client.App.ViewModels;
using System;
using System.Collections.Generic;

namespace MinoVan.Client.App.Models
{
    public class FileDetail: BasePropertyChanged
    {
        public Guid MeetingId { get; private set; }
        public string MeetingTitle { get; set; }
        public Guid? FileId { get; set; }
        public bool IsMinutes { get; private set; }
        public int TenantId { get; private set; }
        public List<User> Users { get; set; }
        public FileDetail(Guid meetingId, string meetingTitle, Guid? fileId, bool isMinutes, int tenantId, List<User> users)
        {
            MeetingId = meetingId;
            MeetingTitle = meetingTitle;
            FileId = fileId;
            IsMinutes = isMinutes;
            TenantId = tenantId;
            Users = users;
        }

        public string FileName
        {
            get
            {
                // Names files the same way as DownloadInfo: with no file id the name is
                // minutes.pdf, otherwise it is the id followed by .pdf.
                string name = "minutes.pdf";
                if(FileId != null)
                {
                    name = FileId.ToString() + ".pdf";
                }

                return name;
            }
        }        
    }
}
