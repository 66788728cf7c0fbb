using MinoVan.Models.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class DecisionView : ContentView
    {
    }
}
