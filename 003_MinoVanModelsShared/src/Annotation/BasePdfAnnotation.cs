/*
 * Holds the fields every PDF annotation shares: identifiers, owning attachment and meeting, page,
 * kind, sharing scope and list, author, and created, modified and optional deleted times.
 */
using MinoVan.Models.Shared.Enums;
using System.Collections.Generic;
using System;

namespace MinoVan.Models.Shared.Annotation
{
    public class BasePdfAnnotation
    {
        /// <summary>
        /// All three Guid identifiers start as Guid.Empty, the same value as default(Guid);
        /// SharedList, Author and AuthorEmail stay null.
        /// </summary>
        public BasePdfAnnotation()
        {
            AttachmentId = Guid.Empty;
            MeetingId = Guid.Empty;
            UniqueIdentifier = Guid.Empty;
        }

        public int Id { get; set; }
        public Guid UniqueIdentifier { get; set; }
        public Guid AttachmentId { get; set; }
        public Guid MeetingId { get; set; }
        public int Page { get; set; }
        public AnnotationType Type { get; set; }
        public ShareType ShareType { get; set; }
        public List<string> SharedList { get; set; }
        public string Author { get; set; }
        public string AuthorEmail { get; set; }
        public DateTimeOffset Created { get; set; }
        public DateTimeOffset TimeLastModified { get; set; }
        /// <summary>
        /// Nullable; null means no deletion time is set.
        /// </summary>
        public DateTimeOffset? Deleted { get; set; }
    }
}
