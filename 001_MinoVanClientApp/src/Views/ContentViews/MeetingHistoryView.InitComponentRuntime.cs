/*
 * Builds the view at runtime by loading its XAML markup, then binds the named expander to its
 * field.
 */
using MinoVan.Client.App.ViewModels;
using Xamarin.Forms;

namespace MinoVan.Client.App.Views.ContentViews
{
    /// <summary>
    /// Interaction logic for MeetingHistoryView.xaml.
    /// </summary>
    public partial class MeetingHistoryView : ContentView
    {
        private void __InitComponentRuntime()
        {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(MeetingHistoryView));
            // This lookup must follow the XAML load, because the named expander exists only after
            // the markup is loaded.
            AllOpenTaksFilterOptionsView = this.FindByName<Xamarin.CommunityToolkit.UI.Views.Expander>("AllOpenTaksFilterOptionsView");
        }
    }
}
