/*
 * Bundles annotations with a tenant number, an entity Guid and an attachment kind. The constructor
 * sets nothing, so Annotations starts null.
 */
using MinoVan.Models.Shared.Enums;
using System;
using System.Collections.Generic;

namespace MinoVan.Models.Shared.Annotation
{
    public class SyncRemoteAnnotations
    {
        public int TenantId { get; set; }
        public Guid EntityId { get; set; }
        public AttachmentType AttachmentType { get; set; } 
        public List<PdfAnnotation> Annotations { get; set; }
        public SyncRemoteAnnotations()
        {

        }
    }
}
