/*
 * Declares page navigation: pushing and popping normal and modal pages, reading the current page,
 * removing the last page and opening a FileDetail in a PDF viewer.
 */
using MinoVan.Client.App.Models;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MinoVan.Client.App.Interfaces
{
    public interface INavigationService
    {
        /// <summary>
        /// Every push and pop defaults to animated = false, so callers must opt in to animation.
        /// </summary>
        Task PushModalAsync(Page page, bool animated = false);
        Task PushAsync(Page page, bool animated = false);
        Task PopModalAsync(bool animated = false);
        Task PopAsync(bool animated = false);
        Page GetCurrentPage();
        void RemoveLastPage();
        Task OpenFileOnPdfViewer(FileDetail fileDetail);
    }
}
