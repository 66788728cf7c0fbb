/*
 * Stores PDF annotations for one signed-in user in the app's local database and reconciles them
 * with the server's copy. Each row keeps ids, attachment, author, modification, deletion and sync
 * times as columns beside a JSON copy of the annotation, and the conversions keep those columns
 * authoritative. SetParams must run first, since the stored email keys every read and write.
 * AnnotationSyncService calls GetUnsynced, then SaveSyncedAnnotation for pushed rows, then
 * MergeAnnotations and Get.
 */
using MinoVan.Client.App.Data;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Utilities;
using MinoVan.Client.App.ViewModels;
using MinoVan.Models.Shared.Annotation;
using MinoVan.Models.Shared.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MinoVan.Client.App.Services
{
    public class AnnotationLocalStorageService : IAnnotationLocalStorageService, IDisposable
    {
        /// <summary>
        /// Used both as the SignedInKey column and as the user argument to every
        /// AnnotationOperations call, so rows saved under one email are not returned under another.
        /// </summary>
        private string _currentSignedInUserEmail { get; set; }

        public AnnotationLocalStorageService() { }

        public void SetParams(string currentSignedInUserEmail)
        {
            _currentSignedInUserEmail = currentSignedInUserEmail;
        }

        /// <summary>
        /// Completes once the row is written and annotation.Id is set, so a sync awaited after it
        /// reads the saved row.
        /// </summary>
        public async Task Save(XfdfPdfAnnotation annotation)
        {
            var annotationItem = convertToDbAnnotation(annotation);
            int id = await AnnotationOperations.SaveAnnotationAsync(App.Database, annotationItem, _currentSignedInUserEmail);
            annotation.Id = id;
        }

        public async void Remove(Guid annotationId)
        {
            await AnnotationOperations.DeleteAnnotationAsync(App.Database, annotationId, _currentSignedInUserEmail);
        }

        public async Task SaveSyncedAnnotation(XfdfPdfAnnotation annotation, DateTimeOffset syncDate)
        {
            var annotationItem = convertToDbAnnotation(annotation);
            // Stamping Synced with the push time keeps this row out of GetUnsynced until its
            // TimeLastModified moves past that time.
            annotationItem.Synced = syncDate;
            await AnnotationOperations.SaveAnnotationAsync(App.Database, annotationItem, _currentSignedInUserEmail);
        }

        /// <summary>
        /// With an empty remote list the upsert is skipped but the removal still runs, so every
        /// synced, non-deleted local annotation for the entity is marked deleted.
        /// </summary>
        public async Task MergeAnnotations(Guid entityId, IEnumerable<XfdfPdfAnnotation> remoteAnnotations)
        {
            // call update or save
            if (remoteAnnotations.Any()) await insertOrUpdateAnnotationsFromRemote(remoteAnnotations);
            // remove the others
            await removeAnnotationsNotInRemote(entityId, remoteAnnotations);
        }

        public async Task<List<XfdfPdfAnnotation>> Get(Guid entityId)
        {
            var annotationItems = await AnnotationOperations.GetAnnotationsAsync(App.Database, entityId, _currentSignedInUserEmail);
            return annotationItems.Select(a => convertFromDbAnnotation(a)).ToList();
        }

        /// <summary>
        /// Returns rows never synced or edited after their last sync; e.g. Synced 10:00 with
        /// TimeLastModified 10:05 qualifies, equal times do not. Unlike Get and GetSynced it passes
        /// true as the last query argument.
        /// </summary>
        public async Task<List<XfdfPdfAnnotation>> GetUnsynced(Guid entityId, bool onlyByAuthor)
        {
            // get all annotations
            var annotationItems = await AnnotationOperations.GetAnnotationsAsync(App.Database, entityId, _currentSignedInUserEmail, true);
            // filter for unsynced or modified annotations
            return annotationItems.Where(a => a.Synced == null || a.Synced < a.TimeLastModified).Select(a => convertFromDbAnnotation(a)).ToList();
        }

        /// <summary>
        /// Any row with a sync stamp counts, even one edited since; removeAnnotationsNotInRemote
        /// relies on this to consider only rows the server has seen.
        /// </summary>
        public async Task<List<XfdfPdfAnnotation>> GetSynced(Guid entityId)
        {
            // get all annotations
            var annotationItems = await AnnotationOperations.GetAnnotationsAsync(App.Database, entityId, _currentSignedInUserEmail);
            // filter for synced annotations
            return annotationItems.Where(a => a.Synced != null).Select(a => convertFromDbAnnotation(a)).ToList();
        }

        public async Task ClearDeletedAnnotations(Guid entityId)
        {
            await AnnotationOperations.ClearDeletedAnnotationsAsync(App.Database, entityId, _currentSignedInUserEmail);
        }

        /// <summary>
        /// The JSON supplies the annotation body; the row's Id, Deleted and TimeLastModified then
        /// overwrite whatever the JSON held.
        /// </summary>
        private XfdfPdfAnnotation convertFromDbAnnotation(AnnotationItem annotationItem)
        {
            // Deserialize Xfdf
            var xfdfAnnotation = JsonSerializer.Deserialize<XfdfPdfAnnotation>(annotationItem.AnnotationJson);
            // Convert Data Object
            xfdfAnnotation.Id = annotationItem.Id;
            xfdfAnnotation.Deleted = annotationItem.Deleted;
            xfdfAnnotation.TimeLastModified = annotationItem.TimeLastModified;
            return xfdfAnnotation;
        }

        private AnnotationItem convertToDbAnnotation(XfdfPdfAnnotation annotation)
        {
            // An AnnotationViewModel is reused as is; a plain annotation is wrapped, with the flag
            // true when its author email matches the signed-in email ignoring case. Only the
            // CleanCopy result is serialized into AnnotationJson.
            var annotationViewModel = annotation as AnnotationViewModel ?? new AnnotationViewModel(annotation, null, string.Equals(annotation.AuthorEmail, _currentSignedInUserEmail, StringComparison.InvariantCultureIgnoreCase));
            var cleanedAnn = annotationViewModel.CleanCopy();
            // Synced is left unset here; SaveSyncedAnnotation and
            // insertOrUpdateAnnotationsFromRemote stamp it afterwards. AttachmentType is fixed to
            // Attachment and EntityId comes from AttachmentId.
            return new AnnotationItem()
            {
                Id = annotation.Id,
                SignedInKey = _currentSignedInUserEmail,
                LocalIdentifier = annotation.LocalIdentifier,
                UniqueIdentifier = annotation.UniqueIdentifier,
                EntityId = annotation.AttachmentId,
                AttachmentType = AttachmentType.Attachment,
                AuthorEmail = annotation.AuthorEmail,
                TimeLastModified = annotation.TimeLastModified,
                Deleted = annotation.Deleted,
                AnnotationJson = JsonSerializer.Serialize(cleanedAnn)
            };
        }

        private async Task insertOrUpdateAnnotationsFromRemote(IEnumerable<XfdfPdfAnnotation> remoteAnnotations)
        {
            // One timestamp is shared by the whole batch, so all rows saved in this pass carry the
            // same Synced value.
            var syncDate = DateTimeOffset.UtcNow;
            foreach (var annotation in remoteAnnotations)
            {

                // try to find this annotation based on the local id
                var annotationItem = convertToDbAnnotation(annotation);
                annotationItem.Synced = syncDate;
                var existingItem = await AnnotationOperations.GetAnnotationAsync(App.Database, annotationItem.LocalIdentifier, _currentSignedInUserEmail);
                // if it exists -> update
                if (existingItem != null)
                {
                    // The remote copy is saved when the local row has no UniqueIdentifier yet, is
                    // older, or differs in being deleted; e.g. local 10:00 vs remote 10:05 saves,
                    // while equal times and deletion state skip the save and keep the row's
                    // earlier Synced stamp.
                    if (existingItem.UniqueIdentifier == Guid.Empty || existingItem.TimeLastModified < annotationItem.TimeLastModified || 
                        existingItem.Deleted.HasValue != annotationItem.Deleted.HasValue)
                        await AnnotationOperations.SaveAnnotationAsync(App.Database, annotationItem, _currentSignedInUserEmail);
                }
                // otherwise save it
                else
                {
                    await AnnotationOperations.SaveAnnotationAsync(App.Database, annotationItem, _currentSignedInUserEmail);
                }
            }
        }

        private async Task removeAnnotationsNotInRemote(Guid entityId, IEnumerable<XfdfPdfAnnotation> remoteAnnotations)
        {
            // get local annotations
            var localAnnotations = await GetSynced(entityId);
            // filter out the ones that aren't deleted
            var nonDeletedAnnotations = localAnnotations.Where(a => !a.Deleted.HasValue).ToList();
            // for each local annotation not in the remote one -> mark it as deleted
            foreach (var annotation in nonDeletedAnnotations)
            {
                // Presence is tested by StringId, and only synced, non-deleted rows are
                // candidates, so local rows never pushed survive a merge. The local row is marked
                // deleted by LocalIdentifier with a true flag.
                if (!remoteAnnotations.Any(a => a.StringId == annotation.StringId))
                    await AnnotationOperations.DeleteAnnotationAsync(App.Database, annotation.LocalIdentifier, _currentSignedInUserEmail, true);
            }
        }
        public void Dispose()
        {
        }
    }
}
