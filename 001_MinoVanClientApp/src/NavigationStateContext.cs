using MinoVan.Client.App.Models;

namespace MinoVan.Client.App
{
    /// <summary>
    /// The one navigation state of the app; NavigationService writes it, views and view models read it.
    /// </summary>
    public static class NavigationStateContext
    {
        public static NavigationState NavigationState { get; } = new NavigationState();
    }
}
