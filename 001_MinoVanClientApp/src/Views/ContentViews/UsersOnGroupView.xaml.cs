/*
 * Code-behind for a XAML content view whose constructor builds its layout, then runs the
 * message-center unsubscribe and subscribe hooks in that order.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.ViewModels;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersOnGroupView : ContentView
    {

        //Constructor------------------------
        public UsersOnGroupView()
        {
            // Runs first so the XAML-defined elements exist before either hook runs.
            InitializeComponent();
            // Unsubscribing before subscribing means a handler is never registered twice.
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();

        }

        private void SubscribeMessagCenter()
        {

        }

        private void UnSubscribeMessagCenter()
        {

        }
    }
}
