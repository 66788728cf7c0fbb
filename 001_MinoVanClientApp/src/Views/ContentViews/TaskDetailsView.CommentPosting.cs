/*
 * Hands text from the comment editor to the task details view model and fills the assigned-to list
 * with labels bound to each item's Name. The constructor subscribes the editor's Completed event,
 * sets the list template and hides both headers. When a comment is completed, the text is captured
 * and the editor is cleared. Then, on the main thread, the shared flag and text are copied into
 * the view model and its add-or-update command is awaited.
 */
using MinoVan.Client.App.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskDetailsView : ContentView
    {
        public TaskDetailsView()
        {
            InitializeComponent();

            EditorComment.Completed += OnCommentReceived;
            // Each assigned-to item becomes a label bound to Name, coloured from the BlackMinoVan
            // application resource.
            BindableLayout.SetItemTemplate(AssignedToList, CreateNameTemplate());

            Tasks_Header_DetailsView2.IsVisible = false;
            Tasks_Header_DetailsView1.IsVisible = false;
        }

        private async void ItemsListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            TaskDetailsViewModel vm = (TaskDetailsViewModel)this.BindingContext;

            // The second header appears only while the view model has no selected task.
            if (vm.SelectedTask != null)
            {
                this.Tasks_Header_DetailsView2.IsVisible = false;
            }
            else
            {
                this.Tasks_Header_DetailsView2.IsVisible = true;
            }
        }

        private DataTemplate CreateNameTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    TextColor = (Color)Application.Current.Resources["BlackMinoVan"]
                };

                label.SetBinding(Label.TextProperty, "Name");

                return label;
            });
        }

        /// <summary>
        /// Runs when the editor reports Completed. A null text stops here; an empty string goes on
        /// to the view model, which posts nothing for it.
        /// </summary>
        private void OnCommentReceived(object sender, EventArgs e)
        {
            if (EditorComment.Text is null)
            {
                return;
            }

            var editor = (Editor)sender;

            var message = editor.Text;

            // The text is already captured in message, so clearing the editor here does not change
            // what gets posted.
            editor.Text = null;

            Device.BeginInvokeOnMainThread(async () =>
            {
                // A null IsOn counts as not shared.
                await AddComment(message, SharedCommentSwitch.IsOn ?? false);
            });
        }

        /// <summary>
        /// Posts the text through the view model, which adds a new comment or updates the one
        /// being edited.
        /// </summary>
        private Task AddComment(string message, bool shared)
        {
            var viewModel = (TaskDetailsViewModel)BindingContext;
            // The view model's add-or-update call takes no arguments, so the flag and text are set
            // on the view model before it runs.
            viewModel.IsCommentShared = shared;
            viewModel.TaskDetailCommentText = message;
            return viewModel.AddOrUpdateCommentTaskClicked();
        }
    }
}
