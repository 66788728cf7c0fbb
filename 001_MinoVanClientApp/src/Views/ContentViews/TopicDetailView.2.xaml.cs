using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopicDetailView : ContentView
    {
    }
}
