/*
 * Keeps annotations in the PDF viewer control and the PdfViewerViewModel in step. AddedOrUpdated,
 * Removed and Select push changes from the control into the view model. AddedOrUpdated assigns a
 * unique ID or a fresh date, extracts the annotation as XFDF and hands it to the view model. Setup
 * must run first: it stores the view model and UI and installs delete and merge as the view
 * model's DeleteAnnotation and UpdateAnnotationsOnPdf callbacks, which apply changes back to the
 * document under a write lock. Dispose clears those callbacks, and JumpToAnnotation delegates to
 * an AnnotationListInteraction resolved through DependencyService.
 */
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Utilities;
using MinoVan.Client.App.ViewModels;
using MinoVan.Models.Shared.Enums;

using pdftron.FDF;
using pdftron.PDF;
using pdftron.PDF.Annots;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Linq;

using Xamarin.Forms;

#pragma warning disable CS0108 // Member hides inherited member; missing new keyword

namespace MinoVan.Client.App.UWP.PdfViewer
{
    /// <summary>
    /// A class that handles annotations.
    /// </summary>
    [SuppressMessage("Roslynator", "RCS1090:Call 'ConfigureAwait(false)'.", Justification = "Not needed.")]
    public sealed class AnnotationManager : IDisposable
    {
        private ILoggerService _loggerService;
        /// <summary>
        /// _viewModel and _pdfViewerUI stay null until Setup runs, and every method except Dispose
        /// reads at least one of them.
        /// </summary>
        private PdfViewerViewModel _viewModel;
        private PdfViewerUI _pdfViewerUI;

        /// <summary>
        /// The annotation manager.
        /// </summary>
        /// <param name="loggerService">The logger service.</param>
        public AnnotationManager(ILoggerService loggerService)
        {
            _loggerService = loggerService;
        }

        /// <summary>
        /// Setup the annotation manager.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        /// <param name="pdfViewerUI">The PDF viewer UI.</param>
        public void Setup(PdfViewerViewModel viewModel, PdfViewerUI pdfViewerUI)
        {
            _viewModel = viewModel;
            _pdfViewerUI = pdfViewerUI;

            // Hands the view model delegates to this instance's delete and merge; Dispose sets
            // them back to null.
            _viewModel.DeleteAnnotation = delete;
            _viewModel.UpdateAnnotationsOnPdf = merge;
        }

        /// <summary>
        /// Added or updated.
        /// </summary>
        /// <param name="annotation">The annotation.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="newAnnotation">Boolean for if annotation is new.</param>
        public void AddedOrUpdated(IAnnot annotation, int pageNumber, bool newAnnotation)
        {
            try
            {
                if (annotation == null || !annotation.IsValid())
                {
                    return;
                }

                string stringId = annotation.GetUniqueID()?.GetAsPDFText();
                // A new annotation always gets a freshly created ID, which replaces any existing
                // one. An existing annotation that has an ID keeps it, and only its date is set to
                // now.
                if (string.IsNullOrEmpty(stringId) || newAnnotation)
                {
                    stringId = SharedUtilityFunctions.CreateAnnotationId();
                    annotation.SetUniqueID(stringId);
                }
                else
                {
                    Date time = new Date();
                    time.SetCurrentTime();
                    annotation.SetDate(time);
                }

                string allXfdf = "";
                // Extracts only this annotation into an FDF document and serialises it as XFDF;
                // the using block disposes the FDF document.
                using (FDFDoc allFdf = _pdfViewerUI.PdfViewCtrl.GetDoc().FDFExtract(new IAnnot[] { annotation }))
                {
                    allXfdf = allFdf.SaveAsXFDFString();
                }

                string newXfdf = SharedUtilityFunctions.GetFirstFromXFDF(allXfdf, null);
                // If no XFDF entry comes back, nothing is passed to the view model.
                if (string.IsNullOrEmpty(newXfdf))
                {
                    return;
                }

                XDocument annotationsDoc = XDocument.Parse(newXfdf);
                AnnotationType annotationType = annotation.ConvertToAnnotationType();

                // A free-text annotation whose contents element is missing or empty is dropped
                // here, before the view model or the control is updated.
                if (annotationType == AnnotationType.FreeText)
                {
                    var contents = annotationsDoc.Root.Elements()
                                                 .FirstOrDefault(e => e.Name.LocalName == "contents")?.Value;

                    if (string.IsNullOrEmpty(contents))
                    {
                        return;
                    }
                }

                // The view model is updated first, then the control redraws the annotation on that
                // page.
                _viewModel.AddOrUpdateAnnotation(stringId, pageNumber, annotationType, newXfdf);
                _pdfViewerUI.PdfViewCtrl.UpdateWithAnnot(annotation, pageNumber);
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown to the caller.
                _loggerService.LogError("[_toolManager_AnnotationAddedOrUpdated] Error adding or updating annotation", e);
            }
        }

        /// <summary>
        /// Annotation removed.
        /// </summary>
        /// <param name="annotation">The annotation.</param>
        /// <param name="pageNumber">The page number.</param>
        public void Removed(IAnnot annotation, int pageNumber)
        {
            try
            {
                // Unlike in Select, nothing here is null-checked, so a null annotation or a
                // missing ID throws and ends up in the log.
                var stringId = annotation.GetUniqueID().GetAsPDFText();
                _viewModel.RemoveAnnotation(stringId, pageNumber);
            }
            catch (Exception e)
            {
                _loggerService.LogError("[_toolManager_AnnotationRemoved] Error removing annotation", e);
            }
        }

