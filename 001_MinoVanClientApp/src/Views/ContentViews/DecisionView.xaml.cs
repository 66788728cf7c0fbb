using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DecisionView : ContentView
    {
        public DecisionView()
        {
            // The filter row is built by FilterItemTemplate; the decision row is the app's DecisionItemTemplate.
            Resources["FilterItemTemplate"] = new DataTemplate(() => new FilterItemTemplate().LoadDataTemplate());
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
