/*
 * Hosts a PDFTron viewer inside a UWP page for a Xamarin.Forms PdfViewer element. Start takes the
 * view model from the element's binding context and sets up PdfViewerUI, AnnotationManager and
 * PdfViewerEventBus in that order, since each later Setup receives the earlier objects. The
 * document opens when the page raises Loaded. The element then drives the viewer through delegates
 * assigned here, such as OpenPdf, JumpToPage and ExportPdf. Switching documents caches the current
 * page, tears everything down through Dispose, and rebuilds it with freshly resolved helpers.
 */
using System;
using System.Threading.Tasks;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.UWP.PdfViewer;
using MinoVan.Client.App.Views;
using pdftron;
using pdftron.Filters;
using pdftron.PDF;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Xamarin.Forms;

namespace MinoVan.Client.App.UWP.PdfViewer
{
    public sealed class PdfViewerControl : IDisposable
    {
        private ILoggerService _loggerService;

        private PdfViewerEventBus _eventBus;
        private PdfViewerUI _pdfViewerUI;
        private AnnotationManager _annotationManager;
        private PdfSearchControl _pdfSearchControl;
        private Windows.UI.Xaml.Controls.Page _page;
        /// <summary>
        /// Disposed and cleared in Dispose; extractAnnotations and exportPdf read it.
        /// </summary>
        private PDFDoc _pdfDocument;
        private MinoVan.Client.App.Views.PdfViewer _pdfViewerElement;
        private MinoVan.Client.App.ViewModels.PdfViewerViewModel _viewModel;
        private string _authorEmail;

        public PdfViewerControl(ILoggerService loggerService, PdfViewerEventBus eventBus, PdfViewerUI pdfViewerUI, AnnotationManager annotationManager, PdfSearchControl pdfSearchControl)
        {
            _loggerService = loggerService;

            _eventBus = eventBus;
            _pdfViewerUI = pdfViewerUI;
            _annotationManager = annotationManager;
            _pdfSearchControl = pdfSearchControl;
        }

        public void Start(Windows.UI.Xaml.Controls.Page page, MinoVan.Client.App.Views.PdfViewer pdfViewerElement)
        {
            _page = page;
            _pdfViewerElement = pdfViewerElement;
            // Null when the binding context is not a PdfViewerViewModel; every Setup call and
            // delegate below uses this value.
            _viewModel = _pdfViewerElement.BindingContext as MinoVan.Client.App.ViewModels.PdfViewerViewModel;

            _pdfViewerUI.Setup(_viewModel, _page);
            _annotationManager.Setup(_viewModel, _pdfViewerUI);
            _eventBus.Setup(_viewModel, _pdfViewerUI, _annotationManager);

            // Opening waits for the page's Loaded event; the path comes from the view model's
            // AttachmentContext.
            _page.Loaded += _page_Loaded;

            registerDelegates();
        }

        private void _page_Loaded(object sender, RoutedEventArgs e)
        {
            openDocument(_viewModel.AttachmentContext.PdfFilePath);
        }

        /// <summary>
        /// switchingDocument only changes the crash message: a failed first open sends
        /// loadAllAttachments true, a failed switch sends false.
        /// </summary>
        private void openDocument(string path, bool switchingDocument = false)
        {
            _loggerService.Log($"PdfViewer Open Document '{_viewModel.AttachmentContext.PdfFilePath}'");

            try
            {
                _pdfDocument = new PDFDoc(path);
                // The security handler is initialized before SetDoc hands the document to the view
                // control, whose OnSetDoc handler in PdfViewerEventBus then restores the cached
                // page.
                _pdfDocument.InitSecurityHandler();
                _pdfViewerUI.PdfViewCtrl.SetDoc(_pdfDocument);

                // Search is set up after SetDoc because it is given this PDFDoc.
                _pdfSearchControl.Setup(_pdfViewerUI, _pdfViewerElement, _pdfDocument);
            }
            catch (Exception e)
            {
                _loggerService.LogError("Error while loading Pdf Document", e);
                
                var loadAllAttachments = !switchingDocument;
                // Failure is reported through MessagingCenter instead of being rethrown, and the
                // listener decides what to load next.
                MessagingCenter.Send("PdfViewerControl", "PdfDocumentCrash", loadAllAttachments);
            }
        }

        private void beforeCloseDocument()
        {
            var pageNumber = _pdfViewerUI.PdfViewCtrl.GetCurrentPage();

            // Stored under PageNumber_ plus the loaded file path; PdfViewerEventBus reads the same
            // prefix when the next document is set.
            CacheHelper.Add($"PageNumber_{_viewModel.CurrentlyLoadedFilePath}", pageNumber);

            _pdfViewerUI.ResetTools();
            _pdfViewerUI.PdfViewCtrl.SetCurrentPage(1);

            ThumbnailList.CancelAllRequests(_pdfViewerUI.PdfViewCtrl);
        }

