/*
 * Shows a three-way switch between localized PDF viewer panes and keeps it in step with the view
 * model's selected pane index. The starting selection is copied from the view model on the first
 * binding-context change, and later taps are sent back to it.
 */
using System;
using System.Collections.Generic;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfViewerMasterPane : ContentView
    {
        private PdfViewerViewModel _viewModel;

        public PdfViewerMasterPane()
        {
            InitializeComponent();

            _viewModel = BindingContext as PdfViewerViewModel;

            // List order fixes the indexes reported to the view model: 0 agenda, 1 headers and
            // annotations, 2 overview.
            ViewSwitchButton.ItemsSource =
                new List<string>
                    {Localization.Localize("AGENDA"), Localization.Localize("HEADERS_ANNOTATIONS"), Localization.Localize("DOCUMENTOVERVIEW")};
            BindingContextChanged += PdfViewerMasterPane_BindingContextChanged;
        }

        public void OnPageAppearing()
        {
            agendaView.OnPageAppearing();
        }


        public void OnPageDisappearing()
        {
            agendaView.OnPageDisappearing();
        }

        private void PdfViewerMasterPane_BindingContextChanged(object sender, EventArgs e)
        {
            _viewModel = BindingContext as PdfViewerViewModel;
            ViewSwitchButton.SelectedIndex = _viewModel.SelectedPaneIndex;
            // Unsubscribing makes this a one-time sync, so later binding-context changes neither
            // replace _viewModel nor reset the selection.
            BindingContextChanged -= PdfViewerMasterPane_BindingContextChanged;
        }

        private void ViewSwitchButton_SelectionChanged(object sender,
                                                       Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            // The null-conditional skips the update when no view model is attached yet.
            _viewModel?.SetSelectedPaneIndex(e.Index, true);
        }
    }
}
