namespace MinoVan.Client.App.Views.ContentViews {
    
    public partial class TaskDetailsView : global::Xamarin.Forms.ContentView {

        /// <summary>
        /// Loads the chosen comment into the editor and the view model so the next submit edits it.
        /// The button's CommandParameter must hold a MinoVanComment and BindingContext a
        /// TaskDetailsViewModel; otherwise the casts give null and this throws.
        /// </summary>
        private void EditCommentButton_Clicked(object sender, System.EventArgs e) {
            MinoVan.Client.App.ViewModels.TaskDetailsViewModel viewModel = BindingContext as MinoVan.Client.App.ViewModels.TaskDetailsViewModel;
            Xamarin.Forms.Button btn = sender as Xamarin.Forms.Button;
            MinoVan.Client.App.Models.Comment.MinoVanComment comment = btn.CommandParameter as MinoVan.Client.App.Models.Comment.MinoVanComment;

            EditorComment.Focus();
            EditorComment.Text = comment.Comment;
            // A share type other than Private or Shared leaves IsCommentShared at its previous
            // value.
            switch (comment.ShareType) {
                case MinoVan.Models.Shared.Enums.ShareType.Private: viewModel.IsCommentShared = false;
                    break;
                case MinoVan.Models.Shared.Enums.ShareType.Shared: viewModel.IsCommentShared = true;
                    break;
            }

            viewModel.SelectedComment = comment;
        }

        /// <summary>
        /// The swipe and inline delete buttons both raise this handler.
        /// </summary>
        private void DeleteCommentButtonClicked(object sender, System.EventArgs e) {
            MinoVan.Client.App.ViewModels.TaskDetailsViewModel viewModel = BindingContext as MinoVan.Client.App.ViewModels.TaskDetailsViewModel;
            Xamarin.Forms.Button btn = sender as Xamarin.Forms.Button;
            MinoVan.Client.App.Models.Comment.MinoVanComment comment = btn.CommandParameter as MinoVan.Client.App.Models.Comment.MinoVanComment;

            // Deletion is left to the view model's command; this view only passes the comment
            // along.
            viewModel.DeleteCommentCommand.Execute(comment);
        }
    }
}
