/*
 * Code-behind for a view that shows a decision's comments. Each comment's buttons carry that
 * comment as their CommandParameter, and the handlers pass it to the DecisionDetailViewModel taken
 * from the view's BindingContext. Editing loads the comment into the shared editor and the view
 * model, while deleting runs the view model's command.
 */
using MinoVan.Client.App.Models.Comment;
using MinoVan.Client.App.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DecisionDetailView : ContentView
    {
        public DecisionDetailView()
        {
            InitializeComponent();
            // CommentsList exists only once InitializeComponent has run, so the item template can
            // be set only after it.
            BindableLayout.SetItemTemplate(CommentsList, CreateCommentTemplate());
        }

        private void EditCommentButton_Clicked(object sender, EventArgs e)
        {
            // The BindingContext must be a DecisionDetailViewModel and the sender a Button whose
            // CommandParameter is a MinoVanComment; otherwise these as-casts give null and the
            // member accesses below throw.
            var viewmodel = this.BindingContext as DecisionDetailViewModel;
            var button = sender as Button;
            var comment = button.CommandParameter as MinoVanComment;

            EditorComment.Focus();
            EditorComment.Text = comment.Comment;

            // Private and Shared are the two values IsCommentShared sets. Any other ShareType leaves
            // IsCommentShared as it was, so the sharing setting from the previous comment carries over.
            switch (comment.ShareType)
            {
                case MinoVan.Models.Shared.Enums.ShareType.Private:
                    viewmodel.IsCommentShared = false;
                    break;
                case MinoVan.Models.Shared.Enums.ShareType.Shared:
                    viewmodel.IsCommentShared = true;
                    break;
            }

            viewmodel.SelectedComment = comment;
        }

        private void DeleteCommentButtonClicked(object sender, EventArgs e)
        {
            var viewmodel = this.BindingContext as DecisionDetailViewModel;
            var button = sender as Button;
            var comment = button.CommandParameter as MinoVanComment;
            // The comment goes to the command as its parameter.
            viewmodel.DeleteCommentCommand.Execute(comment);
        }

        private void DotsClicked(object sender, EventArgs e)
        {
            var viewmodel = this.BindingContext as DecisionDetailViewModel;
            var button = sender as Syncfusion.XForms.Buttons.SfButton;
            var comment = button.CommandParameter;
        }
    }
}
