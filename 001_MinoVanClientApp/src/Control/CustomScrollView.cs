/*
 * A ScrollView subclass whose empty constructor adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace MinoVan.Client.App.Control
{
    public class CustomScrollView : ScrollView
    {
        public CustomScrollView()
        {
        }
    }
}
