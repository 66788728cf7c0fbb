using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MinoVan.Client.App.Views;
using MinoVan.Client.App.Common;
using Autofac;
using MinoVan.Client.App.Services;
using Syncfusion.ListView.XForms;
using MinoVan.Client.App.Resources.BindingDataModel;
using MinoVan.Models.Meetings;

namespace MinoVan.Client.App.Resources.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListViewTemplates : ResourceDictionary
    {
        /// <summary>
        /// Screens pick these list item layouts from this dictionary by key, so renaming a key
        /// breaks any screen that asks for it.
        /// </summary>
        public ListViewTemplates()
        {
            // Builds the keyed layouts from the paired XAML, which is compiled at build time.
            InitializeComponent();
        }
    }
}
