using MinoVan.Client.App.ViewModels;
using MinoVan.Models.Shared.Enums;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views
{
    /// <summary>
    /// Represents a view for sharing annotations.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShareAnnotationsView : ContentView
    {
        /// <summary>
        /// Key of the switch whose change is being handled; while set, StateChanged events raised
        /// by the cascade below are ignored instead of cascading again.
        /// </summary>
        string firstChanged = null;

        /// <summary>
        /// Called when the close button is clicked.
        /// </summary>
        /// <param name="sender">The object that invoked the event.</param>
        /// <param name="e">The event arguments.</param>
        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            var viewModel = BindingContext as PdfViewerViewModel;
            viewModel.ShowShareAnnotationsView = false;
        }

        /// <summary>
        /// Called when the submit button is clicked
        /// </summary>
        /// <param name="sender">The object that invoked the event</param>
        /// <param name="e">The event arguments</param>
        private void SubmitButton_Clicked(object sender, EventArgs e)
        {
            var viewModel = BindingContext as PdfViewerViewModel;
            var shareType = ShareType.Private;

            // A mix of on and off switches means sharing with selected people; all on overrides
            // this below, and none on stays Private.
            if (viewModel.Switches.Any(s => s.On) && viewModel.Switches.Any(s => !s.On))
                shareType = ShareType.Shared;

            if (viewModel.Switches.All(s => s.On))
                shareType = ShareType.Public;

            bool changed = shareType != viewModel.ShareType;
            foreach (var switchItem in viewModel.Switches.Skip(1))
            {
                var wasSelected = switchItem.BaseObject.Selected;
                // Selections are only kept for Shared; for Public and Private every person is stored as
                // unselected.
                switchItem.BaseObject.Selected = shareType == ShareType.Shared ? switchItem.On : false;
                // Flags a change when the stored selection now differs from what it was.
                if (switchItem.BaseObject.Selected != wasSelected)
                {
                    changed = true;
                }
            }

            viewModel.OnSubmit?.Invoke(shareType, viewModel.Switches.Skip(1).Select(s => s.BaseObject), changed);

            viewModel.ShowShareAnnotationsView = false;
        }

        /// <summary>
        /// Called when a switch gets tapped.
        /// </summary>
        /// <param name="sender">The object that invoked the event.</param>
        /// <param name="e">The event arguments.</param>
        private void ShareSwitchList_ItemTapped(
            object sender,
            ItemTappedEventArgs e)
        {
            var item = e.Item as SwitchCellViewModel<UserViewModel>;
            item.On = !item.On;
        }

        /// <summary>
        /// Called when a switch changes.
        /// </summary>
        /// <param name="sender">The object that invoked the event.</param>
        /// <param name="e">The event arguments.</param>
        private async void SwitchCell_OnChanged(object sender, Syncfusion.XForms.Buttons.SwitchStateChangedEventArgs e)
        {
            var viewModel = (BindingContext as PdfViewerViewModel);
            var cellViewModel = ((sender as Syncfusion.XForms.Buttons.SfSwitch)?.BindingContext as SwitchCellViewModel<UserViewModel>);

            if (firstChanged == null)
            {
                firstChanged = cellViewModel.Key;
                if (cellViewModel.TogglesAllSwitches)
                {
                    // Sets every person switch to the new value of the "all" switch; their own
                    // change events hit the guard and do nothing.
                    foreach (var switchItem in viewModel.Switches.Where(s => !s.TogglesAllSwitches))
                    {
                        switchItem.On = e.NewValue.Value;
                    }
                }
                else
                {
                    var togglesAllSwitch = viewModel.Switches.FirstOrDefault(s => s.TogglesAllSwitches);
                    if (togglesAllSwitch != null)
                    {
                        // Skip(1) treats the first switch as the "all" switch; it is turned on
                        // only once every person switch is on, and turned off as soon as any one
                        // is off.
                        if (e.NewValue.Value && viewModel.Switches.Skip(1).All(s => s.On))
                            togglesAllSwitch.On = true;
                        else if (!e.NewValue.Value && viewModel.Switches.Skip(1).Any(s => !s.On))
                            togglesAllSwitch.On = false;
                    }
                }
                // Keeps the guard up for 100 ms so the StateChanged events raised by the cascaded
                // IsOn bindings arrive while firstChanged is still set and are dropped.
                await System.Threading.Tasks.Task.Delay(100);
                firstChanged = null;
            }
            
        }
        public ShareAnnotationsView()
        {
            InitializeComponent();
        }
    }
}
