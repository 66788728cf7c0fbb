/*
 * Code-behind for a XAML resource dictionary whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Resources {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GlobalControlTemplate : global::Xamarin.Forms.ResourceDictionary {
		public GlobalControlTemplate()
		{
			// Fills the dictionary from its paired XAML markup.
			InitializeComponent ();
		}
	}
}
