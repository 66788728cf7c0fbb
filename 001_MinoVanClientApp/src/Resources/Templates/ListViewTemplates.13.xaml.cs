using Xamarin.Forms;

namespace MinoVan.Client.App.Resources.Templates
{
    public partial class ListViewTemplates : ResourceDictionary
    {
    }
}
