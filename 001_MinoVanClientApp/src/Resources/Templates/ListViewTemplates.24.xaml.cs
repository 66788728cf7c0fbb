using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Resources.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListViewTemplates : ResourceDictionary
    {
        /// <summary>
        /// Loads the compiled XAML dictionary, including the LoadDataTemplate row layout.
        /// </summary>
        public ListViewTemplates()
        {
            // Must run before any resource key here is looked up.
            InitializeComponent();
        }
    }
}
