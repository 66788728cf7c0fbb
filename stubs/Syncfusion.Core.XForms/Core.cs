// Stands in for Syncfusion.Core.XForms (SfBorder, SfEffectsView) and Syncfusion.Licensing, which no
// registry serves here. The project only names these namespaces; the licence check stays in force.
using Xamarin.Forms;

namespace Syncfusion.XForms.Border
{
    public class SfBorder : ContentView { }
}

namespace Syncfusion.XForms.EffectsView
{
    public class SfEffectsView : ContentView { }
}

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>No key is valid here: the key is neither kept nor checked, and nothing is unlocked.</summary>
        public static void RegisterLicense(string licenseKey) { }
    }
}
