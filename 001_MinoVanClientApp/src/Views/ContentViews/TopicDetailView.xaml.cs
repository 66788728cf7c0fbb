/*
 * Shows a topic's attachments, tasks and comments, and lets the user edit or delete a comment. The
 * constructor gives each list its row template, passing this view to the attachment and comment
 * rows. Both button handlers read the comment from the button's CommandParameter and act through
 * the TopicDetailViewModel in BindingContext.
 */
using MinoVan.Client.App.Models.Comment;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.ViewModels;
using MinoVan.Models.Shared.Enums;
using System;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopicDetailView : ContentView
    {
        public TopicDetailView()
        {
            InitializeComponent();
            // The attachment, task and comment rows are built by the builders in the other
            // pieces; the decision row is written in the XAML.
            BindableLayout.SetItemTemplate(AttachmentsList, new DataTemplate(() => new AttachmentItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate()));
            BindableLayout.SetItemTemplate(TasksList, new DataTemplate(CreateTaskItemView));
            // Comment rows get this view twice, as root and inside parentValues.
            BindableLayout.SetItemTemplate(CommentsList, new DataTemplate(() => new CommentItemTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate()));
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
        }

        private void SubscribeMessagCenter()
        {
        }

        private void UnSubscribeMessagCenter()
        {
        }

        private void EditCommentButton_Clicked(object sender, EventArgs e)
        {
            var viewModel = BindingContext as TopicDetailViewModel;
            var button = sender as Button;

            // If CommandParameter is not a MinoVanComment, this is null and the next lines throw.
            var eas2meetComment = button.CommandParameter as MinoVanComment;
            EditorComment.Focus();
            // Loading the text puts the chosen comment into the shared editor for changing.
            EditorComment.Text = eas2meetComment.Comment;

            // Only Private and Shared change IsCommentShared; any other share type
            // leaves the value from the previous edit in place.
            switch (eas2meetComment.ShareType)
            {
                case ShareType.Private:
                    viewModel.IsCommentShared = false;
                    break;

                case ShareType.Shared:
                    viewModel.IsCommentShared = true;

                    break;
            }

            viewModel.SelectedComment = eas2meetComment;
        }

        private void DeleteCommentButtonClicked(object sender, EventArgs e)
        {
            var viewModel = BindingContext as TopicDetailViewModel;
            var button = sender as Button;
            var eas2meetComment = button.CommandParameter as MinoVanComment;

            // The view removes nothing itself; the command gets the comment as its parameter.
            viewModel.DeleteCommentCommand.Execute(eas2meetComment);
        }
    }
}
