/*
 * Code-behind for a build-time compiled XAML resource dictionary whose entries come from its
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Global_Declere_For_Converters : ResourceDictionary
    {
        /// <summary>
        /// InitializeComponent fills this dictionary with the entries declared in its paired XAML.
        /// </summary>
        public Global_Declere_For_Converters() => InitializeComponent();
    }
}
