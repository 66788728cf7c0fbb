/*
 * Loads a compiled XAML resource dictionary, then swaps each per-platform string entry for the
 * running platform's value.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Resources {
	[XamlCompilation ( XamlCompilationOptions.Compile )]
	public partial class Global_Color_StingIcons_Fonts : ResourceDictionary {
		public Global_Color_StingIcons_Fonts () {
			// Must run first to fill Keys; the loop then copies Keys because it reassigns entries
			// while iterating.
			InitializeComponent ();
			// Rows built in code cast the font keys straight to string, so each OnPlatform font is
			// kept as the running platform's value.
			foreach (var key in Keys.ToList ())
				if (this[key] is OnPlatform<string> font)
					this[key] = (string)font;
		}
	}
}
