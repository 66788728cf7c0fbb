namespace MinoVan.Client.App.Views.ContentViews {
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class TaskDetailsView : global::Xamarin.Forms.ContentView {
        public TaskDetailsView() {
            InitializeComponent();
        }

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
            // A share type other than PRIVATE or SHARED leaves IsCommentShared at its previous
            // value.
            switch (comment.ShareType) {
                case MinoVan.Models.Shared.Enums.ShareType.PRIVATE: viewModel.IsCommentShared = false;
                    break;
                case MinoVan.Models.Shared.Enums.ShareType.SHARED: viewModel.IsCommentShared = true;
                    break;
            }

            viewModel.SelectedComment = comment;
        }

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
