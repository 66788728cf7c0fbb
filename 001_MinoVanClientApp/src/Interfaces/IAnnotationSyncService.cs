/*
 * Declares an annotation sync step whose calls return annotation lists. SyncNow and
 * GetLocalAnnotations take no attachment argument; the attachment, user email and page heights
 * come through SetSyncSettings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MinoVan.Client.App.Models;
using MinoVan.Models.Shared.Annotation;

namespace MinoVan.Client.App.Interfaces
{
    public interface IAnnotationSyncService
    {
        Task<List<XfdfPdfAnnotation>> SyncNow(bool failSilently);
        Task<List<XfdfPdfAnnotation>> GetLocalAnnotations();
        void SetSyncSettings(AttachmentInfo attachmentInfo, string currentSignedInUserEmail, Dictionary<int, double> pageHeightList);
    }
}
