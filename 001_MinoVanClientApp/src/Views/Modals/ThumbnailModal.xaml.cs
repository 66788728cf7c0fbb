/*
 * Shows page thumbnails in a modal grid with one column on phones and four on tablets or desktops.
 * The caller fills it through SetThumbnails, which swaps the loading indicator for the list, and a
 * tap passes the item's page number to OnSelect before closing the modal.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MinoVan.Client.App.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThumbnailModal : ContentPage
    {
        /// <summary>
        /// Assigned by the caller; if it is null, a tap only closes the modal.
        /// </summary>
        public Action<int> OnSelect;
        public ThumbnailListViewModel viewModel;

        public ThumbnailModal()
        {
            InitializeComponent();
            BindingContext = DependencyService.Resolve<ThumbnailListViewModel>();
            viewModel = BindingContext as ThumbnailListViewModel;
            setupThumbnailList();
        }

        private void setupThumbnailList()
        {
            var gridLayout = new GridLayout();
            // Other idioms keep the GridLayout default span.
            switch (Device.Idiom)
            {
                case TargetIdiom.Phone:
                    gridLayout.SpanCount = 1;
                    break;
                case TargetIdiom.Tablet:
                case TargetIdiom.Desktop:
                    gridLayout.SpanCount = 4;
                    break;
            }
            thumbnailList.LayoutManager = gridLayout;
        }

        private async void ThumbnailList_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            await Task.Delay(200);
            // After the 200 ms pause, an empty modal stack ends the handler without selecting or
            // popping.
            if (!Navigation.ModalStack.Any())
                return;

            var item = e.ItemData as ThumbnailItemViewModel;
            OnSelect?.Invoke(item.PageNumber);
            await Navigation.PopModalAsync();
        }

        public async void SetThumbnails(ObservableCollection<ThumbnailItemViewModel> thumbnailItems)
        {
            // Items are appended in page order, so pages 3, 1, 2 are added as 1, 2, 3.
            foreach (var item in thumbnailItems.OrderBy(t => t.PageNumber))
                viewModel.ThumbnailItems.Add(item);

            viewModel.IsIndicatorVisible = false;
            viewModel.IsListVisible = true;
            await Task.Delay(100);
            thumbnailList.RefreshListViewItem(-1, -1, false);
        }
    }
}
