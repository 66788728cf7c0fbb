using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MinoVan.Client.App.Control;
using MinoVan.Client.App.ViewModels;
using MinoVan.Client.App.Helpers;

namespace MinoVan.Client.App.Resources.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListViewTemplates : ResourceDictionary
    {
        public ListViewTemplates()
        {
            // Must run before the dictionary is merged, or the meeting row template keys are
            // missing at lookup.
            InitializeComponent();
        }
    }
}
