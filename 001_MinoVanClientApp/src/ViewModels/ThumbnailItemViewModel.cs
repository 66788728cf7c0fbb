/*
 * Pairs a file path with a page number; changing either raises no notification.
 */
namespace MinoVan.Client.App.ViewModels
{
    public class ThumbnailItemViewModel
    {
        public string FilePath { get; set; }
        public int PageNumber { get; set; }
    }
}
