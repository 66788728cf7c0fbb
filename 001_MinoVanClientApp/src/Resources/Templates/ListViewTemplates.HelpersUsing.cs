using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MinoVan.Client.App.Control;
using MinoVan.Client.App.ViewModels;
using MinoVan.Client.App.Helpers;

namespace MinoVan.Client.App.Resources.Templates
{
    public partial class ListViewTemplates : ResourceDictionary
    {
    }
}
