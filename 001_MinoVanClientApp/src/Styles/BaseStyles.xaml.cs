/*
 * Code-behind for a XAML resource dictionary of styles, compiled with XamlCompilation.
 */
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseStyles : Xamarin.Forms.ResourceDictionary
    {
        public BaseStyles()
        {
            InitializeComponent();
        }
    }
}
