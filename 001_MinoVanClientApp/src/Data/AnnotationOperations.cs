/*
 * Extension methods on AppDatabase that read and write annotation rows in the local SQLite table.
 * Every query except ClearOldAnnotationsAsync filters by SignedInKey, and single rows are matched
 * by LocalIdentifier. Deleting a row whose Synced is null removes it outright; a row with Synced
 * set is kept, with Deleted stamped. Such stamped rows remain until ClearDeletedAnnotationsAsync
 * or ClearOldAnnotationsAsync purges them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MinoVan.Client.App.Models;

namespace MinoVan.Client.App.Data
{
    public static class AnnotationOperations
    {
        public static Task<List<AnnotationItem>> GetAnnotationsAsync(this AppDatabase database, Guid entityId, string signedInKey, bool onlyByAuthor = false)
        {
            // onlyByAuthor narrows the result to rows whose AuthorEmail equals signedInKey; when
            // it is false, that clause holds for every row. Rows with Deleted set are returned
            // too.
            return database.Context.Table<AnnotationItem>().Where(a => a.EntityId == entityId && a.SignedInKey == signedInKey && (!onlyByAuthor || a.AuthorEmail == signedInKey)).ToListAsync();
        }

        public static Task<AnnotationItem> GetAnnotationAsync(this AppDatabase database, Guid localIdentifier, string signedInKey)
        {
            return database.Context.Table<AnnotationItem>().Where(i => i.LocalIdentifier == localIdentifier && i.SignedInKey == signedInKey).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Acts as an upsert. An existing row with the same LocalIdentifier and key gets only
        /// TimeLastModified, Deleted, AnnotationJson, UniqueIdentifier and a non-null Synced copied
        /// over, and its other columns stay. Otherwise the passed object is inserted with whatever
        /// SignedInKey it carries, so it must already match signedInKey to be found later. Returns
        /// the affected-row count.
        /// </summary>
        public static async Task<int> SaveAnnotationAsync(this AppDatabase database, AnnotationItem annotation, string signedInKey)
        {
            var savedAnnotation = await database.Context.Table<AnnotationItem>().Where(i => i.LocalIdentifier == annotation.LocalIdentifier && i.SignedInKey == signedInKey).FirstOrDefaultAsync();
            if (savedAnnotation != null)
            {
                savedAnnotation.TimeLastModified = annotation.TimeLastModified;
                savedAnnotation.Deleted = annotation.Deleted;
                savedAnnotation.AnnotationJson = annotation.AnnotationJson;
                savedAnnotation.UniqueIdentifier = annotation.UniqueIdentifier;
                // A null Synced on the incoming item never clears an existing sync stamp.
                if (annotation.Synced != null)
                    savedAnnotation.Synced = annotation.Synced;
                return await database.Context.UpdateAsync(savedAnnotation);
            }
            return await database.Context.InsertAsync(annotation);
        }
        
        public static async Task DeleteAnnotationAsync(this AppDatabase database, Guid annotationId, string signedInKey, bool alreadyDeletedOnRemote = false)
        {
            var savedAnnotation = await database.Context.Table<AnnotationItem>().Where(i => i.LocalIdentifier == annotationId && i.SignedInKey == signedInKey).FirstOrDefaultAsync();
            // A missing row is ignored.
            if (savedAnnotation == null)
                return;
            // Only a row never marked as synced is removed outright.
            if (savedAnnotation.Synced == null)
                await database.Context.DeleteAsync(savedAnnotation);
            else
            {
                // A synced row stays with Deleted and TimeLastModified set to now, so it can still
                // be listed or purged later.
                savedAnnotation.Deleted = DateTimeOffset.UtcNow;
                savedAnnotation.TimeLastModified = DateTimeOffset.UtcNow;
                // alreadyDeletedOnRemote also stamps Synced with the current time.
                if (alreadyDeletedOnRemote)
                    savedAnnotation.Synced = DateTimeOffset.UtcNow;
                await database.Context.UpdateAsync(savedAnnotation);
            }
        }

        public static async Task ClearDeletedAnnotationsAsync(this AppDatabase database, Guid entityId, string signedInKey)
        {
            // Purges every row with Deleted set for this entity and key, whether synced or not,
            // using bound parameters.
            await database.Context.ExecuteAsync("DELETE FROM [AnnotationItem] WHERE [EntityId] = ? AND [SignedInKey] = ? AND [Deleted] IS NOT NULL", entityId, signedInKey);
        }
        
        public static async Task ClearOldAnnotationsAsync(this AppDatabase database, DateTimeOffset clearBefore)
        {
            // Spans all signed-in keys and removes rows whose TimeLastModified is below
            // clearBefore's tick count. Rows with a null Synced stay whatever their age.
            var query = $"DELETE FROM [AnnotationItem] WHERE [TimeLastModified] < {clearBefore.Ticks} AND [Synced] IS NOT NULL";
            await database.Context.ExecuteAsync(query);
        }
    }
}
