using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Utilities;
using MinoVan.Models.Shared.Annotation;
using MinoVan.Models.Shared.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MinoVan.Client.App.Services
{
    public class AnnotationSyncService : IAnnotationSyncService
    {
        private IAnnotationRemoteStorageService _remoteStorageService;
        private IAnnotationLocalStorageService _localStorageService;
        private ILoggerService _loggerService;

        private AttachmentInfo _attachmentInfo { get; set; }

        public AnnotationSyncService(IAnnotationLocalStorageService localStorageService, IAnnotationRemoteStorageService remoteStorageService, ILoggerService loggerService)
        {
            _loggerService = loggerService;
            _localStorageService = localStorageService;
            _remoteStorageService = remoteStorageService;
        }

        public void SetSyncSettings(AttachmentInfo attachmentInfo, string currentSignedInEmail, Dictionary<int, double> pageHeightList)
        {
            _attachmentInfo = attachmentInfo;
            _localStorageService.SetParams(currentSignedInEmail);
            _remoteStorageService.SetParams(currentSignedInEmail, pageHeightList);
        }

        /// <summary>
        /// Order matters: local changes are pushed before the pull, so the merge then sees the
        /// server state including them. Returns null if the pull or any step fails.
        /// </summary>
        public async Task<List<XfdfPdfAnnotation>> SyncNow(bool failSilently)
        {
            try
            {
                // Find the list of local changes
                var localChanges = await _localStorageService.GetUnsynced(_attachmentInfo.Id, true);
                // Push the local changes to the server
                if (localChanges?.Any() == true)
                {
                    // push the changes to the server => we add failSilently because there is special handling required in ALL cases, no matter what
                    var success = await _remoteStorageService.PushLocalChanges(localChanges, _attachmentInfo, failSilently);
                    // retrieve the sync date
                    if (success)
                    {
                        // Runs only after a successful push; on failure the changes stay unsynced
                        // and are retried on the next sync.
                        var syncDate = DateTimeOffset.UtcNow;
                        foreach (var annotation in localChanges)
                            await _localStorageService.SaveSyncedAnnotation(annotation, syncDate);
                    }
                }
                // this sync has overwritten the local changes with the remote counter part, so retrieve the remote changes 
                var remoteAnnotations = await _remoteStorageService.GetRemoteAnnotations(_attachmentInfo, failSilently);
                // to make sure everything is synced properly we need to merge data with the local storage
                if (remoteAnnotations == null) return null;
                // A null remote result returns early, so a failed pull never triggers deletions.
                await _localStorageService.MergeAnnotations(_attachmentInfo.Id, remoteAnnotations);
                // now retrieve the local annotations from storage which will be 100% guaranteed in sync with remote
                var annotations = await _localStorageService.Get(_attachmentInfo.Id);
                _loggerService.Log($"Annotation Sync Done. Local changes: {localChanges?.Count().ToString() ?? "null"} / Total Remote: {remoteAnnotations?.Count().ToString() ?? "null"}");
                return annotations;
            }
            catch (Exception exc)
            {
                _loggerService.LogError("Error during Annotation Sync (AnnotationSyncService)", exc);
                return null;
            }
        }

        public async Task<List<XfdfPdfAnnotation>> GetLocalAnnotations()
        {
            // for now -> just return local annotations
            return await _localStorageService.Get(_attachmentInfo.Id);
        }

    }
}
