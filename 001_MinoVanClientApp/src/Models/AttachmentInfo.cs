/*
 * A small identity record for an attachment holding its id, file name, type and tenant. All four
 * are set through the one constructor and stay writable afterward.
 */
using MinoVan.Models.Shared.Enums;
using System;

namespace MinoVan.Client.App.Models
{
    public class AttachmentInfo
    {
        public AttachmentInfo(Guid id, string fileName, AttachmentType attachmentType, int tenantId)
        {
            Id = id;
            FileName = fileName;
            AttachmentType = attachmentType;
            TenantId = tenantId;
        }

        public Guid Id { get; set; }
        public int TenantId { get; set; }
        public AttachmentType AttachmentType { get; set; }

        public string FileName { get; set; }
    }
}
