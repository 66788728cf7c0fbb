using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountChangeLanguageView : ContentView
    {
        /// <summary>
        /// Code-behind for the language choice screen; behavior comes from its XAML layout.
        /// </summary>
        public AccountChangeLanguageView()
        {
            // Builds the controls declared in the compiled XAML; must run before they're used.
            InitializeComponent();
        }
    }
}
