/*
 * An Annotation made on one attachment, linked by AttachmentId and its Attachment reference.
 */
using System;

namespace MinoVan.Client.App.Models
{
    public class AttachmentAnnotation : Annotation
    {
        public Guid AttachmentId { get; set; }
        public Attachment Attachment { get; set; }
    }
}
