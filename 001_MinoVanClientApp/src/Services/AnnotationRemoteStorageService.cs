/*
 * Exchanges a PDF attachment's annotations with the server through the inherited PostRequest,
 * converting between the server's PdfAnnotation form and XfdfPdfAnnotation. Conversion needs each
 * annotation's page height from the dictionary given to SetParams, so SetParams must be called
 * before either public method. The public methods wrap private workers, log any exception and turn
 * it into null or false; AnnotationSyncService treats a null fetch as a failed sync and stamps
 * local changes as synced only when the push returns true.
 */
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Utilities;
using MinoVan.Models.Shared.Annotation;
using MinoVan.Models.Shared.Enums;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MinoVan.Client.App.Services
{
    public class AnnotationRemoteStorageService : MinoVanService, IAnnotationRemoteStorageService, IDisposable
    {
        #region Constants
        /// <summary>
        /// Both endpoints take a SyncRemoteAnnotations body; reads send it without annotations,
        /// writes with them.
        /// </summary>
        private readonly string getAnnotationsUrl = "/api/1.2.0/Annotations/Get";
        private readonly string setAnnotationsUrl = "/api/1.2.0/Annotations/Set";
        private ILoggerService _loggerService;
        #endregion

        /// <summary>
        /// Keyed by page number; the value is handed to the converter for annotations on that page.
        /// </summary>
        private Dictionary<int, double> _pageHeightList { get; set; }
        private string _currentSignedInUserEmail { get; set; }

        public AnnotationRemoteStorageService(ILoggerService loggerService) 
        {
            _loggerService = loggerService;
        }

        public void SetParams(string currentSignedInUserEmail, Dictionary<int, double> pageHeightList)
        {
            _currentSignedInUserEmail = currentSignedInUserEmail;
            _pageHeightList = pageHeightList;
        }

        /// <summary>
        /// Returns null when the request fails or throws, and an empty list when the server sends
        /// none or none convert, so callers can tell a failed fetch from an empty one.
        /// </summary>
        public async Task<List<XfdfPdfAnnotation>> GetRemoteAnnotations(AttachmentInfo info, bool failSilently)
        {
            try
            {
                var annotations = await getRemoteChanges(info, failSilently);
                return convertToXfdfAnnotations(annotations);
            }
            catch (Exception exc)
            {
                _loggerService.LogError("Error while retrieving Remote Annotations (AnnotationRemoteStorageService)", exc);
                return null;
            }
        }

        /// <summary>
        /// Gives false rather than throwing, so after a failed push the local rows stay unstamped
        /// and GetUnsynced offers them again next time.
        /// </summary>
        public async Task<bool> PushLocalChanges(List<XfdfPdfAnnotation> localAnnotations, AttachmentInfo info, bool failSilently)
        {
            try
            {
                return await pushLocalChanges(localAnnotations, info, failSilently);
            }
            catch (Exception exc)
            {
                _loggerService.LogError("Error while pushing Local Annotation Changes (AnnotationRemoteStorageService)", exc);
                return false;
            }
        }

        /// <summary>
        /// An empty list returns true without a request. If every annotation is dropped during
        /// conversion, the request is still sent with an empty list.
        /// </summary>
        private async Task<bool> pushLocalChanges(List<XfdfPdfAnnotation> localAnnotations, AttachmentInfo info, bool failSilently)
        {
            // Nothing to push
            if (!localAnnotations.Any()) return true;

            // Convert Annotation Format
            var serverAnnotations = convertToServerAnnotations(localAnnotations);

            // Send to Server
            var data = new SyncRemoteAnnotations()
            {
                TenantId = info.TenantId,
                EntityId = info.Id,
                AttachmentType = info.AttachmentType,
                Annotations = serverAnnotations,
            };
            // The return value depends only on whether the request succeeded; annotations skipped
            // during conversion do not make it fail, and are no longer in localAnnotations.
            var resultData = await PostRequest<AnnotationsReturn>(new PostRequestValues(setAnnotationsUrl, data, false, false, false, failSilently));
            if (resultData.IsSuccessful)
                return true;
            return false;
        }

        private async Task<IEnumerable<PdfAnnotation>> getRemoteChanges(AttachmentInfo info, bool failSilently)
        {
            var data = new SyncRemoteAnnotations()
            {
                TenantId = info.TenantId,
                EntityId = info.Id,
                AttachmentType = info.AttachmentType,
            };
            var resultData = await PostRequest<AnnotationsReturn>(new PostRequestValues(getAnnotationsUrl, data, false, false, false, failSilently));
            if (resultData.IsSuccessful)
            {
                var annotationList = resultData.Result;

                return annotationList.Annotations;
            }
            // A failed request yields null, which convertToXfdfAnnotations passes through as null.
            return null;
        }

        private List<XfdfPdfAnnotation> convertToXfdfAnnotations(IEnumerable<PdfAnnotation> annotations)
        {
            if (annotations != null)
            {
                var xfdfAnnotations = new List<XfdfPdfAnnotation>();
                // -1 marks a page with no height entry, so a height actually stored as -1 is
                // skipped the same way. A new converter is built per annotation because the height
                // varies by page.
                foreach (var annotation in annotations)
                {
                    // Each annotation is converted in its own try, so one that throws is logged
                    // and skipped while the rest are still returned.
                    try
                    {
                        // try to find the page height for this page
                        var pageHeight = _pageHeightList.ContainsKey(annotation.Page) ?
                            _pageHeightList.FirstOrDefault(p => p.Key == annotation.Page).Value : -1;
                        // if there is no page height record: we skip this annotations
                        if (pageHeight == -1) continue;
                        // Create Converter
                        var converter = new AnnotationConversionManager(_loggerService, pageHeight, _currentSignedInUserEmail);
                        var xfdfAnnotation = converter.ToXfdf(annotation);
                        // A null result from ToXfdf drops the annotation without logging.
                        if (xfdfAnnotation != null)
                            xfdfAnnotations.Add(xfdfAnnotation);
                    }
                    catch (Exception exc)
                    {
                        _loggerService.LogError($"Error converting annotation to XFDF format: UniqueId '{annotation?.UniqueIdentifier}'", exc);
                        continue;
                    }
                   
                }
                return xfdfAnnotations;
            }
            return null;

        }

        /// <summary>
        /// Mirrors the remote-to-XFDF conversion: pages without a height and annotations that fail
        /// to convert are left out of the push, and removed from the given list, so the caller marks
        /// only the annotations sent as synced.
        /// </summary>
        private List<PdfAnnotation> convertToServerAnnotations(List<XfdfPdfAnnotation> annotations)
        {
            var serverAnnotations = new List<PdfAnnotation>();
            // Iterates a copy because skipped annotations are removed from the caller's list
            // inside the loop; removing from the list being enumerated would throw
            // InvalidOperationException.
            foreach (var annotation in annotations.ToList())
            {
                try
                {
                    // try to find the page height for this page
                    var pageHeight = _pageHeightList.ContainsKey(annotation.Page) ?
                        _pageHeightList.FirstOrDefault(p => p.Key == annotation.Page).Value : -1;
                    // if there is no page height record: we skip this annotations
                    if (pageHeight == -1) { annotations.Remove(annotation); continue; }
                    // Create Converter
                    var converter = new AnnotationConversionManager(_loggerService, pageHeight, _currentSignedInUserEmail);
                    var serverAnnotation = converter.FromXfdf(annotation);
                    // A null from FromXfdf is treated like a failure: the annotation is not sent
                    // and stays unsynced locally, so it is offered again on the next sync.
                    if (serverAnnotation != null)
                        serverAnnotations.Add(serverAnnotation);
                    else
                        annotations.Remove(annotation);
                }
                catch(Exception exc)
                {
                    _loggerService.LogError($"Error converting annotation to server format: UniqueId '{annotation?.UniqueIdentifier}' / LocalId '{annotation?.LocalIdentifier}'", exc);
                    annotations.Remove(annotation);
                    continue;
                }

            }
            return serverAnnotations;
        }

        public void Dispose()
        {
        }

    }
}
