/*
 * Gathers what attachment handling needs in one object: the relative path, the current and all
 * users, the base download URL, the preferred language, the tenant, the meeting and its overview
 * items.
 */
using MinoVan.Models.Shared.Enums;
using System;
using System.Collections.Generic;

namespace MinoVan.Client.App.Models
{
    public class AttachmentContext
    {
        public string RelativePath { get; set; }

        public List<User> AllUsers { get; set; }

        public User CurrentUser { get; set; }
        public string BaseDownloadUrl { get; set; }

        public string PreferredLanguage { get; set; }
        public int TenantId { get; set; }
        public Guid MeetingId { get; set; }
        public List<OverviewItem> OverviewItems { get; set; }
    }
}
