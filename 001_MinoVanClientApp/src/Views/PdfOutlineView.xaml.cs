/*
 * Relays taps on outline entries as a MessagingCenter "JumpToPage" message carrying the entry's
 * page number, leaving navigation to whichever subscriber listens.
 */
using MinoVan.Client.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfOutlineView : ContentView
    {
        public PdfOutlineView()
        {
            InitializeComponent();

            var model = this.BindingContext as PdfViewerViewModel;
        }

        private void OutlineListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var model = this.BindingContext as PdfViewerViewModel;
            var outlineItem = e.Item as OutlineItemViewModel;

            // Entries without a page number send nothing; subscribers get the message only if they
            // subscribe with the same PdfOutlineView sender type and int payload.
            if (outlineItem.PageNumber.HasValue)
                MessagingCenter.Send<PdfOutlineView, int>(this, $"JumpToPage", outlineItem.PageNumber.Value);
        }
    }
}
