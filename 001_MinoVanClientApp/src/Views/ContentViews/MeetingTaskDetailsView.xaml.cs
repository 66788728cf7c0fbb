/*
 * Code-behind for a task details view: the constructor sets item templates for the assignee and
 * comment lists, and two button handlers read the MinoVanComment carried in the tapped button's
 * CommandParameter. Editing copies that comment's text into the editor, sets the view model's
 * share flag and then its SelectedComment; deleting passes the comment to the view model's delete
 * command.
 */
using System;
using MinoVan.Client.App.Models.Comment;
using MinoVan.Client.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeetingTaskDetailsView
    {
        public MeetingTaskDetailsView()
        {
            this.InitializeComponent();
            // Assignee and comment rows come from the builders in the other pieces.
            BindableLayout.SetItemTemplate(AssignedToList, CreateNameTemplate());
            // Each comment row's template is given this view both as root and as its single parent
            // value.
            BindableLayout.SetItemTemplate(CommentsList, new DataTemplate(() => new CommentItemTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate()));
        }

        private void EditCommentButton_Clicked(object sender, EventArgs e)
        {
            var viewModel = BindingContext as MeetingTaskDetailsViewModel;
            var editControl = sender as Button;

            var minoVanComment = editControl.CommandParameter as MinoVanComment;

            EditorComment.Focus();
            EditorComment.Text = minoVanComment.Comment;
            // Only Private and Shared change IsCommentShared. Any other ShareType leaves the previous
            // value in place.
            switch (minoVanComment.ShareType)
            {
                case MinoVan.Models.Shared.Enums.ShareType.Private:
                    viewModel.IsCommentShared = false;
                    break;

                case MinoVan.Models.Shared.Enums.ShareType.Shared:
                    viewModel.IsCommentShared = true;
                    break;
            }

            // SelectedComment is assigned last, after the editor text and share flag already hold
            // this comment's values.
            viewModel.SelectedComment = minoVanComment;
        }

        private void DeleteCommentButtonClicked(object sender, EventArgs e)
        {
            var viewModel = BindingContext as MeetingTaskDetailsViewModel;
            var editControl = sender as Button;

            var minoVanComment = editControl.CommandParameter as MinoVanComment;
            // Deletion is left entirely to the view model's command; this handler changes nothing
            // in the list itself.
            viewModel.DeleteCommentCommand.Execute(minoVanComment);
        }
    }
}
