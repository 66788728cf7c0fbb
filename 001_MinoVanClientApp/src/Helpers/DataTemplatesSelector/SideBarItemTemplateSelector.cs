using Xamarin.Forms;

namespace MinoVan.Client.App.Helpers.DataTemplatesSelector
{
    /// <summary>
    /// Picks the side bar entry by the landscape mode ContainerViewModel writes to the context:
    /// a side stripe beside the entry in landscape, a top stripe in portrait.
    /// </summary>
    public class SideBarItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SideBarItemLandscapMode { get; set; }
        public DataTemplate SideBarItemPortratMode { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return MinoVanContext.Instance.IsLandscapMode ? SideBarItemLandscapMode : SideBarItemPortratMode;
        }
    }
}
