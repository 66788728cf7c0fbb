using MinoVan.Client.App.Control;
using MinoVan.Client.App.Services;
using MinoVan.Client.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class AccountChangePasswordView : ContentView
    {
    }
}
