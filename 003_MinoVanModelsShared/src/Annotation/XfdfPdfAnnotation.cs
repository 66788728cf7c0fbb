/*
 * Stores an annotation as an XFDF string plus a text StringId. It is built by copying another
 * XfdfPdfAnnotation or from a PdfAnnotation whose GetStringId supplies the StringId. Both paths
 * copy only the base fields through setProperties, so text, stroke and geometry from a
 * PdfAnnotation are not carried over.
 */
namespace MinoVan.Models.Shared.Annotation
{
    using System;
    public class XfdfPdfAnnotation : BasePdfAnnotation
    {
        public XfdfPdfAnnotation()
        {

        }

        public XfdfPdfAnnotation(XfdfPdfAnnotation annotation)
        {
            XFDFString = annotation.XFDFString;
            StringId = annotation.StringId;
            setProperties(annotation);
        }

        /// <summary>
        /// StringId is either the "name" property or "UniqueIdentifier_AuthorEmail", as GetStringId
        /// decides.
        /// </summary>
        public XfdfPdfAnnotation(PdfAnnotation annotation, string xfdfString)
        {
            XFDFString = xfdfString;
            StringId = annotation.GetStringId();

            setProperties(annotation);
        }

        private void setProperties(BasePdfAnnotation annotation)
        {
            Id = annotation.Id;
            UniqueIdentifier = annotation.UniqueIdentifier;
            AttachmentId = annotation.AttachmentId;
            MeetingId = annotation.MeetingId;
            Page = annotation.Page;
            Type = annotation.Type;
            Created = annotation.Created;
            TimeLastModified = annotation.TimeLastModified;
            Author = annotation.Author;
            AuthorEmail = annotation.AuthorEmail;
            ShareType = annotation.ShareType;
            // Assigns the list reference, so both objects point to the same list.
            SharedList = annotation.SharedList;
            Deleted = annotation.Deleted;
        }

        public string XFDFString { get; set; }
        public string StringId { get; set; }
        /// <summary>
        /// Parses the text before the first underscore as a Guid on every read. StringId must be
        /// non-null and start with Guid text, or this throws.
        /// </summary>
        public Guid LocalIdentifier => new Guid(StringId.Split('_')[0]);
    }

}
