/*
 * Builds the PDFTron view control, a tool manager bound to it and an annotation command bar bound
 * to that manager, and places them in a two-row grid as the page content. The Setup order matters:
 * each control is built from the one before it, and the hidden flag is read before the grid sizes
 * the toolbar row. ToggleAnnotationBar keeps the toolbar's visibility and row height in step with
 * that flag. ResetTools is handed to the view model as a delegate.
 */
using System;
using MinoVan.Client.App.ViewModels;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MinoVan.Client.App.UWP.PdfViewer
{
    public sealed class PdfViewerUI : IDisposable
    {
        /// <summary>
        /// Public so PdfViewerControl and PdfViewerEventBus can reach the controls; null before
        /// Setup and after Dispose.
        /// </summary>
        public pdftron.PDF.PDFViewCtrl PdfViewCtrl;
        public pdftron.PDF.Tools.ToolManager ToolManager;
        public pdftron.PDF.Tools.Controls.AnnotationCommandBar AnnotationToolbar;

        private PdfViewerViewModel _viewModel;
        private Page _page;
        /// <summary>
        /// True collapses the toolbar and gives its row height 0 instead of 40 pixels.
        /// </summary>
        private bool _annotationToolbarHidden;

        public void Setup(PdfViewerViewModel viewModel, Page page)
        {
            _page = page;
            _viewModel = viewModel;

            setAuthorName();
            setupPdfViewCtrl();
            setupToolManager();
            setupAnnotationToolbar();

            addControlsToPage();
            registerDelegates();
        }

        private void addControlsToPage()
        {
            var grid = new Grid()
            {
                Name = "PdfViewerGrid",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Row 0 takes the remaining height, so with the toolbar hidden the viewer fills the
            // page.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(_annotationToolbarHidden ? 0 : 40, GridUnitType.Pixel) });

            grid.Children.Add(PdfViewCtrl);
            grid.Children.Add(AnnotationToolbar);

            Grid.SetRow(PdfViewCtrl, 0);
            Grid.SetRow(AnnotationToolbar, 1);

            // ToggleAnnotationBar relies on the page content staying this grid.
            _page.Content = grid;
        }

        public void ResetTools()
        {
            // Returns to the default tool and closes dialogs, popups and selections.
            ToolManager.CreateDefaultTool();
            ToolManager.CloseOpenDialog(false);
            ToolManager.ClosePopup();
            ToolManager.UnselectAllAnnotations();
        }

        public void SetupOutline()
        {
            var outline = Xamarin.Forms.DependencyService.Resolve<Outline>();
            outline.Setup(_viewModel, PdfViewCtrl.GetDoc());
        }

        public void ToggleAnnotationBar()
        {
            // Flips the flag, then updates both the visibility and row 1's height; the cast
            // requires the grid from addControlsToPage.
            _annotationToolbarHidden = !_annotationToolbarHidden;
            AnnotationToolbar.Visibility = _annotationToolbarHidden ? Visibility.Collapsed : Visibility.Visible;
            
            (_page.Content as Grid).RowDefinitions[1].Height = new GridLength(_annotationToolbarHidden ? 0 : 40, GridUnitType.Pixel);
        }

        public void ResetVisibility()
        {
            // Only visibility is reapplied; the row height keeps its last value.
            AnnotationToolbar.Visibility = _annotationToolbarHidden ? Visibility.Collapsed : Visibility.Visible;
        }

        private void setupPdfViewCtrl()
        {
            PdfViewCtrl = new pdftron.PDF.PDFViewCtrl();

            PdfViewCtrl.SetPagePresentationMode(pdftron.PDF.PDFViewCtrlPagePresentationMode.e_single_continuous);
            PdfViewCtrl.SetBackgroundColor(Color.FromArgb(255, 132, 132, 132));
            PdfViewCtrl.SetZoom(1);
            PdfViewCtrl.SetHighlightFields(true);
        }

        private void setupToolManager()
        {
            // Bound to the view control, so setupPdfViewCtrl must run first.
            ToolManager = new pdftron.PDF.Tools.ToolManager(PdfViewCtrl);

            ToolManager.AddAuthorToAnnotations = true;
            ToolManager.PopupAuthorDialogFirstTime = false;
            ToolManager.EnablePopupMenuOnLongPress = true;
            ToolManager.IsPopupMenuEnabled = true;
            ToolManager.StylusAsPen = true;
            ToolManager.PanToolTextSelectionMode = pdftron.PDF.Tools.ToolManager.TextSelectionBehaviour.e_continuous;
            ToolManager.TextMarkupAdobeHack = true;
        }

        private void setAuthorName()
        {
            // Set on the Settings type rather than on this instance; with AddAuthorToAnnotations
            // on, new annotations carry the logged-in user's email.
            pdftron.PDF.Tools.Settings.AnnotationAutor = MinoVanContext.Instance.GetLoginUserEmail;
        }

        private void setupAnnotationToolbar()
        {
            // Read before addControlsToPage sizes the toolbar row from it.
            _annotationToolbarHidden = !_viewModel.ShowAnnotationBar;

            AnnotationToolbar = new pdftron.PDF.Tools.Controls.AnnotationCommandBar(ToolManager);
        }

        private void registerDelegates()
        {
            _viewModel.ResetTools = ResetTools;
        }

        private void disposeDelegates()
        {
            _viewModel.ResetTools = null;
        }

        public void Dispose()
        {
            disposeDelegates();

            // The tool manager is disposed before the view control it was built on.
            ToolManager?.Dispose();
            PdfViewCtrl?.Dispose();

            ToolManager = null;
            AnnotationToolbar = null;
            PdfViewCtrl = null;
        }
    }
}
