namespace MinoVan.Client.App.Models
{
    /// <summary>
    /// Full type names of the page on top of the navigation stack and of the one before it.
    /// </summary>
    public class NavigationState
    {
        public string CurrentPageName { get; set; }

        public string PreviousPageName { get; set; }
    }
}