        private void switchDocument(string path)
        {
            _loggerService.Log("Switching document");

            // Dispose nulls every helper, so new instances must be resolved before Start can set
            // them up again.
            Dispose();

            _eventBus = DependencyService.Resolve<PdfViewerEventBus>();
            _pdfViewerUI = DependencyService.Resolve<PdfViewerUI>();
            _annotationManager = DependencyService.Resolve<AnnotationManager>();
            _pdfSearchControl = DependencyService.Resolve<PdfSearchControl>();

            // Start re-registers the element delegates that Dispose cleared, now bound to the new
            // helpers; the document is then opened directly rather than through Loaded.
            Start(_page, _pdfViewerElement);

            openDocument(path, true);
        }

        private void jumpToPage(int pageNumber)
        {
            // Clamps into 1..page count: with 10 pages, 0 becomes 1 and 12 becomes 10.
            var maxPageNumber = _pdfViewerUI.PdfViewCtrl.GetPageCount();

            pageNumber = pageNumber <= 1 ? 1 : pageNumber;
            pageNumber = pageNumber >= maxPageNumber ? maxPageNumber : pageNumber;

            _pdfViewerUI.PdfViewCtrl.SetCurrentPage(pageNumber);
        }

        private string extractAnnotations()
        {
            // e_both extracts annotations and form fields into an FDF document, which the using
            // block disposes once its XFDF text has been taken.
            using (var fdf = _pdfDocument.FDFExtract(PDFDocExtractFlag.e_both))
            {
                var annotationsXml = fdf.SaveAsXFDFString();

                return annotationsXml;
            }
        }

        private Task<bool> setupThumbnails()
        {
            var thumbnailList = DependencyService.Resolve<ThumbnailList>();
            return thumbnailList.SetupAsync(_pdfViewerUI.PdfViewCtrl, _viewModel);
        }

        /// <summary>
        /// Starts the save-and-open interaction; the caller gets no task to await.
        /// </summary>
        private async void exportPdf(bool withAnnotations)
        {
            var exportPdfInteraction = DependencyService.Resolve<ExportPdfInteraction>();
            await exportPdfInteraction.SaveAsAndOpenLauncher(_pdfDocument, _viewModel, withAnnotations);
        }

        private void registerDelegates()
        {
            // Binds the element's actions to this control and the current helper instances;
            // OpenPdf routes to switchDocument.
            _pdfViewerElement.OpenPdf = switchDocument;
            _pdfViewerElement.ToggleAnnotationBar = _pdfViewerUI.ToggleAnnotationBar;
            _pdfViewerElement.SetupOutline = _pdfViewerUI.SetupOutline;
            _pdfViewerElement.ExtractAnnotations = extractAnnotations;
            _pdfViewerElement.JumpToAnnotation = _annotationManager.JumpToAnnotation;
            _pdfViewerElement.JumpToPage = jumpToPage;
            _pdfViewerElement.SetupThumbnails = setupThumbnails;
            _pdfViewerElement.ExportPdf = exportPdf;
        }

        private void disposeDelegates()
        {
            _pdfViewerElement.OpenPdf = null;
            _pdfViewerElement.ToggleAnnotationBar = null;
            _pdfViewerElement.SetupOutline = null;
            _pdfViewerElement.ExtractAnnotations = null;
            _pdfViewerElement.JumpToAnnotation = null;
            _pdfViewerElement.JumpToPage = null;
            _pdfViewerElement.SetupThumbnails = null;
            _pdfViewerElement.ExportPdf = null;
        }

        #region IDisposable Implementation

        public void Dispose()
        {
            _loggerService.Log("Dispoing PdfViewer");

            // Runs first because it reads and resets the view control, which PdfViewerUI disposes
            // further down.
            beforeCloseDocument();
            disposeDelegates();

            // Null-conditional calls tolerate helpers that are already null; the fields are
            // cleared afterwards so switchDocument can install fresh ones.
            _pdfDocument?.Dispose();
            _eventBus?.Dispose();
            _annotationManager?.Dispose();
            _pdfViewerUI?.Dispose();
            _pdfSearchControl?.Dispose();

            _pdfSearchControl = null;
            _pdfDocument = null;
            _eventBus = null;
            _annotationManager = null;
            _pdfViewerUI = null;
        }

        private void reopenDocument()
        {
            openDocument(_viewModel.AttachmentContext.PdfFilePath);
        }

        #endregion
    }
}
