/*
 * Builds the XAML-defined view, then calls the unsubscribe step before the subscribe step each
 * time an instance is constructed.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllAttachmentsView
    {
        public AllAttachmentsView()
        {
            // Loads the compiled XAML layout; it runs before the message calls below.
            InitializeComponent();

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
