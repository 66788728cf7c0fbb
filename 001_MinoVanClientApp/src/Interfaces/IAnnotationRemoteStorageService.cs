/*
 * Declares disposable remote access to XFDF PDF annotations for one attachment. It fetches them
 * and pushes local changes; both calls take a failSilently flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MinoVan.Client.App.Models;
using MinoVan.Models.Shared.Annotation;

namespace MinoVan.Client.App.Interfaces
{
    public interface IAnnotationRemoteStorageService : IDisposable
    {
        Task<List<XfdfPdfAnnotation>> GetRemoteAnnotations(AttachmentInfo info, bool failSilently);
        Task<bool> PushLocalChanges(List<XfdfPdfAnnotation> localAnnotations, AttachmentInfo info, bool failSilently);
        /// <summary>
        /// Receives the user email and the page heights, keyed by an int page index, ahead of the
        /// calls.
        /// </summary>
        void SetParams(string currentSignedInUserEmail, Dictionary<int, double> pageHeightList);
    }
}