        /// <summary>
        /// Annotation selected.
        /// </summary>
        /// <param name="annotation">The annotation.</param>
        /// <param name="pageNumber">The page number.</param>
        public void Select(IAnnot annotation, int pageNumber)
        {
            try
            {
                var stringId = annotation?.GetUniqueID()?.GetAsPDFText();
                // No annotation or no ID is treated as a cleared selection, so the view model
                // deselects.
                if (stringId == null)
                {
                    _viewModel.DeselectAnnotation();
                }
                else
                {
                    _viewModel.SelectAnnotation(stringId, pageNumber);
                }
            }
            catch (Exception e)
            {
                _loggerService.LogError("[_toolManager_SelectionChanged] Error (de)selecting annotation", e);
            }
        }

        /// <summary>
        /// Jump to annotation.
        /// </summary>
        /// <param name="annotationViewModel">The annotation view model to jump to.</param>
        public void JumpToAnnotation(AnnotationViewModel annotationViewModel)
        {
            // The helper comes from DependencyService and is given the current control on each
            // call.
            var helper = DependencyService.Resolve<AnnotationListInteraction>();
            helper.JumpToAnnotation(_pdfViewerUI.PdfViewCtrl, annotationViewModel);
        }

        /// <summary>
        /// Dispose the annotation manager.
        /// </summary>
        public void Dispose()
        {
            // Does nothing if Setup never ran.
            if (_viewModel != null)
            {
                _viewModel.DeleteAnnotation = null;
                _viewModel.UpdateAnnotationsOnPdf = null;
            }
        }

        /// <summary>
        /// Resets the tools before taking the write lock, then finds and removes the annotation by
        /// page and ID. The lock is released in finally, and any exception from lookup or removal
        /// then propagates to the view model.
        /// </summary>
        private void delete(AnnotationViewModel annotationViewModel)
        {
            _pdfViewerUI.ResetTools();
            var doc = _pdfViewerUI.PdfViewCtrl.GetDoc();
            int pageNumber = annotationViewModel.Page;
            IAnnot annot;
            _pdfViewerUI.PdfViewCtrl.DocLock(true);
            try
            {
                annot = UtilityFunctions.FindAnnotationByUniqueId(doc, annotationViewModel.Page, annotationViewModel.StringId);
                UtilityFunctions.RemoveAnnotation(doc, annotationViewModel.Page, annot);
            }
            finally
            {
                _pdfViewerUI.PdfViewCtrl.DocUnlock();
            }
            // If the annotation was found, the control redraws its area after unlocking; the view
            // model entry is removed either way.
            if (annot != null)
            {
                _pdfViewerUI.PdfViewCtrl.UpdateWithAnnot(annot, annotationViewModel.Page);
            }
            _viewModel.RemoveAnnotation(annotationViewModel.StringId, annotationViewModel.Page);
        }

        private void merge(List<AnnotationViewModel> annotations)
        {
            var locked = false;
            try
            {
                PDFDoc doc = _pdfViewerUI.PdfViewCtrl.GetDoc();
                // This waits up to 10 seconds for the lock; without it nothing is merged. After an
                // exception the lock is released in finally.
                locked = _pdfViewerUI.PdfViewCtrl.DocTryLock(10 * 1000);
                if (!locked) return;
                var hasAnnotationsUpdated = false;
                // Extracts every annotation as XFDF, and CommandStringCreator compiles a merge
                // command from that and the incoming list. The command is merged and written back
                // with FDFUpdate, then entries whose Deleted has a value are removed by unique ID.
                using (FDFDoc fdfDoc = doc.FDFExtract(PDFDocExtractFlag.e_annots_only))
                {
                    CommandStringCreator creator = new CommandStringCreator(fdfDoc.SaveAsXFDFString());
                    string xfdfCommand = creator.Compile(annotations);
                    hasAnnotationsUpdated = creator.AnnotationsUpdated;
                    fdfDoc.MergeAnnots(xfdfCommand);
                    doc.FDFUpdate(fdfDoc);

                    foreach (var annotation in annotations.Where(a => a.Deleted.HasValue))
                    {
                        UtilityFunctions.RemoveAnnotationByUniqueId(doc, annotation.Page, annotation.StringId);
                    }
                }
                // Cleared before unlocking so that finally does not unlock a second time.
                locked = false;
                _pdfViewerUI.PdfViewCtrl.DocUnlock();
                // The full redraw runs only when the creator reports AnnotationsUpdated, and only
                // after the lock is released.
                if (hasAnnotationsUpdated)
                {
                    _pdfViewerUI.PdfViewCtrl.Update(true);
                }
            }
            catch (Exception e)
            {
                // Errors are logged; if one is thrown while the lock is held, finally releases it.
                _loggerService.LogError("Error merging annotations", e);
            }
            finally
            {
                if (locked) _pdfViewerUI.PdfViewCtrl.DocUnlock();
            }
        }
    }
}
