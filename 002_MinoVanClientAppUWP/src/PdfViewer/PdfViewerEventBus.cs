/*
 * Routes events from the PDFTron view control, the tool manager, the annotation toolbar and the
 * thread's CoreWindow to PdfViewerViewModel and AnnotationManager. Setup must follow
 * PdfViewerUI.Setup, because it subscribes to the controls that setup creates, and Dispose removes
 * those same subscriptions. When a document is set, the handler restores the page cached for it
 * and reports the page count and page heights to the view model. Annotation add, edit, remove and
 * selection events go to AnnotationManager, and keyboard shortcuts drive search.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.ViewModels;
using pdftron.Filters;
using pdftron.PDF;
using pdftron.PDF.Tools;
using pdftron.PDF.Tools.Controls;
using System;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.System;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;
using Xamarin.Forms;

namespace MinoVan.Client.App.UWP.PdfViewer
{
    public sealed partial class PdfViewerEventBus : IDisposable
    {
        /// <summary>
        /// Set by Setup; the handlers assume Setup ran before any event fires.
        /// </summary>
        private PdfViewerUI _pdfViewerUI;
        private PdfViewerViewModel _viewModel;
        private ILoggerService _loggerService;
        private AnnotationManager _annotationManager;

        public PdfViewerEventBus(ILoggerService loggerService)
        {
            _loggerService = loggerService;
        }

        public void Setup(PdfViewerViewModel viewModel, PdfViewerUI pdfViewerUI, AnnotationManager annotationManager)
        {
            _viewModel = viewModel;
            _pdfViewerUI = pdfViewerUI;

            _annotationManager = annotationManager;

            // OnSetDoc fires when PdfViewerControl calls SetDoc, so Setup has to run before a
            // document is opened.
            _pdfViewerUI.PdfViewCtrl.OnSetDoc += PdfViewCtrl_OnSetDoc;
            _pdfViewerUI.PdfViewCtrl.OnPageNumberChanged += PdfViewCtrl_OnPageNumberChanged;

            _pdfViewerUI.ToolManager.AnnotationAdded += ToolManager_AnnotationAdded;
            // Edits go to the same AnnotationManager method as additions; only the boolean passed
            // by the handlers below tells them apart.
            _pdfViewerUI.ToolManager.AnnotationEdited += ToolManager_AnnotationUpdated;
            _pdfViewerUI.ToolManager.AnnotationRemoved += ToolManager_AnnotationRemoved;
            _pdfViewerUI.ToolManager.SelectionChanged += ToolManager_AnnotationSelectionChanged;

            _pdfViewerUI.AnnotationToolbar.ControlClosed += AnnotationToolbar_AnnotationToolbarClosed;

            Windows.UI.Core.CoreWindow Window = Windows.UI.Core.CoreWindow.GetForCurrentThread();
            // Subscribes to the thread's CoreWindow, which outlives this page; Dispose removes the
            // subscription again.
            Window.KeyDown += HandleKeyDown;         
        }

        /// <summary>
        /// Removes every subscription Setup made; PdfViewerControl calls it before the view control
        /// and tool manager are disposed.
        /// </summary>
        public void Dispose()
        {
            // Requires Setup to have run, since it dereferences _pdfViewerUI and its controls.
            _pdfViewerUI.PdfViewCtrl.OnSetDoc -= PdfViewCtrl_OnSetDoc;
            _pdfViewerUI.PdfViewCtrl.OnPageNumberChanged -= PdfViewCtrl_OnPageNumberChanged;

            _pdfViewerUI.ToolManager.AnnotationAdded -= ToolManager_AnnotationAdded;
            _pdfViewerUI.ToolManager.AnnotationEdited -= ToolManager_AnnotationUpdated;
            _pdfViewerUI.ToolManager.AnnotationRemoved -= ToolManager_AnnotationRemoved;
            _pdfViewerUI.ToolManager.SelectionChanged -= ToolManager_AnnotationSelectionChanged;

            _pdfViewerUI.AnnotationToolbar.ControlClosed -= AnnotationToolbar_AnnotationToolbarClosed;

            // GetForCurrentThread only returns the window Setup subscribed to when it is called on
            // that same UI thread.
            Windows.UI.Core.CoreWindow.GetForCurrentThread().KeyDown -= HandleKeyDown;
        }

        /// <summary>
        /// Shift takes priority: Shift+F3 searches upwards and every other Shift combination is
        /// ignored, so Shift+Ctrl+F does nothing; without Shift, F3 searches downwards and Ctrl+F
        /// toggles the search bar.
        /// </summary>
        public void HandleKeyDown(Windows.UI.Core.CoreWindow window, Windows.UI.Core.KeyEventArgs e)
        {
            // Modifier state is queried from the window when the key arrives, not taken from the
            // event args.
            var shiftDown = Window.Current.CoreWindow.GetAsyncKeyState(Windows.System.VirtualKey.Shift).HasFlag(CoreVirtualKeyStates.Down);
            if (shiftDown)
            {
                // Keys are matched by their enum name, so VirtualKey.F3 compares as "F3".
                if (e.VirtualKey.ToString() == "F3")
                {
                    _viewModel.UpSearch();
                }
            }
            else
            {
                if (e.VirtualKey.ToString() == "F3")
                {
                    _viewModel.DownSearch();
                    return;
                }
                var ctrlDown = Window.Current.CoreWindow.GetAsyncKeyState(Windows.System.VirtualKey.Control).HasFlag(CoreVirtualKeyStates.Down);
                if (ctrlDown)
                {
                    if (e.VirtualKey.ToString() == "F")
                    {
                        // Opening the search bar hides the standard title view; closing it
                        // restores that view and clears the search text.
                        if (!_viewModel.SearchBarVisible)
                        {
                            _viewModel.StandardTitleViewPdfVisible = false;
                            _viewModel.SearchBarVisible = true;
                        }
                        else
                        {
                            _viewModel.StandardTitleViewPdfVisible = true;
                            _viewModel.SearchBarVisible = false;
                            _viewModel.SearchBarText = "";
                        }
                    }
                }
            }
        }

        private void ThumbnailSliderLeftButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when the view model has no ShowThumbnailModal action assigned.
            _viewModel.ShowThumbnailModal?.Invoke();
        }

        private void ThumbnailSliderRightButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowAnnotationBar = !_viewModel.ShowAnnotationBar;
        }

        private void PdfViewCtrl_OnSetDoc()
        {
            _loggerService.Log("PdfViewer Document Opened");

            _pdfViewerUI.ResetVisibility();

            // The cache key is the document's RelativePath, which DocumentLoaded keeps as
            // CurrentlyLoadedFilePath, the key beforeCloseDocument stores under.
            var path = _viewModel.AttachmentContext.RelativePath;
            // When the cache gives null, page 1 is used.
            var pageNumber = CacheHelper.Get<int?>($"PageNumber_{path}") ?? 1;

            _pdfViewerUI.PdfViewCtrl.SetCurrentPage(pageNumber);

            var pageHeightList = UtilityFunctions.GetPageHeightList(_pdfViewerUI.PdfViewCtrl.GetDoc());
            // DocumentLoaded receives the same page number just set on the view control, so the
            // view model and the view agree.
            _viewModel.DocumentLoaded(_pdfViewerUI.PdfViewCtrl.GetPageCount(), pageHeightList, pageNumber);
        }

        private void ToolManager_AnnotationAdded(IAnnot annotation, int pageNumber)
        {
            // true marks a new annotation; the edited handler below passes false to the same
            // method.
            _annotationManager.AddedOrUpdated(annotation, pageNumber, true);
        }

        private void ToolManager_AnnotationUpdated(IAnnot annotation, int pageNumber)
        {
            _annotationManager.AddedOrUpdated(annotation, pageNumber, false);
        }

        private void ToolManager_AnnotationRemoved(IAnnot annotation, int pageNumber)
        {
            _annotationManager.Removed(annotation, pageNumber);
        }

        private void ToolManager_AnnotationSelectionChanged(IAnnot annotation, int pageNumber)
        {
            _annotationManager.Select(annotation, pageNumber);
        }

        private void PdfViewCtrl_OnPageNumberChanged(int currentPage, int pageCount)
        {
            // Only the current page is mirrored; pageCount is not used.
            _viewModel.PageNumber = currentPage;
        }

        private void AnnotationToolbar_AnnotationToolbarClosed()
        {
            // Keeps the view model flag in step when the toolbar closes itself.
            _viewModel.ShowAnnotationBar = false;
        }

        private void ThumbnailSlider_ThumbSliderStartTrackingTouch(object sender, PointerRoutedEventArgs e)
        {
            // The page number indicator is hidden while the thumbnail slider is dragged and shown
            // again on release.
            _viewModel.PageNumberIndicatorVisible = false;
        }

        private void ThumbnailSlider_ThumbSliderStopTrackingTouch(object sender, PointerRoutedEventArgs e)
        {
            _viewModel.PageNumberIndicatorVisible = true;
        }
    }
}
