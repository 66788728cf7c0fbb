/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from its XAML, compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemLoaderView : ContentView
    {
        public ItemLoaderView()
        {
            // Builds the XAML-declared elements; they don't exist until this call returns.
            InitializeComponent();
        }
    }
}
