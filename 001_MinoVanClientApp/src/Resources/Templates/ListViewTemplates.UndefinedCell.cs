/*
 * Builds a ViewCell whose only view is a Label with fixed text. A second loader holds the same
 * parent-values and root fields but has no load method.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Resources.Templates
{
    public partial class ListViewTemplates : ResourceDictionary 
    {
        private sealed class UndefinedCellTemplateLoader
        {
            internal object[] parentValues;

            internal ListViewTemplates root;

            public UndefinedCellTemplateLoader() {
            }

            /// <summary>
            /// Each call creates a new Label and ViewCell, so no cell instance is shared between
            /// calls.
            /// </summary>
            internal object LoadDataTemplate() {
                Label label = new Label();
                ViewCell cell = new ViewCell();
                // Sets the text through the bindable property, then makes the label the cell's
                // whole view.
                label.SetValue(Label.TextProperty, "Undifinded");
                cell.View = label;
                return cell;
            }
        }

        private sealed partial class NestedTemplateLoader
        {
            internal object[] parentValues;

            internal ListViewTemplates root;

            public NestedTemplateLoader() {
            }
        }
    }
}
