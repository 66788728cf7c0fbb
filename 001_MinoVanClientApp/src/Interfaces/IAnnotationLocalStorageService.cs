/*
 * Declares disposable local storage for XFDF PDF annotations. The members save, remove and mark
 * annotations as synced with a date, merge a remote list into the annotations of one entity, query
 * all, synced or unsynced entries of an entity, and clear deleted ones.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MinoVan.Models.Shared.Annotation;

namespace MinoVan.Client.App.Interfaces
{
    public interface IAnnotationLocalStorageService : IDisposable
    {
        Task Save(XfdfPdfAnnotation annotation);
        void Remove(Guid annotationId);
        Task SaveSyncedAnnotation(XfdfPdfAnnotation annotation, DateTimeOffset syncDate);
        Task MergeAnnotations(Guid entityId, IEnumerable<XfdfPdfAnnotation> remoteAnnotations);
        Task<List<XfdfPdfAnnotation>> Get(Guid entityId);
        Task<List<XfdfPdfAnnotation>> GetUnsynced(Guid entityId, bool onlyByAuthor);
        Task<List<XfdfPdfAnnotation>> GetSynced(Guid entityId);
        Task ClearDeletedAnnotations(Guid entityId);
        /// <summary>
        /// Receives the signed-in user's email once, rather than on each call.
        /// </summary>
        void SetParams(string currentSignedInUserEmail);
    }
}
