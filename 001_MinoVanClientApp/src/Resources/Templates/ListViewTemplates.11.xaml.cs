using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Resources.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Resources\\Templates\\ListViewTemplates.xaml")]
    public partial class ListViewTemplates : ResourceDictionary
    {
        /// <summary>
        /// Merged into the application's resources so list screens can share these row templates by
        /// key instead of each defining its own layout.
        /// </summary>
        public ListViewTemplates()
        {
            // Must run first; the templates named in the XAML only exist once this call has loaded
            // them.
            InitializeComponent();
        }

        private sealed class TemplateState
        {
            internal object[] parentValues;
            internal ListViewTemplates root;

            public TemplateState()
            {
            }
        }
    }
}
