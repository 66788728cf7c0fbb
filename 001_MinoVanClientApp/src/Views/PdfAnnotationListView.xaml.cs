/*
 * Code-behind for a Xamarin.Forms view that lists a PDF's annotations in a Syncfusion list grouped
 * by page. Tapping a row sends a "JumpToAnnotation" message, and selecting a row marks it as
 * selected on the PdfViewerViewModel binding context. Each row's share and delete buttons run that
 * model's commands. Rows can be swiped open, or opened from a button that fakes a swipe through
 * reflection into the list's non-public swipe controller. The open row's id is kept in
 * _openAnnotation, and resetSwipe clears it.
 */
using Syncfusion.DataSource;
using MinoVan.Client.App.Helpers;
using MinoVan.Models.Shared.Annotation;
using MinoVan.Client.App.ViewModels;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfAnnotationListView : ContentView
    {
        /// <summary>
        /// StringId of the row whose swipe menu is open, or null; set by SwipeEnded and
        /// toggleContextMenu, cleared by resetSwipe.
        /// </summary>
        string _openAnnotation;

        public PdfAnnotationListView()
        {
            InitializeComponent();
            BindingContextChanged += PdfAnnotationListView_BindingContextChanged;
            string pageString = Localization.Localize("PAGE");
            // Group keys read like "<localized PAGE> 3"; the order of groups is decided by
            // AnnotationGroupComparer, not by the key text.
            AnnotationsListView.DataSource.GroupDescriptors.Add(new GroupDescriptor()
            {
                PropertyName = "Page",
                KeySelector = (object obj1) =>
                {
                    var item = (obj1 as AnnotationViewModel);
                    return String.Format("{0} {1}", pageString, item.Page);
                },
                Comparer = new AnnotationGroupComparer()
            });
        }

        private void PdfAnnotationListView_BindingContextChanged(object sender, EventArgs e)
        {
            var vm = (PdfViewerViewModel)BindingContext;
            EditSharingSettingsButton.Command = vm.EditSharingSettingsCommand;
            SyncAnnotationsButton.Command = vm.SyncAnnotationsCommand;
            // Unsubscribes after the first run, so the two button commands are wired once from the
            // first PdfViewerViewModel and later context changes do not rewire them.
            BindingContextChanged -= PdfAnnotationListView_BindingContextChanged;
        }

        private void AnnotationsListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Closes any open swipe menu, animated, before the jump message goes out.
            resetSwipe(true);
            if (!(e.ItemData is AnnotationViewModel annotation)) return;
            MessagingCenter.Send<PdfAnnotationListView, AnnotationViewModel>(this, "JumpToAnnotation", annotation);
        }

        private void AnnotationsListView_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            AnnotationViewModel selectedAnnotation = e.AddedItems.FirstOrDefault() as AnnotationViewModel;
            if (selectedAnnotation != null)
            {
                PdfViewerViewModel pdfViewModel = (PdfViewerViewModel)BindingContext;
                // Runs the model's deselection before flagging the newly added item as selected.
                pdfViewModel.DeselectAnnotation(true);
                selectedAnnotation.Selected = true;
            }
        }

        private void OpenContextMenu_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            var annotationViewModel = button.CommandParameter as AnnotationViewModel;
            toggleContextMenu(annotationViewModel);
        }

        private void toggleContextMenu(AnnotationViewModel annotation)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Toggle logic: if the tapped row is already open, wait 500 ms, close it and stop;
                // if another row is open, close it and wait 100 ms before opening this one.
                if (_openAnnotation != null)
                {
                    var stopOpen = _openAnnotation == annotation.StringId;
                    if (stopOpen)
                    {
                        await Task.Delay(500);
                        resetSwipe();
                        return;
                    }
                    else
                    {
                        resetSwipe();
                        await Task.Delay(100); ;
                    }
                }

                var view = getViewFromVisualContainer(annotation.StringId);
                // A row that is not realized in the visual container gives null, and one that is
                // already a SwipeView is not opened; either way swipe state is reset.
                if (view == null || view is Syncfusion.ListView.XForms.SwipeView)
                {
                    resetSwipe();
                    return;
                }

                var swipeItem = view.GetType().GetRuntimeProperties().FirstOrDefault(x => x.Name == "ListViewItemInfo").GetValue(view);
                if (swipeItem == null) return;
                var itemInfo = swipeItem as ListViewItemInfoBase;

                // InitialPosition is set to 10, then a touch move to x = -120 is fed in, so the
                // controller sees a 130-unit leftward drag and opens the swipe menu as if the user
                // had swiped.
                var position = itemInfo.GetType().GetRuntimeProperties().FirstOrDefault(x => x.Name == "InitialPosition");
                position.SetValue(itemInfo, 10);
                var swipeController = AnnotationsListView.GetType().GetRuntimeProperties().FirstOrDefault(p => p.Name == "SwipeController").GetValue(AnnotationsListView);
                var processTouchMove = swipeController.GetType().GetRuntimeMethods().FirstOrDefault(m => m.Name == "ProcessTouchMove");
                processTouchMove.Invoke(swipeController, new object[] { itemInfo, new Point(-120, 10) });

                // Recorded only after the simulated swipe, so the next call on the same row closes
                // it.
                _openAnnotation = annotation.StringId;
            });
        }

        /// <summary>
        /// Looks only at currently realized children of the list's visual container, matching by
        /// StringId; returns null when none is bound to that id.
        /// </summary>
        View getViewFromVisualContainer(string stringId)
        {
            var visualContainer = SfListViewHelper.GetVisualContainer(AnnotationsListView);
            var view = visualContainer.Children.FirstOrDefault(c =>
            {
                var annotation = c.BindingContext as AnnotationViewModel;
                return annotation?.StringId == stringId;
            });
            return view;
        }

        private void AnnotationsListView_SwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            var annotation = e.ItemData as AnnotationViewModel;
            // Cancels the swipe for annotations not authored by the current user, so only their
            // own rows can be swiped open.
            if (!annotation.AuthoredByCurrentUser) e.Cancel = true;
        }

        private void AnnotationsListView_SwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            var annotation = e.ItemData as AnnotationViewModel;
            // A positive offset means the row stayed open, so its id is kept; otherwise nothing is
            // open.
            _openAnnotation = e.SwipeOffset > 0 ? annotation.StringId : null;
        }

        private void ShareAnnotationButton_Clicked(object sender, EventArgs e)
        {
            // Closes the menu with animation before sharing; delete below closes it without
            // animation.
            resetSwipe(true);

            var pdfViewModel = BindingContext as PdfViewerViewModel;
            var button = sender as Button;
            var annotationViewModel = button.CommandParameter as AnnotationViewModel;
            pdfViewModel.ShareAnnotationCommand.Execute(annotationViewModel);
        }

        /// <summary>
        /// The list's swipe reset and the cleared id always change together, keeping
        /// _openAnnotation in step with the list.
        /// </summary>
        private void resetSwipe(bool animate = false)
        {
            AnnotationsListView.ResetSwipe(animate);
            _openAnnotation = null;
        }

        private void DeleteAnnotationButton_Clicked(object sender, EventArgs e)
        {
            resetSwipe();

            var pdfViewModel = BindingContext as PdfViewerViewModel;
            var button = sender as Button;
            var annotationViewModel = button.CommandParameter as AnnotationViewModel;
            pdfViewModel.DeleteAnnotationCommand.Execute(annotationViewModel);
            // The refresh is queued on the main thread, so it runs after the delete command has
            // been executed.
            RefreshListAfterDelete();
        }

        void RefreshListAfterDelete()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                AnnotationsListView.RefreshView();
            });
        }

    }
}
