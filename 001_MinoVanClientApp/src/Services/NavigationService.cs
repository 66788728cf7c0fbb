/*
 * Navigates from whichever page is currently shown, resolving a tabbed or carousel main page to
 * its selected child. It records the previous and current page type names in
 * NavigationStateContext. PushAsync uses a flag to drop a push that arrives while another is still
 * running. OpenFileOnPdfViewer checks the recorded page name so it does not open a second PDF
 * viewer on top of the first.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Views;
using MinoVan.Client.App.WebCallbackServices;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static MinoVan.Client.App.Models.NavigationState;

namespace MinoVan.Client.App.Services
{
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// True only while a PushAsync is awaiting the framework push, so overlapping pushes are
        /// dropped, not queued.
        /// </summary>
        private bool _isNavigating { get; set; } = false;

        public async Task PushModalAsync(Page page, bool animated = false)
        {
            Page currentPage = GetCurrentPage();

            await currentPage.Navigation.PushModalAsync(page, animated);
        }

        public async Task PopModalAsync(bool animated = false)
        {
            Page currentPage = GetCurrentPage();

            await currentPage.Navigation.PopModalAsync(animated);
        }

        public async Task PushAsync(Page page, bool animated = false)
        {
            Page currentPage = GetCurrentPage();
           
            // Recorded before the guard, so it changes even when the push is skipped.
            NavigationStateContext.NavigationState.PreviousPageName = currentPage.Navigation.NavigationStack.LastOrDefault()?.GetType().ToString();

            if (!_isNavigating && (currentPage != page))
            {
                _isNavigating = true;
                await currentPage.Navigation.PushAsync(page, animated);
                NavigationStateContext.NavigationState.CurrentPageName = page.GetType().ToString();
                _isNavigating = false;
            }
        }

        public async Task PopAsync(bool animated = false)
        {
            Page currentPage = GetCurrentPage();

            NavigationStateContext.NavigationState.PreviousPageName = currentPage.Navigation.NavigationStack.LastOrDefault()?.GetType().ToString();

            await currentPage.Navigation.PopAsync(animated);

            // Read after the pop, so it names the page now on top, or is null when the stack is
            // empty.
            NavigationStateContext.NavigationState.CurrentPageName = currentPage.Navigation.NavigationStack.LastOrDefault()?.GetType().ToString();
        }

        public Page GetCurrentPage()
        {
            Page currentPage = Application.Current.MainPage;

            if ((currentPage is TabbedPage) || (currentPage is CarouselPage))
            {
                // A TabbedPage is handled through its MultiPage<Page> base to get the selected
                // tab.
                return currentPage is CarouselPage carouselPage ? carouselPage.CurrentPage : (currentPage as MultiPage<Page>).CurrentPage;
            }
            else
                return currentPage;
        }
        public void RemoveLastPage()
        {
            // Uses the main page's own navigation stack, not the tab or carousel child that
            // GetCurrentPage would return.
            var stack = Application.Current.MainPage.Navigation.NavigationStack;
            // With one page or none there is no page beneath the current one, so nothing is
            // removed.
            if (stack.Count > 1)
            {
                Application.Current.MainPage.Navigation.RemovePage(stack[stack.Count - 2]); //Removes Previous Page 
            }

        }

        public async Task OpenFileOnPdfViewer(FileDetail fileDetail)
        {
            // Compared with the full type name that PushAsync records, so a viewer that is already
            // open blocks another.
            if (NavigationStateContext.NavigationState.CurrentPageName == "MinoVan.Client.App.Views.PdfViewerPage")
            { return ; }
            var fileStorageService = new FileStorageService();


            var relativePath = fileStorageService.GetCorrectRelativePath(fileDetail);
            var _downloadFileUrl = "/api/{0}/Attachment/DownloadFile?meetingId={1}";
            var fileInfo = new DownloadInfo()
            {
                AttachmentId = fileDetail.FileId,
                RelativePath = relativePath,
                DownloadUrl = string.Format(_downloadFileUrl, "1.2.0", fileDetail.MeetingId),
                TenantId = fileDetail.TenantId,
                FileDetail = fileDetail

            };

            // The access token is fetched before the page is created, so the viewer gets it along
            // with the download details.
            fileInfo.AccessToken = await MinoVanContext.Instance.GetAccessToken();
           await PushAsync(new PdfViewerPage(fileInfo));
        }

    }
}
