/*
 * Holds one outline entry's title, depth and optional page number, and derives its padding from
 * depth: 15 units left plus 10 per level, so depth 2 gives 35.
 */
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Utilities;
using Xamarin.Forms;

namespace MinoVan.Client.App.ViewModels
{
    public class OutlineItemViewModel:BasePropertyChanged
    {
        public string Title { get; set; }
        public int Depth { get; set; }
        public int? PageNumber { get; set; }

        public Thickness ItemPadding
        {
            get
            {
                var padding = new Thickness(15, 10, 15, 10);
                if (Depth > 0)
                    padding.Left += (Depth * 10);

                return padding;
            }
        }
    }
}
