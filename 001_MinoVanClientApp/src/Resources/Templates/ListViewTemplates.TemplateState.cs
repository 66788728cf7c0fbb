/*
 * Adds to the list-templates dictionary a nested holder that pairs the owning dictionary with an
 * array of parent values.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Resources.Templates
{
    public partial class ListViewTemplates : ResourceDictionary
    {
        private sealed class TemplateState
        {
            internal object[] parentValues;
            internal ListViewTemplates root;

            public TemplateState()
            {
            }
        }
    }
}
