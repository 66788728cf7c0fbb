/*
 * Adds an icon font family and icon text to BaseItem.
 */
namespace MinoVan.Client.App.Models
{
    public class SideBarItem: BaseItem
    {
        public string FontFamily { get; set; }
        public string IconText { get; set; }
    }
}
