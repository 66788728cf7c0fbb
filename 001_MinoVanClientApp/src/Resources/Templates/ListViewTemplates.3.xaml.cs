using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Resources.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListViewTemplates : ResourceDictionary
    {
        public ListViewTemplates()
        {
            // Loads the compiled XAML templates; without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
