/*
 * Declares a subclass of the Syncfusion SfButton that adds no members and changes no behavior.
 */
using Syncfusion.XForms.Buttons;

namespace MinoVan.Client.App.Control
{
    public class SfButtonExt : SfButton
    {
        public SfButtonExt()
        {
        }
    }
}
