using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Resources {
	[XamlCompilation ( XamlCompilationOptions.Compile )]
	public partial class Global_Color_StingIcons_Fonts : ResourceDictionary {
		public Global_Color_StingIcons_Fonts () {
			InitializeComponent ();
		}
	}
}
