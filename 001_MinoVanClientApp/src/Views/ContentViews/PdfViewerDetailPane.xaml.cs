/*
 * Drives an embedded PDF viewer control from its view model and from app-wide messages. When the
 * hosting page appears, it takes the binding context as the view model and subscribes to the view
 * model's and attachment context's property changes and to messaging center topics that forward
 * jump, export, search and thumbnail requests to the viewer control. When the page disappears, the
 * same subscriptions are removed. Property changes toggle the annotation bar, open a new file path
 * or build the outline, and tapping the page number prompts for a page to jump to.
 */
using System;
using System.Linq;
using System.ComponentModel;
using MinoVan.Client.App.ViewModels;
using MinoVan.Client.App.Views.Modals;

using Xamarin.Essentials;
using MinoVan.Client.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfViewerDetailPane : ContentView
    {
        /// <summary>
        /// Set from the binding context in OnPageAppearing and null before then; the click and tap
        /// handlers dereference it without a check, so they rely on the page having appeared.
        /// </summary>
        private PdfViewerViewModel _viewModel;

        public PdfViewerDetailPane()
        {
            InitializeComponent();
        }

        private void registerListeners()
        {
            if (_viewModel != null)
            {
                // Removing everything first keeps repeated appearances from attaching the event
                // handler twice, which would run each property change twice.
                disposeListeners();

                if (BindingContext == null)
                    return;

                _viewModel.PropertyChanged += ViewModel_PropertyChanged;
                // PdfFilePath changes arrive through the attachment context, so it is routed into
                // the same handler as the view model.
                if (_viewModel.AttachmentContext != null) _viewModel.AttachmentContext.PropertyChanged += ViewModel_PropertyChanged;

                // Lets the view model open the thumbnail modal without a reference to this view.
                _viewModel.ShowThumbnailModal = new Action(() =>
                    {
                        showThumbnailsModal();
                    });

                MessagingCenter.Subscribe<PdfAnnotationListView, AnnotationViewModel>(this, "JumpToAnnotation", (sender, annotation) => {
                    pdfViewer.JumpToAnnotation(annotation);
                });

                MessagingCenter.Subscribe<PdfOutlineView, int>(this, "JumpToPage", (sender, page) => {
                    pdfViewer.JumpToPage(page);
                });

                MessagingCenter.Subscribe<PdfViewerPage>(this, "ShowThumbnailsModal", (sender) => {
                    showThumbnailsModal();
                });

                MessagingCenter.Subscribe<PdfViewerPage, bool>(this, "ExportPdf", (sender, withAnnotations) => {
                    pdfViewer.ExportPdf(withAnnotations);
                });

                MessagingCenter.Subscribe<PdfViewerViewModel, string>(this, "SearchPdfText", (sender, sheachText) => {
                    pdfViewer.SearchPdfText(sheachText);
                });
                MessagingCenter.Subscribe<PdfViewerViewModel, bool>(this, "MoveSearchUpDown", (sender, MoveSearchUpDown) => {
                    pdfViewer.MoveSearchUpDown(MoveSearchUpDown);
                });

            }
        }

        private async void showThumbnailsModal()
        {
            // Returns while any modal is showing, so a repeated request does not stack a second
            // thumbnail modal.
            if (Navigation.ModalStack.Any())
                return;

            var modal = new ThumbnailModal();
            await Navigation.PushModalAsync(modal);

            // The thumbnails are built only after the modal is pushed and then handed to it;
            // selecting one jumps the viewer to that page.
            await pdfViewer.SetupThumbnails();

            modal.SetThumbnails(_viewModel.ThumbnailItems);
            modal.OnSelect = new Action<int>((pageNumber) => pdfViewer.JumpToPage(pageNumber));
        }

        public void OnPageAppearing()
        {
            // With `as`, a context of another type gives null, and registerListeners then
            // subscribes nothing.
            _viewModel = BindingContext as PdfViewerViewModel;
            setViewModelReferences();

            registerListeners();
        }

        public void OnPageDisappearing()
        {
            disposeListeners();
        }

        private void setViewModelReferences()
        {
            if (BindingContext == null)
                return;

            // This direct cast requires any non-null binding context to be a PdfViewerViewModel.
            _viewModel = (PdfViewerViewModel)BindingContext;
        }

        private void disposeListeners()
        {
            if (_viewModel != null) _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            if(_viewModel?.AttachmentContext != null) _viewModel.AttachmentContext.PropertyChanged -= ViewModel_PropertyChanged;

            MessagingCenter.Unsubscribe<PdfAnnotationListView, AnnotationViewModel>(this, "JumpToAnnotation");
            MessagingCenter.Unsubscribe<PdfViewerPage>(this, "ShowThumbnailsModal");
            MessagingCenter.Unsubscribe<PdfViewerPage, bool>(this, "ExportPdf");
            MessagingCenter.Unsubscribe<PdfOutlineView, int>(this, "JumpToPage");
            MessagingCenter.Unsubscribe<PdfViewerViewModel, string>(this, "SearchPdfText");
            MessagingCenter.Unsubscribe<PdfViewerViewModel, bool>(this, "MoveSearchUpDown");
        }


        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ShowAnnotationBar":
                    {
                        pdfViewer.ToggleAnnotationBar();

                        break;
                    }
                case "PdfFilePath":
                    {
                        // A null or empty path is ignored, so the viewer is only asked to open a
                        // real path.
                        if (!string.IsNullOrEmpty(_viewModel?.AttachmentContext?.PdfFilePath))
                            pdfViewer.OpenPdf(_viewModel.AttachmentContext.PdfFilePath);

                        break;
                    }
                case "ShowDocumentOutline":
                    {
                        // The outline is built only when it is being shown and the view model does
                        // not report it as loaded; hiding the outline does nothing here.
                        if (_viewModel.ShowDocumentOutline && !_viewModel.OutlineLoaded)
                            pdfViewer.SetupOutline();

                        break;
                    }
            }
        }


        void AnnotationBarButton_Clicked(object sender, System.EventArgs e)
        {
            // Only the flag is flipped here; the control itself is toggled by the
            // ShowAnnotationBar case above, if the view model raises a change for it.
            _viewModel.ShowAnnotationBar = !_viewModel.ShowAnnotationBar;
        }

        private async void PageNrRecognizer_Tapped(object sender, EventArgs e)
        {
            // Numeric prompt, prefilled with the current page; -1 leaves the input length
            // unlimited.
            var typedValue = await Application.Current.MainPage.DisplayPromptAsync(Localization.Localize("PAGENUMBER"),
               Localization.Localize("ENTERPAGENUMBER"),
               Localization.Localize("BUTTON_OK"),
               Localization.Localize("BUTTON_CANCEL"),
               null,
               -1,
               Keyboard.Numeric,
               _viewModel.PageNumber.ToString());

            // A null result means the prompt was cancelled.
            if (typedValue == null)
                return;

            // Input that does not parse, such as "12a", is ignored; parsed numbers go to
            // JumpToPage without a range check here, so "0" is passed on as typed.
            var success = int.TryParse(typedValue, out int pageNr);

            if (success)
                pdfViewer.JumpToPage(pageNr);
        }
    }
}
