using MinoVan.Client.App.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class TopicDetailView : ContentView
    {
    }
}
