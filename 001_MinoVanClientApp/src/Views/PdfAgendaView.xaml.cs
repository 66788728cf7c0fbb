/*
 * Shows a list of agenda attachments and minutes beside a PDF viewer, and opens the chosen item in
 * that viewer, downloading it first when it is not yet on disk. A list selection change goes to
 * openPdf if the item is fully downloaded, otherwise to downloadPdf. downloadPdf opens the item on
 * success; on failure it shows an alert and moves the list back to the item still marked
 * CurrentlySelected. The host page must call OnPageAppearing and OnPageDisappearing so the
 * viewer's crash message is subscribed only while the page is visible. The BindingContext is
 * assumed to be a PdfViewerViewModel, whose AttachmentContext is shared by all methods.
 */
using System;
using System.Linq;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Utilities;
using MinoVan.Client.App.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MinoVan.Client.App.Views
{
    public partial class PdfAgendaView : ContentView
    {
        private ISecureStorageService _secureStorage;
        /// <summary>
        /// Item deselected by the latest selection change; the crash handler reopens it when the
        /// viewer should stay open.
        /// </summary>
        private OverviewItemViewModel _previouslySelectedItem = null;

        public PdfAgendaView()
        {
            InitializeComponent();
            _secureStorage = DependencyService.Resolve<ISecureStorageService>();
        }

        public void OnPageAppearing()
        {
            registerListeners();
        }

        public void OnPageDisappearing()
        {
            // Removes the crash subscription so the handler stops reacting once the page is gone.
            disposeListeners();
        }

        private void registerListeners()
        {
            // The bool payload chooses between leaving the viewer page (true) and falling back to
            // the previously selected PDF (false).
            MessagingCenter.Subscribe<string, bool>("PdfViewerControl", "PdfDocumentCrash", (sender, closePdfViewer) =>
            {
                // The alert, navigation and list selection below all touch UI, so they run on the
                // main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(MinoVan.Client.App.Helpers.Localization.Localize("ALERTS_HEADER"),
                    MinoVan.Client.App.Helpers.Localization.Localize("EXCEPTION_FILEOPEN"),
                    MinoVan.Client.App.Helpers.Localization.Localize("BUTTON_OK"));

                    if (closePdfViewer)
                    {
                        var navigationService = DependencyService.Resolve<INavigationService>();
                        await navigationService.PopAsync(false);
                    }
                    else
                    {
                        // Stays null when no earlier item was deselected, and then the crash
                        // leaves the selection unchanged.
                        if (_previouslySelectedItem != null)
                        {
                            openPdf(_previouslySelectedItem);
                            MenuItemsListView.SelectedItem = _previouslySelectedItem;
                        }
                    }
                });
            });
        }

        private void disposeListeners()
        {
            MessagingCenter.Unsubscribe<string, bool>("PdfViewerControl", "PdfDocumentCrash");
        }

        private void MenuItemsListView_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            // Recorded even when the new item is not a PDF, so a later crash restores whatever was
            // deselected last.
            _previouslySelectedItem = e.RemovedItems.FirstOrDefault() as OverviewItemViewModel;
            OverviewItemViewModel item = e.AddedItems.FirstOrDefault() as OverviewItemViewModel;

            // Entity types other than "attachment" and "minutes" are ignored here.
            if (item != null && (item.EntityType == "attachment" || item.EntityType == "minutes"))
            {
                // DownloadProgress is a fraction from 0 to 1, so 1 means the file is complete.
                if (item.DownloadProgress == 1)
                {
                    // Opens only when the LoadingAttachment list exists and does not contain this
                    // file name; if the list is null, nothing opens.
                    if (MinoVanContext.Instance.LoadingAttachment != null && !MinoVanContext.Instance.LoadingAttachment.Any(attachments => attachments == item.FileName))
                        openPdf(item);
                }
                else
                {
                    downloadPdf(item);
                }
            }
        }

        private async void downloadPdf(OverviewItemViewModel item)
        {
            var viewModel = (PdfViewerViewModel)this.BindingContext;
            DownloadManager downloadHelper = new DownloadManager();

            downloadHelper.OnProgressUpdate = (progress) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Converts a percentage to the 0–1 scale, e.g. 45 becomes 0.45.
                    item.DownloadProgress = Convert.ToDouble(progress.Percentage) / 100;
                });
            };

            downloadHelper.OnCompleted = async (result) =>
            {
                if (result.FileSaved)
                {
                    openPdf(item);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(MinoVan.Client.App.Helpers.Localization.Localize("ALERTS_HEADER"),
                    MinoVan.Client.App.Helpers.Localization.Localize("EXCEPTION_FILEDOWNLOAD"),
                    MinoVan.Client.App.Helpers.Localization.Localize("BUTTON_OK"));

                    // A failed item never went through openPdf, so the CurrentlySelected flag
                    // still marks the PDF that is shown.
                    var currentlySelected = viewModel.AttachmentContext.OverviewItems.FirstOrDefault(i => ((OverviewItemViewModel)i).CurrentlySelected);
                    MenuItemsListView.SelectedItem = currentlySelected;
                }
            };

            // The token is refreshed first so that the access token read next is valid for the
            // download.
            bool checkTokenIsExpired = await MinoVanContext.Instance.CheckTokenIsExpired();
            if (checkTokenIsExpired)
            {
                MinoVan.Client.App.Services.MinoVanService minovanService = new MinoVan.Client.App.Services.MinoVanService();
                await minovanService.RefreshToken();
            }

            string accessToken = await MinoVanContext.Instance.GetAccessToken();

            // Attachments are requested by attachment id, minutes by meeting id; both use the
            // item's Id as the value. Minutes have no AttachmentId, so they are saved as minutes.pdf.
            string idProperty = item.EntityType == "attachment" ? "attachmentId" : "meetingId";

            // For an attachment the URL looks like BaseDownloadUrl?attachmentId=<Id>. Only the
            // directory part of the item's path is passed on.
            downloadHelper.StartDownload(new DownloadInfo
            {
                AccessToken = accessToken,
                AttachmentId = item.EntityType == "attachment" ? item.Id : (Guid?)null,
                DownloadUrl = $"{viewModel.AttachmentContext.BaseDownloadUrl}?{idProperty}={item.Id}",
                RelativePath = System.IO.Path.GetDirectoryName(item.RelativePath)
            });
        }

        private void openPdf(OverviewItemViewModel pdfToOpen)
        {
            var viewModel = (PdfViewerViewModel)this.BindingContext;

            // Every flag is cleared first, so exactly one item ends up marked as selected.
            viewModel.AttachmentContext.OverviewItems.ForEach(overviewItem =>
            {
                ((OverviewItemViewModel)overviewItem).CurrentlySelected = false;
            });

            pdfToOpen.CurrentlySelected = true;
            viewModel.AttachmentContext.RelativePath = pdfToOpen.RelativePath;
            viewModel.AttachmentContext.PdfFilePath = pdfToOpen.PdfFilePath;

            //Reset thumbnail viewdata
            viewModel.ThumbnailItems.Clear();
        }

        private async void OpenCopyOfOriginal_Clicked(object sender, EventArgs e)
        {
            var viewModel = (PdfViewerViewModel)this.BindingContext;

            // FilePathOfCopy is turned into a Uri and opened in the system browser, but only when
            // a copy is marked as available.
            if (viewModel.AttachmentContext.SelectedOverviewItem.CopyOfOriginalAvailable)
                await Browser.OpenAsync(new Uri(viewModel.AttachmentContext.SelectedOverviewItem.FilePathOfCopy), BrowserLaunchMode.SystemPreferred);
        }
    }
}
