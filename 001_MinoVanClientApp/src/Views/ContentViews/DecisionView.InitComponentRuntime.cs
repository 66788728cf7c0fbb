/*
 * Loads this view's XAML markup at runtime, then fetches the Expander named FilterOptionsView from
 * the loaded tree into its field.
 */
using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class DecisionView : Xamarin.Forms.ContentView
    {
        [global::System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void __InitComponentRuntime()
        {
            // Must run first, because the lookup below can only find names the XAML load has
            // registered.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml<DecisionView>(this, typeof(DecisionView));
            FilterOptionsView = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.CommunityToolkit.UI.Views.Expander>(
                (Xamarin.Forms.Element) this, nameof(FilterOptionsView));
        }
    }
}
