/*
 * An Entry subclass that adds no members; Preserve keeps all of its members from linker removal.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MinoVan.Client.App.Control
{
    [Preserve(AllMembers = true)]
    public class BorderlessEntry : Entry
    {
    }
}
