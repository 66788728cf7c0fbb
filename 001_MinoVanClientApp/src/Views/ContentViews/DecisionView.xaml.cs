using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DecisionView : ContentView
    {
        public DecisionView()
        {
            InitializeComponent();
            // Unsubscribing before subscribing keeps one subscription per handler when an instance
            // is rebuilt; with both bodies empty, neither call has effect.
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
